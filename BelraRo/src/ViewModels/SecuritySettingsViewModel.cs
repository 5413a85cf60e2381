/*
 * Backs the biometric and passcode settings page. On construction it reads the stored fingerprint
 * flag and PIN key through the setting service. SetPageData then asks the fingerprint plugin
 * whether biometrics can be used and fills in the switch state and the text shown. When the plugin
 * reports no biometrics, CheckforMaxAttempts runs an authentication attempt so it can tell a
 * lockout apart from missing support. The commands write the fingerprint flag and the PIN key back
 * to preferences. PIN entry happens on a PinAuthenticationViewModel page that reports back through
 * the PinRegistered event, and PinAuthEnable decides the PIN text colour.
 */
#nullable enable
using System;
using System.Threading;
using System.Windows.Input;
using BelraRo.Base;
using BelraRo.Core;
using BelraRo.Core.Enums;
using BelraRo.Core.Interfaces;
using BelraRo.Enum;
using BelraRo.Interfaces;
using BelraRo.Resources;
using Plugin.Fingerprint;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BelraRo.ViewModels
{
    public class SecuritySettingsViewModel : BaseViewModel
    {
        private readonly ISettingService _settingService;
        private IBiometricAuthenticateService biometricAuthenticate;
        private IDialogsService _dialogsService;

        public SecuritySettingsViewModel(IApp app,
            IDialogsService dialogsService,
            INavigationService navigationService,
            ISettingService settingService,
            IInsightsService insightsService,
            Core.Interfaces.Helpers.IClientHelper clientHelper,
            IAppDatabase appDatabase)
            : base(app, dialogsService, navigationService, insightsService)
        {
            Title = AppResources.BiometricAndPasscode;
            _settingService = settingService;
            // Resolved from the Xamarin.Forms DependencyService instead of coming in through the
            // constructor parameters, so a platform implementation has to be registered there.
            biometricAuthenticate = DependencyService.Get<IBiometricAuthenticateService>();
            _dialogsService = dialogsService;
            // The view model subscribes to its own event. OnPinSettingClicked and
            // OnPinSettingUpdateClicked copy the delegate list built here into the PIN page, so
            // this subscription has to exist before those commands run for the page to call back
            // here.
            PinRegistered += SecuritySettingsViewModel_PinRegistered;

            // The stored flag is the text of a bool, as SwitchValueChanged writes it ("True" or
            // "False"). An empty or missing value leaves FingerAuthEnable false, and any other
            // text makes Convert.ToBoolean throw.
            var phoneNo = _settingService.GetPreferences(AppPreferences.IsFingetAuthEnable);
            if (!string.IsNullOrEmpty(phoneNo))
                FingerAuthEnable = Convert.ToBoolean(phoneNo);

            // An empty stored key means no passcode; OnPinSettingClicked writes the empty string
            // to turn the passcode off.
            EnteredKey = _settingService.GetPreferences(AppPreferences.PinAuthKey);
            PinAuthEnable = !string.IsNullOrEmpty(EnteredKey);
            // SetPageData is async void, so the constructor returns before the fingerprint check
            // finishes and the bound properties change later.
            SetPageData();
        }

        public override void Init(object args)
        {
            base.Init(args);
            _ = AppInfo.RequestedTheme;
            // Colours the update-PIN text now, and again when App sends a ChangeTheme message,
            // because the colour comes from theme resources.
            ChangeUpdatePinAppearence();
            MessagingCenter.Subscribe<App, string>(this, "ChangeTheme", (sender, arg) =>
            {
                ChangeUpdatePinAppearence();
                MessagingCenter.Unsubscribe<App>(this, "ChangeTheme");
            });
        }

        #region PROPERTIES

        /// <summary>
        /// Bound to the biometric switch; the setter raises a change notification only when the
        /// value really changes.
        /// </summary>
        bool isBiometricSwitchToggled = false;
        public bool IsBiometricSwitchToggled
        {
            get => isBiometricSwitchToggled;
            set
            {
                if (isBiometricSwitchToggled == value)
                    return;
                isBiometricSwitchToggled = value;
                OnPropertyChanged(nameof(IsBiometricSwitchToggled));
            }
        }

        /// <summary>
        /// Set from the plugin's availability result in SetPageData, and from FingerAuthEnable in
        /// the lockout path of CheckforMaxAttempts.
        /// </summary>
        bool isBiometricEnabled = false;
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

        /// <summary>
        /// A plain field with no change notification; it holds the stored preference and reaches
        /// the view only when copied into IsBiometricSwitchToggled.
        /// </summary>
        public bool FingerAuthEnable;

        string biometricInformation;
        public string BiometricInformation
        {
            get => biometricInformation;
            set
            {
                if (string.Equals(biometricInformation, value, StringComparison.Ordinal))
                    return;
                biometricInformation = value;
                OnPropertyChanged(nameof(BiometricInformation));
            }
        }

        string passcodeSetting;
        public string PasscodeSetting
        {
            get => passcodeSetting;
            set
            {
                if (string.Equals(passcodeSetting, value, StringComparison.Ordinal))
                    return;
                passcodeSetting = value;
                OnPropertyChanged(nameof(PasscodeSetting));
            }
        }
        /// <summary>
        /// A plain field that is true whenever a non-empty PIN key is stored; each place that
        /// changes it also recomputes PasscodeSetting so the button text stays in step.
        /// </summary>
        public bool PinAuthEnable;

        /// <summary>
        /// The PIN page raises this through its copy of the delegate, and the sender has to be that
        /// PinAuthenticationViewModel because the handler casts it.
        /// </summary>
        public event EventHandler? PinRegistered;
        Color dynamicTextColor;
        public Color DynamicTextColor
        {
            get => dynamicTextColor;
            set
            {
                if (dynamicTextColor == value)
                    return;
                dynamicTextColor = value;
                OnPropertyChanged(nameof(DynamicTextColor));
            }
        }

        #endregion

        #region METHODS

        /// <summary>
        /// IsAvailableAsync(false) checks for biometrics without counting the device passcode as an
        /// alternative. When biometrics are available, the switch shows the stored preference;
        /// otherwise the info text says they are unavailable and CheckforMaxAttempts looks for a
        /// lockout.
        /// </summary>
        async void SetPageData()
        {
            var isFingerprintAvailable = await CrossFingerprint.Current.IsAvailableAsync(false);
            IsBiometricEnabled = isFingerprintAvailable;
            BiometricInformation = isFingerprintAvailable ? AppResources.BiometricInformation
                                                              : AppResources.BiometricNotAvailInformation;
            if (isFingerprintAvailable)
            {
                IsBiometricSwitchToggled = FingerAuthEnable;
            }
            else {
                CheckforMaxAttempts();
            }
            // Example: with a stored key, PinAuthEnable is true and the button reads the turn-off
            // text.
            PasscodeSetting = PinAuthEnable ? AppResources.TurnPasscodeOff : AppResources.TurnPasscodeOn;
        }
        /// <summary>
        /// Starts a real authentication prompt with alternative authentication off, and only a
        /// NotAvailable, unauthenticated result leads to the platform check. Any exception is
        /// caught and ignored, including a FormatException from a stored flag that is not a bool,
        /// and the finally block runs on every exit from the try.
        /// </summary>
        async void CheckforMaxAttempts()
        {
            try {
                var authRequestConfig = new Plugin.Fingerprint.Abstractions.AuthenticationRequestConfiguration("Authentication", "Authenticate access to your personal data");
                authRequestConfig.CancelTitle = "Cancel";
                authRequestConfig.FallbackTitle = "";
                authRequestConfig.AllowAlternativeAuthentication = false;
                authRequestConfig.ConfirmationRequired = true;
                var authResult = await CrossFingerprint.Current.AuthenticateAsync(authRequestConfig, new CancellationToken());
                var fingertAuthEnable = _settingService.GetPreferences(AppPreferences.IsFingetAuthEnable);
                var isFingerprintAvailable = await CrossFingerprint.Current.IsAvailableAsync(false);
                // The platform service answers with text: "true" or the lockout message means
                // biometrics exist but cannot be used right now, so the switch, flag and info text
                // are restored on the main thread from the stored preference.
                if (authResult.Status == Plugin.Fingerprint.Abstractions.FingerprintAuthenticationResultStatus.NotAvailable && !authResult.Authenticated)
                {
                    var enabled = DependencyService.Get<IBiometricAuthenticateService>().fingerprintEnabled();
                    if (enabled == "true" || enabled == "Biometry is locked out.")
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            IsBiometricSwitchToggled = FingerAuthEnable;
                            if (!string.IsNullOrEmpty(fingertAuthEnable))
                                FingerAuthEnable = Convert.ToBoolean(fingertAuthEnable);
                            IsBiometricEnabled = FingerAuthEnable;
                            BiometricInformation = AppResources.BiometricInformation;
                        });
                    }
                    else {
                        // Convert.ToBoolean returns false for a null preference but throws on an
                        // empty string, and the catch absorbs that.
                        var prefValue = Convert.ToBoolean(fingertAuthEnable);
                        // On Android the flag is recomputed only when the service answers "false".
                        // For example, available true with stored "True" keeps it true, and any
                        // other combination clears it.
                        if (Xamarin.Forms.Device.RuntimePlatform == "Android")
                        {
                            if (enabled == "false")
                            {
                                if ((isFingerprintAvailable == true) && (prefValue == true))
                                {
                                    FingerAuthEnable = true;
                                }
                                else
                                {
                                    FingerAuthEnable = false;
                                }
                            }
                        }
                        else {
                            // On other platforms the flag stays true only for a FaceId device
                            // whose stored preference is true.
                            if (DependencyService.Get<IBiometricAuthenticateService>().GetAuthenticationType() == "FaceId" && (prefValue == true))
                            {
                                FingerAuthEnable = true;
                            }
                            else {
                                FingerAuthEnable = false;
                            }
                        }
                    }
                }
            }
            catch (Exception) {
            }
            finally
            {
                // Runs on every path out of the try, whether authentication and the platform check
                // succeeded, failed or threw.
                IsBiometricSwitchToggled = false;
                BiometricInformation = AppResources.BiometricNotAvailInformation;
            }
        }

        /// <summary>
        /// Uses UpdatedKey in update mode and EnteredKey for a new PIN, saves it under the PIN key
        /// preference, then turns the passcode on and refreshes the button text and colour. A
        /// sender that is not a PinAuthenticationViewModel makes the cast throw.
        /// </summary>
        private void SecuritySettingsViewModel_PinRegistered(object? sender, EventArgs e)
        {
            PinAuthenticationViewModel pinAuthenticationViewModel = (PinAuthenticationViewModel)sender;
            EnteredKey = pinAuthenticationViewModel.IsUpdate ? pinAuthenticationViewModel.UpdatedKey : pinAuthenticationViewModel.EnteredKey;
            _settingService.SavePreferences(AppPreferences.PinAuthKey.ToString(), EnteredKey);
            PinAuthEnable = true;
            PasscodeSetting = PinAuthEnable ? AppResources.TurnPasscodeOff : AppResources.TurnPasscodeOn;
            ChangeUpdatePinAppearence();
        }

        /// <summary>
        /// Cached copy of the stored PIN, read in the constructor and replaced when a PIN is
        /// registered.
        /// </summary>
        string EnteredKey;

        #endregion

        #region COMMANDS
        /// <summary>
        /// A new Command is built on each read of this property, and it treats
        /// IsBiometricSwitchToggled as the switch's new state. Turning the switch off asks for
        /// confirmation: Yes saves "False", while No sets the switch back to true and saves
        /// nothing. Turning it on saves "True" with no prompt.
        /// </summary>
        public ICommand SwitchValueChanged => new Xamarin.Forms.Command(async (object e) =>
        {
            if (IsBiometricSwitchToggled == false)
            {
                var result = await Dialogs.QuestionAsync("Are you sure you want to remove biometric authentication?", "Disable Biometric Authentication",
                    "Yes",
                    "No");
                if (result == true)
                {
                    _settingService.SavePreferences(AppPreferences.IsFingetAuthEnable.ToString(), IsBiometricSwitchToggled.ToString());
                }
                else {
                    IsBiometricSwitchToggled = true;
                }
            }
            else {
                _settingService.SavePreferences(AppPreferences.IsFingetAuthEnable.ToString(), IsBiometricSwitchToggled.ToString());
            }
        });

        /// <summary>
        /// With no passcode, it opens the PIN page with a copy of PinRegistered, and the key is
        /// saved only when that page raises the event, not here. With a passcode, it turns it off
        /// at once by storing an empty key, without a prompt.
        /// </summary>
        public ICommand OnPinSettingClicked => new Xamarin.Forms.Command(async (object e) =>
        {
            if (!PinAuthEnable)
            {
                var newPinKeyVM = new PinAuthenticationViewModel()
                {
                    IsUpdate = false,
                    PinRegistered = this.PinRegistered
                };
                await Navigation.NavigateToAsync<PinAuthenticationViewModel>(newPinKeyVM);
            }
            else {
                PinAuthEnable = false;
                _settingService.SavePreferences(AppPreferences.PinAuthKey.ToString(), string.Empty);
                PasscodeSetting = PinAuthEnable ? AppResources.TurnPasscodeOff : AppResources.TurnPasscodeOn;
            }
            // Runs after the navigation is awaited; in the enable path PinAuthEnable is still
            // false here unless the event has already fired, which is why the registration handler
            // refreshes the colour itself.
            ChangeUpdatePinAppearence();
        });

        /// <summary>
        /// Does nothing while the passcode is off. Otherwise it opens the PIN page in update mode
        /// with the stored key as PreviousKey, and the new key comes back through PinRegistered as
        /// UpdatedKey.
        /// </summary>
        public ICommand OnPinSettingUpdateClicked => new Xamarin.Forms.Command(async (object e) =>
        {
            if (PinAuthEnable)
            {
                var newPinKeyVM = new PinAuthenticationViewModel()
                {
                    IsUpdate = true,
                    PinRegistered = this.PinRegistered,
                    PreviousKey = _settingService.GetPreferences(AppPreferences.PinAuthKey),
                };
                await Navigation.NavigateToAsync<PinAuthenticationViewModel>(newPinKeyVM);
            }

        });
        #endregion

        /// <summary>
        /// Looks up the colour in the current application's resource dictionary: TextDarkPrimary
        /// when a passcode exists and ChangePassCodeColor when it does not, so those resources
        /// decide how the update-PIN text looks in each theme.
        /// </summary>
        private void ChangeUpdatePinAppearence()
        {
            if (PinAuthEnable)
            {
                DynamicTextColor = (Color)Application.Current.Resources["TextDarkPrimary"];
            }
            else
            {
                DynamicTextColor = (Color)Application.Current.Resources["ChangePassCodeColor"];
            }
        }
    }
}
