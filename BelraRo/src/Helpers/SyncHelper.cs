/*
 * Drives data synchronization and its automatic scheduling. StartAutoSyncIfRequired runs on a
 * background task and calls LoadSyncSettings to copy the stored interval into preferences.
 * BeginAutoSyncIfNeeded then compares the last sync time plus that interval with now, and either
 * starts a sync, warns about an incomplete earlier sync, or shows a confirmation popup whose
 * buttons start the sync or push the next check back. Sync runs go through SyncDataStart into
 * SyncData, which calls the resolved ISyncDataService, while UpdateSyncProgress receives progress
 * text, toggles the sync bar and records the completion time. The app-wide IApp flags
 * IsSyncInProgress, IsSubmissionInProgress and IsAutoSyncInitiated gate each step against
 * overlapping runs.
 */
using Autofac;
using BelraRo.Core;
using BelraRo.Core.Enums;
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces;
using BelraRo.Resources;
using BelraRo.Core.Interfaces.Helpers;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;
using BelraRo.Interfaces;
using BelraRo.Pages;
using BelraRo.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Forms;
using static Xamarin.Essentials.Permissions;
using BelraRo.Base;
using System.Net.Mail;
using Xamarin.Essentials;

namespace BelraRo.Helpers
{
    public class SyncHelper : ISyncHelper
    {
        private readonly ISyncSettingsRepository _syncSettingsRepository;
        private readonly ISyncDataInfoRepository _syncDataInfoRepository;
        private readonly ISettingService _settingService;
        private readonly INavigationService _navigationService;
        private readonly IDialogsService _dialogsService;
        private readonly IInsightsService _insightsService;
        INotificationManager notificationManager;
        /// <summary>
        /// MoveToAutoSyncProcess sets this to the popup it actually shows, and the button
        /// handlers dismiss whichever popup is current.
        /// </summary>
        private SfPopupLayout popupLayout = new SfPopupLayout();

        public SyncHelper(ISyncSettingsRepository syncSettingsRepository, ISettingService settingService,
            ISyncDataInfoRepository syncDataInfoRepository, INavigationService navigationService,
            IDialogsService dialogsService,
            IInsightsService insightsService)
        {
            _syncSettingsRepository = syncSettingsRepository;
            _settingService = settingService;
            _navigationService = navigationService;
            _dialogsService = dialogsService;
            _insightsService = insightsService;
            _syncDataInfoRepository = syncDataInfoRepository;
        }

        /// <summary>
        /// Progress arrives as text and is classified by substring: text containing "100" counts as
        /// finished, empty text as a possible offline stop, and anything else as running. For
        /// example "35%" shows the sync bar and invokes UpdateDashboard, while "100%" clears
        /// IsSyncInProgress and stamps the completion time.
        /// </summary>
        public async Task UpdateSyncProgress(string progress)
        {
            try
            {
                DebugLog.WriteLine(progress);
                // The raw text goes both to the ProgressUpdated handler and to IApp.SyncProgress,
                // which SyncData later reads to decide whether to show the completion alert.
                App.CurrentApp.ProgressUpdated?.Invoke(progress, null);
                (Application.Current as IApp).SyncProgress = progress;

                if (progress.Contains("100"))
                {
                    (Application.Current as IApp).IsSyncInProgress = false;
                    SyncSettings syncData = await _syncSettingsRepository.FirstOrDefaultAsync();

                    if (syncData != null)
                    {
                        // Times are stored as current-culture text and read back by
                        // Convert.ToDateTime in BeginAutoSyncIfNeeded, so both sides depend on the
                        // same date format.
                        syncData.LastSyncedTime = DateTime.Now.ToString();
                        syncData.SyncDisplayTime = DateTime.Now.ToString();
                        // The row is only persisted while the device has internet access; offline,
                        // the next auto-sync check still sees the previous LastSyncedTime.
                        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                        {
                            await _syncSettingsRepository.UpdateAsync(syncData);
                        }
                    }
                    else
                    {
                        // No settings row exists yet, so one is created with the interval from
                        // preferences, defaulting to "60" minutes when the preference was never
                        // set.
                        string settingValue = Preferences.Get(AppPreferences.AutoSyncSetting.ToString(), 60.ToString());
                        var requestModel = new SyncSettings
                        {
                            LastSyncedTime = DateTime.Now.ToString(),
                            SyncDisplayTime = DateTime.Now.ToString(),
                            AutoSyncInterval = settingValue
                        };
                        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                        {
                            await _syncSettingsRepository.InsertAsync(requestModel);
                        }
                    }
                }
                else if (string.IsNullOrEmpty(progress))
                {
                    // Empty progress only hides the sync bar when the device is offline; online,
                    // the flag and bar are left as they are.
                    if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                    {
                        (Application.Current as IApp).IsSyncInProgress = false;
                        MessagingCenter.Send(this, "HideSyncBar", "HideSyncBar");

                    }
                }
                else
                {
                    (Application.Current as IApp).IsSyncInProgress = true;
                    // MessagingCenter messages are sent with this SyncHelper as sender, so
                    // subscribers must register for that sender type to receive them.
                    MessagingCenter.Send(this, "ShowSyncBar", "ShowSyncBar");
                    if (progress.Contains("35"))
                    {
                        (Application.Current as IApp).UpdateDashboard.Invoke(null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged and never reach the caller.
                DebugLog.WriteLine(ex.Message); DebugLog.WriteLine(ex.InnerException?.Message);
            }
        }

        /// <summary>
        /// Runs the inventory part of the sync, queues clearing of IsSyncInProgress and hiding of
        /// the sync bar on the main thread, then invokes the callback. If the inventory sync
        /// throws, the error is logged and neither the flag reset nor the callback happens.
        /// </summary>
        public async Task SyncInvenotryData(Action callback = null, bool onlyInventoryDataSync=false)
        {
            try
            {
                await (Application.Current as IApp).Container.Resolve<ISyncDataService>().SyncInventoryData(null, true);
                Device.BeginInvokeOnMainThread(() =>
                {
                    (Application.Current as IApp).IsSyncInProgress = false;
                    MessagingCenter.Send(this, "HideSyncBar", "HideSyncBar");
                });
                callback?.Invoke();
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Full sync: tells the incomplete-items view to refresh, runs ISyncDataService.Sync, then
        /// reloads the current user and the dashboard and drawer. The callback runs right after
        /// Sync returns, before the user lookup.
        /// </summary>
        public async Task SyncData(Action callback = null)
        {
            try
            {
                MessagingCenter.Send((object)this, "UpdateIncompleteView");
                
                await (Application.Current as IApp).Container.Resolve<ISyncDataService>().Sync();
                callback?.Invoke();

                string userName = _settingService.GetPreferences(AppPreferences.Username);
                if (!string.IsNullOrEmpty(userName))
                {
                    // The username match ignores case, so a preference of "admin" finds a stored
                    // "Admin"; CurrentUser is replaced only when a match exists.
                    SystemUser systemUser = await (Application.Current as IApp).Container.Resolve<ISystemUserRepository>().FirstOrDefaultAsync(e => e.UserName.ToLower() == userName.ToLower());
                    if (systemUser != null)
                    {
                        DebugLog.WriteLine("Current User : " + systemUser.UserId);
                        (Application.Current as IApp).CurrentUser = systemUser;
                    }
                }
                // The completion alert depends on UpdateSyncProgress having received text
                // containing "100" during Sync, and is not shown while the biometric
                // authentication page is current.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet
                    && (Application.Current as IApp).SyncProgress.Contains("100"))
                {
                    if (!(_navigationService.CurrentPage is BiometricAuthenticationPage))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Application.Current.MainPage.DisplayAlert("", AppResources.SyncCompleteTitle, AppResources.OK);
                        });
                    }                   
                }
                // Dashboard tiles and drawer menu are reloaded after every sync that returns
                // without throwing, whether or not the alert appeared.
                MessagingCenter.Send((object)this, "ForceLoadDashboardTiles", false);
                MessagingCenter.Send((object)this, "ForceReloadDrawerMenu");
            }
            catch (UnauthorizedException)
            {
                (Application.Current as IApp).Container.Resolve<IAppDatabase>().RemoveSQLiteConnection();
                // An UnauthorizedException logs the user out: the database connection is dropped
                // first, then preferences are reset and IsLoggedIn cleared, which also stops
                // StartAutoSyncIfRequired from starting further syncs.
                AuthHelper.SaveAndResetPrefeences();
                Preferences.Set(AppPreferences.IsLoggedIn.ToString(), false);
                Device.BeginInvokeOnMainThread(async () =>
                {
                    _navigationService.SetMainViewModel<LoginViewModel>(null);
                    // The unauthorized alert appears two seconds after the login view model
                    // becomes the main view.
                    await Task.Delay(2000);
                    _dialogsService.Alert(AppResources.UnauthorizedErrorMessage, AppResources.Unauthorized, AppResources.OK);
                });
            }
            catch (Exception ex)
            {
                // Other failures are logged and reported to insights, and the exception is not
                // rethrown to the caller.
                DebugLog.WriteLine(ex.Message); _insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }

        /// <summary>
        /// The check runs on a thread-pool task and the method returns at once, so callers cannot
        /// await it and exceptions only reach the insights report. A null or empty baseTypeName
        /// skips the check entirely.
        /// </summary>
        public void StartAutoSyncIfRequired(string baseTypeName)
        {
            Task.Run(async () =>
            {
                try
                {
                    if (string.IsNullOrEmpty(baseTypeName))
                        return;


                    if (Preferences.Get(AppPreferences.IsLoggedIn.ToString(), false)
                        && !(Application.Current as IApp).IsSubmissionInProgress
                        && !(Application.Current as IApp).IsSyncInProgress)
                    {
                        bool allowSync = true;
                        // No auto-sync starts from a form-submission view model or while the
                        // signature, editor or photo gallery page is current.
                        if (baseTypeName.Equals(nameof(BaseFormsSubmissionViewModel)) || _navigationService.CurrentPage is SignaturePadPage ||
                            _navigationService.CurrentPage is EditorPage || _navigationService.CurrentPage is PhotoGalleryPage)
                        {
                            allowSync = false;
                        }
                        if (allowSync)
                        {
                            // Order matters: LoadSyncSettings copies the stored interval into
                            // preferences, which BeginAutoSyncIfNeeded then reads.
                            await LoadSyncSettings();
                            await BeginAutoSyncIfNeeded();
                        }
                    }
                }
                catch (Exception ex)
                {
                    _insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
                }
            });

        }

        private async Task SyncDataStart()
        {
            // After the short delay both flags are checked again, so a sync or submission that
            // started meanwhile prevents this one; IsSyncInProgress is set before SyncData so
            // later callers back off.
            await Task.Delay(200);
            if (!(Application.Current as IApp).IsSyncInProgress
                && !(Application.Current as IApp).IsSubmissionInProgress)
            {
                (Application.Current as IApp).IsSyncInProgress = true;
                await SyncData();
            }
        }

        private async Task LoadSyncSettings()
        {

            try
            {
                // Writes the preference back with its "60" default so it exists, then overwrites
                // it with the stored AutoSyncInterval when a settings row exists.
                string settingValue = Preferences.Get(AppPreferences.AutoSyncSetting.ToString(), 60.ToString());
                Preferences.Set(AppPreferences.AutoSyncSetting.ToString(), settingValue);
                var data = await _syncSettingsRepository.FirstOrDefaultAsync();
                if (data == null)
                    return;
                string syncOptionValue = data.AutoSyncInterval;
                Preferences.Set(AppPreferences.AutoSyncSetting.ToString(), syncOptionValue);
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message); _insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }

        private async Task BeginAutoSyncIfNeeded()
        {
            Dictionary<string, string> additionalErrorInfo = new Dictionary<string, string>();
            try
            {
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                    return;

                if ((Application.Current as IApp).IsSyncInProgress)
                    return;

                // The interval is in minutes; 0 turns auto-sync off, and non-numeric text throws
                // into the catch below.
                int autoSyncMinutes = Convert.ToInt32(_settingService.GetPreferences(AppPreferences.AutoSyncSetting));
                DebugLog.WriteLine("Auto Sync Minutes | " + autoSyncMinutes);

                if (autoSyncMinutes == 0)
                    return;

                SyncSettings syncData = await _syncSettingsRepository.FirstOrDefaultAsync();

                if (syncData == null)
                    return;

                if (string.IsNullOrEmpty(syncData.LastSyncedTime))
                {
                    DebugLog.WriteLine("Last Synced is NULL. It seems like user does not initiated sync process yet.");
                    return;
                }

                // Recorded before parsing so that a report for an unparsable time still carries
                // the raw text.
                additionalErrorInfo["LastSyncTime"] = syncData.LastSyncedTime;
                DateTime lastSyncedTime = Convert.ToDateTime(syncData.LastSyncedTime);

                // Example: last sync 10:00 with an interval of 60 gives 11:00, so a check at 11:05
                // starts the sync path and one at 10:55 does nothing.
                DateTime nextSyncTime = lastSyncedTime.AddMinutes(autoSyncMinutes);

                DebugLog.WriteLine("Last Synced Time  | " + lastSyncedTime);
                DebugLog.WriteLine("Next Sync Time    | " + nextSyncTime);

                if (_navigationService.CurrentPage is BiometricAuthenticationPage)
                    return;

                if (DateTime.Now > nextSyncTime)
                {
                    // With confirmation enabled, an earlier sync whose SyncDataInfo row is not
                    // marked complete is resumed after a plain alert, otherwise the user is asked
                    // through the popup; without confirmation the sync starts straight away.
                    if (syncData.AutosyncConfirmation)
                    {
                        SyncDataInfo data = await _syncDataInfoRepository.FirstOrDefaultAsync();
                        if (data != null && !data.SyncCompleted)
                        {
                            if (Device.RuntimePlatform == Device.Android)
                            {
                                // On Android the alert runs on the main thread after a short
                                // delay. IsAutoSyncInitiated is checked and set around the alert
                                // so an overlapping check does not show it twice, and is cleared
                                // again before the sync starts.
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    if ((Application.Current as IApp).IsAutoSyncInitiated)
                                        return;
                                    (Application.Current as IApp).IsAutoSyncInitiated = true;
                                    await Task.Delay(300);
                                    _dialogsService.Alert(AppResources.YourLastSyncWasIncompleteAlertMessage, AppResources.Alert, AppResources.OK);
                                    // IsAutoSyncRequested is set to "true" on every path here that
                                    // starts a sync, and to "false" by RemindMeLater_Clicked.
                                    _settingService?.SavePreferences(AppPreferences.IsAutoSyncRequested.ToString(), "true");
                                    (Application.Current as IApp).IsAutoSyncInitiated = false;
                                    await SyncDataStart();
                                });
                            }
                            else
                            {
                                if ((Application.Current as IApp).IsAutoSyncInitiated)
                                    return;
                                (Application.Current as IApp).IsAutoSyncInitiated = true;
                                _dialogsService.Alert(AppResources.YourLastSyncWasIncompleteAlertMessage, AppResources.Alert, AppResources.OK);
                                _settingService?.SavePreferences(AppPreferences.IsAutoSyncRequested.ToString(), "true");
                                (Application.Current as IApp).IsAutoSyncInitiated = false;
                                await SyncDataStart();
                            }
                        }
                        else
                        {
                            await MoveToAutoSyncProcess();
                        }
                    }
                    else
                    {
                        _settingService?.SavePreferences(AppPreferences.IsAutoSyncRequested.ToString(), "true");
                        await SyncDataStart();
                    }

                }

            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                Dictionary<string, string> additionalInfo = new Dictionary<string, string>();
                additionalInfo = DebugLog.ReturnData(ex.Message);
                // The report combines DebugLog data with the last sync time captured above, when
                // one was recorded.
                if (additionalErrorInfo.TryGetValue("LastSyncTime", out string lastSyncTime))
                    additionalInfo["LastSyncTime"] = lastSyncTime;
                _insightsService.ReportException(ex, additionalInfo);
            }
        }

        /// <summary>
        /// Builds the confirmation popup in a local instance and shows it on the main thread; the
        /// field is replaced only just before showing, so a call that returns at the guard leaves
        /// the field on the earlier popup.
        /// </summary>
        private async Task MoveToAutoSyncProcess()
        {
            var popupLayout = new SfPopupLayout();
            DataTemplate popupContentTemplate = new DataTemplate(() =>
            {
                Grid grid;
                grid = new Grid();
                grid.HorizontalOptions = LayoutOptions.FillAndExpand;
                grid.Padding = new Thickness(20);
                Label popupContent = new Label();
                popupContent.Text = AppResources.SyncAlert;
                popupContent.TextColor = Color.Black;
                popupContent.BackgroundColor = Color.Transparent;
                popupContent.HorizontalTextAlignment = TextAlignment.Start;
                popupContent.HorizontalOptions = LayoutOptions.FillAndExpand;
                popupContent.VerticalOptions = LayoutOptions.CenterAndExpand;
                grid.Children.Add(popupContent, 0, 0);
                return grid;
            });

            DataTemplate popupFooterTemplate = new DataTemplate(() =>
            {
                Grid grid;
                grid = new Grid();
                grid.HorizontalOptions = LayoutOptions.FillAndExpand;

                Button BtnRemainLater = new Button();
                BtnRemainLater.Text = AppResources.RemindLater;
                BtnRemainLater.FontAttributes = FontAttributes.Bold;
                BtnRemainLater.BackgroundColor = Color.White;
                BtnRemainLater.TextColor = Color.Gray;
                BtnRemainLater.FontSize = 16;
                BtnRemainLater.HorizontalOptions = LayoutOptions.FillAndExpand;
                BtnRemainLater.Clicked += RemindMeLater_Clicked;
                grid.Children.Add(BtnRemainLater, 1, 0);

                Button BtnSyncNow = new Button();
                BtnSyncNow.Text = AppResources.SyncNow;
                BtnSyncNow.FontAttributes = FontAttributes.Bold;
                BtnSyncNow.BackgroundColor = Color.FromHex("#73B650");
                BtnSyncNow.TextColor = Color.White;
                BtnSyncNow.FontSize = 16;
                BtnSyncNow.HorizontalOptions = LayoutOptions.FillAndExpand;
                BtnSyncNow.Clicked += SyncNow_Clicked;
                // Sync Now sits in column 0 and Remind Later in column 1, with no spacing between
                // them.
                grid.Children.Add(BtnSyncNow, 0, 0);
                grid.ColumnSpacing = 0;
                return grid;
            });

            popupLayout.PopupView.ContentTemplate = popupContentTemplate;
            popupLayout.PopupView.FooterTemplate = popupFooterTemplate;
            popupLayout.IsClippedToBounds = true;
            // Back button, close button and outside taps do not close the popup, so only the two
            // footer buttons dismiss it.
            popupLayout.ClosePopupOnBackButtonPressed = false;
            popupLayout.PopupView.ShowCloseButton = false;
            popupLayout.PopupView.HeaderTitle = AppResources.Alert;
            popupLayout.PopupView.AutoSizeMode = AutoSizeMode.Height;
            popupLayout.StaysOpen = true;

            // Android waits 600 ms before and 300 ms after switching to the main thread.
            if (Device.RuntimePlatform == Device.Android)
                await Task.Delay(600);
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The guard is checked on the main thread; the flag stays true while the popup is
                // open and, in this class, is cleared by a footer button, so no further alert or
                // popup from here appears until then.
                if ((Application.Current as IApp).IsAutoSyncInitiated)
                    return;

                if (Device.RuntimePlatform == Device.Android)
                {
                    (Application.Current as IApp).IsAutoSyncInitiated = true;
                    await Task.Delay(300);
                }

                this.popupLayout = popupLayout;
                popupLayout.Show();
                (Application.Current as IApp).IsAutoSyncInitiated = true;
            });

        }

        /// <summary>
        /// Async void event handler: exceptions are caught here because none can reach the caller.
        /// </summary>
        private async void SyncNow_Clicked(object sender, EventArgs e)
        {
            try
            {
                this.popupLayout.Dismiss();
                (Application.Current as IApp).IsAutoSyncInitiated = false;
                _settingService?.SavePreferences(AppPreferences.IsAutoSyncRequested.ToString(), "true");
                await SyncDataStart();
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        private async void RemindMeLater_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Remind Later stamps LastSyncedTime with now without syncing, pushing the next
                // prompt a full interval out; with 60 minutes, pressing it at 14:00 means no
                // prompt before 15:00. The new time is only saved while online.
                this.popupLayout.Dismiss();
                (Application.Current as IApp).IsAutoSyncInitiated = false;
                _settingService?.SavePreferences(AppPreferences.IsAutoSyncRequested.ToString(), "false");
                var data = await _syncSettingsRepository.FirstOrDefaultAsync();
                if (data != null)
                {
                    data.LastSyncedTime = DateTime.Now.ToString();
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        await _syncSettingsRepository.UpdateAsync(data);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Converts an AutoSyncInterval stored as an hour code to minutes, so "4" becomes "240" and
        /// "0" stays 0. Values matching no case, such as "60", leave settingValue at -1 and nothing
        /// is written, so repeated launches do not convert twice.
        /// </summary>
        public async Task StartSyncProcessOnAppLaunchIfRequired()
        {
            try
            {
                var data = await _syncSettingsRepository.FirstOrDefaultAsync();
                if (data != null)
                {
                    int settingValue = -1;
                    switch (data.AutoSyncInterval)
                    {
                        case "0": settingValue = 0; break;
                        case "1": settingValue = 60; break;
                        case "2": settingValue = 120; break;
                        case "4": settingValue = 240; break;
                        case "8": settingValue = 480; break;
                    }

                    if (settingValue != -1)
                    {
                        data.AutoSyncInterval = settingValue.ToString();
                        await _syncSettingsRepository.UpdateAsync(data);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message); _insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }
    }
}
