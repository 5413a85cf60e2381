/*
 * Shows a forced-update screen whose one command sends the user to the app's store listing for the
 * current platform, opened outside the app through the system handler.
 */
using System;
using System.Windows.Input;
using BelraRo.Base;
using BelraRo.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BelraRo.ViewModels
{
	public class ForceUpdateAppViewModel : BaseViewModel
    {
        public ICommand UseThisAppCommand { get; }

		public ForceUpdateAppViewModel(IApp app, IDialogsService dialogsService, INavigationService navigationService, IInsightsService insightsService) : base(app, dialogsService, navigationService, insightsService)
		{

            UseThisAppCommand = new Command(UseThisAppActionHandler);
		}

        async void UseThisAppActionHandler(object obj)
        {
            // iOS gets the App Store link; every other platform gets the Google Play link.
            string url = DeviceInfo.Platform == DevicePlatform.iOS ? "https://apps.apple.com/us/app/example-mobile/id0000000000" : "https://play.google.com/store/apps/details?id=com.example.mobile";
            await Browser.OpenAsync(new Uri(url), BrowserLaunchMode.External);
        }
    }
}
