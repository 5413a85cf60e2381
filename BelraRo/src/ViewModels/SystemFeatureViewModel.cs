/*
 * Opens a system feature in a web view and reports when a page is loading. Init takes the title
 * and address from the SystemFeature argument. The two commands receive the address from the view
 * and switch IsNavigating on and off.
 */
using System;
using System.Windows.Input;
using BelraRo.Base;
using BelraRo.Core;
using BelraRo.Core.Enums;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Models;
using BelraRo.Interfaces;
using Xamarin.Forms;

namespace BelraRo.ViewModels
{
    /// <summary>
    /// Web view of a system feature. A relative Route is resolved against the client's server
    /// address.
    /// </summary>
    public class SystemFeatureViewModel : BaseViewModel
    {
        private readonly ISettingService _settingService;
        private string _featureUrl;
        private bool _isNavigating;

        public string FeatureUrl
        {
            get => _featureUrl;
            set
            {
                if (string.Equals(_featureUrl, value, StringComparison.Ordinal))
                    return;
                _featureUrl = value;
                OnPropertyChanged(nameof(FeatureUrl));
            }
        }

        public bool IsNavigating
        {
            get => _isNavigating;
            set
            {
                if (_isNavigating == value)
                    return;
                _isNavigating = value;
                OnPropertyChanged(nameof(IsNavigating));
            }
        }

        public ICommand PageNavigating { get; }
        public ICommand PageNavigated { get; }

        public SystemFeatureViewModel(IApp app, IDialogsService dialogsService, INavigationService navigationService,
            IInsightsService insightsService, ISettingService settingService) : base(app, dialogsService, navigationService, insightsService)
        {
            _settingService = settingService;
            // IsNavigating stays true from the start of a navigation until it completes. Both
            // commands log the address.
            PageNavigating = new Command<string>(url => { DebugLog.WriteLine("Navigating | " + url); IsNavigating = true; });
            PageNavigated = new Command<string>(url => { DebugLog.WriteLine("Navigated | " + url); IsNavigating = false; });
        }

        public override void Init(object args)
        {
            base.Init(args);
            // Arguments of any other type leave Title and FeatureUrl unset.
            if (args is SystemFeature feature)
            {
                Title = feature.Name;
                var route = feature.Route ?? string.Empty;
                var clientUrl = _settingService.GetPreferences(AppPreferences.ClientURL);
                // An absolute route is used as it stands, and so is a relative one when no client
                // address is stored. Otherwise standard Uri resolution applies: a base ending in
                // "/app/" keeps "app" before the route, one ending in "/app" drops it, and a route
                // starting with "/" replaces the whole path.
                FeatureUrl = Uri.IsWellFormedUriString(route, UriKind.Absolute) || string.IsNullOrEmpty(clientUrl)
                    ? route : new Uri(new Uri(clientUrl), route).ToString();
            }
        }
    }
}
