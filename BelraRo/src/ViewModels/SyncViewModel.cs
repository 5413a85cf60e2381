/*
 * Shows the last and next sync times and runs a full sync on request. OnAppearing hooks the shared
 * progress event and the HideSyncBar message, replays the current progress and loads the times;
 * OnDisappearing unhooks both. Times come from the single sync settings row. They are reloaded
 * after a requested sync returns and also whenever progress hides the bar, so a sync started
 * elsewhere updates them too.
 */
using System;
using System.Windows.Input;
using Autofac;
using BelraRo.Base;
using BelraRo.Core;
using BelraRo.Core.Interfaces.Helpers;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Helpers;
using BelraRo.Interfaces;
using Xamarin.Forms;

namespace BelraRo.ViewModels
{
    /// <summary>
    /// Manual full sync, with the last and next sync times and the progress bar.
    /// </summary>
    public class SyncViewModel : BaseViewModel
    {
        private readonly ISyncSettingsRepository _syncSettingsRepository;
        private string _lastSync;
        private string _nextSync;
        private bool _isSyncVisible;
        private string _syncProgressState;

        public string LastSync
        {
            get => _lastSync;
            set
            {
                if (string.Equals(_lastSync, value, StringComparison.Ordinal))
                    return;
                _lastSync = value;
                OnPropertyChanged(nameof(LastSync));
            }
        }

        public string NextSync
        {
            get => _nextSync;
            set
            {
                if (string.Equals(_nextSync, value, StringComparison.Ordinal))
                    return;
                _nextSync = value;
                OnPropertyChanged(nameof(NextSync));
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

        public SyncViewModel(IApp app, IDialogsService dialogsService, INavigationService navigationService, IInsightsService insightsService,
            ISyncSettingsRepository syncSettingsRepository) : base(app, dialogsService, navigationService, insightsService)
        {
            Title = Resources.AppResources.Sync;
            _syncSettingsRepository = syncSettingsRepository;
            SyncCommand = new Command(SyncCommandHandler);
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            App.ProgressUpdated += OnProgressUpdated;
            MessagingCenter.Subscribe<SyncHelper, string>(this, "HideSyncBar", (sender, arg) => IsSyncVisible = false);
            // Replays the current state at once: during a running sync the bar shows
            // App.SyncProgress, otherwise the empty text hides it.
            OnProgressUpdated(App.IsSyncInProgress ? App.SyncProgress : string.Empty, null);
            LoadSyncTimes();
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            App.ProgressUpdated -= OnProgressUpdated;
            MessagingCenter.Unsubscribe<SyncHelper, string>(this, "HideSyncBar");
        }

        /// <summary>
        /// The sync helper passes the progress text as the sender; text holding "100" ends the sync.
        /// </summary>
        private void OnProgressUpdated(object sender, EventArgs e)
        {
            // The update runs on the main thread because it changes bound properties. Once the bar
            // hides, the times are read again so the finished sync shows.
            var progress = sender as string;
            Device.BeginInvokeOnMainThread(() =>
            {
                SyncProgressState = progress;
                IsSyncVisible = !string.IsNullOrEmpty(progress) && !progress.Contains("100");
                if (!IsSyncVisible)
                    LoadSyncTimes();
            });
        }

        private async void SyncCommandHandler()
        {
            // The base checks turn the request away while background work runs or the network is
            // unavailable.
            if (HasAnyActiveBackgroundProcess() || !IsNetworkConnectionAvailable())
                return;

            // Raised before the sync starts, so other requests see it at once.
            App.IsSyncInProgress = true;
            await App.Container.Resolve<ISyncHelper>().SyncData();
            // Reloads the times after SyncData returns, in addition to the reload made when the
            // bar hides.
            LoadSyncTimes();
        }

        /// <summary>
        /// The next sync is the last sync plus the auto-sync interval in minutes; a zero interval
        /// means manual sync only.
        /// </summary>
        private async void LoadSyncTimes()
        {
            try
            {
                var settings = await _syncSettingsRepository.FirstOrDefaultAsync();
                // With no settings row or no recorded sync time, both texts keep their earlier
                // values.
                if (settings == null || string.IsNullOrEmpty(settings.LastSyncedTime))
                    return;
                LastSync = "Last Sync : " + settings.SyncDisplayTime;
                // An unparsable interval leaves minutes at 0, which clears NextSync. Otherwise
                // LastSyncedTime is parsed with the current culture and the interval is added: a
                // last sync at 10:00 with "120" gives 12:00.
                int.TryParse(settings.AutoSyncInterval, out var minutes);
                NextSync = minutes > 0 ? "Next Sync : " + Convert.ToDateTime(settings.LastSyncedTime).AddMinutes(minutes) : string.Empty;
            }
            catch (Exception ex)
            {
                // A LastSyncedTime that cannot be parsed as a date ends up here and is only
                // logged.
                DebugLog.WriteLine(ex.Message);
            }
        }
    }
}
