using BelraRo.Base;
using BelraRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BiometricAuthenticationPage : BasePage
    {
        public BiometricAuthenticationPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Four characters complete the PIN, which goes to the view model without a button press.
        /// </summary>
        void PinEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue?.Length >= 4)
            {
                ((Entry)sender).Unfocus();
                (BindingContext as BiometricAuthenticationViewModel)?.PinCommandMethod(e.NewTextValue);
            }
        }
    }
}
