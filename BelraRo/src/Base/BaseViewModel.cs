/*
 * Serves as the shared base for view models. It holds change-notifying state for visibility, busy,
 * offline, title, icon and toolbar items, and adds helpers that block actions when there is no
 * connection or background work is running. The constructor receives the services and sets the
 * first offline state. OnAppearing subscribes to Xamarin.Essentials connectivity events and may
 * start auto sync, and OnDisappearing unsubscribes, so the two are meant to be called in pairs.
 * Other helpers store the dashboard tile order in preferences and compare the client's minimum
 * mobile version with the installed one to decide whether the app may be used.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Autofac;
using Xamarin.Essentials;
using Xamarin.Forms;
using BelraRo.Core;
using BelraRo.Core.Enums;
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces;
using BelraRo.Enum;
using BelraRo.Interfaces;
using BelraRo.ViewModels;
using Newtonsoft.Json;
using BelraRo.Core.Interfaces.Services;
using BelraRo.Core.Interfaces.Helpers;
using BelraRo.Resources;

namespace BelraRo.Base
{
    /// <summary>
    /// Subclasses get services through the protected constructor and override the virtual lifecycle
    /// hooks; property setters raise notifications only on a real change.
    /// </summary>
    public class BaseViewModel : AbstractNpcObject, IBaseViewModel
    {
        protected readonly IApp App;
        protected readonly IDialogsService Dialogs;
        public readonly INavigationService Navigation;
        protected readonly IInsightsService Insights;

        private bool _isVisible;
        private bool _isOffline;
        private bool _isBusy;
        private string _title;
        private string _icon;
        private ObservableCollection<ToolbarItem> _toolbarItems;

        public bool IsVisible
        {
            get => _isVisible;
            private set
            {
                // Returning early on an equal value keeps bindings from reacting to writes that
                // change nothing.
                if (_isVisible == value)
                {
                    return;
                }

                _isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        public bool IsOffline
        {
            get => _isOffline;
            set
            {
                if (_isOffline == value)
                {
                    return;
                }

                _isOffline = value;
                OnPropertyChanged(nameof(IsOffline));
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy == value)
                {
                    return;
                }

                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                // Ordinal comparison treats two nulls as equal, so assigning null twice raises
                // only one notification.
                if (string.Equals(_title, value, StringComparison.Ordinal))
                {
                    return;
                }

                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public string Icon
        {
            get => _icon;
            set
            {
                if (string.Equals(_icon, value, StringComparison.Ordinal))
                {
                    return;
                }

                _icon = value;
                OnPropertyChanged(nameof(Icon));
            }
        }

        public ObservableCollection<ToolbarItem> ToolbarItems
        {
            get => _toolbarItems;
            set
            {
                // Static Equals uses reference equality for collections, so assigning a different
                // collection with the same items still notifies.
                if (Equals(ToolbarItems, value))
                {
                    return;
                }

                _toolbarItems = value;
                OnPropertyChanged(nameof(ToolbarItems));
            }
        }

        /// <summary>
        /// Read through App on every access and never cached, so no change notification is raised
        /// when the login state changes.
        /// </summary>
        public bool IsUserLogged => App.IsUserLogged;

        public virtual Type PageType => null;

        public virtual Type DrawerMenuViewModelType => null;

        protected BaseViewModel(IApp app, IDialogsService dialogsService, INavigationService navigationService, IInsightsService insightsService)
        {
            App = app;
            Dialogs = dialogsService;
            Navigation = navigationService;
            Insights = insightsService;
            // The toolbar collection starts non-null, so bindings can add items without first
            // creating it.
            ToolbarItems = new ObservableCollection<ToolbarItem>();
            Title = string.Empty;

            // Calling the handler directly with null arguments sets IsOffline before any page
            // appears; the handler ignores both arguments.
            OnConnectivityChanged(null, null);
        }

        ~BaseViewModel()
        {
        }

        public virtual void Init(object args)
        {
        }

        /// <summary>
        /// When the name is null, including an explicit null argument, no notification is raised at
        /// all.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName == null)
            {
                return;
            }

            base.OnPropertyChanged(propertyName);

        }

        /// <summary>
        /// Because this is async void, any exception thrown after the await cannot be observed by
        /// the caller.
        /// </summary>
        public virtual async void OnAppearing()
        {
            IsVisible = true;
            // If OnAppearing is called twice without OnDisappearing, this handler is subscribed
            // twice.
            Connectivity.ConnectivityChanged += OnConnectivityChanged;
            UpdateOfflineState();
            // The sync check runs only after a 100 ms delay. The key passed is the base type's
            // name, so a class deriving directly from BaseViewModel passes "BaseViewModel".
            await Task.Delay(100);
            if (!App.IsSyncInProgress)
                App.Container.Resolve<ISyncHelper>().StartAutoSyncIfRequired(this.GetType()?.BaseType?.Name);
        }

        public virtual void OnDisappearing()
        {
            IsVisible = false;
            Connectivity.ConnectivityChanged -= OnConnectivityChanged;
        }

        public virtual void OnClosing()
        {
        }

        public virtual void OnNavigationServiceNotification(object sender, ViewModelNotificationType notificationType, object args)
        {
            // sender must be non-null because GetType is called on it.
            var parameters = new Dictionary<string, string>
            {
                { "Sender", sender.GetType().Name },
                { "Receiver", GetType().Name },
            };

        }

        public void ReportError(Exception ex, string message = null, bool show = true, [CallerMemberName] string caller = null)
        {
            // The trace combines the exception text, the concrete view model type and the stack
            // trace; only this trace is logged.
            var trace = $"Error in {ex}:\n{GetType().Name} \n{ex.StackTrace}";

            DebugLog.WriteLine(trace);

        }

        private void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            UpdateOfflineState();
        }

        private void UpdateOfflineState()
        {
            try
            {
                // The drawer menu and login screens always report online, whatever the network
                // state.
                if (this is DrawerMenuViewModel || this is LoginViewModel)
                {
                    IsOffline = false;
                }
                else
                {
                    // Any NetworkAccess other than full Internet, such as Local or
                    // ConstrainedInternet, counts as offline.
                    IsOffline = Connectivity.NetworkAccess != NetworkAccess.Internet;

                    if (Device.RuntimePlatform == Device.Android && IsOffline && App != null && !App.IsSyncInProgress)
                    {
                        App.IsSyncInProgress = false;
                    }
                }

                // Notifies again even when the setter above skipped a notification, so bound views
                // refresh on every connectivity event.
                OnPropertyChanged(nameof(IsOffline));
            }
            catch (Exception e)
            {
                // Failures are only logged, and IsOffline keeps whatever value it had reached.
                DebugLog.WriteLine(e.Message);
            }
        }

        public bool IsNetworkConnectionAvailable()
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                // The alert is queued on the main thread and not awaited, so false is returned
                // before the user dismisses it.
                Device.BeginInvokeOnMainThread(
                    async () =>
                        await Dialogs.AlertAsync("Sorry! we cannot connect to the server. Please check your internet connection and try again",
                                            BelraRo.Resources.AppResources.Alert, BelraRo.Resources.AppResources.OK));
                return false;
            }

            return true;
        }

        public async Task SaveSystemFeaturesInPreferences()
        {
            string responseString = string.Empty;
            bool isTileOrderSupportAvailable = false;
            ISettingService _settingService = App.Container.Resolve<ISettingService>();
            // When the version check fails, no request is made and the flag is stored as false.
            if (VersionHelper.CanSupportTileOredering())
            {
                try
                {
                    responseString = await App.Container.Resolve<IDashboardTileService>().GetDashboardTileResponse();
                    var _listDashboardTileObj = JsonConvert.DeserializeObject<List<Core.Models.DashboardTile>>(responseString);

                    if (_listDashboardTileObj != null)
                    {
                        // Three fixed tiles are dropped before saving. A tile whose Name is null
                        // throws here and ends in the catch with the support flag still false.
                        _listDashboardTileObj.RemoveAll(x => x.Name.Equals("MyInbox")
                              || x.Name.Equals("OpenIssues")
                              || x.Name.Equals("MyDocuments"));
                        // Tiles are sorted by ascending SortOrder; orders 3, 1, 2 are stored as 1,
                        // 2, 3.
                        _listDashboardTileObj = _listDashboardTileObj.ToList().OrderBy(x => x.SortOrder).ToList();
                        isTileOrderSupportAvailable = true;
                    }

                    if (_listDashboardTileObj != null && _listDashboardTileObj.Count >= 0)
                    {
                        var asString = JsonConvert.SerializeObject(_listDashboardTileObj);
                        DebugLog.WriteTitle("TILE ORDERING - SUPPORTED...");
                        DebugLog.WriteLine($"RESPONSE | TILE ORDER | {asString}");
                        // The filtered, sorted list is stored as JSON under the DashboardTiles
                        // key.
                        _settingService.SavePreferences(AppPreferences.DashboardTiles.ToString(), asString);
                    }
                }
                catch (Exception ex)
                {
                    DebugLog.WriteLine($"{ex.Message}");

                    // On failure, a response body that contains "message" (any case) is parsed as
                    // ErrorResponse only so the log can record that tile ordering is not
                    // supported.
                    if (!string.IsNullOrEmpty(responseString))
                    {
                        if (responseString.ToLower().Contains("message"))
                        {
                            try
                            {
                                Core.Models.ErrorResponse errorResponse = JsonConvert.DeserializeObject<Core.Models.ErrorResponse>(responseString);

                                if (errorResponse != null)
                                    DebugLog.WriteTitle("TILE ORDERING - NOT SUPPORTED...");
                            }
                            catch (Exception e)
                            {
                                DebugLog.WriteTitle($"UNABLE TO DESERIALIZE OBJECT | {e.Message}");
                            }
                        }
                    }
                }
                finally
                {
                    // The flag is always written, and it is true only when the tile list
                    // deserialized to a non-null value.
                    Preferences.Set(AppPreferences.SupportTileOrder.ToString(), isTileOrderSupportAvailable);
                }
            }
            else
            {
                Preferences.Set(AppPreferences.SupportTileOrder.ToString(), false);
            }
        }

        public bool HasAnyActiveBackgroundProcess()
        {
            // When both flags are set, the alert mentions sync only; true is returned right away
            // while the alert is still queued.
            if (App.IsSyncInProgress || App.IsSubmissionInProgress)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    string action = App.IsSyncInProgress ? "Sync is in progress." : "Form Submission is in progress.";
                    Dialogs.Alert(action + " Please try after sometime.",
                                  BelraRo.Resources.AppResources.Alert, BelraRo.Resources.AppResources.OK);
                });

                return true;
            }

            return false;
        }

        public bool CheckAppAccessibility(Core.Models.Client client)
        {
            // Logging is wrapped separately, so a failure while printing client details does not
            // stop the access check.
            try
            {
                DebugLog.WriteLine("------- CLIENT DETAILS -------");
                DebugLog.WriteLine(" NAME                   | " + client.Name);
                DebugLog.WriteLine(" URL                    | " + client.Url);
                DebugLog.WriteLine(" APP VERSION            | " + client.AppVersion.ToString());
                DebugLog.WriteLine(" MOBILE APP VERSION     | " + client.MobileAppVersion.ToString());
                DebugLog.WriteLine(" MINIMUM MOBILE VERSION | " + client.MinimumMobileVersion);
                DebugLog.WriteLine(" CURRENT MOBILE VERSION | " + AppInfo.VersionString);
                DebugLog.WriteLine(" EXPIRY DATE            | " + client.AppExpiryDate.ToString());
                DebugLog.WriteLine("-------------------------------");
            }
            catch (Exception e)
            {
                DebugLog.WriteLine(e.Message);
            }

            bool canAccessApp = true;
            Dictionary<string, string> _parameters = new Dictionary<string, string>();

            try
            {
                // A MobileAppVersion below 5 denies access without any version comparison.
                if (client.MobileAppVersion < 5)
                {
                    canAccessApp = false;
                }
                else
                {
                    //SEND IN EXCEPTION STATS
                    _parameters["CurrentMobileAppVersion"] = AppInfo.VersionString;
                    _parameters["MinimumMobileVersion"] = client.MinimumMobileVersion;

                    // System.Version needs two to four numeric parts, so a string such as "1" or
                    // an empty one throws and lands in the catch, leaving access allowed.
                    var currentMobileAppVersion = new Version(AppInfo.VersionString);
                    var minimumMobileAppVersion = new Version(client.MinimumMobileVersion);

                    // A positive result means the minimum is newer. Minimum "2.1.0" against
                    // current "2.0.5" denies access. Minimum "2.1" against current "2.1.0"
                    // compares an unset build (-1) with 0, so the minimum is lower and access is
                    // allowed.
                    var relation = minimumMobileAppVersion.CompareTo(currentMobileAppVersion);
                    DebugLog.WriteLine(relation.ToString());
                    if (relation > 0)
                    {
                        canAccessApp = false;
                    }
                }

            }
            catch (Exception e)
            {
                DebugLog.WriteLine(e.Message);

                // The exception is reported to Insights with both version strings and the
                // serialized client added to the log data.
                Dictionary<string, string> parameters = DebugLog.ReturnData(e.Message);
                parameters["CurrentMobileAppVersion"] = _parameters["CurrentMobileAppVersion"];
                parameters["MinimumMobileVersion"] = _parameters["MinimumMobileVersion"];
                parameters["Client"] = JsonConvert.SerializeObject(client);
                Insights.ReportException(e, parameters);

            }

            // True unless the MobileAppVersion check or the minimum-version comparison denied
            // access.
            return canAccessApp;
        }
    }
}
