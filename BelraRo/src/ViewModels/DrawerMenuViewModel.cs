/*
 * Builds and maintains the side drawer menu and sends the user to the screen they pick from it.
 * LoadDrawerMenus gathers fixed entries plus one entry per system feature into a working list,
 * then publishes that list as the bound DrawerMenuList. OnAppearing and three MessagingCenter
 * messages start these rebuilds, and two of the messages empty the lists first. Picking an item
 * through SelectedMenuItem runs that item's command, and every command resets the application mode
 * before navigating, while system features go through SystemFeatureSelectedMethod. The working
 * list keeps its entries between loads, and titles are matched to avoid adding duplicates.
 */
using BelraRo.Core;
using BelraRo.Core.Models;
using BelraRo.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace BelraRo.ViewModels
{
    public class DrawerMenuViewModel : Base.BaseViewModel
    {
        #region ---------------- Constructor & Fields declaration ----------------

        /// <summary>
        /// Features fetched by the latest LoadDrawerMenus call. SystemFeatureSelectedMethod looks
        /// up the picked feature here by name, ignoring case.
        /// </summary>
        private List<Core.Models.SystemFeature> systemFeatures;
        private readonly Core.Interfaces.ISettingService _settingService;
        private readonly Core.Interfaces.ISystemFeatureService _systemFeatureService;
        private readonly Interfaces.IInsightsService _insightsService;
        private readonly Core.Interfaces.Repository.ISystemUserRepository _systemUserRepository;
        private readonly Core.Interfaces.Repository.ISettingsRepository _settingsRepository;

        /// <summary>
        /// Every list is created before SubscribeMessagingCenterEvents is called, so a reload
        /// message that arrives straight away finds non-null lists to clear and fill. The commands
        /// are created here, before any menu load, so the menu items built later point at these
        /// same command instances.
        /// </summary>
        public DrawerMenuViewModel(BelraRo.IApp app, Interfaces.IDialogsService dialogsService, Interfaces.INavigationService navigationService,
            Core.Interfaces.ISettingService settingService, Interfaces.IInsightsService insightsService,
            Core.Interfaces.ISystemFeatureService systemFeatureService, Core.Interfaces.Repository.ISettingsRepository settingsRepository,
            Core.Interfaces.Repository.ISystemUserRepository systemUserRepository) : base(app, dialogsService, navigationService, insightsService)
        {
            Title = "☰";

            dashboardTilesCollection = new List<DashboardTile>();
            tempDrawerMenuList = new List<Models.MenuItemModel>();
            systemFeatures = new List<Core.Models.SystemFeature>();

            _settingService = settingService;
            _systemFeatureService = systemFeatureService;
            _systemUserRepository = systemUserRepository;
            _insightsService = insightsService;
            _settingsRepository = settingsRepository;

            SubscribeMessagingCenterEvents();

            SystemFeatureSelected = new Command<string>(SystemFeatureSelectedMethod);
            GoToMyForms = new Command<string>(GoToMyFormsMethod);
            GoToJobs = new Command(GoToJobsMethod);
            GoToUnfinished = new Command(GoToUnfinishedMethod);
            GoToSettings = new Command(GoToSettingsMethod);
            GoToSync = new Command(GoToSyncCommandMethod);
            GoToHome = new Command(GoToHomeCommandMethod);
        }
        #endregion
        #region -------------- Command Events --------------

        /// <summary>
        /// The navigation commands below all reset ApplicationMode to Normal before moving, so a
        /// screen opened from the drawer never starts in a different mode. Home pops the stack back
        /// to its root instead of pushing a page.
        /// </summary>
        private async void GoToHomeCommandMethod(object obj)
        {
            App.ApplicationMode = Enum.AppMode.Normal;
            await Navigation.PopToRootAsync();
        }

        private async void GoToSyncCommandMethod(object obj)
        {
            App.ApplicationMode = Enum.AppMode.Normal;
            await Navigation.NavigateToAsync<SyncViewModel>();
        }

        private async void GoToSettingsMethod(object obj)
        {
            App.ApplicationMode = Enum.AppMode.Normal;
            await Navigation.NavigateToAsync<SettingsViewModel>();
        }

        private async void GoToUnfinishedMethod(object obj)
        {
            App.ApplicationMode = Enum.AppMode.Normal;
            await Navigation.NavigateToAsync<UnfinishedFormsViewModel>();
        }

        private async void GoToJobsMethod(object obj)
        {
            App.ApplicationMode = Enum.AppMode.Normal;
            await Navigation.NavigateToAsync<JobsViewModel>();
        }

        /// <summary>
        /// The string argument is the menu item title passed in by SelectedMenuItem. This method
        /// does not use it.
        /// </summary>
        private async void GoToMyFormsMethod(string obj)
        {
            App.ApplicationMode = Enum.AppMode.Normal;
            await Navigation.NavigateToAsync<MyFormsViewModel>();
        }

        /// <summary>
        /// Receives the picked feature's title, which was upper-cased when the menu was built, so
        /// every comparison here lowers both sides. Non-inventory features always open
        /// SystemFeatureViewModel with the matching SystemFeature, or null when no name matches.
        /// </summary>
        private async void SystemFeatureSelectedMethod(string systemFeatureName)
        {
            DebugLog.WriteLine("System Feature : " + systemFeatureName);

            // If the settings repository returns null or no rows, none of the branches under this
            // check navigate, and the tap has no visible effect.
            if (systemFeatureName.ToLower().Equals("inventory"))
            {
                var settings = await _settingsRepository.AllAsync();
                if (settings != null && settings.Count > 0)
                {
                    //get the toggles value for inventory => InvMobileAllowCounts, InvMobileAllowPickTickets
                    var toggles = settings.Where(x => x.Key.Equals("InvMobileAllowCounts") || x.Key.Equals("InvMobileAllowPickTickets")).ToList();
                    // If neither toggle key is stored, inventory falls back to the generic feature
                    // screen, the same as any other feature.
                    if (toggles != null && toggles.Count > 0)
                    {
                        //if any value is true then redirect to inventory dashboard
                        if (toggles.Any(x => x.Value.ToLower().Equals("y")))
                        {
                            var systemFeature = systemFeatures.Find(x => x.Name.ToLower() == systemFeatureName.ToLower());
                            await Navigation.NavigateToAsync<InvDashboardViewModel>(systemFeature);
                        }
                        else
                        {
                            var systemFeature = systemFeatures.Find(x => x.Name.ToLower() == systemFeatureName.ToLower());
                            await Navigation.NavigateToAsync<SystemFeatureViewModel>(systemFeature);
                        }
                    }
                    else
                    {
                        var systemFeature = systemFeatures.Find(x => x.Name.ToLower() == systemFeatureName.ToLower());
                        await Navigation.NavigateToAsync<SystemFeatureViewModel>(systemFeature);
                    }
                }
            }
            else
            {
                var systemFeature = systemFeatures.Find(x => x.Name.ToLower() == systemFeatureName.ToLower());
                await Navigation.NavigateToAsync<SystemFeatureViewModel>(systemFeature);
            }
        }
        #endregion

        #region -------------- Command Properties --------------

        public ICommand SystemFeatureSelected { get; }
        public ICommand GoToHome { get; }
        public ICommand GoToMyForms { get; }
        public ICommand GoToJobs { get; }
        public ICommand GoToUnfinished { get; }
        public ICommand GoToSettings { get; }
        public ICommand GoToSync { get; }
        /// <summary>
        /// This is an expression-bodied property, so each read creates a new Command. The drawer is
        /// closed first, and then the company selection page is pushed.
        /// </summary>
        public ICommand GoToSelectCompany => new Command(async () =>
        {
            Navigation.CloseDrawerMenu();
            await Navigation.NavigateToAsync<SelectCompanyViewModel>();
        });

        #endregion

        #region -------------- Other Properties & Methods --------------
        
        /// <summary>
        /// The stored AnyLinkedServerSelected flag, which defaults to false, becomes forceLoad.
        /// When it is true, the optional entries follow the saved dashboard tiles. The working list
        /// is not cleared here, so only entries that are missing get appended.
        /// </summary>
        public override async void OnAppearing()
        {
            base.OnAppearing();
            var anyLinkedServerSelected = Xamarin.Essentials.Preferences.Get(Core.Enums.AppPreferences.AnyLinkedServerSelected.ToString(), false);
            await LoadDrawerMenus(anyLinkedServerSelected);
        }

        /// <summary>
        /// AppVersion is built as "Version : &lt;version&gt; (&lt;build&gt;)" from the platform's
        /// app info.
        /// </summary>
        public override void Init(object args)
        {
            base.Init(args);
            var versionString = Xamarin.Essentials.AppInfo.VersionString;
            var buildString = Xamarin.Essentials.AppInfo.BuildString;
            AppVersion = "Version : " + versionString + " (" + buildString + ")";
        }

        /// <summary>
        /// The three string properties below skip OnPropertyChanged when the new value is equal by
        /// ordinal comparison, so repeated loads do not refresh bindings that have not changed.
        /// </summary>
        string displayName;
        public string DisplayName
        {
            get => displayName;
            set
            {
                if (string.Equals(displayName, value, StringComparison.Ordinal))
                    return;

                displayName = value;
                OnPropertyChanged();
            }
        }

        string companyName;
        public string CompanyName
        {
            get => companyName;
            set
            {
                if (string.Equals(companyName, value, StringComparison.Ordinal))
                    return;

                companyName = value;
                OnPropertyChanged();
            }
        }

        string appVersion;
        public string AppVersion
        {
            get => appVersion;
            set
            {
                if (string.Equals(appVersion, value, StringComparison.Ordinal))
                    return;

                appVersion = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Assigning a new collection raises a change notification. Changes made to the items of
        /// the existing collection are reported by the ObservableCollection itself.
        /// </summary>
        public ObservableCollection<Models.MenuItemModel> DrawerMenuList
        {
            get { return drawerMenuList; }
            set
            {
                if (Equals(DrawerMenuList, value))
                    return;

                drawerMenuList = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// This acts as a trigger rather than lasting state. When a chosen item has a command, the
        /// command runs with the item's title as its argument, and the selection is then reset to
        /// null with a second notification. Resetting lets the list clear its highlight and lets
        /// the same row be tapped again.
        /// </summary>
        public Models.MenuItemModel SelectedMenuItem
        {
            get => _selectedMenuItem;
            set
            {
                if (Equals(_selectedMenuItem, value))
                    return;

                _selectedMenuItem = value;
                OnPropertyChanged();
                // The system features header is built with a null Command, so it fails this check,
                // stays selected and does nothing. Items with a command are the only ones reset to
                // null.
                if (value?.Command != null)
                {
                    if (value != null)
                    {
                        var menuItem = value;
                        // The titles are compared in upper case, matching the upper-cased titles
                        // that LoadDrawerMenus assigns.
                        if (menuItem.Title.ToUpper() != Resources.AppResources.SystemFeaturesMenuName.ToUpper())
                        {
                            Navigation.CloseDrawerMenu();
                            value.Command.Execute(menuItem.Title);
                        }
                    }
                    _selectedMenuItem = null;
                    OnPropertyChanged();
                }
            }
        }

        public void SubscribeMessagingCenterEvents()
        {
            // Clears both lists and rebuilds with forceLoad false, so My Forms, Jobs and
            // Unfinished are always added whatever the dashboard tiles say.
            MessagingCenter.Subscribe<object>(this, "ReloadDrawerMenu", async (obj) => {

                DebugLog.WriteTitle("ReloadDrawerMenu triggered.");
                if (DrawerMenuList != null) { DrawerMenuList.Clear(); }
                if (tempDrawerMenuList != null) { tempDrawerMenuList.Clear(); }

                await LoadDrawerMenus(false);
            });

            // Handles a single message: after the first rebuild this handler unsubscribes itself,
            // so later messages with this name are ignored by this instance.
            MessagingCenter.Subscribe<object>(this, "ForceReloadDrawerMenu", async (obj) => {

                DebugLog.WriteTitle("ForceReloadDrawerMenu triggered.");
                await ForeceReloadMenu();

                MessagingCenter.Unsubscribe<object>(this, "ForceReloadDrawerMenu");
            });

            // Does the same rebuild as the handler above but stays subscribed, so it runs every
            // time the message is sent.
            MessagingCenter.Subscribe<object>(this, "ForceReloadDrawerMenuForResetClient", async (obj) => {

                DebugLog.WriteTitle("ForceReloadDrawerMenuForResetClient triggered.");
                await ForeceReloadMenu();
            });
        }

        /// <summary>
        /// Each entry is added only when no title already in tempDrawerMenuList contains the
        /// entry's text, ignoring case. This lets repeated calls without clearing append only the
        /// missing entries. The whole body is inside a try block, so a failure is logged and
        /// reported, and the published menu keeps whatever it held before.
        /// </summary>
        async Task LoadDrawerMenus(bool forceLoad = false)
        {
            try
            {
                #region Common Home menu
                // Dashboard tiles are loaded again only on a forced load. An empty preference
                // leaves the previous collection, which starts as an empty list, and then none of
                // the optional entries are added.
                if (forceLoad)
                {
                    var dashboardTilesEncodedData = _settingService.GetPreferences(Core.Enums.AppPreferences.DashboardTiles);
                    if (!string.IsNullOrEmpty(dashboardTilesEncodedData))
                    {
                        dashboardTilesCollection = Newtonsoft.Json.JsonConvert.DeserializeObject<List<DashboardTile>>(dashboardTilesEncodedData);
                    }
                }

                CompanyName = _settingService.GetPreferences(Core.Enums.AppPreferences.ClientName);

                var username = _settingService.GetPreferences(Core.Enums.AppPreferences.Username);

                // The greeting prefers the stored user's full name and falls back to the raw
                // username. It uses the username when the user cannot be found or has no full
                // name.
                var user = await _systemUserRepository.FirstOrDefaultAsync(x => x.UserName.Equals(username));
                if (user != null && !string.IsNullOrEmpty(user.FullName))
                {
                    DisplayName = string.Format(Resources.AppResources.HelloUser, user.FullName);
                }
                else
                {
                    DisplayName = string.Format(Resources.AppResources.HelloUser, username);
                }

                var homeMenu = new Models.MenuItemModel
                {
                    Title = Resources.AppResources.Home.ToUpper(),
                    Icon = "\uF015",
                    Command = GoToHome,
                    IconMargin = new Thickness(-2, 0, 0, 0),
                    IsApps = false
                };

                var myFormsMenu = new Models.MenuItemModel
                {
                    Title = Resources.AppResources.MyForms.ToUpper(),
                    Icon = "\uF15C",
                    Command = GoToMyForms,
                    IsApps = false
                };

                var jobsMenu = new Models.MenuItemModel
                {
                    Title = Resources.AppResources.Jobs.ToUpper(),
                    Icon = "\uF0B1",
                    Command = GoToJobs,
                    IconMargin = new Thickness(-2, 0, 0, 0),
                    IsApps = false
                };

                var unfinishedMenu = new Models.MenuItemModel
                {
                    Title = Resources.AppResources.Unfinished.ToUpper(),
                    Icon = "\uF1C3",
                    Command = GoToUnfinished,
                    IsApps = false
                };

                // The match is on substrings, so any existing title that contains the localized
                // "Home" text counts as present, not only an exact match.
                if (tempDrawerMenuList.Where(x => x.Title.ToLower().Contains(Resources.AppResources.Home.ToLower())).FirstOrDefault() == null)
                {
                    tempDrawerMenuList.Add(homeMenu);
                }

                // On a forced load, each optional entry needs a tile with that exact name:
                // "MyForms", "MyJobs" or "UnfinishedForms". For example, tiles [MyJobs] add only
                // Jobs, after Home.
                if (forceLoad)
                {
                    if (dashboardTilesCollection.Exists(x => x.Name.Equals("MyForms")))
                    {
                        if (tempDrawerMenuList.Where(x => x.Title.ToLower().Contains(Resources.AppResources.MyForms.ToLower())).FirstOrDefault() == null)
                        {
                            tempDrawerMenuList.Add(myFormsMenu);
                        }
                    }

                    if (dashboardTilesCollection.Exists(x => x.Name.Equals("MyJobs")))
                    {
                        if (tempDrawerMenuList.Where(x => x.Title.ToLower().Contains(Resources.AppResources.Jobs.ToLower())).FirstOrDefault() == null)
                        {
                            tempDrawerMenuList.Add(jobsMenu);
                        }
                    }

                    if (dashboardTilesCollection.Exists(x => x.Name.Equals("UnfinishedForms")))
                    {
                        if (tempDrawerMenuList.Where(x => x.Title.ToLower().Contains(Resources.AppResources.Unfinished.ToLower())).FirstOrDefault() == null)
                        {
                            tempDrawerMenuList.Add(unfinishedMenu);
                        }
                    }
                }
                else
                {
                    if (tempDrawerMenuList.Where(x => x.Title.ToLower().Contains(Resources.AppResources.MyForms.ToLower())).FirstOrDefault() == null)
                    {
                        tempDrawerMenuList.Add(myFormsMenu);
                    }

                    if (tempDrawerMenuList.Where(x => x.Title.ToLower().Contains(Resources.AppResources.Jobs.ToLower())).FirstOrDefault() == null)
                    {
                        tempDrawerMenuList.Add(jobsMenu);
                    }
                    if (tempDrawerMenuList.Where(x => x.Title.ToLower().Contains(Resources.AppResources.Unfinished.ToLower())).FirstOrDefault() == null)
                    {
                        tempDrawerMenuList.Add(unfinishedMenu);
                    }
                }

                var syncMenu = new Models.MenuItemModel
                {
                    Title = Resources.AppResources.Sync.ToUpper(),
                    Icon = "\uF2F1",
                    Command = GoToSync,
                    IconMargin = new Thickness(-1, 0, 0, 0),
                    IsApps = false
                };

                var settingsMenu = new Models.MenuItemModel
                {
                    Title = Resources.AppResources.Settings.ToUpper(),
                    Icon = "\uF013",
                    Command = GoToSettings,
                    IconMargin = new Thickness(-2, 0, 0, 0),
                    IsApps = false
                };

                // Sync and Settings are added on every load, after the optional entries.
                if (tempDrawerMenuList.Where(x => x.Title.ToLower().Contains(Resources.AppResources.Sync.ToLower())).FirstOrDefault() == null)
                {
                    tempDrawerMenuList.Add(syncMenu);
                }
                if (tempDrawerMenuList.Where(x => x.Title.ToLower().Contains(Resources.AppResources.Settings.ToLower())).FirstOrDefault() == null)
                {
                    tempDrawerMenuList.Add(settingsMenu);
                }
                #endregion

                #region Resturbish System features
                //Clear record so, if one feature is already there (from the server list) then it will be removed, 
                //i.e. refreshing the list artificially
                if (systemFeatures != null)
                {
                    // The old features are cleared and then replaced by a new list built from the
                    // service result, so SystemFeatureSelectedMethod only finds features from the
                    // latest fetch.
                    systemFeatures.Clear();
                }

                var features = await _systemFeatureService.GetSystemFeatures();
                systemFeatures = new List<SystemFeature>(features);
                if (systemFeatures != null && systemFeatures.Any())
                {
                    // A header entry with no command and IsApps true opens the features group. It
                    // is added only when at least one feature exists.
                    if (tempDrawerMenuList.Where(x => x.Title.ToLower().Contains(Resources.AppResources.SystemFeaturesMenuName.ToLower())).FirstOrDefault() == null)
                    {
                        tempDrawerMenuList.Add(new Models.MenuItemModel
                        {
                            Title = Resources.AppResources.SystemFeaturesMenuName.ToUpper(),
                            Icon = "",
                            Command = null,
                            IsApps = true
                        });
                    }

                    foreach (var feature in systemFeatures)
                    {
                        var featureTitle = feature?.Name;

                        if (!string.IsNullOrEmpty(featureTitle))
                        {
                            // Features with a null or empty name are skipped. The same substring
                            // rule applies here, so a feature whose name appears inside an
                            // existing title is not added again.
                            if (tempDrawerMenuList.Where(x => x.Title.ToLower().Contains(featureTitle.ToLower())).FirstOrDefault() == null)
                            {
                                tempDrawerMenuList.Add(new Models.MenuItemModel
                                {
                                    Title = featureTitle.ToUpper(),
                                    Icon = GetFontAwesomeIcon(featureTitle),
                                    Command = SystemFeatureSelected,
                                    IsApps = true
                                });
                            }
                        }
                    }
                }

                //always clear the previos list before bind the new to make right collection reset changes event
                if (DrawerMenuList != null) { DrawerMenuList.Clear(); }

                // Publishes a copy of the working list, so later edits to tempDrawerMenuList do
                // not show until the next load assigns a new collection.
                DrawerMenuList = new ObservableCollection<Models.MenuItemModel>(tempDrawerMenuList);

                // On iOS tablets the entries are reordered so that all non-feature entries come
                // first, in their existing order, and the header and features follow. This keeps
                // the groups apart even when later loads appended fixed entries after the
                // features.
                if (Xamarin.Essentials.DeviceInfo.Idiom == Xamarin.Essentials.DeviceIdiom.Tablet && Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.iOS)
                {
                    var groupedMenuLista = DrawerMenuList.Where(x => x.IsApps == true).ToList();
                    var othersMenuLista = new ObservableCollection<Models.MenuItemModel>(DrawerMenuList.Where(x => x.IsApps == false).ToList());

                    foreach (var item in groupedMenuLista)
                    {
                        othersMenuLista.Add(item);
                    }

                    DrawerMenuList = new ObservableCollection<Models.MenuItemModel>(othersMenuLista);
                }

                #endregion
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                _insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }

        /// <summary>
        /// Picks an icon glyph by checking lowered substrings in a fixed order, and the first match
        /// wins. For example, "Inventory Counts" gets the inventory glyph, and "Document Credit
        /// Card" gets the document glyph because "document" is checked first. Any other name gets
        /// the default glyph.
        /// </summary>
        private string GetFontAwesomeIcon(string title)
        {
            var icon = "\uF009";

            title = title.ToLower();
            if (title.Contains("document"))
            {
                icon = "\uF02D";
            }
            else if (title.Contains("credit card"))
            {
                icon = "\uF09D";
            }
            else if (title.Contains("inventory"))
            {
                icon = "\uF07A";
            }
            else if (title.Contains("field purchasing"))
            {
                icon = "\uF0D6";
            }
            else if (title.Contains("time entry"))
            {
                icon = "\uF017";
            }
            else if (title.Contains("expense approval"))
            {
                icon = "\uF362";
            }
            else if (title.Contains("daily report"))
            {
                icon = "\uF024";
            }

            return icon;
        }

        /// <summary>
        /// Empties both lists so that every entry is rebuilt from scratch, then loads using the
        /// stored AnyLinkedServerSelected flag as forceLoad, the same way OnAppearing does.
        /// </summary>
        async Task ForeceReloadMenu()
        {
            if (DrawerMenuList != null) { DrawerMenuList.Clear(); }
            if (tempDrawerMenuList != null) { tempDrawerMenuList.Clear(); }

            var anyLinkedServerSelected = Xamarin.Essentials.Preferences.Get(Core.Enums.AppPreferences.AnyLinkedServerSelected.ToString(), false);
            await LoadDrawerMenus(anyLinkedServerSelected);
        }

        #endregion

        #region -------------- Private Properties & Members --------------

        /// <summary>
        /// This is the working list that LoadDrawerMenus fills. It keeps its entries between loads
        /// and is emptied only by the message handlers.
        /// </summary>
        List<Models.MenuItemModel> tempDrawerMenuList;
        List<Core.Models.DashboardTile> dashboardTilesCollection;
        private ObservableCollection<Models.MenuItemModel> drawerMenuList;

        /// <summary>
        /// Backing field for SelectedMenuItem. Writing to it directly skips the command run and the
        /// notification that the property setter performs.
        /// </summary>
        public Models.MenuItemModel _selectedMenuItem;

        #endregion

    }
}
