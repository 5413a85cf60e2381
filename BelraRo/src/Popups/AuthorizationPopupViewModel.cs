/*
 * View model for a popup that asks for a username and password for one stored user-history entry.
 * It checks them against that entry's client address and hands the entry back through a callback.
 * ConfigureData must supply the entry and callback before the accept command runs. On acceptance,
 * a new username for that client causes its local database to be recreated and its stored
 * credentials to be rewritten. The typed fields are cleared on decline, on open, on close and
 * after success.
 */
using Autofac;
using Autofac.Core;
using BelraRo.Core;
using BelraRo.Core.Enums;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Helpers;
using BelraRo.Core.Models;
using BelraRo.Interfaces;
using BelraRo.Resources;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BelraRo.Popups
{
    /// <summary>
    /// Exposes bindable entry text, password masking, the eye icon and the two popup commands,
    /// raising PropertyChanged only when a value actually changes.
    /// </summary>
    internal class AuthorizationPopupViewModel : INotifyPropertyChanged
    {
        private string userName;
        private string password;
        private ICommand popupAcceptCommand;
        private ICommand popupDeclineCommand;
        private bool isPassword = true;
        private ImageSource eyeIcon = ImageSource.FromFile("EyeClosed");
        /// <summary>
        /// Callback supplied through ConfigureData and invoked with the accepted history entry once
        /// the credentials pass the check.
        /// </summary>
        private Action<UserHistory> ChangeAction;
        /// <summary>
        /// Entry whose client address, database name and stored username drive the whole accept
        /// flow; it is null until ConfigureData runs, and any dereference then throws into the
        /// catch block.
        /// </summary>
        private UserHistory userHistory;
        // Services
        private readonly ISettingService _settingService;
        private readonly IDialogsService _dialogsService;
        private readonly IAccountService _accountService;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills the name when called bare, though every setter here passes nameof
        /// explicitly.
        /// </summary>
        void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string UserNameEntry
        {
            get => userName;
            set
            {
                // Ordinal comparison, so "user" and "User" count as different and do raise a
                // change notification.
                if (string.Equals(userName, value, StringComparison.Ordinal))
                    return;

                userName = value;
                OnPropertyChanged(nameof(UserNameEntry));
            }
        }

        public string PasswordEntry
        {
            get => password;
            set
            {
                if (string.Equals(password, value, StringComparison.Ordinal))
                    return;

                password = value;
                OnPropertyChanged(nameof(PasswordEntry));
            }
        }

        public bool IsPassword
        {
            get
            {
                return isPassword;
            }
            set
            {
                if (isPassword == value)
                    return;

                isPassword = value;
                OnPropertyChanged(nameof(IsPassword));
            }
        }
        public ImageSource EyeIcon
        {
            get => eyeIcon;
            set
            {
                if (Equals(eyeIcon, value))
                    return;

                eyeIcon = value;
                OnPropertyChanged(nameof(EyeIcon));
            }
        }

        public ICommand PopupAcceptCommand
        {
            get => popupAcceptCommand;
            set
            {
                if (Equals(popupAcceptCommand, value))
                    return;

                popupAcceptCommand = value;
                OnPropertyChanged(nameof(PopupAcceptCommand));
            }
        }

        public ICommand PopupDeclineCommand
        {
            get => popupDeclineCommand;
            set
            {
                if (Equals(popupDeclineCommand, value))
                    return;

                popupDeclineCommand = value;
                OnPropertyChanged(nameof(PopupDeclineCommand));
            }
        }

        /// <summary>
        /// Each service is resolved from the container of the current application cast to IApp; if
        /// that cast fails, the services stay null.
        /// </summary>
        public AuthorizationPopupViewModel()
        {
            // Initialize services
            _settingService = (Xamarin.Forms.Application.Current as IApp)?.Container.Resolve<ISettingService>();
            _dialogsService = (Xamarin.Forms.Application.Current as IApp)?.Container.Resolve<IDialogsService>();
            _accountService = (Xamarin.Forms.Application.Current as IApp)?.Container.Resolve<IAccountService>();

            // The async lambda is awaited inside the command, and PopupAccept catches its own
            // exceptions, so failures end in an alert.
            PopupAcceptCommand = new Command(async () => await PopupAccept());
            PopupDeclineCommand = new Command(() => PopupDecline());
        }
        /// <summary>
        /// Stores the entry and callback that PopupAccept reads; a later call replaces both.
        /// </summary>
        public void ConfigureData(UserHistory history, Action<UserHistory> action)
        {
            userHistory = history;
            ChangeAction = action;
        }
        private async Task PopupAccept()
        {
            try
            {
                var oldClientUrl = _settingService.GetPreferences(AppPreferences.ClientURL);
                var _username = string.Empty;
                var _password = string.Empty;
                if (_settingService == null) return;

                // The check runs on untrimmed text, so a value of only spaces passes here and
                // becomes empty after the trimming below.
                if (string.IsNullOrEmpty(UserNameEntry) || string.IsNullOrEmpty(PasswordEntry))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (_dialogsService == null) return;
                        _dialogsService.Alert(AppResources.EnterCredential, AppResources.Alert, AppResources.OK);
                    });
                    return;
                }
                // Points the stored client address at the chosen entry's client before validation.
                _settingService.SavePreferences(AppPreferences.ClientURL.ToString(), userHistory.ClientUrl);
                DebugLog.WriteLine("Username is : " + UserNameEntry?.Trim());
                _username = UserNameEntry?.Trim();
                _password = PasswordEntry?.Trim();
                if (_accountService == null) return;
                // The loading indicator shown here is hidden in each branch and again in the
                // finally block.
                Device.BeginInvokeOnMainThread(() =>
                {
                    _dialogsService.ShowLoading("");
                });

                var isUserCredentialsValid = await _accountService.AreUserCredentialsValid(_username, _password);
                // The chosen company's address serves only this check. The current one is restored,
                // and a confirmed action sets the address it needs again.
                _settingService.SavePreferences(AppPreferences.ClientURL.ToString(), oldClientUrl);
                // string.Equals is ordinal here, so an entry stored as "user1" and an input of
                // "User1" take the user-changed branch.
                if (isUserCredentialsValid && !userHistory.AuthData_Username.Equals(_username))
                {
                    // Remove DB Connection and delete existing .sqlite file for former client
                    var appDBHelper = (Xamarin.Forms.Application.Current as IApp).Container.Resolve<IDatabaseHelper>();
                    var appDB = (Xamarin.Forms.Application.Current as IApp).Container.Resolve<IAppDatabase>();
                    var databaseContainer = (Xamarin.Forms.Application.Current as IApp).Container.Resolve<IDatabaseContainer>();
                    // Deletes the client's database file, drops the open connection, then reopens
                    // the same path so the new user starts from an empty database.
                    databaseContainer.DeleteDatabase(userHistory.ClientDBName);
                    appDB.RemoveSQLiteConnection();
                    await appDB.InitializeSQLiteAsync(databaseContainer.GetDatabasePath(userHistory.ClientDBName));
                    // Used only for the log line, for example "North Shop" becomes "northshop".
                    var dbPath = userHistory.ClientName.Replace(" ", "").ToLower();
                    DebugLog.WriteLine("ClientDB name: " + dbPath);

                    // Update AuthData Username/Password for other urls
                    var prefs = AppPreferences.UserHistory;
                    // An empty or missing stored list deserializes to null, so the Find below
                    // throws and the generic alert is shown.
                    var userHistoryObj = JsonConvert.DeserializeObject<List<UserHistory>>(Preferences.Get(prefs.ToString(), ""));
                    DebugLog.WriteLine($"USER CHANGED || '{userHistory.AuthData_Username}' to '{_username}'.");
                    // The first entry with the same ClientName is updated; if none matches,
                    // history is null and the assignment below throws into the catch.
                    var history = userHistoryObj.Find(x => x.ClientName.Equals(userHistory.ClientName));
                    // Credentials are stored as "username:password", separated by a colon.
                    history.AuthData = _username + ":" + _password;
                    string userHistoryList = JsonConvert.SerializeObject(userHistoryObj);
                    prefs = AppPreferences.UserHistory;
                    Preferences.Set(prefs.ToString(), userHistoryList);
                    // Save Values in preferences
                    _settingService.SavePreferences(AppPreferences.Username.ToString(), _username);
                    _settingService.SavePreferences(AppPreferences.Password.ToString(), _password);
                    prefs = AppPreferences.sessionExpirationTime;
                    // Stores the number 60 as a string under the session expiration key.
                    Preferences.Set(prefs.ToString(), 60.ToString());
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _dialogsService.HideLoading();
                    });
                    // Passes the entry taken from the freshly rewritten list, not the one given to
                    // ConfigureData, so the callback sees the new credentials.
                    ChangeAction.Invoke(history);
                    UserNameEntry = PasswordEntry = string.Empty;
                    // Returning here still runs the finally block, which hides the loading
                    // indicator again.
                    return;
                }
                else if (isUserCredentialsValid)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _dialogsService.HideLoading();
                    });
                    // The username is unchanged, so the original entry is passed back and nothing
                    // in storage is rewritten.
                    ChangeAction.Invoke(userHistory);
                    UserNameEntry = PasswordEntry = string.Empty;
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _dialogsService.HideLoading();
                    });
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (_dialogsService == null) return;
                        _dialogsService.Alert(AppResources.InvalidCredentials, AppResources.Alert, AppResources.OK);
                    });
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged; the user sees a generic failure alert.
                DebugLog.WriteLine(ex.Message);
                Device.BeginInvokeOnMainThread(() =>
                {
                    _dialogsService?.Alert(AppResources.SomethingWrong, AppResources.Alert, AppResources.OK);
                });
            }
            finally
            {
                // Runs on every exit, including the early returns before the loading indicator was
                // shown.
                Device.BeginInvokeOnMainThread(() =>
                {
                    _dialogsService.HideLoading();
                });
            }
        }

        private void PopupDecline()
        {
            // Only clears the typed credentials; nothing in this class closes the popup.
            UserNameEntry = PasswordEntry = string.Empty;
        }

        /// <summary>
        /// Popup event handler that clears credentials left over from an earlier opening.
        /// </summary>
        public void PopUpLayoutOpened(object sender, EventArgs e)
        {
            UserNameEntry = PasswordEntry = string.Empty;
        }

        /// <summary>
        /// Clears credentials on close so they are not kept in memory after the popup is dismissed.
        /// </summary>
        public void PopUpLayoutClosed(object sender, EventArgs e)
        {
            UserNameEntry = PasswordEntry = string.Empty;
        }

        /// <summary>
        /// Flips masking first, then picks the icon from the new state: a masked password shows
        /// "EyeClosed" and visible text shows "EyeOpen".
        /// </summary>
        public void TogglePasswordVisibility()
        {
            IsPassword = !IsPassword;
            EyeIcon = IsPassword ? ImageSource.FromFile("EyeClosed") : ImageSource.FromFile("EyeOpen");
        }
    }
}
