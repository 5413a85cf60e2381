/*
 * Offers one auto-sync option per SyncTime value and stores the tapped one. The tap command saves
 * the minutes as a preference and in the single sync settings row, inserting that row if none
 * exists. It then rebuilds the options through LoadOptions, which Init also calls.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using BelraRo.Base;
using BelraRo.Core;
using BelraRo.Core.Enums;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;
using BelraRo.Interfaces;
using BelraRo.Models;
using Xamarin.Forms;

namespace BelraRo.ViewModels
{
    /// <summary>
    /// Auto-sync interval choice. Each option's value is its SyncTime in minutes; the chosen value
    /// goes to the SyncInterval preference and the stored sync settings.
    /// </summary>
    public class SyncSettingsViewModel : BaseViewModel
    {
        private readonly ISettingService _settingService;
        private readonly ISyncSettingsRepository _syncSettingsRepository;
        private List<SyncSettingsModel> _syncSettings;

        public List<SyncSettingsModel> syncSettings
        {
            get => _syncSettings;
            set
            {
                if (Equals(_syncSettings, value))
                    return;
                _syncSettings = value;
                OnPropertyChanged(nameof(syncSettings));
            }
        }

        public ICommand SyncSettingTappedCommand { get; }

        public SyncSettingsViewModel(IApp app, IDialogsService dialogsService, INavigationService navigationService, IInsightsService insightsService,
            ISettingService settingService, ISyncSettingsRepository syncSettingsRepository) : base(app, dialogsService, navigationService, insightsService)
        {
            Title = Resources.AppResources.SyncSettings;
            _settingService = settingService;
            _syncSettingsRepository = syncSettingsRepository;
            SyncSettingTappedCommand = new Command<ItemTappedEventArgs>(async e =>
            {
                // Taps on anything other than a SyncSettingsModel are ignored.
                if (!(e?.Item is SyncSettingsModel model))
                    return;
                var minutes = model.SyncTimeValue.ToString();
                _settingService.SavePreferences(AppPreferences.AutoSyncSetting.ToString(), minutes);
                // Only the first settings row is read or written, so it acts as a single record.
                // AutoSyncInterval is stored as text, and the sync page parses it back with
                // int.TryParse to work out the next sync time.
                var settings = await _syncSettingsRepository.FirstOrDefaultAsync();
                if (settings == null)
                {
                    await _syncSettingsRepository.InsertAsync(new SyncSettings { AutoSyncInterval = minutes });
                }
                else
                {
                    settings.AutoSyncInterval = minutes;
                    await _syncSettingsRepository.UpdateAsync(settings);
                }
                DebugLog.WriteLine("Auto Sync Interval | " + minutes);
                LoadOptions();
            });
        }

        public override void Init(object args)
        {
            base.Init(args);
            LoadOptions();
        }

        /// <summary>
        /// A new list each time, so the check mark is evaluated again for every row.
        /// </summary>
        private void LoadOptions()
        {
            // One row per SyncTime value, in enum order. Manual is labelled "Manual", and any
            // other value counts hours: 1 becomes "Every 1 hour" with 60 minutes, and 2 becomes
            // "Every 2 hours" with 120.
            syncSettings = System.Enum.GetValues(typeof(SyncTime)).Cast<SyncTime>().Select(x => new SyncSettingsModel
            {
                SyncTime = x == SyncTime.Manual ? "Manual" : $"Every {(int)x} hour{((int)x > 1 ? "s" : "")}",
                SyncTimeValue = (int)x * 60
            }).ToList();
        }
    }
}
