/*
 * Runs a PIN setup or PIN change flow through a validator callback that receives the entered
 * digits. TitleText serves as the step marker. Registering goes from the enter step to the verify
 * step, and updating goes from the current key to the new key to the verify step. Each step is
 * picked by comparing TitleText with resource strings. The success and register commands check
 * that the stored keys match, pop the page and raise PinRegistered. Init can copy its settings
 * from another instance passed as its argument and sets the text color to match the system theme.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using BelraRo.Base;
using BelraRo.Enum;
using BelraRo.Interfaces;
using BelraRo.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BelraRo.ViewModels
{
    public class PinAuthenticationViewModel : BaseViewModel
    {
        #region Commands

        public ICommand RegisterPinCommand { get; }
        public ICommand ErrorCommand { get; }
        public ICommand SuccessCommand { get; }

        #endregion

        /// <summary>
        /// Raised after a matching PIN pair is accepted, once the page pop has been started.
        /// </summary>
        public EventHandler PinRegistered;
        /// <summary>
        /// Chooses between the update and register validator chains, and picks the branch
        /// SuccessCommandMethod takes.
        /// </summary>
        public bool IsUpdate;

        #region Properties

        /// <summary>
        /// Holds the first PIN typed when registering, or the current PIN typed when updating.
        /// </summary>
        string enteredKey;
        public string EnteredKey
        {
            get => enteredKey;
            set
            {
                if (string.Equals(enteredKey, value, StringComparison.Ordinal))
                    return;

                enteredKey = value;
                OnPropertyChanged(nameof(EnteredKey));
            }
        }

        /// <summary>
        /// The existing PIN that the current-key step checks against. It is empty unless the page
        /// is in update mode.
        /// </summary>
        string previousKey;
        public string PreviousKey
        {
            get => previousKey;
            set
            {
                if (string.Equals(previousKey, value, StringComparison.Ordinal))
                    return;

                previousKey = value;
                OnPropertyChanged(nameof(PreviousKey));
            }
        }

        string updatedKey;
        public string UpdatedKey
        {
            get => updatedKey;
            set
            {
                if (string.Equals(updatedKey, value, StringComparison.Ordinal))
                    return;

                updatedKey = value;
                OnPropertyChanged(nameof(UpdatedKey));
            }
        }

        string verifyKey;
        public string VerifyKey
        {
            get => verifyKey;
            set
            {
                if (string.Equals(verifyKey, value, StringComparison.Ordinal))
                    return;

                verifyKey = value;
                OnPropertyChanged(nameof(VerifyKey));
            }
        }

        string titleText;
        public string TitleText
        {
            get => titleText;
            set
            {
                if (string.Equals(titleText, value, StringComparison.Ordinal))
                    return;

                titleText = value;
                OnPropertyChanged(nameof(TitleText));
            }
        }

        Color themeColor;
        public Color ThemeColor
        {
            get => themeColor;
            set
            {
                if (themeColor == value)
                    return;

                themeColor = value;
                OnPropertyChanged(nameof(ThemeColor));
            }
        }

        private Func<IList<char>, bool> _validatorFunc;
        public Func<IList<char>, bool> ValidatorFunc
        {
            get => _validatorFunc;
            set
            {
                if (Equals(ValidatorFunc, value))
                    return;
                _validatorFunc = value;
                OnPropertyChanged("ValidatorFunc");
            }
        }

        #endregion


        /// <summary>
        /// This constructor creates none of the commands, which are built only in the four-argument
        /// constructor.
        /// </summary>
        public PinAuthenticationViewModel() : base(null, null, null, null)
        {

        }

        public PinAuthenticationViewModel(IApp app, IDialogsService dialogsService, INavigationService navigationService, IInsightsService insightsService)
            : base(app, dialogsService, navigationService, insightsService)
        {
            // This title is replaced in Init by either the register title or the update title.
            Title = AppResources.BiometricAndPasscode;
            RegisterPinCommand = new Command(RegisterPinCommandMethod);
            SuccessCommand = new Command(SuccessCommandMethod);
            ErrorCommand = new Command(ErrorCommandMethod);
        }

        public override void Init(object args)
        {
            base.Init(args);

            if (args != null)
            {
                // Another view model instance carries the caller's event handler, mode and
                // existing key into this one.
                if (args is PinAuthenticationViewModel pinAuthentication)
                {
                    PinRegistered = pinAuthentication.PinRegistered;
                    IsUpdate = pinAuthentication.IsUpdate;
                    PreviousKey = pinAuthentication.IsUpdate ? pinAuthentication.PreviousKey : string.Empty;
                }
            }
            if (IsUpdate)
            {
                Title = AppResources.UpdatePin;
                TitleText = AppResources.EnterCurrentKeyText;
            }
            else
            {
                Title = AppResources.RegisterPin;
                TitleText = AppResources.EnterKeyText;
            }

            // Which check runs depends on IsUpdate at the time the callback runs, not at the time
            // it was assigned.
            ValidatorFunc = arg =>
            {
                if (!IsUpdate)
                {
                    return CheckForRegisterKey(arg);
                }
                else
                {
                    return CheckForUpdaterKey(arg);
                }
            };

            var currentTheme = AppInfo.RequestedTheme;

            // Compares the enum names as text. Dark gives white, and any other theme gives black.
            if (currentTheme.ToString() == ThemeType.Dark.ToString())
            {
                ThemeColor = Color.White;
            }
            else
            {
                ThemeColor = Color.Black;
            }

            // The handler unsubscribes itself, so only the first theme-change message after Init
            // updates the color.
            MessagingCenter.Subscribe<App, string>(this, "ChangeTheme", (sender, arg) =>
            {
                var updatedTheme = AppInfo.RequestedTheme;

                if (updatedTheme.ToString() == ThemeType.Dark.ToString())
                {
                    ThemeColor = Color.White;
                }
                else
                {
                    ThemeColor = Color.Black;
                }
                MessagingCenter.Unsubscribe<App>(this, "ChangeTheme");
            });

        }

        /// <summary>
        /// For example, entering 1234 stores EnteredKey and moves to the verify step, returning
        /// true. Entering 1243 next returns false. TitleText stays on the verify step, so the next
        /// entry is again compared with 1234.
        /// </summary>
        private bool CheckForRegisterKey(IList<char> arg)
        {
            if (TitleText == AppResources.EnterKeyText)
            {
                EnteredKey = string.Join(string.Empty, arg);
                TitleText = AppResources.VerifyKeyText;
                return true;
            }
            else
            {
                VerifyKey = string.Join(string.Empty, arg);
                if (EnteredKey == VerifyKey)
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// For example, with PreviousKey 1111, entering 1111 moves to the new-PIN step. A wrong
        /// current key returns false and stays on that step. Entering 2222 then stores UpdatedKey
        /// and moves to verify, and a second 2222 returns true.
        /// </summary>
        private bool CheckForUpdaterKey(IList<char> arg)
        {
            if (TitleText == AppResources.EnterCurrentKeyText)
            {
                EnteredKey = string.Join(string.Empty, arg);
                if (PreviousKey == EnteredKey)
                {
                    TitleText = AppResources.UpdatePinText;
                    return true;
                }
                return false;
            }
            else if (TitleText == AppResources.UpdatePinText)
            {
                UpdatedKey = string.Join(string.Empty, arg);
                TitleText = AppResources.VerifyKeyText;
                return true;
            }
            else
            {
                VerifyKey = string.Join(string.Empty, arg);
                if (UpdatedKey == VerifyKey)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Applies the register-mode check only, with no alert. The pop is not awaited, so the
        /// event fires while navigation is still in progress.
        /// </summary>
        private void RegisterPinCommandMethod(object obj)
        {
            if (!string.IsNullOrEmpty(EnteredKey) && !string.IsNullOrEmpty(VerifyKey))
            {
                if (EnteredKey == VerifyKey)
                {
                    Navigation.PopAsync();
                    PinRegistered?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        private void SuccessCommandMethod(object obj)
        {
            // In update mode the new key and its confirmation must both be set and match. If they
            // are not both set, the register check below runs instead.
            if (IsUpdate && !string.IsNullOrEmpty(UpdatedKey) && !string.IsNullOrEmpty(VerifyKey))
            {
                if (UpdatedKey == VerifyKey)
                {
                    Navigation.PopAsync();
                    PinRegistered?.Invoke(this, EventArgs.Empty);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Dialogs.Alert(AppResources.PasscodeUpdatedSuccessfullyText, AppResources.Alert, AppResources.OK);
                    });
                }
            }
            else
            {
                // Registering needs EnteredKey and VerifyKey to be non-empty and equal. The
                // success alert is queued on the main thread after the page pop starts.
                if (!string.IsNullOrEmpty(EnteredKey) && !string.IsNullOrEmpty(VerifyKey))
                {
                    if (EnteredKey == VerifyKey)
                    {
                        Navigation.PopAsync();
                        PinRegistered?.Invoke(this, EventArgs.Empty);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Dialogs.Alert(AppResources.PasscodeSetSuccessfullyText, AppResources.Alert, AppResources.OK);

                        });
                    }
                }
            }
        }

        private void ErrorCommandMethod()
        {

        }
    }
}
