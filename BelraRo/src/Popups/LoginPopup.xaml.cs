/*
 * Shows a modal popup that signs a user in again for one stored client entry and reports the
 * result to a caller-supplied callback. ShowPopup pushes the popup onto the current page and keeps
 * the entry and callback, so it must run before the OK handler, which reads both. The OK handler
 * switches the client URL preference to the entry's URL and then checks the typed credentials
 * through the account service. If the login is valid for a different user, it recreates the
 * client's local database, rewrites that client's saved credentials in the stored history list,
 * closes the popup and passes the updated entry on. If the login is valid for the same user, it
 * closes the popup and passes the original entry. If the credentials are rejected or an exception
 * is thrown, it restores the earlier URL and shows an alert.
 */
using Autofac;
using BelraRo.Core;
using BelraRo.Core.Enums;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Helpers;
using BelraRo.Core.Models;
using BelraRo.Interfaces;
using BelraRo.Resources;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPopup : PopupPage, ILoginPupup
    {
        /// <summary>
        /// Resolved once in the constructor from the app container; each is null when
        /// Application.Current is not an IApp, and the handlers then return early.
        /// </summary>
        private INavigationService _navigationService;
        private ISettingService _settingService;
        private IDialogsService _dialogsService;
        private IAccountService _accountService;
        /// <summary>
        /// Set by ShowPopup and dereferenced by the OK handler for its URL, user name and client
        /// name.
        /// </summary>
        private UserHistory userHistory;
        /// <summary>
        /// Receives either the updated stored entry after a user change or the unchanged entry.
        /// </summary>
        private Action<UserHistory> ChangeAction;

        public LoginPopup()
        {
            InitializeComponent();
            _navigationService = (Application.Current as IApp)?.Container.Resolve<INavigationService>();
            _settingService = (Application.Current as IApp)?.Container.Resolve<ISettingService>();
            _dialogsService = (Application.Current as IApp)?.Container.Resolve<IDialogsService>();
            _accountService = (Application.Current as IApp)?.Container.Resolve<IAccountService>();
        }

        protected override bool OnBackgroundClicked()
        {
            return base.OnBackgroundClicked();
        }

        protected override bool OnBackButtonPressed()
        {
            return false;
        }

        /// <summary>
        /// Being async void, callers cannot await it, and the entry and callback are stored only
        /// after the push has completed.
        /// </summary>
        public async void ShowPopup(UserHistory history, Action<UserHistory> action)
        {
            if (_navigationService == null) { return; }
            await _navigationService.CurrentPage.Navigation.PushPopupAsync(this);
            userHistory = history;
            ChangeAction = action;
        }

        private async void CancelButtonClicked(object sender, EventArgs e)
        {
            if (_navigationService == null) { return; }
            // Closes the popup without invoking the callback and clears both fields so that the
            // next showing starts empty.
            await _navigationService.CurrentPage.Navigation.PopPopupAsync();
            UserNameEntry.Text = PasswordEntry.Text = string.Empty;
        }

        private async void OkayButtonClick(object sender, EventArgs e)
        {
            // Read before the try, so that a failure can put the current company's address back.
            string oldClientUrl = _settingService?.GetPreferences(AppPreferences.ClientURL);
            try
            {

                string _username = string.Empty;
                string _password = string.Empty;

                if (_settingService == null) { return; }

                // The check runs on the untrimmed text, so an input of only spaces passes here and
                // becomes an empty string after Trim below.
                if (string.IsNullOrEmpty(UserNameEntry.Text) || string.IsNullOrEmpty(PasswordEntry.Text))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (_dialogsService == null) { return; }
                        _dialogsService.Alert(AppResources.EnterCredential, AppResources.Alert, AppResources.OK);
                    });
                    return;
                }
                // The URL is switched before the credential check, and the rejected and exception
                // paths write the earlier value back.
                _settingService.SavePreferences(AppPreferences.ClientURL.ToString(), userHistory.ClientUrl);

                DebugLog.WriteLine("Username is : " + UserNameEntry.Text?.Trim());
                _username = UserNameEntry.Text?.Trim();
                _password = PasswordEntry.Text?.Trim();

                if (_accountService == null) { return; }
                var hasValidCredential = await _accountService.AreUserCredentialsValid(_username, _password);

                // string.Equals is an ordinal, case-sensitive comparison, so "Ann" after "ann"
                // counts as a different user and takes the database reset path.
                if (hasValidCredential && !userHistory.AuthData_Username.Equals(_username))
                {
                    var databaseHelper = (Application.Current as IApp).Container.Resolve<IDatabaseHelper>();
                    var appDatabase = (Application.Current as IApp).Container.Resolve<IAppDatabase>();
                    var databaseContainer = (Application.Current as IApp).Container.Resolve<IDatabaseContainer>();

                    // The old user's local data is discarded, and a new connection is opened on
                    // the same database path.
                    databaseContainer.DeleteDatabase(userHistory.ClientDBName);
                    appDatabase.RemoveSQLiteConnection();
                    await appDatabase.InitializeSQLiteAsync(databaseContainer.GetDatabasePath(userHistory.ClientDBName));

                    // A name such as "North Side" becomes "northside"; here the value is only
                    // written to the debug log.
                    var clientDBName = userHistory.ClientName.Replace(" ", "").ToLower();
                    DebugLog.WriteLine("ClientDB name: " + clientDBName);

                    var usersString = Preferences.Get(AppPreferences.UserHistory.ToString(), "");
                    var userHistoryList = JsonConvert.DeserializeObject<System.Collections.Generic.List<UserHistory>>(usersString);
                    DebugLog.WriteLine("USER CHANGED || '" + userHistory.AuthData_Username + "' to '" + _username + "'.");
                    // The first stored entry whose ClientName matches is updated, and the whole
                    // list is then serialized back to preferences.
                    var _userHistory = userHistoryList.Find(x => x.ClientName.Equals(userHistory.ClientName));

                    // Credentials are stored as "user:password", so user "ann" with password "pw"
                    // gives "ann:pw".
                    _userHistory.AuthData = _username + ":" + _password;
                    var newUsersString = JsonConvert.SerializeObject(userHistoryList);
                    Preferences.Set(AppPreferences.UserHistory.ToString(), newUsersString);
                    _settingService.SavePreferences(AppPreferences.Username.ToString(), _username);
                    _settingService.SavePreferences(AppPreferences.Password.ToString(), _password);

                    if (_navigationService == null) { return; }
                    await _navigationService.CurrentPage.Navigation.PopPopupAsync();
                    // The callback receives the entry from the deserialized list, which carries
                    // the new AuthData, rather than the userHistory field.
                    ChangeAction.Invoke(_userHistory);
                    UserNameEntry.Text = PasswordEntry.Text = string.Empty;
                }
                else if (hasValidCredential)
                {
                    if (_navigationService == null) { return; }
                    await _navigationService.CurrentPage.Navigation.PopPopupAsync();
                    // For the same user, the only stored value that changes is the client URL
                    // saved earlier.
                    ChangeAction.Invoke(userHistory);
                    UserNameEntry.Text = PasswordEntry.Text = string.Empty;
                }
                else
                {
                    if (_settingService == null) { return; }
                    _settingService.SavePreferences(AppPreferences.ClientURL.ToString(), oldClientUrl);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (_dialogsService == null) { return; }
                        _dialogsService.Alert(AppResources.InvalidCredentials, AppResources.Alert, AppResources.OK);
                    });
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown inside the try ends up here; the earlier URL is restored
                // and a generic alert is shown.
                DebugLog.WriteLine(ex.Message);
                _settingService?.SavePreferences(AppPreferences.ClientURL.ToString(), oldClientUrl);
                Device.BeginInvokeOnMainThread(() =>
                {
                    _dialogsService?.Alert(AppResources.SomethingWrong, AppResources.Alert, AppResources.OK);
                });
            }
        }

        /// <summary>
        /// Switches the entry's masking and changes the eye icon to match, so "EyeOpen" is shown
        /// while the password is visible.
        /// </summary>
        private void TogglePasswordVisibility(object sender, EventArgs e)
        {
            if (PasswordEntry.IsPassword)
            {
                PasswordEntry.IsPassword = false;
                PasswordEyeImageButton.Source = "EyeOpen";
            }
            else
            {
                PasswordEntry.IsPassword = true;
                PasswordEyeImageButton.Source = "EyeClosed";
            }
        }
    }
}
