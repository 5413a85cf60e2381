/*
 * Lists the client accounts saved in the UserHistory preference and lets the user make one
 * primary, reset its data or delete it. A tap goes to ShowOptions, which stops while background
 * work, sync or submission is running, then offers an action menu and records the choice in
 * actionType. OnOptionMenuActionHandler checks network and sync again and opens the authorization
 * popup, whose callback leads to one of the three action handlers. Each handler confirms with a
 * dialog on the main thread, calls the client helper, notifies other pages through MessagingCenter
 * and pops back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using BelraRo.Base;
using BelraRo.Core;
using BelraRo.Core.Enums;
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Helpers;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;
using BelraRo.Enum;
using BelraRo.Interfaces;
using BelraRo.Resources;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BelraRo.ViewModels
{
    public class SelectCompanyViewModel : BaseViewModel
    {
        private ObservableCollection<UserHistory> _userHistories;
        /// <summary>
        /// LoadClients and the delete callback replace this collection as a whole; the setter
        /// compares references, so each new collection raises the change.
        /// </summary>
        public ObservableCollection<UserHistory> UserHistories
        {
            get => _userHistories;
            set
            {
                if (Equals(UserHistories, value))
                    return;
                _userHistories = value;
                OnPropertyChanged(nameof(UserHistories));
            }
        }

        /// <summary>
        /// Holds the chosen menu action between ShowOptions and OnOptionMenuActionHandler. Both the
        /// switch there and the alert wording in IsSyncInProgress read it, so it has to be set
        /// before the handler runs.
        /// </summary>
        private ClientActionType _actionType = ClientActionType.None;
        private ClientActionType actionType
        {
            get => _actionType;
            set
            {
                if (_actionType == value)
                    return;
                _actionType = value;
                OnPropertyChanged(nameof(actionType));
            }
        }

        readonly ISettingService _settingService;
        readonly INavigationService _navigationService;
        readonly IBaseApi _baseApi;
        readonly IAppDatabase _appDatabase;
        readonly ILoginPupup _loginPupup;
        readonly IAuthorizationPopup _authorizationPopup;
        readonly IDatabaseHelper _databaseHelper;
        readonly IClientHelper _clientHelper;
        readonly ISyncSettingsRepository _syncSettingsRepository;
        /// <summary>
        /// Keeps its own reference to the navigation service so it can call SetMainViewModel after
        /// the last client is deleted, while page pops go through the base Navigation.
        /// </summary>
        public SelectCompanyViewModel(
            IApp app,
            IDialogsService dialogsService,
            INavigationService navigationService,
            IInsightsService insightsService,
            ILoginPupup loginPupup,
            IAuthorizationPopup authorizationPopup,
            IClientHelper clientHelper,
            IDatabaseHelper databaseHelper,
            ISettingService settingService,
            IAppDatabase appDatabase,
            IBaseApi baseApi,
            ISyncSettingsRepository syncSettingsRepository
        ) : base(app, dialogsService, navigationService, insightsService)
        {
            Title = AppResources.SelectCompany;
            _settingService = settingService;
            _navigationService = navigationService;
            _loginPupup = loginPupup;
            _authorizationPopup = authorizationPopup;
            _databaseHelper = databaseHelper;
            _clientHelper = clientHelper;
            _appDatabase = appDatabase;
            _syncSettingsRepository = syncSettingsRepository;
            _baseApi = baseApi;
        }

        /// <summary>
        /// A new command is built on each read, and tapped items that are not UserHistory are
        /// ignored.
        /// </summary>
        public ICommand ItemTappedCommand => new Xamarin.Forms.Command<ItemTappedEventArgs>(async args =>
        {
            UserHistory item = args.Item as UserHistory;
            if (item != null)
            {
                await ShowOptions(item);
            }
        });


        public override void Init(object args)
        {
            base.Init(args);
            // Rebuilds the list from preferences each time the page is initialised.
            LoadClients();
        }

        /// <summary>
        /// UserHistory holds the accounts as a JSON array. When it is missing or empty, the list
        /// shows no items.
        /// </summary>
        private void LoadClients()
        {
            // Starts empty so the loop below has nothing to add when the preference is blank.
            List<UserHistory> model = new List<UserHistory>();
            var data = Xamarin.Essentials.Preferences.Get(AppPreferences.UserHistory.ToString(), "");
            if (!string.IsNullOrEmpty(data))
                model = JsonConvert.DeserializeObject<List<UserHistory>>(data);

            // A fresh collection is assigned before it is filled, so the view gets one property
            // change and then one add notification per account.
            UserHistories = new ObservableCollection<UserHistory>();
            foreach (UserHistory userHistory in model)
            {
                UserHistories.Add(userHistory);
            }
        }

        public async Task ShowOptions(UserHistory userHistory)
        {
            if (HasAnyActiveBackgroundProcess())
                return;

            if (App.IsSyncInProgress || App.IsSubmissionInProgress)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var message = App.IsSyncInProgress
                        ? "Sync is in progress."
                        : "Form Submission is in progress.";
                    await Dialogs.AlertAsync(message + " Please try after sometime.", AppResources.Alert, AppResources.OK);
                });
                return;
            }

                // Example: with current client "Acme" and tapped "Beta Co", the menu offers "Make
                // Primary Client", "Reset Beta Co Data" and "Delete Beta Co". Tapping "Acme"
                // itself, or having no current client, leaves only the reset and delete options.
                var options = new List<string> { $"Reset {userHistory.ClientName} Data", $"Delete {userHistory.ClientName}" };
            var currentClientName = Xamarin.Essentials.Preferences.Get(AppPreferences.ClientName.ToString(), "");
            if (!string.IsNullOrEmpty(currentClientName) && !currentClientName.Equals(userHistory.ClientName))
            {
                options.Insert(0, "Make Primary Client");
            }

            var action = await Dialogs.ActionMenu("Select an option from below", AppResources.Cancel, null, options.ToArray());

            // The chosen text is matched by substring, with Make Primary Client tested first, and
            // each branch stores the action before calling the shared handler.
            if (action.Contains("Make Primary Client"))
            {
                actionType = ClientActionType.Primary;
                OnOptionMenuActionHandler(userHistory);
            }
            else if (action.Contains("Reset"))
            {
                actionType = ClientActionType.Reset;
                OnOptionMenuActionHandler(userHistory);
            }
            else if (action.Contains("Delete"))
            {
                actionType = ClientActionType.Delete;
                OnOptionMenuActionHandler(userHistory);
            }
        }
        /// <summary>
        /// The action handlers receive whatever UserHistory the popup passes to the action, which
        /// need not be the tapped object.
        /// </summary>
        public void ShowLoginPopup(UserHistory userHistory, Action<UserHistory> action)
        {
            _authorizationPopup.ShowPopup(userHistory, action);
        }
        /// <summary>
        /// Stops if either check fails, and IsSyncInProgress shows its own alert. Each case only
        /// opens the authorization popup; the matching action handler runs later from the popup's
        /// callback.
        /// </summary>
        private void OnOptionMenuActionHandler(UserHistory userHistory)
        {
            if (!IsNetworkConnectionAvailable()) return;
            if (IsSyncInProgress()) { return; }

            switch (actionType)
            {
                case ClientActionType.Primary:
                    ShowLoginPopup(userHistory, (UserHistory updatedUserHistoryObj) =>
                    {
                        MakePrimaryClientActionHandler(updatedUserHistoryObj);
                    });
                    break;
                case ClientActionType.Reset:
                    ShowLoginPopup(userHistory, (UserHistory updatedUserHistoryObj) =>
                    {
                        ResetClientDataActionHandler(updatedUserHistoryObj);
                    });
                    break;
                case ClientActionType.Delete:
                    ShowLoginPopup(userHistory, (UserHistory updatedUserHistoryObj) =>
                    {
                        DeleteClientActionHandler(updatedUserHistoryObj);
                    });
                    break;
            }
        }

        /// <summary>
        /// Returns true and queues an alert when sync is running or the stored submission count is
        /// above zero. The wording follows actionType, and the sync message wins when both hold.
        /// Example: a count of 2 during a reset shows the submission message ending in "reset the
        /// client data".
        /// </summary>
        public bool IsSyncInProgress()
        {
            var isSyncActive = App.IsSyncInProgress;
            // The SubmissionCount preference is parsed as an int, and any value above zero
            // blocks. A missing value converts to 0, but text that is not a number throws.
            var isSubmissionActive = Convert.ToInt32(_settingService.GetPreferences(AppPreferences.SubmissionCount));
            if (isSyncActive || isSubmissionActive > 0)
            {
                string optionString = "change the client";
                switch (actionType)
                {
                    case ClientActionType.Primary:
                        optionString = "change the client";
                        break;
                    case ClientActionType.Reset:
                        optionString = "reset the client data";
                        break;
                    case ClientActionType.Delete:
                        optionString = "delete the client data";
                        break;
                    default:
                        break;
                }
                Device.BeginInvokeOnMainThread(async () =>
                {
                    string message = isSyncActive? $"Sync is in progress. You cannot {optionString} right now. Please try after sometime": $"Submission is in progress. You cannot {optionString} right now. Please try after sometime";
                    await Dialogs.AlertAsync(message);
                });
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns without a prompt when the chosen account is already the current client.
        /// </summary>
        public void MakePrimaryClientActionHandler(UserHistory model)
        {
            var previousSelectedClientName = Xamarin.Essentials.Preferences.Get(AppPreferences.ClientName.ToString(), "");
            if (!string.IsNullOrEmpty(previousSelectedClientName) && previousSelectedClientName.Equals(model.ClientName))
            {
                return;

            }

            Device.BeginInvokeOnMainThread(async () =>
            {
                var message = $"Are you sure you want to change the client to {model.ClientName}?";
                
                if (await Dialogs.QuestionAsync(message, AppResources.Alert, AppResources.Yes, AppResources.Cancel))
                {
                    // The database file name is the client name with its spaces removed, in lower
                    // case, so "Beta Co" becomes "betaco"; the reset path uses ClientDBName
                    // instead.
                    var fileName = model.ClientName.Replace(" ", "").ToLower();
                    await _clientHelper.SelectClient(model, _databaseHelper.DBPath(fileName));
                    DebugLog.WriteTitle("FORCE RELOAD THE DASHBOARD TILES AND THEIR COUNT ==> USER CHANGED THEIR COMPANY");
                    // Pages subscribed to these messages refresh for the new client, and the
                    // drawer reload is sent only on tablets.
                    MessagingCenter.Send<object, bool>(this, "ForceLoadDashboardTiles", true);
                    if (Device.Idiom == TargetIdiom.Tablet)
                    {
                        MessagingCenter.Send<object>(this, "ForceReloadDrawerMenuForResetClient");
                    }

                    await _baseApi.GetCurrentVersion();
                    // A missing sync settings row starts a first sync, but only when online and
                    // with no sync or submission already running.
                    var syncSettingObject = await _syncSettingsRepository.FirstOrDefaultAsync();
                    if (syncSettingObject == null && Connectivity.NetworkAccess == NetworkAccess.Internet && !App.IsSyncInProgress && !App.IsSubmissionInProgress)
                    {
                        App.Container.Resolve<ISyncHelper>().SyncData();
                    }
                    if (Navigation != null)
                        await Navigation.PopAsync();
                }
            });
        }

        /// <summary>
        /// After confirmation, ResetClient performs the reset and calls back with a UserHistory.
        /// The callback then reselects the current client by finding its name in the stored list
        /// and opening its ClientDBName database, so the current ClientName has to be in that list,
        /// since Find returns null otherwise.
        /// </summary>
        public void ResetClientDataActionHandler(UserHistory model)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var message = $"Are you sure you want to reset the {model.ClientName} data?";
                if (await Dialogs.QuestionAsync(message, AppResources.Alert, AppResources.Yes, AppResources.Cancel))
                {
                    // The callback captures this for the success message; if the callback never
                    // runs, the message shows an empty client name.
                    UserHistory historyObj = null;

                    await _clientHelper.ResetClient(model, async (UserHistory obj) =>
                    {
                        historyObj = obj;
                        var data = Xamarin.Essentials.Preferences.Get(AppPreferences.UserHistory.ToString(), "");
                        var itemToRemove = JsonConvert.DeserializeObject<List<UserHistory>>(data);

                        var currentClientName = _settingService.GetPreferences(AppPreferences.ClientName);
                        var userHistoryObject = itemToRemove.Find(x => x.ClientName.Equals(currentClientName));
                        await _clientHelper.SelectClient(userHistoryObject, _databaseHelper.DBPath(userHistoryObject.ClientDBName));
                    });

                    // Sent after the reset call returns so that the drawer and the dashboard tile
                    // counts reload.
                    MessagingCenter.Send<object>(this, "ReloadDrawerMenu");
                    MessagingCenter.Send<object>(this, "UpdateTilesWithCount");

                    if (Navigation != null)
                        await Navigation.PopAsync();
                    //delay is used to navigate back and then load the messagebox
                    await Task.Delay(100);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Dialogs.Alert($"Reset {historyObj?.ClientName} data successfully. Now, you can resync the data again from dashboard.", AppResources.Alert, AppResources.OK);
                    });
                }
            });
        }

        public void DeleteClientActionHandler(UserHistory model)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var message = $"Are you sure you want to delete the {model.ClientName} data?";
                
                if (await Dialogs.QuestionAsync(message, AppResources.Alert, AppResources.Yes, AppResources.Cancel))
                {
                    // The helper calls back with the accounts that remain after the delete.
                    await _clientHelper.DeleteClient(model, (List<UserHistory> obj) =>
                        {
                            // When accounts remain, the list is rebuilt from them. When none
                            // remain, the database connection is removed,
                            // AuthHelper.SaveAndResetPrefeences runs, LoggedOutApp is set to false
                            // and the login page becomes the main page.
                            if (obj != null && obj.Count > 0)
                            {
                                UserHistories = new ObservableCollection<UserHistory>();
                                foreach (UserHistory userHistory in obj)
                                {
                                    UserHistories.Add(userHistory);
                                }
                            }
                            else
                            {
                                //is delete all client
                                _appDatabase.RemoveSQLiteConnection();
                                AuthHelper.SaveAndResetPrefeences();
                                Xamarin.Essentials.Preferences.Set(AppPreferences.LoggedOutApp.ToString(), false);

                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    _navigationService.SetMainViewModel<LoginViewModel>();
                                });
                            }
                        });
                    // These run whichever branch the callback took, including after the switch to
                    // the login page.
                    DebugLog.WriteTitle("FORCE RELOAD THE DASHBOARD TILES AND THEIR COUNT ==> USER DELETED THE COMPANY");
                    MessagingCenter.Send<object, bool>(this, "ForceLoadDashboardTiles", true);

                    if (Navigation != null)
                        await Navigation.PopAsync();
                }
            });
        }
    }
}
