/*
 * Drives the settings screen: it builds a fixed list of setting rows, groups them by section for
 * the list view, and sends taps and the one switch row to navigation, logout or a client data
 * reset. Init must run first. Through InitSettings it reads the stored auto-sync confirmation
 * flag, so the switch row starts in its saved state, and then it groups the rows. Taps go through
 * SettingTappedCommand to ExecuteSetting, which matches the row by its title; the reset path runs
 * LoadClients and then ResetClientData. Switch changes are written back to the first sync-settings
 * record unless a sync is marked active.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using BelraRo.Core;
using BelraRo.Core.Enums;
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Helpers;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;
using BelraRo.Helpers;
using BelraRo.Models;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using IApp = BelraRo.IApp;
using IDialogsService = BelraRo.Interfaces.IDialogsService;
using IInsightsService = BelraRo.Interfaces.IInsightsService;
using INavigationService = BelraRo.Interfaces.INavigationService;

namespace BelraRo.ViewModels
{
    public class SettingsViewModel : Base.BaseViewModel
    {
        /// <summary>
        /// Backing store for SettingsGroup; Init fills it with one group per distinct Sections
        /// value.
        /// </summary>
        private ObservableCollection<Grouping<string, SettingsModel>> _S_Settings;

        public ObservableCollection<Grouping<string, SettingsModel>> SettingsGroup
        {
            get => _S_Settings;
            set
            {
                if (Equals(SettingsGroup, value)) return;
                _S_Settings = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Clients read from the stored user-history JSON by LoadClients; the collection is rebuilt
        /// each time a reset is requested.
        /// </summary>
        private ObservableCollection<UserHistory> userHistories;

        public ObservableCollection<UserHistory> UserHistories
        {
            get => userHistories;
            set
            {
                if (Equals(UserHistories, value)) return;
                userHistories = value;
                OnPropertyChanged();
            }
        }

        private readonly IDialogsService _dialogsService;
        private readonly INavigationService _navigationService;
        private readonly ISettingService _settingService;
        /// <summary>
        /// Resolved from the Xamarin.Forms DependencyService in the constructor, unlike the other
        /// services, which are passed in.
        /// </summary>
        private Interfaces.IBiometricAuthenticateService biometricAuthenticate;
        private readonly IAppDatabase _appDatabase;
        private readonly ISyncSettingsRepository _syncSettingsRepository;
        private readonly IClientHelper _clientHelper;

         private string EnteredKey;
        /// <summary>
        /// Copy of the stored AutosyncConfirmation flag. It stays false until InitSettings finds a
        /// sync-settings record, and it is used only to seed the switch row.
        /// </summary>
        private bool autoSyncConfirmationSelected;
        public SettingsViewModel(IApp app, IDialogsService dialogsService,
            INavigationService navigationService, ISettingService settingService,
            IInsightsService insightsService, IClientHelper clientHelper, IAppDatabase appDatabase,
            ISyncSettingsRepository syncSettingsRepository) : base(app, dialogsService, navigationService, insightsService)
        {
            Title = Resources.AppResources.Settings;
            _dialogsService = dialogsService;
            _navigationService = navigationService;
            _settingService = settingService;
            _appDatabase = appDatabase;
            _clientHelper = clientHelper;
            _syncSettingsRepository = syncSettingsRepository;
            biometricAuthenticate = Xamarin.Forms.DependencyService.Get<Interfaces.IBiometricAuthenticateService>();
            biometricAuthenticate.GetAuthenticationType();
            autoSyncConfirmationSelected = false;
        }

        private List<SettingsModel> _S_SettingsList;

        /// <summary>
        /// Holds the list behind Settings. The setter raises change notices for both names because
        /// Settings has no field of its own.
        /// </summary>
        public List<SettingsModel> _settings
        {
            get => _S_SettingsList;
            set
            {
                if (Equals(_settings, value)) return;
                _S_SettingsList = value;
                OnPropertyChanged(nameof(Settings));
                OnPropertyChanged(nameof(_settings));
            }
        }
        /// <summary>
        /// Reads and writes through _settings, so both properties always see the same list.
        /// </summary>
        public List<SettingsModel> Settings
        {
            get => _settings;
            set
            {
                if (Equals(Settings, value)) return;
                _settings = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A new command is made on each read. The tapped item is cast straight to SettingsModel,
        /// so a list bound to this command must hold only that type.
        /// </summary>
        public ICommand SettingTappedCommand => new Xamarin.Forms.Command<ItemTappedEventArgs>(async (e) =>
        {
            var model = (SettingsModel)e.Item;
            await ExecuteSetting(model);
        });

        /// <summary>
        /// Handed to the switch row in InitSettings, which receives the row itself as its
        /// parameter; any other parameter type is ignored.
        /// </summary>
        public ICommand SwitchValueChangedCommand => new Xamarin.Forms.Command(async (e) =>
        {
            if (e is SettingsModel model)
            {
                Core.DebugLog.WriteLine(" " + model.IsSwitchSelected.ToString(),file: "/Users/runner/work/1/s/BelraRo/BelraRo/ViewModels/SettingsViewModel.cs",member: "SwitchValueChangedCommand",line: 110);
                // While the sync-active preference reads exactly "true", the change is refused: an
                // alert is shown and the switch is flipped back.
                if (_settingService?.GetPreferences(AppPreferences.IsSyncActive) == "true")
                {
                    // IsBusy stops a second alert while the first is open. It is cleared only
                    // after the switch has been reverted, so if reverting raises this command
                    // again, that call returns here.
                    if (IsBusy)
                        return;

                    IsBusy = true;
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Dialogs.AlertAsync(
                            "Sync is already in progress. Please try after sometime.",
                            Resources.AppResources.Alert,
                            Resources.AppResources.OK);
                        model.IsSwitchSelected =
                            !model
                                .IsSwitchSelected; //RevertBack because sync is in progess.

                        IsBusy = false;
                    });
                    return;
                }
                // Only the first sync-settings record is updated; with no record the new switch
                // value is not stored anywhere.
                var _syncSettings = await _syncSettingsRepository.FirstOrDefaultAsync();
                if (_syncSettings != null)
                {
                    _syncSettings.AutosyncConfirmation = model.IsSwitchSelected;
                    await _syncSettingsRepository.UpdateAsync(_syncSettings);
                }
            }
        });


        /// <summary>
        /// Because this is async void, callers cannot await it, so SettingsGroup is set some time
        /// after Init returns.
        /// </summary>
        public override async void Init(object args)
        {
            base.Init(args);
            // Must finish before grouping, since the query below reads the _settings list that
            // InitSettings fills.
            await InitSettings();

            // GroupBy keeps the order in which each key first appears. With the rows below this
            // gives the ApplicationSettings section (four rows), then SecuritySettings (one row),
            // then a last group with an empty key that holds only Logout.
            var _settingsList =
                from SettingsModel in _settings
                group SettingsModel by SettingsModel.Sections into SettingsGroup
                select new Grouping<string, SettingsModel>(SettingsGroup.Key, SettingsGroup);

            SettingsGroup = new ObservableCollection<Grouping<string, SettingsModel>>(_settingsList);

            if (biometricAuthenticate != null)
            {
                biometricAuthenticate.fingerprintSupported();

            }
        }

        /// <summary>
        /// Reads the stored confirmation flag before building the rows, so the switch row's
        /// IsSwitchSelected starts at the saved value.
        /// </summary>
        private async Task InitSettings()
        {
            var _syncSettings = await _syncSettingsRepository.FirstOrDefaultAsync();
            if (_syncSettings != null)
            {
                autoSyncConfirmationSelected = _syncSettings.AutosyncConfirmation;
            }
            // Row order here sets the display order within each section. Each Title is also the
            // key ExecuteSetting matches on, so titles must stay distinct.
            Settings = new List<SettingsModel>
            {
                new SettingsModel
                {
                    Title = Resources.AppResources.SyncSettings,
                    Sections = Resources.AppResources.ApplicationSettings,
                    DisclosureVisibile = true
                },
                new SettingsModel
                {
                    Title = Resources.AppResources.ResetSyncedData,
                    Sections = Resources.AppResources.ApplicationSettings,
                    DisclosureVisibile = false
                },
                new SettingsModel
                {
                    Title = Resources.AppResources.AutosyncConfirmation,
                    Sections = Resources.AppResources.ApplicationSettings,
                    DisclosureVisibile = false,
                    IsSwitchControl = true,
                    IsSwitchSelected = autoSyncConfirmationSelected,
                    SwitchValueChanged = SwitchValueChangedCommand
                },
                new SettingsModel
                {
                    Title = Resources.AppResources.NotificationSettings,
                    Sections = Resources.AppResources.ApplicationSettings,
                    DisclosureVisibile = true
                },
                new SettingsModel
                {
                    Title = Resources.AppResources.BiometricAndPasscode,
                    Sections = Resources.AppResources.SecuritySettings,
                    DisclosureVisibile = false
                },
                new SettingsModel
                {
                    Title = Resources.AppResources.Logout,
                    Sections = string.Empty,
                    DisclosureVisibile = false
                }
            };
        }

        /// <summary>
        /// Picks the action by comparing the row title, in lower case, with each localized title. A
        /// title with no branch, such as the auto-sync confirmation switch row, does nothing when
        /// tapped.
        /// </summary>
        private async Task ExecuteSetting(SettingsModel settings)
        {
            var json = Preferences.Get(AppPreferences.UserHistory.ToString(), "");
            if (settings.Title.ToLower().Equals(Resources.AppResources.Logout.ToLower()))
            {
                // Logout is refused while HasAnyActiveBackgroundProcess reports work in progress.
                if (HasAnyActiveBackgroundProcess())
                    return;
                    
                var check = await _dialogsService.QuestionAsync(Resources.AppResources.LogoutMessage,
                    Resources.AppResources.AreYouSure, Resources.AppResources.Yes, Resources.AppResources.NotNow);
                if (check)
                {
                    // Closes the database connection first, then resets preferences and clears the
                    // logged-in flag; after that the login page replaces the main page on the UI
                    // thread.
                    _appDatabase.RemoveSQLiteConnection();
                    AuthHelper.SaveAndResetPrefeences();
                    Preferences.Set(AppPreferences.IsLoggedIn.ToString(), false);                    
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _navigationService.SetMainViewModel<LoginViewModel>();
                    });                                                  
                }
            }
            else if (settings.Title.ToLower().Equals(Resources.AppResources.SyncSettings.ToLower()))
            {
                // Seeds AutoSyncSetting with "60" the first time, so the sync settings page never
                // opens on an empty value.
                if (string.IsNullOrEmpty(_settingService.GetPreferences(AppPreferences.AutoSyncSetting)))
                {
                    _settingService.SavePreferences(AppPreferences.AutoSyncSetting.ToString(), 60.ToString());
                }
                await Navigation.NavigateToAsync<SyncSettingsViewModel>();
            }
            else if (settings.Title.ToLower().Equals(Resources.AppResources.ResetSyncedData.ToLower()))
            {
                // Reset uses the same background-process guard as logout. LoadClients runs
                // synchronously, and the confirmation it leads to is queued on the UI thread.
                if (HasAnyActiveBackgroundProcess())
                    return;
                 LoadClients();
            }
            else if(settings.Title.ToLower().Equals(Resources.AppResources.BiometricAndPasscode.ToLower()))
            {
                await Navigation.NavigateToAsync<SecuritySettingsViewModel>();
            }
            else if (settings.Title.ToLower().Equals(Resources.AppResources.NotificationSettings.ToLower()))
            {
                await Navigation.NavigateToAsync<NotificationSettingsViewModel>();
            }
        }

        /// <summary>
        /// Rebuilds UserHistories from the stored JSON and passes the entry for the current client
        /// to ResetClientData. On empty JSON the list stays empty and null is passed.
        /// </summary>
        private void LoadClients()
        {
            try
            {
                var clientName = _settingService.GetPreferences(AppPreferences.ClientName);
                var _objClients = new List<UserHistory>();
                var json = Preferences.Get(AppPreferences.UserHistory.ToString(), "");
                if (!string.IsNullOrEmpty(json))
                {
                    _objClients = JsonConvert.DeserializeObject<List<UserHistory>>(json);
                }

                UserHistories = new ObservableCollection<UserHistory>();
                foreach (UserHistory client in _objClients)
                {
                    UserHistories.Add(client);
                }
                // The match is an exact, case-sensitive Equals against the ClientName preference;
                // with no match, obj is null.
                var obj = UserHistories?.Where(x => x.ClientName.Equals(clientName))?.FirstOrDefault();
                ResetClientData(obj);
            }
            catch (Exception ex)
            {
                // Bad JSON or any other failure here is only logged, and the reset dialog is then
                // not shown.
                DebugLog.WriteLine(ex.Message, file: "/Users/runner/work/1/s/BelraRo/BelraRo/ViewModels/SettingsViewModel.cs", member: "LoadClients", line: 301);
            }
        }


        /// <summary>
        /// Asks for confirmation on the UI thread, resets the client through IClientHelper, tells
        /// other screens to refresh, pops this page and reports the result.
        /// </summary>
        public void ResetClientData(UserHistory model)
        {
            try
            {
                // The try covers only the queuing of this lambda; exceptions raised inside the
                // lambda do not reach the catch below.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var ans = await Dialogs.QuestionAsync("Are you sure you want to reset your data?",
                      Resources.AppResources.Alert, Resources.AppResources.Yes, Resources.AppResources.Cancel);
                    if (ans)
                    {
                        UserHistory historyObj = null;
                        // The callback captures the updated history entry so its name can appear
                        // in the final alert; if the callback is never called, the name part of
                        // the message is empty.
                        await _clientHelper.ResetClient(model, (obj) =>
                        {
                            historyObj = obj;
                        });
                        
                        // Sent with object as the sender type, so subscribers must register with
                        // object to receive these two messages.
                        MessagingCenter.Send<object>(this, "ReloadDrawerMenu");
                        //To update data in Tiles after successful sync
                        MessagingCenter.Send<object>(this, "UpdateTilesWithCount");
                        if (Navigation != null)
                        await Navigation.PopAsync();

                        // Short pause after popping, before the success alert is queued to the UI
                        // thread.
                        await Task.Delay(100);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Dialogs.Alert("Reset " +  historyObj?.ClientName + " data successfully. Now, you can resync the data again from dashboard.",
                         Resources.AppResources.Alert, Resources.AppResources.OK);
                        });
                    }
                });
            }
            catch (Exception)
            {

            }
        }


    }
}
