/*
 * Covers data sync and its settings against the test server, whose database the fixture keeps as
 * server.db under fixture.Root. Syncs are started from the Sync page and count as done once the
 * completion dialog is recorded and no sync is in progress. Checks compare local and server row
 * counts and read fixture.ServerLog to see which endpoints each sync requested. Auto-sync cases
 * edit the SyncSettings row directly to make an interval seem to have passed. Each test puts back
 * the settings it changed, so later tests in the shared App collection start with auto-sync quiet.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BelraRo.Base;
using BelraRo.Core.Enums;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Helpers;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;
using BelraRo.Models;
using BelraRo.Resources;
using BelraRo.ViewModels;
using SQLite;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace BelraRo.Tests
{
    [Collection("App")]
    public class SyncTests
    {
        readonly AppFixture fixture;

        public SyncTests(AppFixture fixture) => this.fixture = fixture;

        [Fact]
        public async Task Sync_FromSyncPage_FillsLocalTablesThenAsksOnlyForNewerRows()
        {
            // Logs in only; the first sync runs from the Sync page below.
            await fixture.Login();
            var sync = await FromDrawer<SyncViewModel>(AppResources.Sync);
            var progress = new List<string>();
            // Records every SyncProgressState value as it changes, because the intermediate states
            // pass too quickly to poll.
            sync.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(SyncViewModel.SyncProgressState)) progress.Add(sync.SyncProgressState); };

            await Sync(sync);

            Assert.Contains("Sync Starting...", progress);
            Assert.Contains("100% Syncing...", progress);
            Assert.StartsWith("Last Sync : ", sync.LastSync);
            Assert.StartsWith("Next Sync : ", sync.NextSync);
            var local = fixture.Resolve<IAppDatabase>().GetOrCreateConnection();
            // The server database is opened read-only, only to count rows.
            using (var server = new SQLiteConnection(Path.Combine(fixture.Root, "server.db"), SQLiteOpenFlags.ReadOnly))
            {
                // Keys are matched regardless of case, and each maps to the local table's own
                // spelling, which is used in the local COUNT query.
                var localTables = (await local.QueryScalarsAsync<string>("SELECT name FROM sqlite_master WHERE type = 'table'")).ToDictionary(t => t, StringComparer.OrdinalIgnoreCase);
                // Inventory headers and details go to each device once (pushed, then confirmed), so they are left out here.
                var shared = server.QueryScalars<string>("SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite%' AND name NOT IN ('InvMobile_Header', 'InvMobile_HeaderDetails')")
                    .Where(localTables.ContainsKey).ToList();
                // Guards against an empty list, which would make the count loop below check
                // nothing.
                Assert.Contains("FormCategoryQuestion", shared);
                foreach (var table in shared)
                {
                    // The table name is part of each compared pair, so a failure shows which
                    // table's counts differ.
                    Assert.Equal((table, server.ExecuteScalar<int>($"SELECT COUNT(*) FROM \"{table}\"")),
                        (table, await local.ExecuteScalarAsync<int>($"SELECT COUNT(*) FROM \"{localTables[table]}\"")));
                }
            }
            var drawer = await fixture.OnMain(() => (DrawerMenuViewModel)((FlyoutPage)fixture.App.MainPage).Flyout.BindingContext);
            // The DOCUMENTS item and the user's full name only appear after synced data is in
            // place.
            await fixture.WaitFor(() => drawer.DrawerMenuList.Any(m => m.Title.Contains("DOCUMENTS")) && drawer.DisplayName.Contains("Jane Doe"));

            // Row versions stored per table after the first full sync. The second sync must ask
            // from these and leave them unchanged.
            var stored = (await fixture.Resolve<IRowVersionsRepository>().AllAsync()).ToDictionary(r => r.TableName, r => r.LastRwVersion);
            // Only server log lines written after this point belong to the second sync.
            var mark = fixture.ServerLog.Count;
            await Sync(sync);
            var asked = fixture.ServerLog.Skip(mark).Where(l => l.Contains("Request starting")).ToList();
            // On the second sync these endpoints are not called at all.
            Assert.DoesNotContain(asked, l => l.Contains("FormSync/GetForms") || l.Contains("FormCategorySync/GetFormCategories") || l.Contains("InventorySync/GetTableData?tableName=InvMobile_Item&"));
            // User forms are asked for exactly once, from the stored row version. The trailing
            // space in the pattern makes the version match exactly, so a stored 12 does not also
            // match 120.
            Assert.Single(asked, l => l.Contains($"UserFormSync/GetUserFormsByRowVersion?rowVersion={stored["UserForm"]} "));
            Assert.Single(asked, l => l.Contains($"JobFormSync/GetJobForms?rowVersion={stored["JobForm"]} "));
            Assert.Equal(stored, (await fixture.Resolve<IRowVersionsRepository>().AllAsync()).ToDictionary(r => r.TableName, r => r.LastRwVersion));

            // A route group changed on the server replaces the stored row.
            using (var server = new SQLiteConnection(Path.Combine(fixture.Root, "server.db")))
            {
                // Seq holds the server's version counter. Bumping it and stamping route group 1
                // with the new value makes that row newer than the stored version.
                server.Execute("UPDATE Seq SET Value = Value + 1");
                server.Execute("UPDATE RouteGroup SET CompanyId = 7, RwVersion = (SELECT Value FROM Seq) WHERE Id = 1");
            }
            await Sync(sync);
            // The changed row replaces the local one rather than adding a second, so exactly one
            // row with CompanyId 7 remains.
            Assert.Equal(new[] { 7 }, (await local.QueryScalarsAsync<int>("SELECT CompanyId FROM RouteGroup")).ToArray());
        }

        [Theory]
        [InlineData(false, null, true)]
        [InlineData(true, "Sync Now", true)]
        [InlineData(true, "Remind Later", false)]
        public async Task AutoSync_IntervalPassed_SyncsAtOnceOrAsksFirst(bool confirm, string button, bool syncs)
        {
            await fixture.Login();
            await Sync(await FromDrawer<SyncViewModel>(AppResources.Sync));
            // The interval is 60 minutes and the last sync was 61 minutes ago, so a sync is due.
            // "before" marks SyncDisplayTime: if it still reads "before" afterwards, no sync ran.
            await SetSyncSettings(s => { s.AutosyncConfirmation = confirm; s.AutoSyncInterval = "60"; s.LastSyncedTime = DateTime.Now.AddMinutes(-61).ToString(); s.SyncDisplayTime = "before"; });
            try
            {
                fixture.Dialogs.Clear();
                // Opening Settings from the drawer is what the test expects to start the auto-sync
                // check.
                await OpenFromDrawer(AppResources.Settings);
                if (confirm)
                {
                    // With confirmation on, a modal popup offers the buttons. The chosen one is
                    // found by its text, clicked, and then awaited until it disappears.
                    Button popup = null;
                    await fixture.WaitFor(() => (popup = Buttons().FirstOrDefault(b => b.Text == button)) != null);
                    await fixture.OnMain(() => { popup.SendClicked(); return true; });
                    await fixture.WaitFor(() => !Buttons().Any(b => b.Text == button));
                }
                // Waits for any sync to end. When a sync is expected, it also waits for the
                // completion dialog, with the longer limit used for syncs.
                await fixture.WaitFor(() => !fixture.App.IsSyncInProgress && (!syncs || fixture.Dialogs.Contains(": " + AppResources.SyncCompleteTitle)), 60);

                // In every case, including "Remind Later", LastSyncedTime is expected to be reset
                // to about now.
                await WaitForSettings(s => DateTime.Now - Convert.ToDateTime(s.LastSyncedTime) < TimeSpan.FromMinutes(1));
                // The display time changes only when a sync actually ran.
                Assert.Equal(syncs, (await fixture.Resolve<ISyncSettingsRepository>().FirstOrDefaultAsync()).SyncDisplayTime != "before");
            }
            finally
            {
                // Turns confirmation off and marks a fresh sync, so no auto-sync fires in later
                // tests.
                await SetSyncSettings(s => { s.AutosyncConfirmation = false; s.LastSyncedTime = s.SyncDisplayTime = DateTime.Now.ToString(); });
            }
        }

        [Theory]
        [InlineData(0, 600, false)]
        [InlineData(1, 30, false)]
        [InlineData(2, 121, true)]
        [InlineData(4, 200, false)]
        [InlineData(8, 481, true)]
        public async Task SyncSettings_ChosenInterval_IsStoredInMinutesAndDrivesAutoSync(int hours, int minutesSinceSync, bool syncs)
        {
            await fixture.Login();
            await Sync(await FromDrawer<SyncViewModel>(AppResources.Sync));
            await Tap(await FromDrawer<SettingsViewModel>(AppResources.Settings), AppResources.SyncSettings);
            var options = await fixture.WaitForViewModel<SyncSettingsViewModel>();
            // Builds the option text from the hours: 0 gives "Manual", 1 gives "Every 1 hour" and
            // 2 gives "Every 2 hours".
            var option = options.syncSettings.Single(o => o.SyncTime == (hours == 0 ? "Manual" : $"Every {hours} hour{(hours > 1 ? "s" : "")}"));
            try
            {
                var list = options.syncSettings;
                await fixture.OnMain(() => { options.SyncSettingTappedCommand.Execute(new ItemTappedEventArgs(null, option, 0)); return true; });
                // Tapping an option replaces the list, so a new list reference shows that the
                // choice was handled.
                await fixture.WaitFor(() => options.syncSettings != list);
                // The interval is stored in minutes as text, so 2 hours becomes "120" and Manual
                // becomes "0".
                Assert.Equal((hours * 60).ToString(), (await fixture.Resolve<ISyncSettingsRepository>().FirstOrDefaultAsync()).AutoSyncInterval);

                // Sets the time since the last sync per case: 121 minutes passes a 2-hour
                // interval, while 200 does not pass 4 hours. Manual never syncs, even after 600
                // minutes.
                await SetSyncSettings(s => { s.LastSyncedTime = DateTime.Now.AddMinutes(-minutesSinceSync).ToString(); s.SyncDisplayTime = "before"; });
                fixture.Dialogs.Clear();
                // Runs the auto-sync check directly, with BaseViewModel's name as its argument.
                fixture.Resolve<ISyncHelper>().StartAutoSyncIfRequired(nameof(BaseViewModel));
                // The pause lets a sync that starts a little later be seen before waiting for it
                // to end.
                await Task.Delay(1500);
                await fixture.WaitFor(() => !fixture.App.IsSyncInProgress, 60);

                var settings = await fixture.Resolve<ISyncSettingsRepository>().FirstOrDefaultAsync();
                Assert.Equal(syncs, settings.SyncDisplayTime != "before");
            }
            finally
            {
                // Puts back a 60-minute interval and a fresh sync time.
                await SetSyncSettings(s => { s.AutoSyncInterval = "60"; s.LastSyncedTime = s.SyncDisplayTime = DateTime.Now.ToString(); });
            }
        }

        [Theory]
        [InlineData("false", true)]
        [InlineData("true", false)]
        public async Task Settings_AutoSyncConfirmationSwitch_IsStoredUnlessASyncIsUnfinished(string syncActive, bool stored)
        {
            await fixture.Login();
            await Sync(await FromDrawer<SyncViewModel>(AppResources.Sync));
            var settings = await FromDrawer<SettingsViewModel>(AppResources.Settings);
            await fixture.WaitFor(() => settings.Settings?.Count > 0);
            var toggle = settings.Settings.Single(s => s.IsSwitchControl);
            // The preference holds the text "true" or "false". "true" stands for an unfinished
            // sync.
            Preferences.Set(AppPreferences.IsSyncActive.ToString(), syncActive);
            fixture.Dialogs.Clear();
            try
            {
                // Sets the switch, then runs its command, as a tap on the switch does.
                await fixture.OnMain(() => { toggle.IsSwitchSelected = true; toggle.SwitchValueChanged.Execute(toggle); return true; });

                if (stored)
                {
                    await WaitForSettings(s => s.AutosyncConfirmation);
                }
                else
                {
                    // When refused, an alert appears and the switch is turned back off.
                    await fixture.WaitFor(() => fixture.Dialogs.Any(d => d.Contains("Sync is already in progress")) && !toggle.IsSwitchSelected);
                    Assert.False((await fixture.Resolve<ISyncSettingsRepository>().FirstOrDefaultAsync()).AutosyncConfirmation);
                }
            }
            finally
            {
                Preferences.Set(AppPreferences.IsSyncActive.ToString(), "false");
                await SetSyncSettings(s => s.AutosyncConfirmation = false);
            }
        }

        [Theory]
        [InlineData("Yes", 0)]
        [InlineData("Cancel", 2)]
        public async Task Settings_ResetSyncedData_EmptiesSyncedTablesAfterConfirm(string answer, int jobsLeft)
        {
            await fixture.Login();
            await Sync(await FromDrawer<SyncViewModel>(AppResources.Sync));
            fixture.Dialogs.Clear();
            // The answer to the reset confirmation is queued before the tap.
            fixture.Answers.Enqueue(answer);

            await Tap(await FromDrawer<SettingsViewModel>(AppResources.Settings), AppResources.ResetSyncedData);

            // "Yes" gives two dialogs, the confirmation and a second one that follows it. "Cancel"
            // leaves only the confirmation.
            await fixture.WaitFor(() => fixture.Dialogs.Count == (answer == "Yes" ? 2 : 1));
            // After the sync there are two jobs. A confirmed reset empties both the jobs and the
            // question tables.
            Assert.Equal(jobsLeft, (await fixture.Resolve<IJobRepository>().AllAsync()).Count);
            Assert.Equal(jobsLeft > 0, (await fixture.Resolve<IFormCategoryQuestionRepository>().AllAsync()).Any());
        }

        [Fact]
        public async Task Settings_Logout_ResetsPreferencesAndNextLoginGreetsWithFullName()
        {
            await fixture.Login();
            await Sync(await FromDrawer<SyncViewModel>(AppResources.Sync));
            // The device id is read before logout, to check that logout keeps it.
            var deviceId = Preferences.Get(AppPreferences.DeviceId.ToString(), "");
            var settings = await FromDrawer<SettingsViewModel>(AppResources.Settings);
            // Declining with "Not Now" must leave the Settings page shown.
            fixture.Answers.Enqueue(AppResources.NotNow);
            await Tap(settings, AppResources.Logout);
            await Task.Delay(500);
            Assert.IsType<SettingsViewModel>(fixture.Shown.BindingContext);

            fixture.Answers.Enqueue(AppResources.Yes);
            await Tap(settings, AppResources.Logout);

            var login = await fixture.WaitForViewModel<LoginViewModel>();
            // Logout clears the logged-in flag and the client name but keeps the device id, and it
            // adds the company to the user history.
            Assert.False(Preferences.Get(AppPreferences.IsLoggedIn.ToString(), true));
            Assert.Equal("", Preferences.Get(AppPreferences.ClientName.ToString(), ""));
            Assert.Equal(deviceId, Preferences.Get(AppPreferences.DeviceId.ToString(), ""));
            Assert.Contains("Demo Company", Preferences.Get(AppPreferences.UserHistory.ToString(), ""));
            // Logs in again with the code/user form. The greeting uses the user's full name.
            await fixture.OnMain(() => { login.UserName = "DEMO/jane"; login.Password = "jane1234"; login.LoginCommand.Execute(null); return true; });
            var greeting = await fixture.WaitForViewModel<GreetingsViewModel>();
            await fixture.WaitFor(() => greeting.LoggedInUser == string.Format(AppResources.HelloUser, "Jane Doe"));
            await fixture.WaitForViewModel<DashboardViewModel>();
        }

        [Fact]
        public async Task Sync_PasswordChangedOnServer_LogsOutWithUnauthorizedAlert()
        {
            await fixture.Login();
            var sync = await FromDrawer<SyncViewModel>(AppResources.Sync);
            fixture.Dialogs.Clear();
            // Changes the user's password on the test server, so the stored credentials stop
            // working.
            await fixture.PostToServer("/admin/password", "{\"UserName\":\"jane\",\"Password\":\"changed\"}");
            try
            {
                await fixture.OnMain(() => { sync.SyncCommand.Execute(null); return true; });

                await fixture.WaitForViewModel<LoginViewModel>();
                // The unauthorized alert is recorded as title, colon and message.
                await fixture.WaitFor(() => fixture.Dialogs.Contains($"{AppResources.Unauthorized}: {AppResources.UnauthorizedErrorMessage}"));
                Assert.False(Preferences.Get(AppPreferences.IsLoggedIn.ToString(), true));
            }
            finally
            {
                // Restores the password whatever the outcome, since later tests log in with it.
                await fixture.PostToServer("/admin/password", "{\"UserName\":\"jane\",\"Password\":\"jane1234\"}");
            }
        }

        // Opens a drawer item as a tap on its row does.
        async Task OpenFromDrawer(string title)
        {
            var drawer = await fixture.OnMain(() => (DrawerMenuViewModel)((FlyoutPage)fixture.App.MainPage).Flyout.BindingContext);
            // Matches titles that end with the upper-cased text, so any text before the name in a
            // menu title is allowed.
            await fixture.WaitFor(() => drawer.DrawerMenuList?.Any(m => m.Title.EndsWith(title.ToUpper())) == true);
            // Setting SelectedMenuItem performs the navigation a tap on the row would.
            await fixture.OnMain(() => drawer.SelectedMenuItem = drawer.DrawerMenuList.First(m => m.Title.EndsWith(title.ToUpper())));
        }

        async Task<T> FromDrawer<T>(string title)
        {
            await OpenFromDrawer(title);
            return await fixture.WaitForViewModel<T>();
        }

        async Task Tap(SettingsViewModel settings, string title)
        {
            await fixture.WaitFor(() => settings.Settings?.Count > 0);
            // Single throws if no setting, or more than one, has this title.
            await fixture.OnMain(() => { settings.SettingTappedCommand.Execute(new ItemTappedEventArgs(null, settings.Settings.Single(s => s.Title == title), 0)); return true; });
        }

        async Task Sync(SyncViewModel sync)
        {
            // Lets any sync that is already running finish first, so this sync starts from idle.
            await fixture.WaitFor(() => !fixture.App.IsSyncInProgress, 60);
            // Cleared so the completion dialog found below comes from this sync.
            fixture.Dialogs.Clear();
            await fixture.OnMain(() => { sync.SyncCommand.Execute(null); return true; });
            // The completion dialog is recorded with an empty title, as ": " followed by the
            // completion text.
            await fixture.WaitFor(() => fixture.Dialogs.Contains(": " + AppResources.SyncCompleteTitle) && !fixture.App.IsSyncInProgress, 60);
        }

        async Task SetSyncSettings(Action<SyncSettings> change)
        {
            var repository = fixture.Resolve<ISyncSettingsRepository>();
            // Reads the single settings row, changes it and writes it back. This throws if no row
            // exists yet.
            var settings = await repository.FirstOrDefaultAsync();
            change(settings);
            await repository.UpdateAsync(settings);
        }

        async Task WaitForSettings(Func<SyncSettings, bool> condition)
        {
            // Polls the stored settings up to 100 times at 100 ms, about 10 seconds, then asserts
            // once more so a timeout fails the test.
            for (var i = 0; i < 100 && !condition(await fixture.Resolve<ISyncSettingsRepository>().FirstOrDefaultAsync()); i++)
            {
                await Task.Delay(100);
            }
            Assert.True(condition(await fixture.Resolve<ISyncSettingsRepository>().FirstOrDefaultAsync()));
        }

        // The buttons on the top modal page (an auto-sync popup); run on the main thread.
        List<Button> Buttons() => fixture.App.MainPage.Navigation.ModalStack.LastOrDefault() is Page page ? All(page).OfType<Button>().ToList() : new List<Button>();

        /// <summary>
        /// Walks an element and all its logical descendants depth first, with each element before
        /// its children.
        /// </summary>
        static IEnumerable<Element> All(Element element) => new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(All));
    }
}
