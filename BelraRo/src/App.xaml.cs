/*
 * Acts as the application object. The constructor builds the Autofac container once and shows a
 * loading page. On start it applies the OS light or dark theme and picks the first screen (login,
 * biometric check or dashboard) from stored preferences. It also holds state shared across the app
 * through IApp, and each setter raises PropertyChanged only when the value actually changes. On
 * the first launch after a version change, it resets form-submission upload state, moves stored
 * image files and marks syncing submissions as failed. Lifecycle hooks record the sleep time,
 * re-apply the theme on resume and reload the current user.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using BelraRo.Core;
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Enum;
using BelraRo.Core.Enums;
using Acr.UserDialogs;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using BelraRo.Core.Models;
using BelraRo.Helpers;
using System.ComponentModel;
using BelraRo.Core.Interfaces.Helpers;
using BelraRo.Core.Interfaces;
using BelraRo.Interfaces;
using Syncfusion.Licensing;
using BelraRo.Core.Enum;
using BelraRo.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using Plugin.Fingerprint;
using BelraRo.Themes;
using BelraRo.ViewModels;
using System.Timers;

namespace BelraRo
{
    public partial class App : Application, IApp, INotifyPropertyChanged
    {
        /// <summary>
        /// Set only by SetTheme, to "dark" or "light", so it stays null until the theme has been
        /// applied once.
        /// </summary>
        public static string AppTheme;

        /// <summary>
        /// Stamped by OnSleep and read by DoOnResume to measure how long the app was in the
        /// background; it keeps its default DateTime value until the first sleep.
        /// </summary>
        public DateTime OnSleepDateTime;
        public static string ImageBadgeCount = "";
        /// <summary>
        /// Raised by UpgradeDatabaseOnAppUpdateWithLatestVersion on an upgrade launch and read by
        /// SetStartPage to decide whether syncing submissions must be moved to the failed state.
        /// </summary>
        public bool hasRequireToUpdateTheFormSubmissionStatus;
        //Show Groups
        public static bool IsNavigateFromJobs;
        public static bool IsGroupsVisible;

        /// <summary>
        /// Each settable property below follows the same pattern: the setter returns early when the
        /// new value equals the current one, so bindings are notified only on a real change.
        /// </summary>
        AppMode applicationMode;
        public AppMode ApplicationMode
        {
            get
            {
                return applicationMode;
            }
            set
            {
                if (applicationMode == value)
                {
                    return;
                }
                applicationMode = value;
                OnPropertyChanged(nameof(ApplicationMode));
            }
        }

        EventHandler progressUpdated;
        public EventHandler ProgressUpdated
        {
            get
            {
                return progressUpdated;
            }
            set
            {
                // object.Equals on delegates compares target and method list, so assigning an
                // equivalent handler raises no notification.
                if (object.Equals(progressUpdated, value))
                {
                    return;
                }
                progressUpdated = value;
                OnPropertyChanged(nameof(ProgressUpdated));
            }
        }


        Autofac.IContainer container;
        public Autofac.IContainer Container
        {
            get
            {
                return container;
            }
            // The setter is private, so only SetupDependencyInjection assigns the container; every
            // Resolve call in this class depends on that having run in the constructor.
            private set
            {
                if (object.Equals(container, value))
                {
                    return;
                }
                container = value;
                OnPropertyChanged(nameof(Container));
            }
        }

        /// <summary>
        /// Reads the stored preference on every access instead of caching it, so it reflects a
        /// login or logout made after startup; a missing key counts as false.
        /// </summary>
        public bool IsUserLogged => Preferences.Get(AppPreferences.IsLoggedIn.ToString(), false);

        string syncProgress;
        public string SyncProgress
        {
            get
            {
                return syncProgress;
            }
            set
            {
                // Ordinal comparison means values that differ only in case still count as a change
                // and raise a notification.
                if (string.Equals(syncProgress, value, StringComparison.Ordinal))
                {
                    return;
                }
                syncProgress = value;
                OnPropertyChanged(nameof(SyncProgress));
            }
        }

        bool isSyncInProgress = false;
        public bool IsSyncInProgress
        {
            get
            {
                return isSyncInProgress;
            }
            set
            {
                if (isSyncInProgress == value)
                {
                    return;
                }
                isSyncInProgress = value;
                OnPropertyChanged(nameof(IsSyncInProgress));
            }
        }

        bool isSubmissionInProgress = false;
        public bool IsSubmissionInProgress
        {
            get
            {
                return isSubmissionInProgress;
            }
            set
            {
                if (isSubmissionInProgress == value)
                {
                    return;
                }
                isSubmissionInProgress = value;
                OnPropertyChanged(nameof(IsSubmissionInProgress));
            }
        }

        bool isAutoSyncInitiated = false;
        public bool IsAutoSyncInitiated
        {
            get
            {
                return isAutoSyncInitiated;
            }
            set
            {
                if (isAutoSyncInitiated == value)
                {
                    return;
                }
                isAutoSyncInitiated = value;
                OnPropertyChanged(nameof(IsAutoSyncInitiated));
            }
        }

        SystemUser currentUser;
        public SystemUser CurrentUser
        {
            get
            {
                return currentUser;
            }
            set
            {
                if (object.Equals(currentUser, value))
                {
                    return;
                }
                currentUser = value;
                OnPropertyChanged(nameof(CurrentUser));
            }
        }

        string tableListDataType;
        public string TableListDataType
        {
            get
            {
                return tableListDataType;
            }
            set
            {
                if (string.Equals(tableListDataType, value, StringComparison.Ordinal))
                {
                    return;
                }
                tableListDataType = value;
                OnPropertyChanged(nameof(TableListDataType));
            }
        }

        string scannedBarcode;
        public string ScannedBarcode
        {
            get
            {
                return scannedBarcode;
            }
            set
            {
                if (string.Equals(scannedBarcode, value, StringComparison.Ordinal))
                {
                    return;
                }
                scannedBarcode = value;
                OnPropertyChanged(nameof(ScannedBarcode));
            }
        }

        int countSheetItemStage;
        public int CountSheetItemStage
        {
            get
            {
                return countSheetItemStage;
            }
            set
            {
                if (countSheetItemStage == value)
                {
                    return;
                }
                countSheetItemStage = value;
                OnPropertyChanged(nameof(CountSheetItemStage));
            }
        }

        InvMobile_LocationArea subsequentInvLocationArea;
        public InvMobile_LocationArea SubsequentInvLocationArea
        {
            get
            {
                return subsequentInvLocationArea;
            }
            set
            {
                if (object.Equals(subsequentInvLocationArea, value))
                {
                    return;
                }
                subsequentInvLocationArea = value;
                OnPropertyChanged(nameof(SubsequentInvLocationArea));
            }
        }

        List<InvMobile_Item> invMobileItemsAssociateWithBarcode;
        public List<InvMobile_Item> InvMobileItemsAssociateWithBarcode
        {
            get
            {
                return invMobileItemsAssociateWithBarcode;
            }
            set
            {
                // For a List, object.Equals is reference equality: assigning the same instance
                // raises nothing, while a new list with identical contents does raise a
                // notification.
                if (object.Equals(InvMobileItemsAssociateWithBarcode, value))
                {
                    return;
                }
                invMobileItemsAssociateWithBarcode = value;
                OnPropertyChanged(nameof(InvMobileItemsAssociateWithBarcode));
            }
        }

        InvMobile_Item selectedInvMobileItem;
        public InvMobile_Item SelectedInvMobileItem
        {
            get
            {
                return selectedInvMobileItem;
            }
            set
            {
                if (object.Equals(selectedInvMobileItem, value))
                {
                    return;
                }
                selectedInvMobileItem = value;
                OnPropertyChanged(nameof(SelectedInvMobileItem));
            }
        }

        /// <summary>
        /// Explicit IApp implementation that forwards to Application.MainPage, so code holding only
        /// an IApp can replace the root page.
        /// </summary>
        Page IApp.MainPage
        {
            get
            {
                return base.MainPage;
            }
            set
            {
                base.MainPage = value;
            }
        }

        /// <summary>
        /// Yields null when Application.Current is not an IApp, so callers that dereference it
        /// assume this class is the running application.
        /// </summary>
        public static IApp CurrentApp
        {
            get
            {
                return Current as IApp;
            }
        }

        EventHandler updateDashboard;
        public EventHandler UpdateDashboard
        {
            get
            {
                return updateDashboard;
            }
            set
            {
                if (object.Equals(updateDashboard, value))
                {
                    return;
                }
                updateDashboard = value;
                OnPropertyChanged(nameof(UpdateDashboard));
            }
        }

        List<FormSubmission> submittingFormIds;
        public List<FormSubmission> SubmittingFormIds
        {
            get
            {
                return submittingFormIds;
            }
            set
            {
                // Reference comparison as above; the constructor assigns an empty list, so the
                // property is non-null unless a caller sets it to null later.
                if (object.Equals(SubmittingFormIds, value))
                {
                    return;
                }
                submittingFormIds = value;
                OnPropertyChanged(nameof(SubmittingFormIds));
            }
        }

        public App()
        {
            DebugLog.WriteLine("");
            // Track must run before anything reads VersionTracking, because
            // PrintVersionTrackingInfo and the upgrade check both depend on the current launch
            // already being recorded.
            VersionTracking.Track();

            // Print version tracking info
            PrintVersionTrackingInfo();

            // Registers the component library license before InitializeComponent or any page can
            // create its controls.
            SyncfusionLicenseProvider.RegisterLicense("SYNCFUSION_LICENSE_KEY");
            // The container is built here, before OnStart, because SetTheme and SetStartPage both
            // resolve services from it.
            SetupDependencyInjection();
            DebugLog.WriteLine("DEVICE ID || " + Utils.SetOrGetDeviceId());

            InitializeComponent();
            // A placeholder root page that stays until SetStartPage, after its delay, hands
            // navigation to the chosen view model.
            MainPage = new LoadingPage();

            SubmittingFormIds = new List<FormSubmission>();
            // Directory
            var tempImageFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "temp");
            // Makes sure the "temp" folder under the documents directory exists; the image and
            // signature moves done on upgrade target a temp directory.
            if (!Directory.Exists(tempImageFilePath))
            {
                Directory.CreateDirectory(tempImageFilePath);
            }
        }

        protected override void OnStart()
        {
            DebugLog.WriteLine("");
            // Starts App Center analytics and crash reporting with per-platform keys for iOS and
            // Android before any other start-up work.
            Microsoft.AppCenter.AppCenter.Start("ios=APPCENTER_IOS_SECRET;android=APPCENTER_ANDROID_SECRET;",
            typeof(Analytics), typeof(Crashes));
            // Handle when your app starts
            SetTheme();
            // Passing true lets the start page be the biometric screen; the theme-change path in
            // SetTheme passes false.
            SetStartPage(true);
            base.OnStart();
            DebugLog.WriteLine("App Started");
        }

        protected override void OnSleep()
        {
            base.OnSleep();
            DebugLog.WriteLine("");
            // Uses local time; DoOnResume subtracts this stamp from DateTime.Now.
            this.OnSleepDateTime = DateTime.Now;
            DebugLog.WriteLine("On Sleep");
        }

        protected override void OnResume()
        {
            DebugLog.WriteLine("");
            base.OnResume();
            // On Android a resume clears the auto-sync flag, so the next auto-sync trigger is
            // allowed to start again.
            if (Device.RuntimePlatform == "Android")
            {
                if (this.IsAutoSyncInitiated)
                {
                    this.IsAutoSyncInitiated = false;
                }
            }
            DoOnResume();
            // Reloads CurrentUser after each resume; it runs fire-and-forget because the method is
            // async void.
            SetCurrentUser();
        }

        /// <summary>
        /// Runs the shared resume work without the Android auto-sync reset and without reloading
        /// CurrentUser.
        /// </summary>
        public void OnResumeIOS()
        {
            DoOnResume();
        }
        /// <summary>
        /// Looks up the logged-in user by comparing the stored username with each user record's
        /// UserName in lower case, so the match ignores case. CurrentUser is left unchanged when
        /// the user is not logged in, the stored name is empty or no record matches. Being async
        /// void, it returns to the caller at the first delay, and any exception is logged here
        /// rather than passed on.
        /// </summary>
        public async void SetCurrentUser()
        {
            try
            {
                DebugLog.WriteLine("");
                await Task.Delay(100);
                if (Preferences.Get(AppPreferences.IsLoggedIn.ToString(), false))
                {
                    await Task.Delay(100);
                    string userName = Container.Resolve<ISettingService>().GetPreferences(AppPreferences.Username);

                    if (!string.IsNullOrEmpty(userName))
                    {
                        var currentUser = await Container.Resolve<ISystemUserRepository>().FirstOrDefaultAsync(ut => ut.UserName.ToLower() == userName.ToLower());
                        if (currentUser != null)
                        {
                            DebugLog.WriteLine("Current User : " + currentUser.UserId);
                            CurrentUser = currentUser;
                        }
                    }
                }

            }
            catch (Exception e)
            {
                DebugLog.WriteLine(e.Message);
            }
        }
        public void DoOnResume()
        {
            if (((TimeSpan)(DateTime.Now - this.OnSleepDateTime)).Seconds > 30)
            {
                DebugLog.WriteLine("Background time expired");
            }
            DebugLog.WriteLine("On Resume");
            bool IsLoggedIn = Preferences.Get(AppPreferences.IsLoggedIn.ToString(), false);
            // Name of the root page's base type; it is null when the page's type has no base,
            // which the IsNullOrEmpty check below handles.
            string baseViewModel = Current.MainPage.GetType()?.BaseType?.Name;
            // On iOS, for a logged-in user whose root page does not derive from
            // BaseFormsSubmissionViewModel, the flyout menu's view model gets OnAppearing again so
            // it can refresh after the resume.
            if (IsLoggedIn && DeviceInfo.Platform == DevicePlatform.iOS
                && !string.IsNullOrEmpty(baseViewModel) && !baseViewModel.Equals(nameof(Base.BaseFormsSubmissionViewModel)))
            {
                if (Current.MainPage is FlyoutPage mainPage)
                {
                    ((mainPage as FlyoutPage)?.Flyout?.BindingContext as IBaseViewModel)?.OnAppearing();
                }
            }
            // Re-applied on every resume so the app follows any OS light or dark switch made while
            // it was in the background.
            SetTheme();
        }

        /// <summary>
        /// Swaps the whole resource dictionary for DarkTheme or LightTheme and then broadcasts
        /// "ChangeTheme" through MessagingCenter so subscribed pages can restyle. Only a Dark OS
        /// theme selects DarkTheme; Light and Unspecified both fall to LightTheme, because the
        /// check compares enum names as strings. Any exception, for example a failed Resolve, is
        /// logged and swallowed.
        /// </summary>
        public void SetTheme()
        {
            try
            {
                var theme = AppInfo.RequestedTheme; // Get the operating system theme
                if (theme.ToString() == ThemeType.Dark.ToString())
                {
                    Current.Resources = new DarkTheme();
                    AppTheme = "dark";
                }
                else
                {
                    Current.Resources = new LightTheme();
                    AppTheme = "light";
                }
                MessagingCenter.Send<App, string>(this, "ChangeTheme", "ChangeTheme");
                // CurrentPage may be null early on, in which case the Android dashboard rebuild
                // below is skipped.
                string currentView = Container.Resolve<INavigationService>().CurrentPage?.GetType()?.Name;
                if (DeviceInfo.Platform == DevicePlatform.Android && !string.IsNullOrEmpty(currentView))
                {
                    // On Android, if the dashboard is showing, SetStartPage(false) rebuilds the
                    // root so it picks up the new resources; false keeps the user out of the
                    // biometric page on this path.
                    if (currentView == ThemeType.DashboardPage.ToString())
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            SetStartPage(false);
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Builds the container at most once: an existing container returns early. The
        /// registrations come from ContainerHelper.RegisterClass, and the built container is also
        /// stored in AppContextHelper.AppContainer for code that has no access to this App.
        /// </summary>
        void SetupDependencyInjection()
        {
            if (Container != null)
            {
                return;
            }

            var builder = ContainerHelper.RegisterClass();
            try
            {
                AppContextHelper.AppContainer = Container = builder.Build();
            }
            catch (System.Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                // After a failed first Build the message is logged and the same builder is built
                // again; an exception from this second call is not caught here.
                AppContextHelper.AppContainer = Container = builder.Build();
            }
        }

        /// <summary>
        /// Waits 500 ms, then routes by the stored login flag. A logged-out user goes to the login
        /// view model. A logged-in user first has the client database opened, the upgrade handled,
        /// UserId and a default job sort saved and CurrentUser loaded. The user then goes to the
        /// biometric view model only when isFromStart is true and biometrics or a stored passcode
        /// apply; otherwise they go to the dashboard.
        /// </summary>
        public async void SetStartPage(bool isFromStart)
        {
            await Task.Delay(500);
            var navigationService = Container.Resolve<INavigationService>();
            bool IsLoggedIn = Preferences.Get(AppPreferences.IsLoggedIn.ToString(), false);
            if (IsLoggedIn)
            {
                ApplicationMode = AppMode.Normal;
                var appDatabase = Container.Resolve<IAppDatabase>();
                var settingService = Container.Resolve<ISettingService>();
                string clientName = settingService.GetPreferences(AppPreferences.ClientName);
                if (!string.IsNullOrEmpty(clientName))
                {
                    // The database name is the client name with spaces removed and in lower case,
                    // e.g. "North Site" becomes "northsite"; with no client name stored, no
                    // database is initialised here.
                    string SQLitePath = clientName.Replace(" ", "").ToLower();
                    DebugLog.WriteLine("Client name: " + SQLitePath);
                    var dbHelper = Container.Resolve<IDatabaseHelper>();
                    await appDatabase.InitializeSQLiteAsync(dbHelper.DBPath(SQLitePath));
                }
                await Task.Delay(100);
                UpgradeDatabaseOnAppUpdateWithLatestVersion(); // if there is anything need to be update on app update should be implemented here.
                // UpgradeDatabaseOnAppUpdateWithLatestVersion is not awaited, but it runs
                // synchronously up to its first await. On an upgrade launch the flag is therefore
                // already true when read here, and the status reset runs.
                if (this.hasRequireToUpdateTheFormSubmissionStatus)
                {
                    UpdateSyncingStausFailed();
                }
                var user = await Container.Resolve<ISystemUserService>().GetCurrentUser();
                if (user != null)
                {
                    settingService.SavePreferences(AppPreferences.UserId.ToString(), user.UserId);
                }

                // Stores CreatedOn as the default job sort only when no sort preference has been
                // saved yet, so a user's choice survives restarts.
                if (string.IsNullOrEmpty(settingService.GetPreferences(AppPreferences.JobSortFilter)))
                {
                    settingService.SavePreferences(AppPreferences.JobSortFilter.ToString(), SortBy.CreatedOn.ToString());
                }
                DebugLog.WriteLine("Client Name: " + settingService.GetPreferences(AppPreferences.ClientName));
                DebugLog.WriteLine("Client Url : " + settingService.GetPreferences(AppPreferences.ClientURL));
                DebugLog.WriteLine("Client AppVersion : " + settingService.GetPreferences(AppPreferences.ClientAppVersion));
                DebugLog.WriteLine("Client DB name : " + settingService.GetPreferences(AppPreferences.ClientDBName));
                // Fire-and-forget: the biometric checks below do not wait for CurrentUser to be
                // set.
                SetCurrentUser();


                bool FingerAuthEnable = false;

                bool isFingerPrintAvailable = await CrossFingerprint.Current.IsAvailableAsync(false);
                string fingerprintRecord = DependencyService.Get<IBiometricAuthenticateService>().fingerprintEnabled();

                string isEnableBiometricValue = settingService.GetPreferences(AppPreferences.IsFingetAuthEnable);

                bool isBiometricAllowed = false;
                if (!string.IsNullOrEmpty(isEnableBiometricValue))
                {
                    // Convert.ToBoolean accepts "True" or "False" in any case and throws
                    // FormatException for other text, so this preference must be saved in that
                    // form.
                    isBiometricAllowed = Convert.ToBoolean(isEnableBiometricValue);
                }
                // On Android, biometrics need three things: the service must report "false", a
                // sensor must be available and the user must have allowed it. On other platforms
                // the authentication type must be "FaceId" and the user must have allowed it.
                if (Device.RuntimePlatform == "Android")
                {
                    if (fingerprintRecord == "false" && isFingerPrintAvailable && isBiometricAllowed)
                    {
                        FingerAuthEnable = true;
                    }
                }
                else
                {
                    if (DependencyService.Get<IBiometricAuthenticateService>().GetAuthenticationType() == "FaceId" && isBiometricAllowed)
                    {
                        FingerAuthEnable = true;
                    }
                }
                // Check whether the execption failed
                if (fingerprintRecord == "true" || fingerprintRecord == "Biometry is locked out.")
                {
                    FingerAuthEnable = isBiometricAllowed;
                }
                var lockCount = settingService.GetPreferences(AppPreferences.PinAuthKey);
                // Any stored passcode sends the user to the biometric page on launch.
                var isLockFlagValid = (!string.IsNullOrEmpty(lockCount));
                // Example: with biometrics off but a passcode stored, a cold start (isFromStart
                // true) opens the biometric page, while a theme-triggered rebuild (false) opens
                // the dashboard.
                if ((FingerAuthEnable || isLockFlagValid) && isFromStart)
                {
                    navigationService?.SetMainViewModel<BiometricAuthenticationViewModel>();
                }
                else
                {
                    navigationService?.SetMainViewModel<DashboardViewModel>();
                }
            }
            else
            {
                navigationService?.SetMainViewModel<LoginViewModel>();
            }
        }
        /// <summary>
        /// Rewrites every stored answer image path by taking its file name and resolving it to a
        /// full path through IImageContainer.GetImagePath, then saves all records in one
        /// UpdateAllAsync call. Any exception is logged, and then no records are written.
        /// </summary>
        async Task UpdareImagePathRecords()
        {
            try
            {
                var imageRepo = ((Current as IApp)).Container.Resolve<IFormAnswerImageRepository>();
                var items = await imageRepo.AllAsync();
                var itemsForUpdate = new List<FormAnswerImage>();

                foreach (var item in items)
                {
                    var path = item.Path;
                    var getOriginalFileName = ((Current as IApp)).Container.Resolve<IImageContainer>().GetFileName(path);
                    var fullName = ((Current as IApp)).Container.Resolve<IImageContainer>().GetImagePath(getOriginalFileName);
                    item.Path = fullName;
                    itemsForUpdate.Add(item);
                }
                if (itemsForUpdate.Count == items.Count)
                {
                    await imageRepo.UpdateAllAsync(itemsForUpdate);
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// UpgradeDatabase On App Update
        /// </summary>
        async void UpgradeDatabaseOnAppUpdateWithLatestVersion()
        {
            // Runs only on the first launch of a version that differs from a recorded previous
            // one, e.g. moving from 1.2 to 1.3; fresh installs have no previous version and are
            // skipped.
            if (!string.IsNullOrEmpty(VersionTracking.PreviousVersion)
                && !VersionTracking.PreviousVersion.Equals(VersionTracking.CurrentVersion)
                && VersionTracking.IsFirstLaunchForCurrentVersion)
            {
                this.hasRequireToUpdateTheFormSubmissionStatus = true;
                DebugLog.WriteLine("App updated...");
                // if there is anything need to be update on app update should be implemented here.
                try
                {
                    // Submissions with FormSubmissionId 0 get their image upload status reset one
                    // by one.
                    var formSubmissionList = await ((Current as IApp)).Container.Resolve<IFormSubmissionRepository>().FindAsync(dto => dto.FormSubmissionId == 0);
                    var formSubmissionService = ((Current as IApp)).Container.Resolve<IFormSubmissionService>();
                    foreach (var formSubmission in formSubmissionList)
                    {
                        var isUpdated = await formSubmissionService.ResetImageUploadStatus(formSubmission.Id);
                        if (isUpdated)
                        {
                            DebugLog.WriteLine("Reset Done");
                        }
                    }
                    var formAnswerImageRepository = Container.Resolve<IFormAnswerImageRepository>();
                    var imageItems = await formAnswerImageRepository.AllAsync();
                    // Image-upload answers are moved into the temp directory with a platform flag,
                    // and signatures are moved with the signature helper. Each record is then
                    // saved with its returned path, and records of other answer types are saved
                    // unchanged. An exception stops the remaining records and is only logged.
                    foreach (var imagePathItem in imageItems)
                    {
                        string path = "";
                        if (imagePathItem.FormAnswerType.Equals(FormAnswerValueType.ImageUpload.ToString()))
                        {
                            bool isAndroid = DeviceInfo.Platform == DevicePlatform.Android;
                            path = Container.Resolve<IImageContainer>().MoveImageToTempDirectory(imagePathItem.Path, isAndroid);
                            imagePathItem.Path = path;
                        }
                        else if (imagePathItem.FormAnswerType.Equals(AnswerType.Signature.ToString()))
                        {
                            path = Container.Resolve<IImageContainer>().MoveSignatureToTempDirectory(imagePathItem.Path);
                            imagePathItem.Path = path;
                        }
                        await formAnswerImageRepository.UpdateAsync(imagePathItem);
                    }
                }
                catch (Exception ex)
                {
                    DebugLog.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// Logs the VersionTracking state for the current launch, with the history lists serialised
        /// as JSON; any failure is logged and ignored.
        /// </summary>
        void PrintVersionTrackingInfo()
        {
            try
            {
                bool isFirstLaunchEver = VersionTracking.IsFirstLaunchEver;
                bool isFirstLaunchForCurrentVersion = VersionTracking.IsFirstLaunchForCurrentVersion;
                bool isFirstLaunchForCurrentBuild = VersionTracking.IsFirstLaunchForCurrentBuild;
                string currentVersion = VersionTracking.CurrentVersion;
                string currentBuild = VersionTracking.CurrentBuild;
                string previousVersion = VersionTracking.PreviousVersion;
                string previousBuild = VersionTracking.PreviousBuild;
                string firstInstalledVersion = VersionTracking.FirstInstalledVersion;
                string firstInstalledBuild = VersionTracking.FirstInstalledBuild;
                var versionHistory = VersionTracking.VersionHistory;
                var buildHistory = VersionTracking.BuildHistory;

                DebugLog.WriteLine("currentVersion | " + currentVersion);
                DebugLog.WriteLine("currentBuild | " + currentBuild);
                DebugLog.WriteLine("previousVersion | " + previousVersion);
                DebugLog.WriteLine("previousBuild | " + previousBuild);
                DebugLog.WriteLine("firstInstalledVersion | " + firstInstalledVersion);
                DebugLog.WriteLine("firstInstalledBuild | " + firstInstalledBuild);
                DebugLog.WriteLine("versionHistory | " + firstInstalledBuild);
                DebugLog.WriteLine("List of versions installed | " + JsonConvert.SerializeObject(versionHistory));
                DebugLog.WriteLine("List of builds installed | " + JsonConvert.SerializeObject(buildHistory));
                DebugLog.WriteLine("First time ever launched application | " + isFirstLaunchEver.ToString());
                DebugLog.WriteLine("First time launching current version | " + isFirstLaunchForCurrentVersion.ToString());
                DebugLog.WriteLine("First time launching current build | " + isFirstLaunchForCurrentBuild.ToString());
            }
            catch(Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Update Syncing Staus Failed
        /// </summary>
        public async void UpdateSyncingStausFailed()
        {
            try
            {
                DebugLog.WriteLine("");
                // Update syncing and uploading FormSubmission status 
                await Container.Resolve<IFormSubmissionService>().UpdateFormSubmissionStatus(FormSubmissionStatus.Syncing, FormSubmissionStatus.SyncFailed);
                ISettingService settingService = Container.Resolve<ISettingService>();
                if (settingService == null)
                {
                    return;
                }
                settingService.SavePreferences(AppPreferences.IsFormSubmissionActive.ToString(), "false");
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }
    }
}
