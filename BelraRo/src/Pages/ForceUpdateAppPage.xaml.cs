/*
 * Shows the dark or light logo to match the device theme, choosing it when the page appears and
 * again whenever App sends a ChangeTheme message.
 */
using BelraRo.Core;
using BelraRo.Enum;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BelraRo.Pages
{
    public partial class ForceUpdateAppPage
    {
        public ForceUpdateAppPage()
        {
            InitializeComponent();
            MessagingCenter.Subscribe<App, string>(this, "ChangeTheme", (sender, arg) =>
            {
                // The two enums are compared by name, so only a theme named Dark matches;
                // unspecified or light themes get the light logo.
                if (AppInfo.RequestedTheme.ToString() == ThemeType.Dark.ToString())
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
            try
            {
                base.OnAppearing();

                if (AppInfo.RequestedTheme.ToString() == ThemeType.Dark.ToString())
                {
                    VELRANEXLogo.Source = "VELRANEXDarkLogo.png";
                }
                else
                {
                    VELRANEXLogo.Source = "VELRANEXLogo.png";
                }
            }
            catch (System.Exception ex)
            {
                // Errors are logged and swallowed, so the page still appears.
                DebugLog.WriteLine(ex.Message);
            }
        }
    }
}
