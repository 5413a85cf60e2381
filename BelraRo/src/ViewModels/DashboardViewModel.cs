/*
 * Builds the dashboard tiles with their badge counts and opens the screen behind a tapped tile.
 * The tiles are reloaded on every appearance and again whenever App.UpdateDashboard is called or
 * an UpdateTilesWithCount or ForceLoadDashboardTiles message arrives; ForceLoadDashboardTiles can
 * first rewrite the saved tile order. Each reload replaces TabsCollection with a new collection on
 * the main thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using BelraRo.Base;
using BelraRo.Core;
using BelraRo.Core.Enums;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Models;
using BelraRo.Interfaces;
using BelraRo.Resources;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BelraRo.ViewModels
{
    /// <summary>
    /// Main screen after login or unlock, shown inside the drawer menu. Its tiles come from the
    /// tile order saved at login (or a default set) and carry the count of what each opens.
    /// </summary>
    public class DashboardViewModel : BaseViewModel
    {
        private readonly ISettingService _settingService;
        private readonly IUserFormService _userFormService;
        private readonly IJobService _jobService;
        private readonly IFormSubmissionService _formSubmissionService;
        private ObservableCollection<DashboardTile> _tabsCollection;
        private DashboardTile _selectedDashboardItem;

        /// <summary>
        /// Pairs this screen with the drawer menu view model.
        /// </summary>
        public override Type DrawerMenuViewModelType => typeof(DrawerMenuViewModel);

        public ObservableCollection<DashboardTile> TabsCollection
        {
            get => _tabsCollection;
            set
            {
                if (Equals(_tabsCollection, value))
                    return;
                _tabsCollection = value;
                OnPropertyChanged(nameof(TabsCollection));
            }
        }

        public DashboardTile SelectedDashboardItem
        {
            get => _selectedDashboardItem;
            set
            {
                if (Equals(_selectedDashboardItem, value))
                    return;
                _selectedDashboardItem = value;
                OnPropertyChanged(nameof(SelectedDashboardItem));
                // Selecting a tile acts as a tap: the tile opens, then the selection is cleared so
                // the same tile can be tapped again.
                if (value != null)
                {
                    OpenTile(value.Name);
                    // The field is cleared without going through the setter and then notified, so
                    // the view drops its highlight.
                    _selectedDashboardItem = null;
                    OnPropertyChanged(nameof(SelectedDashboardItem));
                }
            }
        }

        public DashboardViewModel(IApp app, IDialogsService dialogsService, INavigationService navigationService, IInsightsService insightsService,
            ISettingService settingService, IUserFormService userFormService, IJobService jobService,
            IFormSubmissionService formSubmissionService) : base(app, dialogsService, navigationService, insightsService)
        {
            Title = AppResources.Home;
            _settingService = settingService;
            _userFormService = userFormService;
            _jobService = jobService;
            _formSubmissionService = formSubmissionService;
        }

        public override void Init(object args)
        {
            base.Init(args);
            // Reaching the dashboard completes a login or an unlock; the start page reads this flag.
            Preferences.Set(AppPreferences.IsLoggedIn.ToString(), true);
            // The assignment replaces any earlier handler on App, so only the latest dashboard
            // instance answers it.
            App.UpdateDashboard = async (sender, e) => await LoadTiles();
            // A message from any sender triggers a reload; the subscription is held for this
            // instance.
            MessagingCenter.Subscribe<object>(this, "UpdateTilesWithCount", async obj => await LoadTiles());
            MessagingCenter.Subscribe<object, bool>(this, "ForceLoadDashboardTiles", async (obj, reloadTileOrder) =>
            {
                // With true, SaveSystemFeaturesInPreferences runs first, so the reload reads the
                // rewritten tile order.
                if (reloadTileOrder)
                    await SaveSystemFeaturesInPreferences();
                await LoadTiles();
            });
        }

        public override async void OnAppearing()
        {
            base.OnAppearing();
            // Returning to the dashboard sets the app mode back to Normal before the counts are
            // reloaded.
            App.ApplicationMode = Enum.AppMode.Normal;
            await LoadTiles();
        }

        private async void OpenTile(string name)
        {
            // Opening a tile also resets the mode; an unknown name opens nothing.
            App.ApplicationMode = Enum.AppMode.Normal;
            switch (name)
            {
                case "MyForms": await Navigation.NavigateToAsync<MyFormsViewModel>(); break;
                case "MyJobs": await Navigation.NavigateToAsync<JobsViewModel>(); break;
                case "UnfinishedForms": await Navigation.NavigateToAsync<UnfinishedFormsViewModel>(); break;
                case "UnsyncedForms": await Navigation.NavigateToAsync<UnsyncedFormsViewModel>(); break;
            }
        }

        private async Task LoadTiles()
        {
            // Once no company is selected (its last one deleted, or logged out), its database is not touched.
            if (string.IsNullOrEmpty(_settingService.GetPreferences(AppPreferences.ClientDBName)))
            {
                return;
            }
            try
            {
                // A missing preference becomes an empty string, which deserializes to null; that,
                // or an empty list, falls back to the four default tiles.
                var tiles = JsonConvert.DeserializeObject<List<DashboardTile>>(_settingService.GetPreferences(AppPreferences.DashboardTiles) ?? string.Empty);
                if (tiles == null || tiles.Count == 0)
                {
                    tiles = new List<DashboardTile>
                    {
                        new DashboardTile { Name = "MyForms", DisplayName = AppResources.MyForms },
                        new DashboardTile { Name = "MyJobs", DisplayName = AppResources.Jobs },
                        new DashboardTile { Name = "UnfinishedForms", DisplayName = AppResources.UnfinishedForms },
                        new DashboardTile { Name = "UnsyncedForms", DisplayName = AppResources.UnsyncedForms }
                    };
                }
                // Counts are fetched one tile at a time; a tile with an unknown name keeps the
                // count it was saved with.
                foreach (var tile in tiles)
                {
                    switch (tile.Name)
                    {
                        case "MyForms": tile.BadgeCount = (await _userFormService.GetUserForms()).Count(); break;
                        case "MyJobs": tile.BadgeCount = (await _jobService.GetAllActiveJobWhichHasJobForms()).Count(); break;
                        case "UnfinishedForms": tile.BadgeCount = (await _formSubmissionService.GetUnfinishedForms()).Count(); break;
                        case "UnsyncedForms": tile.BadgeCount = await _formSubmissionService.GetCountOfUnsyncedForms(); break;
                    }
                    // A badge shows only for a positive count, and every tile is made visible
                    // whatever its saved state.
                    tile.BadgeVisibility = tile.BadgeCount > 0;
                    tile.TileVisibility = true;
                }
                // Set through the main thread because after the awaits the reload may be running
                // on another thread.
                Device.BeginInvokeOnMainThread(() => TabsCollection = new ObservableCollection<DashboardTile>(tiles));
            }
            catch (Exception ex)
            {
                // Any failure leaves the earlier tiles in place and is logged and reported through
                // Insights.
                DebugLog.WriteLine(ex.Message);
                Insights.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }
    }
}
