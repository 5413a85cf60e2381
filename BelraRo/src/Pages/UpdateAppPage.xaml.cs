/*
 * Shows a page whose logo switches between a dark and a light image to match the theme the device
 * requests, checked when the page appears and again whenever App sends the "ChangeTheme" message.
 */
using BelraRo.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpdateAppPage : BasePage
    {
        public UpdateAppPage()
        {
            InitializeComponent();

            // The message's string argument is ignored; the theme is read from the device again.
            MessagingCenter.Subscribe<App, string>(this, "ChangeTheme", (sender, arg) =>
            {
                // Compares enum names as text, so any requested theme other than Dark, including
                // Unspecified, gets the light logo.
                if (Xamarin.Essentials.AppInfo.RequestedTheme.ToString().Equals(BelraRo.Enum.ThemeType.Dark.ToString()))
                {
                    VELRANEXLogo.Source = "VELRANEXDarkLogo.png";
                }
                else
                {
                    VELRANEXLogo.Source = "VELRANEXLogo.png";
                }
            });
        }
        protected override void OnAppearing()
        {
            // Any exception while applying the logo is caught and dropped, so the page still
            // appears.
            try
            {
                base.OnAppearing();
                if (Xamarin.Essentials.AppInfo.RequestedTheme.ToString().Equals(BelraRo.Enum.ThemeType.Dark.ToString()))
                {
                    VELRANEXLogo.Source = "VELRANEXDarkLogo.png";
                }
                else
                {
                    VELRANEXLogo.Source = "VELRANEXLogo.png";
                }
            }
            catch (System.Exception)
            {
            }
        }
    }
}
