/*
 * Provides a navigation page that applies a light or dark theme to the app resources and bar
 * colors whenever it appears. It also handles one ChangeTheme message per appearance. Popped pages
 * are forwarded to IBasePage.OnPageClosing, which lets a BasePage tell its bound view model it is
 * closing.
 */
using System;
using BelraRo.Interfaces;
using BelraRo.Themes;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BelraRo.Base
{
    public class BaseNavigationPage : NavigationPage
    {
        public BaseNavigationPage(Page root) : base(root)
        {

        }

        protected override void OnAppearing()
        {
            // The Popped handler is attached here and detached in OnDisappearing, so it is active
            // only while the page is shown.
            Popped += PagePopped;
            base.OnAppearing();

            // The system theme is compared by enum name. Anything other than dark gets the light
            // theme. BrandColor is read after the dictionary swap, so it comes from the new theme.
            if (AppInfo.RequestedTheme.ToString() == Enum.ThemeType.Dark.ToString())
            {
                Application.Current.Resources = new DarkTheme();
                App.AppTheme = "dark";
                BarBackgroundColor = Color.Gray;
                BarTextColor = (Color)Application.Current.Resources["BrandColor"];
            }
            else
            {
                Application.Current.Resources = new LightTheme();
                App.AppTheme = "light";
                BarBackgroundColor = Color.White;
                BarTextColor = (Color)Application.Current.Resources["BrandColor"];
            }

            // The handler repeats the theme choice and then unsubscribes itself, so one
            // ChangeTheme message is handled per subscription. OnAppearing subscribes again.
            MessagingCenter.Subscribe<BelraRo.App, string>(this, "ChangeTheme", (sender, arg) =>
            {
                if (AppInfo.RequestedTheme.ToString() == Enum.ThemeType.Dark.ToString())
                {
                    Application.Current.Resources = new DarkTheme();
                    App.AppTheme = "dark";
                    BarBackgroundColor = Color.Gray;
                    BarTextColor = (Color)Application.Current.Resources["BrandColor"];
                }
                else
                {
                    Application.Current.Resources = new LightTheme();
                    App.AppTheme = "light";
                    BarBackgroundColor = Color.White;
                    BarTextColor = (Color)Application.Current.Resources["BrandColor"];
                }
                MessagingCenter.Unsubscribe<BelraRo.App>(this, "ChangeTheme");
            });
        }

        private void PagePopped(object sender, NavigationEventArgs e)
        {
            var closedPage = e.Page;
            if (closedPage is IBasePage basePage)
                basePage?.OnPageClosing();
        }

        protected override void OnDisappearing()
        {
            Popped -= PagePopped;
            base.OnDisappearing();
        }
    }
}
