/*
 * Decides whether the unlock screen offers biometric login, PIN login or both, and runs the
 * biometric prompt. Init combines the stored biometric preference with the platform service's
 * status string, the fingerprint plugin's availability and, off Android, the reported
 * authentication type to set IsBiometricEnabled. It then enables PIN entry if a PIN is stored, and
 * starts BioAuthenticate when biometrics are on. A successful biometric or PIN check makes the
 * dashboard the main view model. isFirstLoad keeps lockout alerts from showing for the automatic
 * prompt started by Init, while a prompt started by the command shows them. Logout resets the
 * session but writes the biometric and PIN settings back before returning to login.
 */
using System.Windows.Input;
using BelraRo.Base;
using BelraRo.Interfaces;
using Xamarin.Forms;
using BelraRo.Core.Helpers;
using BelraRo.Resources;
using BelraRo.Core.Enums;
using Xamarin.Essentials;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using BelraRo.Core.Interfaces;
using System;

namespace BelraRo.ViewModels
{
    public class BiometricAuthenticationViewModel : BaseViewModel
    {
        ISettingService _settingService;
        IAppDatabase _appDatabase;
        INavigationService _navigationService;
        bool _isBiometricEnabled;
        public bool IsBiometricEnabled
        {
            get => _isBiometricEnabled;
            // The setter also notifies IsBothEnabled, since that property is computed from this
            // one.
            set
            {
                if (_isBiometricEnabled == value)
                    return;

                _isBiometricEnabled = value;
                OnPropertyChanged(nameof(IsBothEnabled));
                OnPropertyChanged(nameof(IsBiometricEnabled));
            }

        }
        bool _isPinEnabled;
        public bool IsPinEnabled
        {
            get => _isPinEnabled;
            set
            {
                if (_isPinEnabled == value)
                    return;

                _isPinEnabled = value;
                OnPropertyChanged(nameof(IsBothEnabled));
                OnPropertyChanged(nameof(IsPinEnabled));
            }

        }
        /// <summary>
        /// True only when biometrics were enabled and a PIN is stored.
        /// </summary>
        public bool IsBothEnabled => IsBiometricEnabled && IsPinEnabled;

        public ICommand BiometricLoginCommand { get; }
        public ICommand LogoutCommand { get; }
        /// <summary>
        /// True while the prompt fired automatically from Init is pending; BioAuthenticate reads it
        /// once, then clears it.
        /// </summary>
        public bool isFirstLoad = false;
        /// <summary>
        /// Stored PIN read in Init; PinCommandMethod compares entered keys against it exactly.
        /// </summary>
        public string SavedPin;
        public BiometricAuthenticationViewModel(
            IApp app,
            IDialogsService dialogsService,
            INavigationService navigationService,
            ISettingService settingService,
            IAppDatabase appDatabase,
            IInsightsService insightsService) : base(app, dialogsService, navigationService, insightsService)
        {
            _settingService = settingService;
            _appDatabase = appDatabase;
            _navigationService = navigationService;

            BiometricLoginCommand = new Command(BiometricCommandMethod);
            LogoutCommand = new Command(LogoutCommandMethod);

        }

        public override async void Init(object args)
        {
            base.Init(args);
            string fingertAuthEnable = _settingService.GetPreferences(AppPreferences.IsFingetAuthEnable);
            if (!string.IsNullOrEmpty(fingertAuthEnable))
            {
                IBiometricAuthenticateService CrossAdvance = DependencyService.Get<IBiometricAuthenticateService>();
                string isEnabled = CrossAdvance.fingerprintEnabled();
                // For these two status strings the stored preference alone decides, and the match
                // is case-sensitive, so only "True" enables biometrics here.
                if (isEnabled == "true" || isEnabled == "Biometry is locked out.")
                {
                    if (fingertAuthEnable == "True")
                    {
                        IsBiometricEnabled = true;
                    }
                    else
                    {
                        IsBiometricEnabled = false;
                    }
                }
                else
                {
                    // Otherwise the plugin is asked whether biometrics are available, with
                    // alternative authentication disallowed, and the preference is parsed as a
                    // boolean.
                    var isAvailable = await CrossFingerprint.Current.IsAvailableAsync(false);
                    var isEnable = Convert.ToBoolean(fingertAuthEnable);

                    if (Device.RuntimePlatform == Device.Android)
                    {

                        // On Android only the status "false" updates the flag; any other string
                        // leaves its previous value.
                        if (isEnabled == "false")
                        {
                            if (isAvailable && isEnable)
                            {
                                IsBiometricEnabled = true;
                            }
                            else
                            {
                                IsBiometricEnabled = false;
                            }
                        }
                    }
                    else
                    {
                        // Elsewhere biometrics are offered only when the service reports "FaceId"
                        // and the preference parses as true.
                        var type = DependencyService.Get<IBiometricAuthenticateService>().GetAuthenticationType();
                        if (type == "FaceId" && isEnable)
                        {
                            IsBiometricEnabled = true;
                        }
                        else
                        {
                            IsBiometricEnabled = false;
                        }
                    }
                }
                // Marks the upcoming automatic prompt so lockout results from it raise no alert.
                isFirstLoad = true;
            }
            var savedPin = _settingService.GetPreferences(AppPreferences.PinAuthKey);
            // Any non-empty stored PIN turns PIN entry on.
            IsPinEnabled = !string.IsNullOrEmpty(savedPin);
            if (IsPinEnabled)
            {
                SavedPin = savedPin;
            }

            if (IsBiometricEnabled)
            {
                // Not awaited; the prompt runs while Init returns.
                BioAuthenticate();
            }
        }

        void BiometricCommandMethod(object obj)
        {
            // A user-started attempt clears the flag so lockout errors from it are shown.
            isFirstLoad = false;
            BioAuthenticate();
        }

        void LogoutCommandMethod(object obj)
        {
            // The biometric flag and PIN held in memory are saved again after the reset call, so
            // they carry over to the next unlock screen.
            _appDatabase.RemoveSQLiteConnection();
            AuthHelper.SaveAndResetPrefeences();
            Preferences.Set(AppPreferences.LoggedOutApp.ToString(), false);

            if (IsBiometricEnabled)
                _settingService.SavePreferences(AppPreferences.IsFingetAuthEnable.ToString(), IsBiometricEnabled.ToString());

            if (IsPinEnabled)
                _settingService.SavePreferences(AppPreferences.PinAuthKey.ToString(), SavedPin);

            // The switch to the login view model is queued on the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Logging out App
                _navigationService.SetMainViewModel<LoginViewModel>();
            });
        }

        public void PinCommandMethod(string key)
        {
            // Exact string match; a mismatch only shows an alert and keeps the user on this
            // screen.
            if (key == SavedPin)
            {
                Navigation.SetMainViewModel<DashboardViewModel>();
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Dialogs.AlertAsync("Entered key does not match.", "Error", AppResources.OK);
                });
            }
        }

        async void BioAuthenticate()
        {
            // Other failure messages, such as a cancel, fall through with no action, and any
            // exception is swallowed with no log or alert.
            try
            {
                // An empty fallback title and AllowAlternativeAuthentication false keep the prompt
                // to biometrics only.
                var requestConfig = new AuthenticationRequestConfiguration("Authentication", "Authenticate access to your personal data")
                {
                    CancelTitle = "Cancel",
                    FallbackTitle = "",
                    AllowAlternativeAuthentication = false,
                    ConfirmationRequired = true,
                };

                FingerprintAuthenticationResult result = await CrossFingerprint.Current.AuthenticateAsync(requestConfig);
                if (result.Authenticated)
                {
                    Navigation.SetMainViewModel<DashboardViewModel>();
                }
                else if (result.ErrorMessage.Equals("Biometry is locked out.") || result.ErrorMessage.Equals("Unknown") || result.ErrorMessage.Equals("Too many attempts. Try again later."))
                {
                    // Once a user tries the Login screen for the first time 
                    // Can not detect difference without this boolean variable
                    // It will always detect same error message for others also
                    if (!isFirstLoad)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            if (Device.RuntimePlatform == Device.Android)
                            {
                                await Dialogs.AlertAsync(AppResources.TooManyAttemptsMessage, AppResources.Alert, AppResources.OK);
                            }
                            else
                            {
                                await Dialogs.AlertAsync(AppResources.TooManyWrongAttemptsiOSMessage, AppResources.Alert, AppResources.OK);
                            }
                        });
                    }
                    // Reset after every lockout result, so only the first automatic prompt stays
                    // silent.
                    isFirstLoad = false;
                }
                else if (result.ErrorMessage.Equals("Too many attempts. Fingerprint sensor disabled."))
                {
                    if (!isFirstLoad)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            if (Device.RuntimePlatform == Device.Android)
                            {
                                await Dialogs.AlertAsync(AppResources.FingerprintSensorDisabledMessage, AppResources.Alert, AppResources.OK);
                            }
                        });
                    }
                    isFirstLoad = false;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
