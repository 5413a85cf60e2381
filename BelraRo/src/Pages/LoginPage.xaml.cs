/*
 * Chooses the logo image to match the system's light or dark theme, both when the page appears and
 * whenever App sends a "ChangeTheme" message. It also handles a PIN editor: input is capped at
 * four characters, and once four are entered the PIN goes to the LoginViewModel bound as context.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BelraRo.ViewModels;
using Xamarin.Essentials;
using BelraRo.Enum;

namespace BelraRo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : Base.BasePage
    {

        private List<Label> labels;

        public LoginPage()
        {
            InitializeComponent();
            labels = new List<Label>();

            // The handler re-reads the system theme rather than using the message's string
            // argument.
            MessagingCenter.Subscribe<App, string>(this, "ChangeTheme", (sender, arg) => {
                if (AppInfo.RequestedTheme.ToString() ==ThemeType.Dark.ToString()) {
                    VELRANEXLogo.Source = ("VELRANEXDarkLogo.png");
                }
                else {
                    VELRANEXLogo.Source = ("VELRANEXLogo.png");

                }
            });
        }

        void Editor_TextChanged(object sender, TextChangedEventArgs e)
        {
            string oldTextValue = e.OldTextValue;
            string newTextValue = e.NewTextValue;

            Editor editor = sender as Editor;
            string text = editor.Text;

           

            // Example: "12345" becomes "1234" here, while the local text still holds five
            // characters.
            if (text.Length > 4)
            {
                editor.Text = text.Substring(0, 4);
            }

            // This passes editor.Text rather than text, so a trimmed value such as "1234" reaches
            // the view model.
            if(text.Length >= 4)
            {
                editor.Unfocus();
                var vm = BindingContext as LoginViewModel;
                if (vm != null)
                    vm.PinCommandMethod(editor.Text);
            }

            for (int i = 0; i < labels.Count; i++)
            {
                Label label = labels[i];
                // Label i shows the i-th character, and labels past the text's end are cleared.
                if (i < text.Length)
                {
                    label.Text = text.Substring(i, 1);
                }
                else
                {
                   label.Text = "";
                }
            }
        }

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                if (AppInfo.RequestedTheme.ToString() == ThemeType.Dark.ToString()) {
                    VELRANEXLogo.Source = ("VELRANEXDarkLogo.png");
                }
                else {
                    VELRANEXLogo.Source = ("VELRANEXLogo.png");

                }

            }catch (Exception) {

                return;
            }
        }
    }
}
