/*
 * Drives My Forms, Jobs, the category page and Unfinished Forms through their view models, in the
 * way a user taps through them. Synced logs in and syncs. FromDrawer, OpenMyForm and Categories
 * lead to a form's category page, and Exit closes it by answering the confirmation. Dialog answers
 * are queued in fixture.Answers before the command that asks for them. The open submission is read
 * from the static CurrentFormSubmission, so each test works on one form at a time. Data that a
 * test seeds or changes, such as submitted forms and sync flags, is put back at the end, because
 * later tests in the App collection reuse the same fixture.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BelraRo.Base;
using BelraRo.Core.Enums;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Helpers;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;
using BelraRo.Interfaces;
using BelraRo.Resources;
using BelraRo.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace BelraRo.Tests
{
    // My Forms, Jobs, the category page, saving and unfinished forms, after the app's own sync.
    [Collection("App")]
    public class JobsTests
    {
        /// <summary>
        /// xUnit passes every class in the "App" collection the same fixture instance, so app state
        /// carries over from one test to the next.
        /// </summary>
        readonly AppFixture fixture;

        public JobsTests(AppFixture fixture) => this.fixture = fixture;

        /// <summary>
        /// Logs in, then runs a full data sync on the main thread so forms and jobs exist locally.
        /// Returns the dashboard view model that Login gives, which is used for tile checks.
        /// </summary>
        async Task<DashboardViewModel> Synced()
        {
            var dashboard = await fixture.Login();
            await fixture.OnMain(() => fixture.Resolve<ISyncHelper>().SyncData());
            return dashboard;
        }

        // Taps a drawer item and waits for its screen.
        async Task<T> FromDrawer<T>(string title)
        {
            // The drawer's view model is the BindingContext of the FlyoutPage's Flyout. The cast
            // throws if MainPage is not a FlyoutPage.
            var drawer = await fixture.OnMain(() => (DrawerMenuViewModel)((FlyoutPage)fixture.App.MainPage).Flyout.BindingContext);
            // The menu list may still be loading, so wait for an exact title match before
            // selecting it.
            await fixture.WaitFor(() => drawer.DrawerMenuList?.Any(m => m.Title == title) == true);
            // Setting SelectedMenuItem is what navigates to the screen.
            await fixture.OnMain(() => drawer.SelectedMenuItem = drawer.DrawerMenuList.First(m => m.Title == title));
            return await fixture.WaitForViewModel<T>();
        }

        async Task<CategoryViewModel> OpenMyForm(string name)
        {
            // Matches the drawer title exactly. SyncTests matches by ending instead.
            var forms = await FromDrawer<MyFormsViewModel>("MY FORMS");
            await fixture.WaitFor(() => forms.FilteredFormsData?.Count > 0);
            // First throws if no form has that name. Selecting a form starts a submission and
            // opens its category page.
            await fixture.OnMain(() => forms.SelectedForm = forms.FilteredFormsData.First(f => f.Form.Name == name));
            return await Categories();
        }

        async Task<CategoryViewModel> Categories()
        {
            var category = await fixture.WaitForViewModel<CategoryViewModel>();
            // The page counts as ready only once its categories are loaded, because Question reads
            // answers from them.
            await fixture.WaitFor(() => category.Categories?.Count > 0);
            return category;
        }

        async Task Exit(CategoryViewModel category)
        {
            // The exit command asks for confirmation, so the Yes answer must be queued before the
            // command runs.
            fixture.Answers.Enqueue(AppResources.Yes);
            await Do(() => category.ExitFormCommand.Execute(null));
            // Waits for any page other than the category page, because exit goes back to whichever
            // screen opened the form.
            await Until(shown => !(shown is CategoryViewModel));
        }

        // The open form's submission (one at a time).
        static FormSubmission Submission => BaseFormsSubmissionViewModel.CurrentFormSubmission;

        /// <summary>
        /// Wraps a void action for OnMain. The returned true only gives the lambda a result.
        /// </summary>
        Task Do(Action action) => fixture.OnMain(() => { action(); return true; });

        // Waits until the shown page's view model passes the test.
        async Task Until(Func<object, bool> test)
        {
            // Polls up to 300 times at 100 ms, about 30 seconds, and stops as soon as the test
            // passes. The assert then names the shown page's type if it never did.
            for (var i = 0; i < 300 && !test(fixture.Shown?.BindingContext); i++)
            {
                await Task.Delay(100);
            }
            Assert.True(test(fixture.Shown?.BindingContext), "shown: " + fixture.Shown?.GetType().Name);
        }

        // Starts a Daily Log, answers its first question and saves it; returns the saved submission's id.
        async Task<int> SaveDailyLog(string work)
        {
            var category = await OpenMyForm("Daily Log");
            await Do(() =>
            {
                // Question returns the live answer object, so this writes straight into the open
                // submission before Save.
                Question(category, "Work done").AnswerValue = work;
                category.SaveCommand.Execute(null);
            });
            // A new submission has Id 0, and its Id becomes positive once saved, so this waits for
            // the save to finish.
            await fixture.WaitFor(() => Submission.Id > 0);
            // The Id is copied before Exit, because exiting may replace the static submission.
            var id = Submission.Id;
            await Exit(category);
            return id;
        }

        /// <summary>
        /// Flattens the questions of all categories and takes the first whose text matches. It
        /// throws if none does.
        /// </summary>
        static FormSubmissionAnswer Question(CategoryViewModel category, string text) =>
            category.Categories.SelectMany(c => c.FormSubmissionQuestions).First(q => q.Question == text).FormSubmissionAnswer;

        // A dashboard tile's count; read on the main thread.
        static int Tile(DashboardViewModel dashboard, string name) => dashboard.TabsCollection?.FirstOrDefault(t => t.Name == name)?.BadgeCount ?? -1;

        [Fact]
        public async Task MyForms_ListsUserFormsWithLastSubmittedDate_SearchFilters_TapOpensNewSubmission()
        {
            // Only logs in and syncs; the returned dashboard is not needed here.
            await Synced();
            var userName = Preferences.Get(AppPreferences.Username.ToString(), "");
            var submitted = fixture.Resolve<ISubmittedFormsRepository>();
            // Clears SubmittedForms, then seeds one row for form 2 and this user, so the
            // last-submitted date has a known value. The same table is cleared again at the end of
            // the test.
            await submitted.DeleteAllAsync();
            await submitted.InsertAsync(new SubmittedForms { FormId = 2, FormTypes = "UserForm", UserName = userName, LastSubmittedDate = "12/01/2026 09:30" });

            var forms = await FromDrawer<MyFormsViewModel>("MY FORMS");
            await fixture.WaitFor(() => forms.FilteredFormsData?.Count > 0);

            // Asserts both the names and their order as the list shows them.
            Assert.Equal(new[] { "Daily Log", "Site Inspection" }, forms.FilteredFormsData.Select(f => f.Form.Name));
            Assert.Equal("12/01/2026 09:30", forms.FormsData.Single(f => f.UserForm.ServerId == 2).LastSubmittedDate);
            // "insp" matches "Site Inspection" despite the case difference and leaves out "Daily
            // Log".
            await fixture.OnMain(() => forms.SearchText = "insp");
            Assert.Equal(new[] { "Site Inspection" }, forms.FilteredFormsData.Select(f => f.Form.Name));
            await fixture.OnMain(() => forms.SelectedForm = forms.FilteredFormsData[0]);
            var category = await Categories();
            // The category page shows the form name in upper case.
            Assert.Equal("SITE INSPECTION", category.FormTitle);
            // A freshly opened form has no stored submission yet: its Id is 0 and its entity type
            // is UserForm.
            Assert.Equal(0, Submission.Id);
            Assert.Equal("UserForm", Submission.EntityType);
            await Exit(category);
            await submitted.DeleteAllAsync();
        }

        [Fact]
        public async Task Jobs_FollowStoredSortOption_TapJobListsItsForms_FormOpensForTheJob()
        {
            await Synced();
            var jobs = await FromDrawer<JobsViewModel>("JOBS");
            await fixture.WaitFor(() => jobs.JobsGroup?.Count > 0);

            // Pairs a sort option index with the group keys it should produce. Option 0 is stored
            // as "ById" and puts every job under "J". Option 1 is stored as "ByName" and groups by
            // first letter, so Harbor Bridge goes under H and Main Street Tower under M.
            foreach (var (option, keys) in new[] { (0, new[] { "J" }), (1, new[] { "H", "M" }) })
            {
                // Sorting opens its own page; tapping an option there returns to the Jobs page.
                await Do(() => jobs.SortOptionsCommand.Execute(null));
                var sorting = await fixture.WaitForViewModel<JobSortingViewModel>();
                await Do(() => sorting.SortOptionTappedCommand.Execute(new ItemTappedEventArgs(null, sorting.SortOptions[option], option)));
                await fixture.WaitForViewModel<JobsViewModel>();
                Assert.Equal(option == 0 ? "ById" : "ByName", Preferences.Get(AppPreferences.SortOption.ToString(), ""));
                // The same Jobs view model instance is expected to regroup, so the loop keeps
                // polling its JobsGroup.
                await fixture.WaitFor(() => jobs.JobsGroup.Select(g => g.Key).SequenceEqual(keys));
            }
            // The names are ordered here because the list order depends on the sort option chosen
            // last.
            Assert.Equal(new[] { "Harbor Bridge", "Main Street Tower" }, jobs.Jobs.Select(j => j.Name).OrderBy(n => n));

            var job = jobs.Jobs.Single(j => j.Name == "Main Street Tower");
            await Do(() => jobs.JobsTappedCommand.Execute(new ItemTappedEventArgs(null, job, 0)));
            var jobForms = await fixture.WaitForViewModel<JobFormsViewModel>();
            // Main Street Tower is expected to have exactly two job forms.
            await fixture.WaitFor(() => jobForms.JobFilteredFormsData?.Count == 2);
            Assert.Equal("Main Street Tower", jobForms.Title);
            await fixture.OnMain(() => jobForms.SelectedForm = jobForms.JobFilteredFormsData.First(f => f.Form.Name == "Daily Log"));
            var category = await Categories();
            // A form opened from a job is tied to a JobForm rather than a UserForm.
            Assert.Equal("JobForm", Submission.EntityType);
            // For job forms, EntityId is the JobForm's ServerId. Looking that row up links the
            // submission back to the tapped job.
            Assert.Equal(job.ServerId, (await fixture.Resolve<IJobFormRepository>().FirstOrDefaultAsync(f => f.ServerId == Submission.EntityId)).JobId);
            await Exit(category);
        }

        [Fact]
        public async Task Category_TapOpensQuestions_SaveStoresAnswersWithToast_ExitAsksThenCloses()
        {
            await Synced();
            var category = await OpenMyForm("Daily Log");
            // Selecting a category opens its question page, which takes the category's name as its
            // title.
            await fixture.OnMain(() => category.SelectedCategory = category.Categories[0]);
            var questions = await fixture.WaitForViewModel<NewFormViewModel>();
            Assert.Equal("Log", questions.Title);
            await fixture.OnMain(() =>
            {
                Question(category, "Work done").AnswerValue = "Poured slab";
                Question(category, "Workers on site").AnswerValue = "4";
                // The pop task is handed back to OnMain, and the answers stay on the submission
                // once the page closes.
                return fixture.Resolve<INavigationService>().PopAsync();
            });
            await fixture.WaitForViewModel<CategoryViewModel>();

            // The success toast is checked by its "Toast: " line on standard output. Console
            // output is captured for the save only.
            var console = Console.Out;
            var output = new StringWriter();
            // Synchronized serializes writes from other threads while the test reads the text.
            Console.SetOut(TextWriter.Synchronized(output));
            try
            {
                await Do(() => category.SaveCommand.Execute(null));
                await fixture.WaitFor(() => output.ToString().Contains("Toast: " + AppResources.FormSavedSuccessMessage));
            }
            finally
            {
                // Restored in finally, so a timed-out wait does not leave Console redirected for
                // later tests.
                Console.SetOut(console);
            }
            // Reloads the submission by Id through the service, so the assertions check what was
            // stored, not the in-memory copy.
            var saved = await fixture.Resolve<IFormSubmissionService>().GetFormSubmission(Submission.Id);
            var answers = saved.FormSubmissionCategories.SelectMany(c => c.FormSubmissionQuestions).Select(q => q.FormSubmissionAnswer?.AnswerValue).ToList();
            Assert.Contains("Poured slab", answers);
            Assert.Contains("4", answers);
            // Daily Log has a single category, named "Log".
            Assert.Equal("Log", saved.FormSubmissionCategories.Single().Name);

            // Cleared so the assertion below sees only the exit confirmation.
            fixture.Dialogs.Clear();
            await Exit(category);
            Assert.Contains(fixture.Dialogs, d => d.Contains(AppResources.ExitConfirmation));
            // The form was opened from My Forms, so exit returns there.
            Assert.IsType<MyFormsViewModel>(fixture.Shown.BindingContext);
        }

        [Fact]
        public async Task Unfinished_ListsSavedForm_TapReopensWithAnswers_DeleteAfterConfirm_TilesFollow()
        {
            var dashboard = await Synced();
            // Takes a baseline count, since earlier tests may have left unfinished forms.
            var before = await fixture.OnMain(async () => (await fixture.Resolve<IFormSubmissionService>().GetUnfinishedForms()).Count());
            var id = await SaveDailyLog("Formwork");
            // Goes back to the dashboard so its tiles refresh.
            await fixture.OnMain(() => fixture.Resolve<INavigationService>().PopToRootAsync());
            // Tile returns -1 while the tile is missing. The expected count is the baseline plus
            // the one form just saved.
            await fixture.WaitFor(() => Tile(dashboard, "UnfinishedForms") == before + 1);

            var unfinished = await FromDrawer<UnfinishedFormsViewModel>("UNFINISHED");
            await fixture.WaitFor(() => unfinished.UnfinishedForms?.Any(f => f.FormSubmissionId == id) == true);
            var row = unfinished.UnfinishedForms.First(f => f.FormSubmissionId == id);
            Assert.Equal("Daily Log", row.Title);
            await fixture.OnMain(() => unfinished.SelectedForm = row);
            var category = await Categories();
            Assert.Equal(id, Submission.Id);
            Assert.Equal("Formwork", Question(category, "Work done").AnswerValue);
            await Exit(category);

            // ShowOptionCommand asks twice. The first answer picks DeleteForm from the options,
            // and the second confirms with Yes. Answers are used in queue order.
            fixture.Answers.Enqueue(AppResources.DeleteForm);
            fixture.Answers.Enqueue(AppResources.Yes);
            await Do(() => unfinished.ShowOptionCommand.Execute(row));
            // Deletion must both remove the row from the list and bring the tile back to the
            // baseline.
            await fixture.WaitFor(() => !unfinished.UnfinishedForms.Contains(row) && Tile(dashboard, "UnfinishedForms") == before);
            Assert.DoesNotContain(await fixture.Resolve<IFormSubmissionService>().GetUnfinishedForms(), f => f.Id == id);
        }

        [Theory]
        [InlineData("MyForms", typeof(MyFormsViewModel))]
        [InlineData("MyJobs", typeof(JobsViewModel))]
        [InlineData("UnfinishedForms", typeof(UnfinishedFormsViewModel))]
        [InlineData("UnsyncedForms", typeof(UnsyncedFormsViewModel))]
        public async Task Dashboard_TileShowsCountAndOpensItsScreen(string name, Type screen)
        {
            var dashboard = await Synced();
            var submissions = fixture.Resolve<IFormSubmissionService>();
            // The expected count comes from the same services that feed the tiles. The default arm
            // covers UnsyncedForms.
            var count = name switch
            {
                "MyForms" => (await fixture.Resolve<IUserFormService>().GetUserForms()).Count(),
                "MyJobs" => (await fixture.Resolve<IJobService>().GetAllActiveJobWhichHasJobForms()).Count(),
                "UnfinishedForms" => (await submissions.GetUnfinishedForms()).Count(),
                _ => await submissions.GetCountOfUnsyncedForms()
            };
            // Polling covers the time before the tile appears, when Tile returns -1, and before it
            // is updated.
            await fixture.WaitFor(() => Tile(dashboard, name) == count);

            await fixture.OnMain(() => dashboard.SelectedDashboardItem = dashboard.TabsCollection.First(t => t.Name == name));
            // Passes when the shown page's view model has exactly the expected type.
            await Until(shown => shown?.GetType() == screen);
        }

        // A form does not open while a sync runs or after a sync that did not complete.
        [Theory]
        [InlineData("MY FORMS", true)]
        [InlineData("MY FORMS", false)]
        [InlineData("JOBS", true)]
        [InlineData("JOBS", false)]
        [InlineData("UNFINISHED", true)]
        [InlineData("UNFINISHED", false)]
        public async Task OpenForm_DuringOrAfterUnfinishedSync_AlertsAndStays(string screen, bool syncRunning)
        {
            // Starts from a completed sync, so the flags below are the only thing that blocks
            // opening a form.
            await Synced();
            if (screen == "UNFINISHED")
            {
                // The Unfinished screen needs at least one saved form to tap.
                await SaveDailyLog("Blocked");
            }
            var info = fixture.Resolve<ISyncDataInfoRepository>();
            // Reuses the stored sync info row if there is one, or a new row otherwise.
            var row = await info.FirstOrDefaultAsync() ?? new SyncDataInfo();
            // When syncRunning is true, the in-progress flag is set and the last sync counts as
            // complete. When it is false, no sync runs but the last sync counts as incomplete.
            // Each case sets exactly one blocking condition, and each has its own alert.
            await fixture.OnMain(() => fixture.App.IsSyncInProgress = syncRunning);
            row.SyncCompleted = syncRunning;
            await info.InsertOrReplaceAsync(row);
            fixture.Dialogs.Clear();
            try
            {
                switch (screen)
                {
                    case "MY FORMS":
                        var forms = await FromDrawer<MyFormsViewModel>(screen);
                        await fixture.WaitFor(() => forms.FilteredFormsData?.Count > 0);
                        // Taps the first form without regard to which one, since opening any form
                        // should be blocked.
                        await fixture.OnMain(() => forms.SelectedForm = forms.FilteredFormsData[0]);
                        break;
                    case "JOBS":
                        var jobs = await FromDrawer<JobsViewModel>(screen);
                        await fixture.WaitFor(() => jobs.Jobs?.Count > 0);
                        await Do(() => jobs.JobsTappedCommand.Execute(new ItemTappedEventArgs(null, jobs.Jobs[0], 0)));
                        var jobForms = await fixture.WaitForViewModel<JobFormsViewModel>();
                        await fixture.WaitFor(() => jobForms.JobFilteredFormsData?.Count > 0);
                        await fixture.OnMain(() => jobForms.SelectedForm = jobForms.JobFilteredFormsData[0]);
                        break;
                    default:
                        var unfinished = await FromDrawer<UnfinishedFormsViewModel>(screen);
                        await fixture.WaitFor(() => unfinished.UnfinishedForms?.Count > 0);
                        await fixture.OnMain(() => unfinished.SelectedForm = unfinished.UnfinishedForms[0]);
                        break;
                }
                var message = syncRunning ? AppResources.UnableToOpenCategory : AppResources.SyncIncompleteMessage;
                await fixture.WaitFor(() => fixture.Dialogs.Any(d => d.Contains(message)));
                // Gives any late navigation time to happen before checking that the category page
                // was not shown.
                await Task.Delay(300);
                Assert.False(fixture.Shown.BindingContext is CategoryViewModel);
            }
            finally
            {
                // Clears both flags whatever the outcome, so later tests can open forms.
                await fixture.OnMain(() => fixture.App.IsSyncInProgress = false);
                row.SyncCompleted = true;
                await info.InsertOrReplaceAsync(row);
            }
        }

        // Answering no keeps the form open, or the unfinished form in place.
        [Theory]
        [InlineData("exit")]
        [InlineData("delete")]
        public async Task Confirmation_AnsweredNo_ChangesNothing(string action)
        {
            await Synced();
            var id = await SaveDailyLog("Kept");
            var unfinished = await FromDrawer<UnfinishedFormsViewModel>("UNFINISHED");
            await fixture.WaitFor(() => unfinished.UnfinishedForms?.Any(f => f.FormSubmissionId == id) == true);
            var row = unfinished.UnfinishedForms.First(f => f.FormSubmissionId == id);
            if (action == "exit")
            {
                await fixture.OnMain(() => unfinished.SelectedForm = row);
                var category = await Categories();
                // Declines the exit confirmation, so the category page must stay.
                fixture.Answers.Enqueue(AppResources.No);
                await Do(() => category.ExitFormCommand.Execute(null));
                await Task.Delay(500);
                // Assert.Same checks that the same view model instance is still shown, not a newly
                // opened one.
                Assert.Same(category, fixture.Shown.BindingContext);
                // Closes the form properly, so the next test does not start with it open.
                await Exit(category);
            }
            else
            {
                // Chooses DeleteForm, then declines the confirmation.
                fixture.Answers.Enqueue(AppResources.DeleteForm);
                fixture.Answers.Enqueue(AppResources.No);
                await Do(() => unfinished.ShowOptionCommand.Execute(row));
                await Task.Delay(500);
                Assert.Contains(row, unfinished.UnfinishedForms);
            }
            // In both cases the saved submission must still be among the unfinished forms.
            Assert.Contains(await fixture.Resolve<IFormSubmissionService>().GetUnfinishedForms(), f => f.Id == id);
        }
    }
}
