/*
 * Builds the inventory dashboard's tiles and keeps them in step with an inventory sync. Init
 * starts one automatic sync. OnAppearing hooks the shared progress event and the HideSyncBar
 * message, then rebuilds the tiles, and OnDisappearing unhooks both; the two must stay paired or
 * handlers pile up on each visit. LoadTiles reads the Settings rows to decide which tiles show and
 * counts active headers of each header type for the badges. The sync helper is handed a callback
 * that runs LoadTiles on the main thread, so the badges reflect freshly synced headers.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using BelraRo.Base;
using BelraRo.Core;
using BelraRo.Core.Interfaces.Helpers;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;
using BelraRo.Enum;
using BelraRo.Helpers;
using BelraRo.Interfaces;
using BelraRo.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BelraRo.ViewModels
{
    /// <summary>
    /// Inventory dashboard: a Count Sheet tile and a Pick Ticket tile, each shown when its Settings
    /// toggle (InvMobileAllowCounts, InvMobileAllowPickTickets) is "y" and badged with the number of
    /// active headers of its type. The inventory tables are synced when the dashboard opens.
    /// </summary>
    public class InvDashboardViewModel : BaseViewModel
    {
        private readonly ISettingsRepository _settingsRepository;
        private readonly IInvMobileHeaderRepository _invMobileHeaderRepository;
        private readonly IInvMobileHeaderTypeRepository _invMobileHeaderTypeRepository;
        private ObservableCollection<DashboardTile> _tabsCollection;
        private DashboardTile _selectedDashboardItem;
        private bool _isSyncVisible;
        private string _syncProgressState;

        public ObservableCollection<DashboardTile> TabsCollection
        {
            get => _tabsCollection;
            // LoadTiles assigns a fresh collection each time, so the view is refreshed through
            // this property change rather than through item edits.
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
                // Both tiles open the count sheet page, which tells them apart by the argument.
                // ApplicationMode is set before navigating so it is already Inventory when the
                // next page starts. Clearing the field and raising the change again lets the same
                // tile be tapped twice in a row.
                if (value != null)
                {
                    App.ApplicationMode = AppMode.Inventory;
                    Navigation.NavigateToAsync<InventoryCountSheetViewModel>(value.Name);
                    _selectedDashboardItem = null;
                    OnPropertyChanged(nameof(SelectedDashboardItem));
                }
            }
        }

        public bool IsSyncVisible
        {
            get => _isSyncVisible;
            set
            {
                if (_isSyncVisible == value)
                    return;
                _isSyncVisible = value;
                OnPropertyChanged(nameof(IsSyncVisible));
            }
        }

        public string SyncProgressState
        {
            get => _syncProgressState;
            set
            {
                if (string.Equals(_syncProgressState, value, StringComparison.Ordinal))
                    return;
                _syncProgressState = value;
                OnPropertyChanged(nameof(SyncProgressState));
            }
        }

        public ICommand SyncCommand { get; }

        public InvDashboardViewModel(IApp app, IDialogsService dialogsService, INavigationService navigationService, IInsightsService insightsService,
            ISettingsRepository settingsRepository, IInvMobileHeaderRepository invMobileHeaderRepository,
            IInvMobileHeaderTypeRepository invMobileHeaderTypeRepository) : base(app, dialogsService, navigationService, insightsService)
        {
            Title = AppResources.InventoryDashboard;
            _settingsRepository = settingsRepository;
            _invMobileHeaderRepository = invMobileHeaderRepository;
            _invMobileHeaderTypeRepository = invMobileHeaderTypeRepository;
            SyncCommand = new Command(async () => await SyncInventory(true));
        }

        public override async void Init(object args)
        {
            base.Init(args);
            await SyncInventory(false);
        }

        public override async void OnAppearing()
        {
            base.OnAppearing();
            App.ProgressUpdated += OnProgressUpdated;
            // Hides the progress bar whenever the sync helper sends HideSyncBar, whatever the last
            // progress text was.
            MessagingCenter.Subscribe<SyncHelper, string>(this, "HideSyncBar", (sender, arg) => IsSyncVisible = false);
            await LoadTiles();
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            App.ProgressUpdated -= OnProgressUpdated;
            MessagingCenter.Unsubscribe<SyncHelper, string>(this, "HideSyncBar");
        }

        /// <summary>
        /// The update is posted to the main thread because it changes bound properties. A text such
        /// as "45%" keeps the bar shown, while null, empty or any text containing "100" hides it.
        /// </summary>
        private void OnProgressUpdated(object sender, EventArgs e)
        {
            var progress = sender as string;
            Device.BeginInvokeOnMainThread(() =>
            {
                SyncProgressState = progress;
                IsSyncVisible = !string.IsNullOrEmpty(progress) && !progress.Contains("100");
            });
        }

        /// <summary>
        /// Alerts are shown only for a sync the user asked for; the automatic sync on opening is
        /// skipped quietly while offline or busy.
        /// </summary>
        private async Task SyncInventory(bool requested)
        {
            // A user request goes through the base checks. The automatic run reads the flags and
            // Connectivity directly, and returns if a sync or submission is running or network
            // access is anything but Internet.
            if (requested ? HasAnyActiveBackgroundProcess() || !IsNetworkConnectionAvailable()
                : App.IsSyncInProgress || App.IsSubmissionInProgress || Connectivity.NetworkAccess != NetworkAccess.Internet)
                return;

            // The flag is raised before the call, so another request arriving meanwhile is turned
            // away by the check above.
            App.IsSyncInProgress = true;
            // The callback reloads the tiles on the main thread, so the badges pick up headers
            // brought in by the sync.
            await App.Container.Resolve<ISyncHelper>().SyncInvenotryData(() => Device.BeginInvokeOnMainThread(async () => await LoadTiles()), true);
        }

        private async Task LoadTiles()
        {
            try
            {
                // All settings rows are read once and searched in memory for both keys.
                var settings = await _settingsRepository.AllAsync();
                // A key counts as allowed only when a row with exactly that key has the value "y"
                // in any case. A missing key or a null value hides the tile.
                bool IsAllowed(string key) => settings.Any(x => x.Key == key && x.Value?.ToLower() == "y");
                TabsCollection = new ObservableCollection<DashboardTile>
                {
                    await CreateTile("Count Sheet", AppResources.InventoryCount, IsAllowed("InvMobileAllowCounts")),
                    await CreateTile("Pick Ticket", AppResources.PickTitleTitle, IsAllowed("InvMobileAllowPickTickets"))
                };
            }
            catch (Exception ex)
            {
                // On any failure the previous TabsCollection stays bound and the error is only
                // logged.
                DebugLog.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// The tile Name is the header type name, which the count sheet list takes as its argument.
        /// </summary>
        private async Task<DashboardTile> CreateTile(string headerTypeName, string displayName, bool visible)
        {
            // No header type with this name gives a count of zero and no badge. Otherwise only
            // headers of that type with IsActive true are counted: three such headers give
            // BadgeCount 3 and a visible badge.
            var headerType = await _invMobileHeaderTypeRepository.FirstOrDefaultAsync(x => x.Name == headerTypeName);
            var count = headerType == null ? 0
                : (await _invMobileHeaderRepository.FindAllAsync(x => x.InvMobileHeaderTypeId == headerType.InvMobileHeaderTypeId && x.IsActive == true)).Count;
            return new DashboardTile
            {
                Name = headerTypeName,
                DisplayName = displayName,
                BadgeCount = count,
                BadgeVisibility = count > 0,
                TileVisibility = visible
            };
        }
    }
}
