/*
 * Drives the app's view models end to end through a shared fixture to submit, route, copy and
 * summarise forms, then checks the local repositories and a read-only copy of the server database.
 * Each test gets a fresh category page from Open, which logs in, syncs and picks the form from My
 * Forms, then writes answers straight into the question models. UI-bound steps go through Do so
 * they run on the main thread. Alerts are collected in fixture.Dialogs and prompts are answered
 * from queued fixture.Answers, so tests clear Dialogs before an action and then wait for a new
 * alert. A failing server is simulated by swapping the stored client URL.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BelraRo.Core.Enum;
using BelraRo.Core.Enums;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Interfaces.Services;
using BelraRo.Core.Models;
using BelraRo.Interfaces;
using BelraRo.Resources;
using BelraRo.ViewModels;
using SQLite;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace BelraRo.Tests
{
    // Submit, route, copy, summary and unsynced forms, from the category page of a form opened from My Forms.
    [Collection("App")]
    public class SubmissionTests : IAsyncLifetime
    {
        /// <summary>
        /// Shared by every test in the App collection; it supplies login, dialog capture,
        /// main-thread dispatch, service resolution and the test server.
        /// </summary>
        readonly AppFixture fixture;

        public SubmissionTests(AppFixture fixture) => this.fixture = fixture;

        /// <summary>
        /// Nothing to prepare here, because each test logs in itself through Open.
        /// </summary>
        public Task InitializeAsync() => Task.CompletedTask;

        // Each test logs out at its end, leaving the app as it starts.
        public Task DisposeAsync() => fixture.ToLoginPage();

        [Fact]
        public async Task Submit_ChecksRequiredAnswers_SendsAnswersAndFiles_CompletesWithServerId()
        {
            var form = await Open("Site Inspection");
            // Empties the submitted-forms repository before sending, so whatever it holds
            // afterwards comes from this test.
            await fixture.Resolve<ISubmittedFormsRepository>().DeleteAllAsync();
            // Send checks every required answer itself, though Next never ran, and refuses while one is missing.
            await Do(() => form.SendCommand.Execute(null));
            // Alerts are recorded as title, colon and message, so the required-field alert is
            // matched in full.
            await fixture.WaitFor(() => fixture.Dialogs.Contains($"{AppResources.Alert}: Please fill the data in required fields to submit the form."));

            // A random six-character suffix keeps the reference unique, so Submission finds
            // exactly one matching row even when earlier runs left others behind.
            var note = "Fence " + Guid.NewGuid().ToString("N").Substring(0, 6);
            Answer(form, "Notes", note);
            Answer(form, "Crew size", "4");
            Answer(form, "Rating", "3");
            Answer(form, "Date of visit", "2026-03-05");
            // A dash as the cost answer must reach the server as an empty string, as asserted
            // below.
            Answer(form, "Estimated cost", "-");
            // A required Hours answer is missing only while every hour is zero.
            form.Categories.SelectMany(c => c.FormSubmissionQuestions).Single(q => q.Question == "Hours worked").IsRequired = true;
            Answer(form, "Hours worked", "0|0|");
            // Cleared so that the wait below can only succeed on a fresh alert from this second
            // Send.
            fixture.Dialogs.Clear();
            await Do(() => form.SendCommand.Execute(null));
            await fixture.WaitFor(() => fixture.Dialogs.Contains($"{AppResources.Alert}: Please fill the data in required fields to submit the form."));
            // Ten regular hours make the answer present; on the server it becomes
            // Regular#10|Overtime#0, pairing each value with its hour type in order.
            Answer(form, "Hours worked", "10|0");
            var documents = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            // Three images are saved through the image service, each with its own answer type and
            // its own file under Documents/temp, and their ids become the answers.
            var photo = await Stored(Path.Combine(documents, "temp", $"IMG_{Guid.NewGuid():N}.png"), "ImageUpload");
            var signature = await Stored(Path.Combine(documents, "temp", $"SIGN_{Guid.NewGuid():N}.png"), "Signature");
            var routed = await Stored(Path.Combine(documents, "temp", $"RSIGN_{Guid.NewGuid():N}.png"), "RoutedSignature");
            // The document answer is a file path in external storage rather than an image id; the
            // few bytes written give it a non-empty upload.
            var pdf = Path.Combine(DependencyService.Get<IFileHelperService>().GetExternalStorage(), Guid.NewGuid().ToString("N") + ".pdf");
            File.WriteAllBytes(pdf, new byte[] { 37, 80, 68, 70 });
            Answer(form, "Site photos", photo.Id.ToString());
            Answer(form, "Inspector signature", signature.Id.ToString());
            Answer(form, "Supervisor signature", routed.Id.ToString());
            Answer(form, "Documents", pdf);

            await Send(form, AppResources.FormSubmissionSuccessMessage);

            // Found by the unique note, which must also become the submission's form reference.
            var sent = await Submission(note);
            Assert.Equal((FormSubmissionStatus.Submitted.ToString(), true), (sent.Status, sent.IsPublished));
            Assert.Equal(note, sent.FormReference.Trim());
            // Opened read-only on the server's database file, so the checks see what actually
            // arrived.
            using var server = Server();
            // The local FormSubmissionId must match a server Submission row whose IsFinalized is
            // 1.
            Assert.Equal(1, server.ExecuteScalar<int>("SELECT IsFinalized FROM Submission WHERE FormId = ?", sent.FormSubmissionId));
            // Answers are keyed by question text, so a question appearing twice would make
            // ToDictionary throw.
            var answers = server.Query<ServerAnswer>("SELECT Question, AnswerValue FROM SubmissionAnswer WHERE FormId = ?", sent.FormSubmissionId).ToDictionary(a => a.Question, a => a.AnswerValue);
            // The date sent as 2026-03-05 must arrive as 03/05/2026, and the supervisor answer
            // carries the stored image path instead of its id.
            Assert.Equal(("03/05/2026", "", "Regular#10|Overtime#0", routed.Path), (answers["Date of visit"], answers["Estimated cost"], answers["Hours worked"], answers["Supervisor signature"]));
            // The photo answer has no answer row on the server; only the file rows below account
            // for it.
            Assert.DoesNotContain("Site photos", answers.Keys);
            // ORDER BY rowid keeps the file rows in insertion order, and the length(Data) alias
            // fills ServerFile.Size.
            var files = server.Query<ServerFile>("SELECT AnswerValueType, Finalize, length(Data) AS Size FROM SubmissionFile WHERE FormId = ? ORDER BY rowid", sent.FormSubmissionId)
                .Select(f => $"{f.AnswerValueType} {f.Finalize} {f.Size > 0}");
            // Expected: an ImageUpload row with data, an empty ImageUpload row with Finalize set,
            // the document, then the inspector signature; no row has the RoutedSignature type.
            Assert.Equal(new[] { "ImageUpload False True", "ImageUpload True False", "FileUpload False True", "Signature False True" }, files);

            // A second form submitted after it: My Forms shows the last submitted date of both.
            form = await Open("Daily Log");
            Answer(form, "Work done", note);
            await Send(form, AppResources.FormSubmissionSuccessMessage);
            await FromDrawer<DashboardViewModel>(AppResources.Home);
            var forms = await FromDrawer<MyFormsViewModel>(AppResources.MyForms);
            // FormsData may still be null or empty right after navigation, hence the wait before
            // reading it.
            await fixture.WaitFor(() => forms.FormsData?.Count > 0);
            // Every row must show today's date; quoting the slashes keeps the current culture's
            // date separator from replacing them.
            Assert.Equal(new[] { DateTime.Now.ToString("MM'/'dd'/'yyyy") }, forms.FormsData.Select(f => f.LastSubmittedDate).Distinct());
        }

        /// <summary>
        /// Runs once retrying the single row and once through Sync All.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task Submit_ServerAnsweringAnError_FailsThenUnsyncedFormsSendsItAgain(bool syncAll)
        {
            var form = await Open("Daily Log");
            var work = "Poured " + Guid.NewGuid().ToString("N").Substring(0, 6);
            Answer(form, "Work done", work);
            // Against the broken URL the send must end in the failure alert and leave the
            // submission stored as Failed and unpublished.
            await WithBrokenServer(() => Send(form, AppResources.FormSubmissionFailedMessage));
            Assert.Equal((FormSubmissionStatus.Failed.ToString(), false), ((await Submission(work)).Status, (await Submission(work)).IsPublished));

            var unsynced = await Unsynced();
            // Found by the unique work text inside its form reference; Single fails if the row is
            // missing or duplicated.
            var row = unsynced.UnsyncedForms.Single(r => r.FormReference.Contains(work));
            // A failed row offers Resync, shows its sync control and is titled with the form name.
            Assert.Equal((AppResources.Resync, true, "Daily Log"), (row.SyncText, row.IsSyncVisible, row.Title));
            fixture.Dialogs.Clear();
            // The row is passed either way, so one Execute call covers both theory cases.
            await Do(() => (syncAll ? unsynced.SyncAllCommand : row.SyncCommand).Execute(row));
            await fixture.WaitFor(() => fixture.Dialogs.Contains($"{AppResources.Alert}: {AppResources.FormSubmissionSuccessMessage}"), 60);

            var sent = await Submission(work);
            Assert.Equal((FormSubmissionStatus.Submitted.ToString(), true), (sent.Status, sent.IsPublished));
            using (var server = Server())
            {
                Assert.Equal(work, server.ExecuteScalar<string>("SELECT AnswerValue FROM SubmissionAnswer WHERE FormId = ? AND Question = 'Work done'", sent.FormSubmissionId));
            }
            // Once sent, the row must drop out of the list shown by default.
            await fixture.WaitFor(() => !unsynced.UnsyncedForms.Any(r => r.FormReference.Contains(work)));
            await Do(() => unsynced.TogglePublishCommand.Execute(null));
            // After the toggle the row must appear again, now with its sync control hidden.
            await fixture.WaitFor(() => unsynced.UnsyncedForms.Any(r => r.FormReference.Contains(work) && !r.IsSyncVisible));
        }

        /// <summary>
        /// Covers a send from the category page and, with fromUnsynced, a failed send later retried
        /// by Sync All from the Unsynced Forms tab.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task Submit_PasswordChangedOnServer_LogsOutWithUnauthorizedAlert(bool fromUnsynced)
        {
            var form = await Open("Daily Log");
            var work = "Dug " + Guid.NewGuid().ToString("N").Substring(0, 6);
            Answer(form, "Work done", work);
            if (fromUnsynced)
            {
                await WithBrokenServer(() => Send(form, AppResources.FormSubmissionFailedMessage));
            }
            // Changing the password on the test server makes the app's stored credentials fail on
            // its next call.
            await fixture.PostToServer("/admin/password", "{\"UserName\":\"jane\",\"Password\":\"changed\"}");
            try
            {
                fixture.Dialogs.Clear();
                if (fromUnsynced)
                {
                    var unsynced = await Unsynced();
                    await Do(() => unsynced.SyncAllCommand.Execute(null));
                }
                else
                {
                    // Queues the reply to the submit confirmation before Send shows the prompt.
                    fixture.Answers.Enqueue(AppResources.Submit);
                    await Do(() => form.SendCommand.Execute(null));
                }
                // The rejection must return the app to the login page and show the unauthorized
                // alert.
                await fixture.WaitForViewModel<LoginViewModel>();
                await fixture.WaitFor(() => fixture.Dialogs.Contains($"{AppResources.Unauthorized}: {AppResources.UnauthorizedErrorMessage}"));
            }
            finally
            {
                // Runs in finally so a failing assertion cannot leave later tests in the
                // collection unable to log in.
                await fixture.PostToServer("/admin/password", "{\"UserName\":\"jane\",\"Password\":\"jane1234\"}");
            }
        }

        /// <summary>
        /// One case routes to a user and one to a group, chosen by answering the route prompt with
        /// Users or Groups.
        /// </summary>
        [Theory]
        [InlineData("Users", "Mike Ross")]
        [InlineData("Groups", "Supervisors")]
        public async Task Route_ToUserOrGroup_WithComment_SubmitsRouted(string kind, string target)
        {
            var form = await Open("Site Inspection");
            var note = "Route " + Guid.NewGuid().ToString("N").Substring(0, 6);
            Answer(form, "Notes", note);
            Answer(form, "Crew size", "2");
            Answer(form, "Rating", "3");
            Assert.True(form.IsRouteEnable);
            fixture.Answers.Enqueue(kind == "Users" ? AppResources.Users : AppResources.Groups);
            await Do(() => form.RouteCommand.Execute(null));
            var route = await fixture.WaitForViewModel<RouteUserViewModel>();
            // The list fills asynchronously, so the test waits for the target to appear; one named
            // user must be absent from it.
            await fixture.WaitFor(() => route.FilteredUsersData?.Any(u => u.FullName == target) == true);
            Assert.DoesNotContain(route.FilteredUsersData, u => u.FullName == "Jane Doe");

            fixture.Dialogs.Clear();
            // Simulates a tap by passing the item as ItemTappedEventArgs.Item, as a list view
            // would.
            await Do(() => route.UserTappedCommand.Execute(new ItemTappedEventArgs(null, route.FilteredUsersData.First(u => u.FullName == target), 0)));
            var popup = await fixture.WaitForViewModel<RouteCommentPopupViewModel>();
            Assert.Equal(AppResources.RouteConformationMessage + target, popup.ConformationMessage);
            // The Route button is found by walking the logical tree of the topmost modal page and
            // is clicked, so the popup's own click handler does the routing.
            var routeButton = await fixture.OnMain(() => Buttons(fixture.App.MainPage.Navigation.ModalStack.Last()).Single(b => b.Text == AppResources.Route));
            await Do(() =>
            {
                // The comment is set in the same main-thread action just before the click, so the
                // handler reads it.
                popup.RouteNotes = "please sign";
                routeButton.SendClicked();
            });
            await fixture.WaitFor(() => fixture.Dialogs.Contains($"{AppResources.Alert}: {AppResources.RoutingSuccessMessage}"), 60);

            var sent = await Submission(note);
            Assert.True(sent.IsRouted && sent.IsPublished);
            using var server = Server();
            // The server's stored JSON payload is parsed to check the routing fields.
            var payload = Newtonsoft.Json.Linq.JObject.Parse(server.ExecuteScalar<string>("SELECT Payload FROM Submission WHERE FormId = ?", sent.FormSubmissionId));
            var mike = "3f2504e0-4f89-41d3-9a0c-0305e82c3302";
            // Routing to a user must carry the fixed user id and no group; routing to a group must
            // carry group 1, while ?? turns a null user into an empty string for the comparison.
            Assert.Equal((true, kind == "Users" ? mike : "", kind == "Groups" ? "1" : null, "please sign"),
                ((bool)payload["IsRouted"], (string)payload["RouteFormToUser"] ?? "", (string)payload["RouteGroupID"], (string)payload["Notes"]));
        }

        /// <summary>
        /// A first submission supplies the answers, and a second draft of the same form copies them
        /// in from the copy page.
        /// </summary>
        [Fact]
        public async Task Copy_FromSubmittedFormOfSameEntity_TakesItsAnswers()
        {
            var form = await Open("Daily Log");
            var work = "Framed " + Guid.NewGuid().ToString("N").Substring(0, 6);
            Answer(form, "Work done", work);
            Answer(form, "Workers on site", "7");
            await Send(form, AppResources.FormSubmissionSuccessMessage);

            form = await Open("Daily Log");
            Answer(form, "Work done", "Draft");
            await Do(() => form.SaveCommand.Execute(null));
            // CurrentFormSubmission is static on the base view model, so it holds the form saved
            // last, here the draft.
            await fixture.WaitFor(() => BelraRo.Base.BaseFormsSubmissionViewModel.CurrentFormSubmission.Id > 0);
            var id = BelraRo.Base.BaseFormsSubmissionViewModel.CurrentFormSubmission.Id;
            Assert.True(form.IsCopyVisible);
            await Do(() => form.CopyCommand.Execute(null));
            var copy = await fixture.WaitForViewModel<CopyViewModel>();
            await fixture.WaitFor(() => copy.SubmittedForms?.Any(f => f.FormReference?.Contains(work) == true) == true);
            // Every form offered for copying must be the same form as the draft.
            Assert.All(copy.SubmittedForms, f => Assert.Equal("Daily Log", f.Title));
            var row = copy.SubmittedForms.First(f => f.FormReference.Contains(work));
            await Do(() => row.CopyCommand.Execute(row));
            // Copying must return to the same CategoryViewModel instance rather than open a new
            // one.
            Assert.Same(form, await fixture.WaitForViewModel<CategoryViewModel>());

            Assert.Contains(fixture.Dialogs, d => d.Contains(AppResources.SubmittedFormCopiedSuccessMessage));
            // The copied answers come in question order: the work text, then the worker count.
            Assert.Equal(new[] { work, "7" }, form.Categories.Single().FormSubmissionQuestions.Select(q => q.FormSubmissionAnswer.AnswerValue));

            // Saved again, the copied answers are this form's own.
            await Do(() => form.SaveCommand.Execute(null));
            // A fixed one-second pause lets the save finish, since no alert or flag marks its end
            // here.
            await Task.Delay(1000);
            // Reloads the draft by the id saved earlier to check that the answers were stored
            // under it.
            var saved = await fixture.Resolve<IFormSubmissionService>().GetFormSubmission(id);
            Assert.Equal(new[] { work, "7" }, saved.FormSubmissionCategories.Single().FormSubmissionQuestions.Select(q => q.FormSubmissionAnswer.AnswerValue));
        }

        [Fact]
        public async Task Summary_ShowsPdfOfCategoriesQuestionsAndAnswers()
        {
            var form = await Open("Daily Log");
            Answer(form, "Work done", "Roofing");
            await Do(() => form.SummaryCommand.Execute(null));
            var summary = await fixture.WaitForViewModel<SummaryViewModel>();
            Assert.NotNull(summary.PdfDocumentStream);
            var page = fixture.Shown;
            var text = await fixture.OnMain(() => string.Join(" ", Labels(page)));
            // The label texts, joined with spaces, must hold the page heading, category, question
            // and answer in this order, with the unanswered question last.
            Assert.Contains("Page 1: DAILY LOG Log Work done Roofing Workers on site", text);
        }

        // Logs in, syncs from the Sync page, and opens a new submission of the form from My Forms.
        async Task<CategoryViewModel> Open(string name)
        {
            await fixture.Login();
            var sync = await FromDrawer<SyncViewModel>(AppResources.Sync);
            // Waits for any sync in progress to end before starting one, so the completion alert
            // below belongs to this sync.
            await fixture.WaitFor(() => !fixture.App.IsSyncInProgress, 60);
            fixture.Dialogs.Clear();
            await Do(() => sync.SyncCommand.Execute(null));
            // Only the message after the colon is matched, whatever the alert's title.
            await fixture.WaitFor(() => fixture.Dialogs.Contains(": " + AppResources.SyncCompleteTitle) && !fixture.App.IsSyncInProgress, 60);

            var forms = await FromDrawer<MyFormsViewModel>(AppResources.MyForms);
            await fixture.WaitFor(() => forms.FormsData?.Any(f => f.Form.Name == name) == true);
            // Setting SelectedForm is what navigates to the category page.
            await Do(() => forms.SelectedForm = forms.FormsData.First(f => f.Form.Name == name));
            var form = await fixture.WaitForViewModel<CategoryViewModel>();
            // Answers can only be set once the categories have loaded.
            await fixture.WaitFor(() => form.Categories?.Count > 0);
            // Alerts from sync and navigation are cleared so callers start with an empty list.
            fixture.Dialogs.Clear();
            return form;
        }

        /// <summary>
        /// Opens a drawer entry and returns the view model of the page it shows; titles are matched
        /// by suffix against the upper-cased title, so any prefix before the name is ignored.
        /// </summary>
        async Task<T> FromDrawer<T>(string title)
        {
            // MainPage is cast to FlyoutPage, and the flyout's binding context is the drawer
            // menu's view model.
            var drawer = await fixture.OnMain(() => (DrawerMenuViewModel)((FlyoutPage)fixture.App.MainPage).Flyout.BindingContext);
            await fixture.WaitFor(() => drawer.DrawerMenuList?.Any(m => m.Title.EndsWith(title.ToUpper())) == true);
            await Do(() => drawer.SelectedMenuItem = drawer.DrawerMenuList.First(m => m.Title.EndsWith(title.ToUpper())));
            return await fixture.WaitForViewModel<T>();
        }

        /// <summary>
        /// Returns once the action has run on the main thread; the true result is there only
        /// because OnMain takes a function that returns a value.
        /// </summary>
        Task Do(Action action) => fixture.OnMain(() => { action(); return true; });

        /// <summary>
        /// Writes the value straight onto the question model; Single throws if the question text is
        /// missing or appears more than once across categories.
        /// </summary>
        static void Answer(CategoryViewModel form, string question, string value) =>
            form.Categories.SelectMany(c => c.FormSubmissionQuestions).Single(q => q.Question == question).FormSubmissionAnswer.AnswerValue = value;

        // Send, confirmed, and waits for the alert that ends it.
        async Task Send(CategoryViewModel form, string message)
        {
            fixture.Dialogs.Clear();
            fixture.Answers.Enqueue(AppResources.Submit);
            await Do(() => form.SendCommand.Execute(null));
            await fixture.WaitFor(() => fixture.Dialogs.Any(d => d.StartsWith(AppResources.Alert + ": ") && d.Contains(message)), 60);
        }

        // The company API's address points where the server answers 404 while the work runs.
        async Task WithBrokenServer(Func<Task> work)
        {
            // The URL in use before the change is kept and written back in finally, so later steps
            // use the real server even when the work throws.
            var url = Preferences.Get(AppPreferences.ClientURL.ToString(), "");
            Preferences.Set(AppPreferences.ClientURL.ToString(), fixture.ServerUrl + "/nowhere/api/");
            try
            {
                await work();
            }
            finally
            {
                Preferences.Set(AppPreferences.ClientURL.ToString(), url);
            }
        }

        async Task<UnsyncedFormsViewModel> Unsynced()
        {
            var dashboard = await FromDrawer<DashboardViewModel>(AppResources.Home);
            await fixture.WaitFor(() => dashboard.TabsCollection?.Any(t => t.Name == "UnsyncedForms" && t.BadgeCount > 0) == true);
            await Do(() => dashboard.SelectedDashboardItem = dashboard.TabsCollection.First(t => t.Name == "UnsyncedForms"));
            var unsynced = await fixture.WaitForViewModel<UnsyncedFormsViewModel>();
            await fixture.WaitFor(() => unsynced.UnsyncedForms?.Count > 0);
            return unsynced;
        }

        // An image file stored as the answer cells store one.
        async Task<FormAnswerImage> Stored(string path, string type)
        {
            // Creates the folder, writes a few bytes to the path and saves a new image record on
            // the main thread; callers then use its Id as the answer.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, new byte[] { 137, 80, 78, 71 });
            var image = new FormAnswerImage { Path = path, IsNew = true, FormAnswerType = type };
            await fixture.OnMain(() => fixture.Resolve<IFormAnswerImageService>().Save(image));
            return image;
        }

        /// <summary>
        /// Reads every local submission and returns the single one whose reference contains the
        /// text; it throws when there are none or several.
        /// </summary>
        async Task<FormSubmission> Submission(string reference) =>
            (await fixture.Resolve<IFormSubmissionRepository>().AllAsync()).Single(s => s.FormReference?.Contains(reference) == true);

        /// <summary>
        /// Each call opens a new read-only connection, which callers dispose with using.
        /// </summary>
        SQLiteConnection Server() => new SQLiteConnection(Path.Combine(fixture.Root, "server.db"), SQLiteOpenFlags.ReadOnly);

        /// <summary>
        /// Walks the logical tree depth-first, yielding each element before its children.
        /// </summary>
        static IEnumerable<Element> All(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(All));

        static IEnumerable<Button> Buttons(Element page) => All(page).OfType<Button>();

        static IEnumerable<string> Labels(Element page) => All(page).OfType<Label>().Select(l => l.Text);

        /// <summary>
        /// Row shape for the answer query; its property names match the selected columns.
        /// </summary>
        class ServerAnswer
        {
            public string Question { get; set; }
            public string AnswerValue { get; set; }
        }

        /// <summary>
        /// Size receives the length(Data) alias from the file query.
        /// </summary>
        class ServerFile
        {
            public string AnswerValueType { get; set; }
            public bool Finalize { get; set; }
            public int Size { get; set; }
        }
    }
}
