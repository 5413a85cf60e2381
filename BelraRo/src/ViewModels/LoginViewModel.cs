/*
 * Runs the login screen and turns a user name and password into a configured client session. The
 * view sets UserName and Password; the login command, a PIN entry matched against a stored PIN, or
 * a device biometric check each lead to AuthenticateUser. AuthenticateUser builds an access-code
 * model, has the client service validate it, stores client details in preferences and checks the
 * app version before handing off to ValidateLogin. ValidateLogin checks the credentials with the
 * account service, opens the client's SQLite database and opens the greetings page. Init must run
 * first so the PIN and biometric options reflect the saved preferences.
 */
using Acr.UserDialogs;
using Autofac;
using BelraRo.Base;
using BelraRo.Core;
using BelraRo.Core.Enums;
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Models;
using BelraRo.Interfaces;
using BelraRo.Resources;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using System;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Xamarin.Essentials.Permissions;


namespace BelraRo.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        #region Members

        #region Injectables
        readonly IClientService _clientService;
        readonly ISettingService _settingService;
        readonly IAccountService _accountService;
        readonly IAppDatabase _appDatabase;
        readonly IDatabaseHelper _databaseHelper;
        #endregion

        #region Public properties

        public bool isselect = false;
        public string SavedPin;

        /// <summary>
        /// Each property setter below returns early when the value is unchanged, so bound views get
        /// PropertyChanged only on a real change; text properties compare ordinally, so case
        /// changes count as changes.
        /// </summary>
        string userName;
        public string UserName
        {
            get => userName;
            set
            {
                if (string.Equals(userName, value, StringComparison.Ordinal))
                    return;

                userName = value;
                OnPropertyChanged(nameof(UserName));
            }
        }

        string password;
        public string Password
        {
            get => password;
            set
            {
                if (string.Equals(password, value, StringComparison.Ordinal))
                    return;

                password = value;
                OnPropertyChanged(nameof(Password));
            }
        }

        bool isBiometricEnabled;
        public bool IsBiometricEnabled
        {
            get => isBiometricEnabled;
            set
            {
                if (isBiometricEnabled == value)
                    return;

                isBiometricEnabled = value;
                OnPropertyChanged(nameof(IsBiometricEnabled));
            }
        }

        bool isPinEnabled;
        public bool IsPinEnabled
        {
            get => isPinEnabled;
            set
            {
                if (isPinEnabled == value)
                    return;

                isPinEnabled = value;
                OnPropertyChanged(nameof(IsPinEnabled));
            }
        }

        #endregion
        #endregion

        #region Constructor
        /// <summary>
        /// The base class receives the app, dialog, navigation and insights services; the rest are
        /// kept for the login and database steps.
        /// </summary>
        public LoginViewModel(IApp app,
            IDialogsService dialogsService,
            INavigationService navigationService,
            IInsightsService insightsService,
            IAppDatabase appDatabase,
            IClientService clientService,            
            ISettingService settingService,
            IAccountService accountService,
            IDatabaseHelper databaseHelper) : base(app, dialogsService, navigationService, insightsService)
        {
            #region Injections
            _appDatabase = appDatabase;
            _clientService = clientService;
            _settingService = settingService;
            _accountService = accountService;
            _databaseHelper = databaseHelper;
            #endregion

            // Each command forwards its parameter to a private handler, and the login, biometric
            // and PIN paths all end in AuthenticateUser.
            LoginCommand = new Command(LoginCommandMethod);
            BiometricLoginCommand = new Command(BiometricCommandMethod);
            ForgotPasswordCommand = new Command(ForgotPasswordCommandMethod);
            CancelCommand = new Command(CancelCommandMethod);
        }

        private async void CancelCommandMethod(object obj)
        {
            await Navigation.PopAsync();
        }

        private async void ForgotPasswordCommandMethod(object obj)
        {
            await Navigation.NavigateToModalAsync<ForgotPasswordViewModel>();
        }

        private void LoginCommandMethod(object obj)
        {
            AuthenticateUser();
        }

        private void BiometricCommandMethod(object obj)
        {
            BioAuthenticate();
        }

        /// <summary>
        /// Called with the PIN the user typed, compared ordinally with SavedPin from Init. A match
        /// runs the normal login, so the UserName and Password already set on this view model are
        /// still needed.
        /// </summary>
        public void PinCommandMethod(string key)
        {
            if (key == SavedPin)
            {
                AuthenticateUser();
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Dialogs.AlertAsync($"Entered key do not match.", "Error", AppResources.OK);
                });
            }
        }
        #endregion

        #region Commands
        public ICommand LoginCommand { get; }

        public ICommand BiometricLoginCommand { get; }

        public ICommand ForgotPasswordCommand { get; }

        public ICommand CancelCommand { get; }
        #endregion

        #region Private properties & methods

        /// <summary>
        /// Reads the login options from preferences each time the page is initialised.
        /// </summary>
        public override void Init(object args)
        {
            base.Init(args);
            var biometricPref = _settingService.GetPreferences(AppPreferences.IsFingetAuthEnable);
            // With no stored biometric preference, IsBiometricEnabled keeps its current value; a
            // stored "True" or "false" in any case is parsed by Convert.ToBoolean.
            if (!string.IsNullOrEmpty(biometricPref))
            {
                IsBiometricEnabled = Convert.ToBoolean(biometricPref);
            }

            var pinPref = _settingService.GetPreferences(AppPreferences.PinAuthKey);
            // Any non-empty PinAuthKey counts as an enabled PIN, and that same value becomes the
            // PIN that PinCommandMethod compares against.
            IsPinEnabled = !string.IsNullOrEmpty(pinPref);


            if (IsPinEnabled)
            {
                SavedPin = pinPref;
            }
        }

        private async void BioAuthenticate()
        {
            try
            {
                // The false argument checks for biometric hardware and enrolment alone, without
                // counting device passcode fallback, although the request below does allow that
                // fallback.
                var isAvailable = await CrossFingerprint.Current.IsAvailableAsync(false);

                if (!isAvailable)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Dialogs.AlertAsync($"Biometric authentication is not available or is not configured.", "Error", AppResources.OK);
                    });
                    return;
                }

                var authRequestConfig = new AuthenticationRequestConfiguration("Authentication", "Authenticate access to your personal data")
                {
                    CancelTitle = "Cancel",
                    FallbackTitle = "Fallback",
                    AllowAlternativeAuthentication = true,
                    ConfirmationRequired = true
                };
                var authResult = await CrossFingerprint.Current.AuthenticateAsync(authRequestConfig);

                // A successful biometric check runs the same AuthenticateUser path as a typed
                // login, so it still uses the current UserName and Password.
                if (authResult.Authenticated)
                {
                    AuthenticateUser();
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Dialogs.AlertAsync($"Authentication failed", "Failed", AppResources.OK);
                    });
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Alerts and the loading indicator are posted through Device.BeginInvokeOnMainThread
        /// because after an await this code may continue off the UI thread. Every return after
        /// ShowLoading first hides the loading indicator.
        /// </summary>
        public async void AuthenticateUser()
        {
            Client clientData = null;
            try
            {
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Dialogs.AlertAsync(AppResources.NetworkConectivityError, AppResources.Alert, AppResources.OK);
                    });
                    return;
                }

                // An empty user name or password stops here with an alert, before any loading
                // indicator is shown.
                if (String.IsNullOrEmpty(UserName) || String.IsNullOrEmpty(Password))
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Dialogs.AlertAsync(AppResources.EnterCredential, AppResources.Alert, AppResources.OK);
                    });
                    return;
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    Dialogs.ShowLoading(AppResources.PleaseWait);
                });

                // Starting with an empty Client lets the failure branch below read ErrorMessage
                // without a null check when validation returns null.
                clientData = new Client();

                var model = AuthHelper.GetAccessCode(UserName, Password);

                // A null model ends the attempt after hiding the loading indicator, with no alert.
                if (model == null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Dialogs.HideLoading();
                    });
                    return;
                }
                var response = await _clientService.AccessCodeValidation(model);
                if (response != null)
                {
                    clientData = response;
                    // The user name is saved as soon as the server accepts the access code, before
                    // the accessibility and version checks.
                    _settingService.SavePreferences(nameof(AppPreferences.Username), UserName);
                    Preferences.Set(nameof(AppPreferences.MinimumMobileAppVersion), response.MinimumMobileVersion);


// When CheckAppAccessibility rejects the returned client, the login stops and the force-update
// page opens modally instead.
if (!CheckAppAccessibility(clientData))
{
    Device.BeginInvokeOnMainThread(() =>
    {
        Dialogs.HideLoading();
    });

    Device.BeginInvokeOnMainThread(() =>
                      {
                          Navigation.NavigateToModalAsync<ForceUpdateAppViewModel>();
                      });
    return;
}
                }
                if (response != null)
                {
                    // The client's version, URL and name are stored before the version comparison;
                    // ValidateLogin later reads ClientName back to build the database name.
                    _settingService.SavePreferences(nameof(AppPreferences.ClientAppVersion), clientData.AppVersion.ToString());
                    _settingService.SavePreferences(nameof(AppPreferences.ClientURL), clientData.Url);
                    _settingService.SavePreferences(nameof(AppPreferences.ClientName), clientData.Name);
                    // The login continues only when the server's app version is at least the
                    // stored MinimumAppVersion. For example, a server value of 12 against a stored
                    // 10 proceeds, while 9 shows the upgrade-website alert. Convert.ToInt32 of a
                    // null string gives 0, so a missing stored value never blocks.
                    var newApp = Convert.ToInt32(clientData.AppVersion);
                    var currentApp = Convert.ToInt32(_settingService.GetPreferences(AppPreferences.MinimumAppVersion));
                    DebugLog.WriteLine("App Version : " + newApp + " and minimum app version : " + currentApp);
                    if (newApp >= currentApp)
                    {
                        // The access code is stored only once the version check passes.
                        _settingService.SavePreferences(nameof(AppPreferences.AccessCode), model.AccessCode);                        
                        ValidateLogin(model, clientData);
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Dialogs.HideLoading();
                            Dialogs.Alert(AppResources.UpgradeYourWebsite, AppResources.Alert, AppResources.OK);
                        });

                    }
                }
                else
                {
                    // Here response was null, so clientData is still the empty Client created
                    // above; its ErrorMessage is shown if set, otherwise a generic
                    // invalid-or-inactive access-code alert.
                    if (!string.IsNullOrEmpty(clientData.ErrorMessage))
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            Dialogs.HideLoading();
                            Dialogs.Alert(clientData.ErrorMessage, AppResources.Alert, AppResources.OK);
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            Dialogs.HideLoading();
                            Dialogs.Alert(AppResources.InvalidOrInactiveAccessCode, AppResources.Alert, AppResources.OK);
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Insights.ReportException(ex);
                Device.BeginInvokeOnMainThread(() =>
                {
                    Dialogs.HideLoading();
                });
                return;
            }
        }

        /// <summary>
        /// Runs while the loading indicator from AuthenticateUser is still showing, and hides it on
        /// every outcome.
        /// </summary>
        private async void ValidateLogin(UserAuth model, Client client)
        {
            try
            {
                var username = string.Empty;
                var password = string.Empty;
                // AuthData is split on ':' into a user name and password; for example "ann:secret"
                // gives "ann" and "secret". Text with no ':' makes the index of 1 throw, which the
                // catch below reports as invalid credentials.
                var credentials = model.AuthData.Split(':');
                if (credentials != null && credentials.Length > 0)
                {
                    DebugLog.WriteLine($"Username is : {credentials[0]}");
                    username = credentials[0];
                    password = credentials[1];
                }

                var isValidLoginCredentials = await _accountService.AreUserCredentialsValid(username, password);

                if (isValidLoginCredentials)
                {
                    // The client data is saved before ClientName is read back, and that name, with
                    // spaces removed and lower-cased, picks the database file: "North Clinic"
                    // becomes "northclinic".
                    _clientService.ManageClientData(model, client);
                    var clientName = string.Empty;
                    clientName = _settingService.GetPreferences(AppPreferences.ClientName).Replace(" ", "").ToLower();
                    await _appDatabase.InitializeSQLiteAsync(_databaseHelper.DBPath(clientName));
                    DebugLog.WriteLine($"Client name: {clientName}");
                    // The client is marked configured only after its database has been
                    // initialised.
                    Preferences.Set(nameof(AppPreferences.IsClientConfigured), true);
                    // The container provides the IBaseApi instance; the current-version call and
                    // the system-features save both finish before the page changes.
                    await App.Container.Resolve<IBaseApi>().GetCurrentVersion();
                    await SaveSystemFeaturesInPreferences();

                       // The loading indicator is hidden before the greetings page opens modally.
                       Device.BeginInvokeOnMainThread(Dialogs.HideLoading);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Navigation.NavigateToModalAsync<GreetingsViewModel>();
                        });
                }
                else
                {
                    // Credentials the account service rejects show the invalid-credentials alert,
                    // and no client data or database is set up.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Dialogs.HideLoading();
                        Dialogs.Alert(AppResources.InvalidCredentials, AppResources.Alert, AppResources.OK);
                    });
                }
            }
            catch (Exception ex)
            {
                Insights.ReportException(ex);
                Device.BeginInvokeOnMainThread(() =>
                {
                    Dialogs.HideLoading();
                    Dialogs.Alert(AppResources.InvalidCredentials, AppResources.Alert, AppResources.OK);
                });
            }
        }
        #endregion
    }
}
