/*
 * Each test drives the one running app that the "App" collection's shared AppFixture hosts, so
 * preferences, logins and pages carry over from one test to the next. Tests start by logging in or
 * opening the login page, and they reset the preferences and connectivity they change. Work on
 * views and view models is posted to the app's main loop through OnMain, and conditions are polled
 * with WaitFor and WaitForViewModel. Dialog texts are recorded in fixture.Dialogs, and each queued
 * entry in fixture.Answers answers the next dialog, in order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BelraRo.Core.Enums;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Helpers;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;
using BelraRo.Interfaces;
using BelraRo.Models;
using BelraRo.Pages;
using BelraRo.Resources;
using BelraRo.ViewModels;
using FormsPinView.Core;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace BelraRo.Tests
{
    // Passcode and unlock, companies, update gate, forgot password, notification settings and system features.
    [Collection("App")]
    public class AccountJobsTests
    {
        readonly AppFixture fixture;

        public AccountJobsTests(AppFixture fixture) => this.fixture = fixture;

        /// <summary>
        /// Navigation runs on the main thread; the view model returned is the binding context of
        /// the page shown afterwards, found by polling for up to 30 seconds.
        /// </summary>
        async Task<T> Open<T>(object args = null) where T : IBaseViewModel
        {
            await fixture.OnMain(() => fixture.Resolve<INavigationService>().NavigateToAsync<T>(args));
            return await fixture.WaitForViewModel<T>();
        }

        /// <summary>
        /// Walks the logical tree depth-first, yielding the element itself before its children, so
        /// the tests can find controls anywhere on a page.
        /// </summary>
        static IEnumerable<Element> All(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(All));

        Task EnterPin(string pin)
        {
            // Shown is read before posting because it blocks on its own OnMain call; reading it
            // inside the posted work would block the loop thread on work queued behind it.
            var page = fixture.Shown;
            // Single fails the test unless the page holds exactly one PinView.
            return fixture.OnMain(() => All(page).OfType<PinView>().Single().Text = pin);
        }

        string Pref(AppPreferences key) => fixture.Resolve<ISettingService>().GetPreferences(key);

        async Task Authorize(string user, string password)
        {
            Page popup = null;
            // popup is reassigned on every poll, so once the wait ends it holds the page that had
            // the two entries: the top modal page if there is one, else the main page.
            await fixture.WaitFor(() => All(popup = fixture.App.MainPage.Navigation.ModalStack.LastOrDefault() ?? fixture.App.MainPage).OfType<Entry>().Count() == 2);
            await fixture.OnMain(() =>
            {
                var elements = All(popup).ToList();
                var entries = elements.OfType<Entry>().ToList();
                // Entries are taken in logical-tree order: the first gets the user name and the
                // second the password.
                entries[0].Text = user;
                entries[1].Text = password;
                ((IButtonController)elements.OfType<Button>().Single(b => b.Text == "OK")).SendClicked();
                // The lambda returns a value so that it matches OnMain's Func<T> overload; the
                // value itself is unused.
                return true;
            });
        }

        Task Tap(SelectCompanyViewModel viewModel, string clientName) => fixture.OnMain(() =>
        {
            // The tapped item is the one history entry whose ClientName matches; the group is null
            // and the item index is 0.
            viewModel.ItemTappedCommand.Execute(new ItemTappedEventArgs(null, viewModel.UserHistories.Single(h => h.ClientName == clientName), 0));
            return true;
        });

        [Fact]
        public async Task Passcode_TurnedOnChangedAndOff_UnderOneKey_BiometricSwitchUnlocksByFinger()
        {
            await fixture.Login();
            fixture.Dialogs.Clear();
            var security = await Open<SecuritySettingsViewModel>();
            // The security page loads its state asynchronously, so the switch is only toggled once
            // biometrics show as enabled and the passcode shows as off.
            await fixture.WaitFor(() => security.IsBiometricEnabled && security.BiometricInformation == AppResources.BiometricInformation && security.PasscodeSetting == AppResources.TurnPasscodeOn);
            var page = fixture.Shown;
            var biometricSwitch = await fixture.OnMain(() => All(page).OfType<Switch>().Single());
            await fixture.OnMain(() => biometricSwitch.IsToggled = true);
            Assert.Equal("True", Pref(AppPreferences.IsFingetAuthEnable));
            // "No" answers the confirmation raised by turning the switch off, so the switch flips
            // back on and the flag stays "True".
            fixture.Answers.Enqueue("No");
            await fixture.OnMain(() => biometricSwitch.IsToggled = false);
            await fixture.WaitFor(() => biometricSwitch.IsToggled && fixture.Dialogs.Any(d => d.Contains("Are you sure")));
            Assert.Equal("True", Pref(AppPreferences.IsFingetAuthEnable));

            fixture.Answers.Enqueue("Unrecognised finger");
            await fixture.OnMain(() => { fixture.App.SetStartPage(true); return true; });
            var unlock = await fixture.WaitForViewModel<BiometricAuthenticationViewModel>();
            // The wait requires exactly one dialog starting with "Authentication" and an empty
            // answer queue, so the queued answer has been taken by that dialog before the unlock
            // page is checked.
            await fixture.WaitFor(() => fixture.Dialogs.Count(d => d.StartsWith("Authentication")) == 1 && fixture.Answers.IsEmpty);
            Assert.IsType<BiometricAuthenticationPage>(fixture.Shown);
            fixture.Answers.Enqueue("Recognised finger");
            await fixture.OnMain(() => { unlock.BiometricLoginCommand.Execute(null); return true; });
            await fixture.WaitForViewModel<DashboardViewModel>();
            // The fingerprint flag is cleared here, or every later restart in the shared fixture
            // would open the unlock page.
            fixture.Resolve<ISettingService>().SavePreferences(AppPreferences.IsFingetAuthEnable.ToString(), "");
            security = await Open<SecuritySettingsViewModel>();

            await fixture.OnMain(() => { security.OnPinSettingClicked.Execute(null); return true; });
            var pin = await fixture.WaitForViewModel<PinAuthenticationViewModel>();
            // Setting a passcode takes two entries: after the first, the title asks to verify it.
            // A mismatched second entry keeps the same view model and saves nothing; a matching
            // one saves the key and returns to the settings page.
            await EnterPin("1234");
            Assert.Equal(AppResources.VerifyKeyText, pin.TitleText);
            await EnterPin("4321");
            Assert.Same(pin, fixture.Shown.BindingContext);
            Assert.True(string.IsNullOrEmpty(Pref(AppPreferences.PinAuthKey)));
            await EnterPin("1234");
            await fixture.WaitForViewModel<SecuritySettingsViewModel>();
            Assert.Equal("1234", Pref(AppPreferences.PinAuthKey));
            Assert.Equal(AppResources.TurnPasscodeOff, security.PasscodeSetting);

            await fixture.OnMain(() => { security.OnPinSettingUpdateClicked.Execute(null); return true; });
            pin = await fixture.WaitForViewModel<PinAuthenticationViewModel>();
            // A wrong current key keeps the title asking for the current key; then the current key
            // and the new key twice replace it.
            await EnterPin("9999");
            Assert.Equal(AppResources.EnterCurrentKeyText, pin.TitleText);
            await EnterPin("1234");
            await EnterPin("5678");
            await EnterPin("5678");
            await fixture.WaitForViewModel<SecuritySettingsViewModel>();
            Assert.Equal("5678", Pref(AppPreferences.PinAuthKey));
            Assert.Contains(fixture.Dialogs, d => d.Contains(AppResources.PasscodeSetSuccessfullyText));
            Assert.Contains(fixture.Dialogs, d => d.Contains(AppResources.PasscodeUpdatedSuccessfullyText));

            await fixture.OnMain(() => { security.OnPinSettingClicked.Execute(null); return true; });
            // Turning the passcode off is checked right after the command runs, with no page or
            // wait in between, so it takes effect within that main-thread call.
            Assert.True(string.IsNullOrEmpty(Pref(AppPreferences.PinAuthKey)));
            Assert.Equal(AppResources.TurnPasscodeOn, security.PasscodeSetting);
        }

        [Fact]
        public async Task Start_WithPasscode_OpensUnlockPage_RightPinOpensDashboard_LogoutKeepsPasscode()
        {
            await fixture.Login();
            // Runs the app's start-page logic again, as when the app is launched anew.
            Task<bool> Start() => fixture.OnMain(() => { fixture.App.SetStartPage(true); return true; });
            var dashboard = await fixture.WaitForViewModel<DashboardViewModel>();
            await Start();
            // With no passcode saved, a restart goes straight to a new dashboard, whose view model
            // differs from the earlier one.
            await fixture.WaitFor(() => fixture.App.MainPage is FlyoutPage flyout && flyout.Detail is NavigationPage detail && detail.CurrentPage.BindingContext != dashboard);

            fixture.Resolve<ISettingService>().SavePreferences(AppPreferences.PinAuthKey.ToString(), "2468");
            await Start();
            var unlock = await fixture.WaitForViewModel<BiometricAuthenticationViewModel>();
            fixture.Dialogs.Clear();
            // A wrong PIN shows the mismatch dialog and leaves the unlock page up; the right PIN
            // opens the dashboard.
            await fixture.OnMain(() => { unlock.PinCommandMethod("1111"); return true; });
            await fixture.WaitFor(() => fixture.Dialogs.Any(d => d.Contains("Entered key does not match.")));
            Assert.IsType<BiometricAuthenticationPage>(fixture.Shown);
            await fixture.OnMain(() => { unlock.PinCommandMethod("2468"); return true; });
            await fixture.WaitForViewModel<DashboardViewModel>();

            await Start();
            unlock = await fixture.WaitForViewModel<BiometricAuthenticationViewModel>();
            await fixture.OnMain(() => { unlock.LogoutCommand.Execute(null); return true; });
            await fixture.WaitForViewModel<LoginViewModel>();
            Assert.Equal("2468", Pref(AppPreferences.PinAuthKey));
            Assert.False(Preferences.Get(AppPreferences.IsLoggedIn.ToString(), false));
            // The PIN is cleared so later tests in the shared fixture don't start on the unlock
            // page.
            fixture.Resolve<ISettingService>().SavePreferences(AppPreferences.PinAuthKey.ToString(), "");
        }

        [Fact]
        public async Task Companies_FromDrawer_MakePrimarySyncs_ResetEmpties_DeleteRemoves_LastLogsOut()
        {
            await fixture.Login("NORTH/jane");
            // Logging in to both companies puts both in the user history; DEMO comes last, so Demo
            // Company is the current client.
            await fixture.Login("DEMO/jane");
            var drawer = await fixture.OnMain(() => (DrawerMenuViewModel)((FlyoutPage)fixture.App.MainPage).Flyout.BindingContext);
            await fixture.OnMain(() => { drawer.GoToSelectCompany.Execute(null); return true; });
            var companies = await fixture.WaitForViewModel<SelectCompanyViewModel>();
            Assert.Equal(new[] { "Demo Company", "North Depot" }, companies.UserHistories.Select(h => h.ClientName).OrderBy(n => n));

            fixture.Dialogs.Clear();
            var demoUrl = Pref(AppPreferences.ClientURL);
            // The first answer picks the action-sheet option, and the second answers the
            // confirmation that follows the authorization.
            fixture.Answers.Enqueue("Make Primary Client");
            fixture.Answers.Enqueue(AppResources.Cancel);
            await Tap(companies, "North Depot");
            await Authorize("jane", "jane1234");
            await fixture.WaitFor(() => fixture.Dialogs.Any(d => d.Contains("change the client to North Depot")));
            Assert.Equal(demoUrl, Pref(AppPreferences.ClientURL));

            fixture.Dialogs.Clear();
            fixture.Answers.Enqueue("Make Primary Client");
            fixture.Answers.Enqueue(AppResources.Yes);
            await Tap(companies, "North Depot");
            await Authorize("jane", "jane1234");
            // Making a company primary starts a full sync, so this wait allows 60 seconds instead
            // of the default 30.
            await fixture.WaitFor(() => fixture.Dialogs.Any(d => d.Contains(AppResources.SyncCompleteTitle)), 60);
            Assert.Equal("North Depot", Pref(AppPreferences.ClientName));
            Assert.EndsWith("northdepot.db", await fixture.OnMain(() => fixture.Resolve<IAppDatabase>().GetOrCreateConnection().DatabasePath));
            Assert.NotEmpty(await fixture.Resolve<ISystemFeatureRepository>().AllAsync());

            companies = await Open<SelectCompanyViewModel>();
            fixture.Answers.Enqueue("Reset North Depot Data");
            fixture.Answers.Enqueue(AppResources.Yes);
            await Tap(companies, "North Depot");
            await Authorize("jane", "jane1234");
            await fixture.WaitForViewModel<DashboardViewModel>();
            await fixture.WaitFor(() => fixture.Dialogs.Any(d => d.Contains("Reset North Depot data successfully")));
            // The reset completes after the dashboard appears, so the repository is polled up to
            // 50 times at 100 ms, about 5 seconds, before the final assertion.
            for (var i = 0; i < 50 && (await fixture.Resolve<ISystemFeatureRepository>().AllAsync()).Count > 0; i++)
            {
                await Task.Delay(100);
            }
            Assert.Empty(await fixture.Resolve<ISystemFeatureRepository>().AllAsync());

            companies = await Open<SelectCompanyViewModel>();
            var demoDb = fixture.Resolve<IDatabaseHelper>().DBPath("democompany");
            Assert.True(File.Exists(demoDb));
            fixture.Answers.Enqueue("Delete Demo Company");
            fixture.Answers.Enqueue(AppResources.Yes);
            await Tap(companies, "Demo Company");
            await Authorize("jane", "jane1234");
            await fixture.WaitForViewModel<DashboardViewModel>();
            Assert.False(File.Exists(demoDb));
            Assert.DoesNotContain("Demo Company", Preferences.Get(AppPreferences.UserHistory.ToString(), ""));

            companies = await Open<SelectCompanyViewModel>();
            fixture.Answers.Enqueue("Delete North Depot");
            fixture.Answers.Enqueue(AppResources.Yes);
            await Tap(companies, "North Depot");
            await Authorize("jane", "jane1234");
            // Deleting the last remaining company logs the user out to the login page.
            await fixture.WaitForViewModel<LoginViewModel>();
            Assert.DoesNotContain("North Depot", Preferences.Get(AppPreferences.UserHistory.ToString(), ""));
        }

        [Theory]
        [InlineData(true, "wrong")]
        [InlineData(false, "jane1234")]
        public async Task Companies_WrongPasswordOrOffline_Refused(bool online, string password)
        {
            await fixture.Login("NORTH/jane");
            await fixture.Login("DEMO/jane");
            var companies = await Open<SelectCompanyViewModel>();
            fixture.Dialogs.Clear();
            fixture.Answers.Enqueue("Make Primary Client");
            // Offline, tapping the company fails with the connectivity message before any
            // authorization popup, so Authorize is only called online.
            Connectivity.NetworkAccess = online ? NetworkAccess.Internet : NetworkAccess.None;
            try
            {
                await Tap(companies, "North Depot");
                if (online)
                {
                    await Authorize("jane", password);
                }
                var message = online ? AppResources.InvalidCredentials : "check your internet connection";
                await fixture.WaitFor(() => fixture.Dialogs.Any(d => d.Contains(message)));
            }
            finally
            {
                // Connectivity is restored even when the wait times out, because later tests share
                // it.
                Connectivity.NetworkAccess = NetworkAccess.Internet;
            }
            Assert.Equal("Demo Company", Pref(AppPreferences.ClientName));
        }

        [Theory]
        [InlineData("OLD/jane")]
        [InlineData("NEXT/jane")]
        public async Task Login_CompanyFailingTheVersionGate_OpensUpdatePage_ButtonOpensStore(string login)
        {
            // OLD and NEXT are companies that fail the app's version gate, so the login ends on
            // the update page instead of the dashboard.
            var viewModel = await fixture.ToLoginPage();
            await fixture.OnMain(() =>
            {
                viewModel.UserName = login;
                viewModel.Password = "jane1234";
                viewModel.LoginCommand.Execute(null);
                return true;
            });
            var update = await fixture.WaitForViewModel<ForceUpdateAppViewModel>();
            Assert.IsType<ForceUpdateAppPage>(fixture.Shown);

            var output = new StringWriter();
            var console = Console.Out;
            // The writer is synchronized because the main loop thread writes to it while this
            // thread polls it; the real console writer is restored in finally.
            Console.SetOut(TextWriter.Synchronized(output));
            try
            {
                await fixture.OnMain(() => { update.UseThisAppCommand.Execute(null); return true; });
                await fixture.WaitFor(() => output.ToString().Contains("Browser opens https://play.google.com/store/apps/details?id=com.example.mobile"));
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        [Fact]
        public async Task ForgotPassword_OpensFromLogin_BothButtonsCloseIt()
        {
            var login = await fixture.ToLoginPage();
            // The loop runs once for each of the page's two commands, reopening the page every
            // time, and each command must return to the login view model.
            foreach (var button in new Func<ForgotPasswordViewModel, System.Windows.Input.ICommand>[] { vm => vm.CancelCommand, vm => vm.ForogtPasswordCommand })
            {
                await fixture.OnMain(() => { login.ForgotPasswordCommand.Execute(null); return true; });
                var forgot = await fixture.WaitForViewModel<ForgotPasswordViewModel>();
                Assert.IsType<ForgotPasswordPage>(fixture.Shown);
                await fixture.OnMain(() => { button(forgot).Execute(null); return true; });
                await fixture.WaitForViewModel<LoginViewModel>();
            }
        }

        [Fact]
        public async Task NotificationSettings_FromSettingsList_ShowsPushAndEmailRows()
        {
            await fixture.Login();
            var settings = await Open<SettingsViewModel>();
            await fixture.WaitFor(() => settings.Settings != null);
            var row = settings.Settings.Single(s => s.Title == AppResources.NotificationSettings);
            await fixture.OnMain(() => { settings.SettingTappedCommand.Execute(new ItemTappedEventArgs(null, row, 0)); return true; });

            var notifications = await fixture.WaitForViewModel<NotificationSettingsViewModel>();
            // The order of the rows is checked as well as their titles: push first, then email.
            Assert.Equal(new[] { AppResources.PushNotification, AppResources.EmailNotification }, notifications.AutoSyncSettings.Select(s => s.SettingsType));
        }

        [Fact]
        public async Task SystemFeature_FirstSyncAddsItToOpenDrawer_OpensWebPageOnCompanyServer()
        {
            // The company's features are not synced yet when the drawer opens.
            await fixture.Login();
            // The features are deleted and the user logs in again, so the drawer opens before the
            // company's features have been synced.
            await fixture.Resolve<ISystemFeatureRepository>().DeleteAllAsync();
            await fixture.Login();
            var drawer = await fixture.OnMain(() =>
            {
                var flyout = (FlyoutPage)fixture.App.MainPage;
                flyout.IsPresented = true;
                return (DrawerMenuViewModel)flyout.Flyout.BindingContext;
            });
            // The settings entry shows that the drawer list has loaded; only then does the missing
            // DOCUMENTS entry prove anything.
            await fixture.WaitFor(() => drawer.DrawerMenuList?.Any(m => m.Title.EndsWith(AppResources.Settings.ToUpper())) == true);
            Assert.DoesNotContain(drawer.DrawerMenuList, m => m.Title == "DOCUMENTS");
            await fixture.OnMain(() => fixture.Resolve<ISyncHelper>().SyncData());
            await fixture.WaitFor(() => drawer.DrawerMenuList?.Any(m => m.Title == "DOCUMENTS") == true);
            // Selecting the drawer item is what opens the feature page.
            await fixture.OnMain(() => drawer.SelectedMenuItem = drawer.DrawerMenuList.Single(m => m.Title == "DOCUMENTS"));

            var feature = await fixture.WaitForViewModel<SystemFeatureViewModel>();
            // The feature URL is the company's client URL with "documents" appended, and the
            // page's WebView loads that same URL.
            Assert.Equal(Pref(AppPreferences.ClientURL) + "documents", feature.FeatureUrl);
            var page = fixture.Shown;
            var web = await fixture.OnMain(() => All(page).OfType<WebView>().Single());
            Assert.Equal(feature.FeatureUrl, ((UrlWebViewSource)web.Source).Url);
        }
    }
}
