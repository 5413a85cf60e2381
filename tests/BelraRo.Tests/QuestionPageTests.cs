/*
 * Tests of the form question page that work the real Xamarin.Forms views: they realize the list's
 * cells, type into fields, press buttons, tap gesture recognizers and pick from list pages as a
 * user does, then check the stored answers. Open logs in, syncs and opens a category; Reopen
 * leaves and comes back through the unfinished forms; both go through Category, which waits for
 * the page with Settled. Answer, Tap and Pick act on cells that Cells and Cell find. Save stores
 * the submission and returns its id, and Answers flattens that submission into question-to-value
 * pairs. The field form holds the categories page of the open form, set by Open and Reopen.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using BelraRo.Base;
using BelraRo.Core.Interfaces.Helpers;
using BelraRo.Core.Models;
using BelraRo.Resources;
using BelraRo.ViewModels;
using BelraRo.Views;
using Xamarin.Forms;
using Xunit;

namespace BelraRo.Tests
{
    // The question page (Site Inspection from the seed): each answer cell as a user works it, Save and reopen, and the page's rules.
    [Collection("App")]
    public class QuestionPageTests
    {
        readonly AppFixture fixture;

        public QuestionPageTests(AppFixture fixture) => this.fixture = fixture;

        /// <summary>
        /// Runs an Action on the main thread through the fixture's value-returning OnMain.
        /// </summary>
        Task Do(Action action) => fixture.OnMain(() => { action(); return true; });

        /// <summary>
        /// Yields the element itself and then every logical descendant, depth first.
        /// </summary>
        static IEnumerable<Element> All(Element element) => new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(All));

        /// <summary>
        /// Each cell's binding context is the question it shows.
        /// </summary>
        static FormSubmissionQuestion Q(Cell cell) => (FormSubmissionQuestion)cell.BindingContext;

        /// <summary>
        /// The categories page of the form that is open now: Category selects in it and Reopen
        /// exits through it.
        /// </summary>
        CategoryViewModel form;

        /// <summary>
        /// Waits until the drawer lists the menu entry, selects it and returns the view model of
        /// the page that opens.
        /// </summary>
        async Task<T> FromDrawer<T>(string title)
        {
            var drawer = await fixture.OnMain(() => (DrawerMenuViewModel)((FlyoutPage)fixture.App.MainPage).Flyout.BindingContext);
            await fixture.WaitFor(() => drawer.DrawerMenuList?.Any(m => m.Title == title) == true);
            await Do(() => drawer.SelectedMenuItem = drawer.DrawerMenuList.First(m => m.Title == title));
            return await fixture.WaitForViewModel<T>();
        }

        // Logs in, syncs and opens a new Site Inspection at the named category.
        async Task<NewFormViewModel> Open(string category)
        {
            await fixture.OnMain(async () =>
            {
                // Modal pages left open by an earlier test would cover the drawer, so all of them
                // are popped, without animation.
                while (fixture.App.MainPage.Navigation.ModalStack.Count > 0)
                {
                    await fixture.App.MainPage.Navigation.PopModalAsync(false);
                }
            });
            await fixture.Login();
            // Clearing the dialogs first means the wait below can only be satisfied by this sync's
            // own closing alert.
            fixture.Dialogs.Clear();
            await fixture.OnMain(() => fixture.Resolve<ISyncHelper>().SyncData());
            // The sync's closing alert comes later; it would take an answer meant for a cell.
            await fixture.WaitFor(() => fixture.Dialogs.Any(d => d.Contains(AppResources.SyncCompleteTitle)));
            var forms = await FromDrawer<MyFormsViewModel>("MY FORMS");
            await fixture.WaitFor(() => forms.FilteredFormsData?.Count > 0);
            // The forms page lists the forms from the seed; the Site Inspection form is selected
            // by name.
            await Do(() => forms.SelectedForm = forms.FilteredFormsData.First(f => f.Form.Name == "Site Inspection"));
            form = await fixture.WaitForViewModel<CategoryViewModel>();
            return await Category(category);
        }

        // Leaves the form (Back to its categories, then Cancel) and opens it again from the unfinished forms.
        async Task<NewFormViewModel> Reopen(int id, string category)
        {
            // Goes back from the question page to the form's categories.
            await fixture.OnMain(() => fixture.Resolve<BelraRo.Interfaces.INavigationService>().PopAsync());
            await fixture.WaitForViewModel<CategoryViewModel>();
            // Yes confirms the question that exiting the form asks.
            fixture.Answers.Enqueue(AppResources.Yes);
            await Do(() => form.ExitFormCommand.Execute(null));
            // Polls up to 100 times, 100 ms apart, until the categories page is no longer shown.
            for (var i = 0; i < 100 && fixture.Shown.BindingContext is CategoryViewModel; i++)
            {
                await Task.Delay(100);
            }
            var unfinished = await FromDrawer<UnfinishedFormsViewModel>("UNFINISHED");
            // The saved submission appears in the unfinished list by its id, and that entry
            // reopens the form.
            await fixture.WaitFor(() => unfinished.UnfinishedForms?.Any(f => f.FormSubmissionId == id) == true);
            await Do(() => unfinished.SelectedForm = unfinished.UnfinishedForms.First(f => f.FormSubmissionId == id));
            form = await fixture.WaitForViewModel<CategoryViewModel>();
            return await Category(category);
        }

        /// <summary>
        /// Selects a category by name and returns its question page once the title matches and the
        /// questions have loaded.
        /// </summary>
        async Task<NewFormViewModel> Category(string name)
        {
            await fixture.WaitFor(() => form.Categories?.Count > 0);
            await Do(() => form.SelectedCategory = form.Categories.First(c => c.Name == name));
            var page = await fixture.WaitForViewModel<NewFormViewModel>();
            await fixture.WaitFor(() => page.Title == name && page.CurrentFormSubmissionQuestions?.Count > 0);
            await Settled();
            return page;
        }

        // Waits until the page has stopped building its list again (it does so as it appears).
        async Task Settled()
        {
            // The list is only considered settled when its ItemsSource has stayed the same object
            // across several checks.
            var shown = fixture.Shown;
            object items = null;
            for (var quiet = 0; quiet < 10; quiet++)
            {
                // Single requires the page to hold exactly one ListView.
                var now = await fixture.OnMain(() => All(shown).OfType<ListView>().Single().ItemsSource);
                // A new ItemsSource resets the count. Because the loop then adds one, nine
                // unchanged checks in a row, 100 ms apart, must follow the last change before the
                // loop ends.
                quiet = ReferenceEquals(now, items) ? quiet : 0;
                items = now;
                await Task.Delay(100);
            }
        }

        // The page's rows as the renderer makes them: a cell per question, bound and appearing.
        Task<List<Cell>> Cells()
        {
            // The shown page is captured before hopping to the main thread, so every cell comes
            // from one page.
            var page = fixture.Shown;
            return fixture.OnMain(() =>
            {
                var list = All(page).OfType<ListView>().Single();
                // TemplatedItems creates one cell per item from the list's template.
                var cells = ((IReadOnlyList<Cell>)list.TemplatedItems).ToList();
                // Appearing is sent to each cell, as the renderer would send it, so the cells bind
                // their views before the tests touch them.
                cells.ForEach(c => c.SendAppearing());
                return cells;
            });
        }

        /// <summary>
        /// Several cells can show the same question after a duplicate; nth picks among them in list
        /// order, counting from 0.
        /// </summary>
        async Task<Cell> Cell(string question, int nth = 0) => (await Cells()).Where(c => Q(c)?.Question == question).ElementAt(nth);

        // Works a cell as a user does, one step per '|'-separated part: the button with that text,
        // else the next field (entry, editor, slider dragged, date, or time through its button),
        // else a prompt the cell opens from its button (temperature).
        Task Answer(Cell cell, string input) => Do(() =>
        {
            // Buttons are searched among all of the cell's views, but fields only among those that
            // are shown.
            var views = All(((ViewCell)cell).View).ToList();
            var shown = Visible(((ViewCell)cell).View).ToList();
            // The fields are queued in layout order, so the parts of an input fill them one after
            // another.
            var fields = new Queue<Element>(views.Where(v => shown.Contains(v) && (v is Entry entry && !entry.IsReadOnly || v is Editor || v is Slider || v is DatePicker) || v is TimePicker));
            foreach (var part in input.Split('|'))
            {
                // A part that matches a button's text exactly is taken as a tap, so "Yes" presses
                // a Yes button and never fills a field.
                var button = views.OfType<Button>().FirstOrDefault(b => b.Text == part);
                if (button != null)
                {
                    button.Command.Execute(null);
                    continue;
                }
                switch (fields.Count > 0 ? fields.Dequeue() : null)
                {
                    case Entry entry:
                        entry.Text = part;
                        break;
                    case Editor editor:
                        editor.Text = part;
                        break;
                    case Slider slider:
                        // The slider first moves halfway and then to the value, as a drag would;
                        // from 0, the input "4" sets 2 and then 4.
                        slider.Value = (slider.Value + double.Parse(part)) / 2;
                        slider.Value = double.Parse(part);
                        break;
                    case DatePicker date:
                        // The date is parsed with the invariant culture, so the month comes first
                        // whatever the machine's culture is.
                        date.Date = DateTime.Parse(part, CultureInfo.InvariantCulture);
                        break;
                    case TimePicker time:
                        // The cell's buttons are pressed before the time is set, as the time is
                        // entered through its button.
                        views.OfType<Button>().ToList().ForEach(b => ((IButtonController)b).SendPressed());
                        time.Time = TimeSpan.Parse(part);
                        break;
                    default:
                        // With no button and no field left, the part is queued as the answer to
                        // the prompt the cell opens, and then the cell's buttons are clicked to
                        // open it; the temperature input works this way.
                        fixture.Answers.Enqueue(part);
                        views.OfType<Button>().ToList().ForEach(b => ((IButtonController)b).SendClicked());
                        break;
                }
            }
        });

        /// <summary>
        /// A hidden visual element hides its whole subtree, so none of its descendants are yielded.
        /// </summary>
        static IEnumerable<Element> Visible(Element element) => element is VisualElement visual && !visual.IsVisible ? Enumerable.Empty<Element>()
            : new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Visible));

        // Taps the first shown tappable view of a cell whose labels hold the given text.
        Task Tap(Cell cell, string text) => Do(() =>
        {
            // An empty text matches the first tappable view shown; otherwise one of its labels,
            // plain or formatted, must contain the text.
            var view = Visible(((ViewCell)cell).View).OfType<View>().First(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any()
                && (text == "" || All(v).OfType<Label>().Any(l => (l.Text ?? l.FormattedText?.ToString() ?? "").Contains(text))));
            view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList().ForEach(t => t.SendTapped(view));
        });

        // Picks an item on the list page a list-table or table-list cell opens; returns the items it offered.
        async Task<List<string>> Pick(Cell cell, string item)
        {
            // The cell's list page opens after the tap; the loop waits up to 100 times, 100 ms
            // apart, while no list page is shown or its first item is still the "New Answer"
            // placeholder.
            await Tap(cell, "Tap to select from list");
            object page = null;
            List<string> items = null;
            for (var i = 0; i < 100 && (items == null || items.FirstOrDefault() == "New Answer" || page is NewFormViewModel); i++)
            {
                await Task.Delay(100);
                page = fixture.Shown.BindingContext;
                items = (page as ListTableSelectionViewModel)?.FilteredItems ?? (page as TableListSelectionViewModel)?.FilteredItems;
            }
            // The cell opens one of two list page kinds, and both take the tap through
            // TableListItemTapped.
            var tapped = (page as ListTableSelectionViewModel)?.TableListItemTapped ?? ((TableListSelectionViewModel)page).TableListItemTapped;
            // The item is picked by prefix, the first that starts with the given text.
            await Do(() => tapped.Execute(new ItemTappedEventArgs(null, items.First(i => i.StartsWith(item)), 0)));
            await fixture.WaitForViewModel<NewFormViewModel>();
            // The question page rebuilds its list after the pick, so the test waits for it to
            // settle.
            await Settled();
            return items;
        }

        /// <summary>
        /// Answers to the same question are joined with ';', ordered by BatchNumber and then
        /// SortOrder; a duplicated category whose first copy is empty and whose copy holds Crane
        /// gives ";Crane".
        /// </summary>
        static Dictionary<string, string> Answers(FormSubmission form) => form.FormSubmissionCategories.SelectMany(c => c.FormSubmissionQuestions)
            .GroupBy(q => q.Question).ToDictionary(g => g.Key, g => string.Join(";", g.OrderBy(q => q.BatchNumber).ThenBy(q => q.SortOrder).Select(q => q.FormSubmissionAnswer.AnswerValue)));

        async Task<int> Save(NewFormViewModel page)
        {
            await Do(() => page.SaveCommand.Execute(null));
            // A submission gets an Id above 0 only once it has been stored.
            await fixture.WaitFor(() => BaseFormsSubmissionViewModel.CurrentFormSubmission.Id > 0);
            // Gives the save's remaining writes time to finish before the id is used.
            await Task.Delay(500);
            return BaseFormsSubmissionViewModel.CurrentFormSubmission.Id;
        }

        [Fact]
        public async Task EveryAnswerType_TakesItsAnswerInItsCell_KeepsItAfterSaveAndReopen()
        {
            var page = await Open("General");
            // The stored values show the conversions the cells make: times become 12-hour with AM
            // or PM, "- 5 °F" loses its spaces, N/A becomes NA, a value with its yes/no part is
            // joined by "####", and "8|2" is stored with a trailing '|'.
            var general = new (string Question, string Input, string Stored)[]
            {
                ("Notes", "All good on site", "All good on site"),
                ("Date of visit", "12/20/2026", "12/20/2026"),
                ("Arrival time", "07:42", "07:42 AM"),
                ("Departure time", "16:05", "04:05 PM"),
                ("Break start", "12:15", "12:15 PM"),
                ("Crew size", "12", "12"),
                ("Estimated cost", "1500.50", "1500.50"),
                ("Temperature", "- 5 °F", "-5°F"),
                ("Site secured", "Yes", "Yes"),
                ("PPE worn", "No", "No"),
                ("Permits posted", "N/A", "NA"),
                ("Hazard level", "Critical", "Critical"),
                ("Incident", "Yes|Urgent", "Yes####Urgent"),
                ("Defects found", "3|Yes", "3####Yes"),
                ("Noise level", "80|No", "80####No"),
                ("Progress %", "50", "50"),
                ("Rating", "4", "4"),
                ("Hours worked", "8|2", "8|2|"),
                ("Asset tag", "ABC-123", "ABC-123"),
            };
            foreach (var (question, input, _) in general)
            {
                await Answer(await Cell(question), input);
            }
            // The server's next number is only fetched while the answer is empty, so the button is
            // tapped only then.
            var number = Q(await Cell("Report number")).FormSubmissionAnswer;
            if (string.IsNullOrEmpty(number.AnswerValue))
            {
                // The argument is the text of the label in the report number cell that the tap
                // must hit.
                await Tap(await Cell("Report number"), "\uf055");
            }
            await fixture.WaitFor(() => int.TryParse(number.AnswerValue, out _));
            // An empty text taps the first tappable view shown, which opens the scanner.
            await Tap(await Cell("Scan asset"), "");
            var scan = await fixture.WaitForViewModel<BarcodeScanningViewModel>();
            // Hands the scanner a QR result, as a scan of "QR-777" would.
            await Do(() => scan.QRScanResultCommand.Execute(new ZXing.Result("QR-777", null, null, ZXing.BarcodeFormat.QR_CODE)));
            await fixture.WaitForViewModel<NewFormViewModel>();
            await Settled();

            await Do(() => page.NextCommand.Execute(null));
            await fixture.WaitFor(() => page.Title == "Equipment");
            await Pick(await Cell("Equipment category"), "Truck");
            await Pick(await Cell("Equipment"), "TR-01");

            await Do(() => page.NextCommand.Execute(null));
            await fixture.WaitFor(() => page.Title == "Attachments");
            // "Camera" answers the question about where the photos come from.
            fixture.Answers.Enqueue("Camera");
            await Tap(await Cell("Site photos"), "Tap to select photos");
            await fixture.WaitFor(() => !string.IsNullOrEmpty(page.CurrentFormSubmissionQuestions[0].FormSubmissionAnswer.AnswerValue));
            var pdf = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pdf");
            // Writes a four-byte file to pick as the document; the same bytes are compared after
            // the save.
            System.IO.File.WriteAllBytes(pdf, new byte[] { 37, 80, 68, 70 });
            // The file's path is queued as the answer to the file selection.
            fixture.Answers.Enqueue(pdf);
            await Tap(await Cell("Documents"), "Tap to select files");
            await fixture.WaitFor(() => !string.IsNullOrEmpty(page.CurrentFormSubmissionQuestions.First(q => q.Question == "Documents").FormSubmissionAnswer.AnswerValue));
            await Tap(await Cell("Inspector signature"), "Tap to mark your signature");
            var pad = await fixture.WaitForViewModel<SignaturePadViewModel>();
            await Do(() => pad.SignaturePad.Strokes.Add(new[] { new Point(10, 10), new Point(60, 40) }));
            // The pad's save handler is called directly and awaited, so the signature is stored
            // before the page returns.
            await fixture.OnMain(() => pad.SaveCommandActionHandler());
            await fixture.WaitForViewModel<NewFormViewModel>();
            await Settled();
            var id = await Save(page);

            var saved = Answers(await fixture.Resolve<BelraRo.Core.Interfaces.IFormSubmissionService>().GetFormSubmission(id));
            foreach (var (question, _, stored) in general)
            {
                Assert.Equal(stored, saved[question]);
            }
            Assert.Equal(number.AnswerValue, saved["Report number"]);
            Assert.Equal("QR-777", saved["Scan asset"]);
            Assert.Equal("Truck", saved["Equipment category"]);
            Assert.Equal("TR-01 | Dump Truck", saved["Equipment"]);
            var images = fixture.Resolve<BelraRo.Core.Interfaces.Repository.IFormAnswerImageRepository>();
            foreach (var question in new[] { "Site photos", "Inspector signature" })
            {
                // Photo and signature answers hold the id of an image row, whose Path must exist
                // on disk.
                var imageId = int.Parse(saved[question]);
                var image = await images.FirstOrDefaultAsync(i => i.Id == imageId);
                Assert.True(System.IO.File.Exists(image?.Path), question);
            }
            // The document's answer is a file path, and the file holds the bytes that were
            // written.
            Assert.Equal(new byte[] { 37, 80, 68, 70 }, System.IO.File.ReadAllBytes(saved["Documents"]));

            // Reopened from the unfinished forms, the cells show the answers again.
            page = await Reopen(id, "General");
            var cells = await Cells();
            // Gives the reopened cells time to bind their answers before their views are read.
            await Task.Delay(500);
            var shown = await fixture.OnMain(() => cells.ToDictionary(c => Q(c).Question, c => All(((ViewCell)c).View).ToList()));
            Assert.Contains(shown["Notes"], v => (v as Editor)?.Text == "All good on site");
            Assert.Contains(shown["Arrival time"], v => (v as Entry)?.Text == "07:42 AM");
            Assert.Contains(shown["Temperature"], v => (v as Entry)?.Text == "-5°F");
            Assert.Contains(shown["Incident"], v => (v as Button)?.Text == "Urgent (selected)");
            Assert.Contains(shown["Rating"], v => (v as Slider)?.Value == 4);
            Assert.Contains(shown["Report number"], v => (v as Entry)?.Text == number.AnswerValue);

            // A recycled cell, its slider at 4, bound to an unanswered question leaves it unanswered.
            var rating = await Cell("Rating");
            // The unanswered question keeps the Rating cell's field mask, so the cell treats it as
            // the same slider question when it binds to it.
            var unanswered = new FormSubmissionQuestion { Question = "Rating", FormSubmissionAnswer = new FormSubmissionAnswer { AnswerValue = "" }, FormSubmissionQuestionFieldMask = Q(rating).FormSubmissionQuestionFieldMask };
            await Do(() => rating.BindingContext = unanswered);
            // Binding to the unanswered question must not write the slider's old value of 4 into
            // it.
            Assert.Equal("", unanswered.FormSubmissionAnswer.AnswerValue);
        }

        // Sets answers as the cells do, then asks for the next category.
        async Task<bool> Next(NewFormViewModel page, params (string Question, string Value)[] answers)
        {
            fixture.Dialogs.Clear();
            await Do(() =>
            {
                foreach (var (question, value) in answers)
                {
                    page.CurrentFormSubmissionQuestions.First(q => q.Question == question).FormSubmissionAnswer.AnswerValue = value;
                }
                page.NextCommand.Execute(null);
            });
            // Gives the command time to validate and navigate before the title is read.
            await Task.Delay(500);
            return page.Title == "Equipment";
        }

        [Theory]
        [InlineData("", "4", false)]
        [InlineData("12", "", false)]
        [InlineData("12", "4", true)]
        public async Task Next_RefusesWhileARequiredAnswerIsMissing_PreviousGoesBack(string crew, string rating, bool moves)
        {
            var page = await Open("General");

            Assert.Equal(moves, await Next(page, ("Crew size", crew), ("Rating", rating)));

            var general = BaseFormsSubmissionViewModel.CurrentFormSubmission.FormSubmissionCategories.First(c => c.Name == "General").FormSubmissionQuestions;
            Assert.Equal(crew == "", general.First(q => q.Question == "Crew size").HasError);
            Assert.Equal(rating == "", general.First(q => q.Question == "Rating").HasError);
            if (moves)
            {
                // Previous goes back from Equipment to General.
                await Do(() => page.PreviousCommand.Execute(null));
                await fixture.WaitFor(() => page.Title == "General");
            }
            else
            {
                await fixture.WaitFor(() => fixture.Dialogs.Any(d => d.Contains(AppResources.RequiredFieldMissingMessage)));
                Assert.Equal("General", page.Title);
            }
        }

        /// <summary>
        /// The limits are inclusive: 120 passes for Noise level and 130 fails, -1 fails Progress %,
        /// and 6 fails Rating while 1 passes. Noise level's number is the part before "####". Any
        /// error message also stops Next.
        /// </summary>
        [Theory]
        [InlineData("Noise level", "130####No", "*Maximum 120 allowed as a value")]
        [InlineData("Noise level", "120####No", "")]
        [InlineData("Progress %", "-1", "*Minimum 0 allowed as a value")]
        [InlineData("Rating", "6", "*Maximum 5 allowed as a value")]
        [InlineData("Rating", "1", "")]
        public async Task Next_HoldsAnswersToTheFieldMasksMinAndMax(string question, string value, string error)
        {
            var page = await Open("General");
            var moved = await Next(page, ("Crew size", "12"), ("Rating", "4"), (question, value));

            var answer = BaseFormsSubmissionViewModel.CurrentFormSubmission.FormSubmissionCategories.First(c => c.Name == "General").FormSubmissionQuestions.First(q => q.Question == question);
            Assert.Equal(error, answer.ErrorMessage);
            Assert.Equal(error == "", moved);
        }

        [Fact]
        public async Task RequestNext_ShowsTheServersNextNumber_OnlyWhileTheAnswerIsEmpty()
        {
            await Open("General");
            var number = Q(await Cell("Report number")).FormSubmissionAnswer;
            // Counts the server log lines that start a request to AutoIncrementRequest/Post.
            int Posts() => fixture.ServerLog.Count(l => l.Contains("Request starting") && l.Contains("AutoIncrementRequest/Post"));
            if (string.IsNullOrEmpty(number.AnswerValue))
            {
                await Tap(await Cell("Report number"), "\uf055");
            }
            await fixture.WaitFor(() => int.TryParse(number.AnswerValue, out _));
            // Lets the server log catch up before the posts are counted.
            await Task.Delay(1000);
            var first = int.Parse(number.AnswerValue);
            var posts = Posts();

            // While the answer holds a number, a tap keeps that number and sends no request.
            await Tap(await Cell("Report number"), "\uf055");
            await Task.Delay(500);
            Assert.Equal(first.ToString(), number.AnswerValue);
            Assert.Equal(posts, Posts());

            var cell = await Cell("Report number");
            // Clearing the answer makes the next tap ask the server again, which gives the
            // following number, first + 1, and exactly one more post.
            await Do(() => ((CustomViewCell)cell).ClearCommand.Execute(null));
            await Tap(cell, "\uf055");
            await fixture.WaitFor(() => number.AnswerValue == (first + 1).ToString());
            Assert.Equal(posts + 1, Posts());
            // The new number is shown in the cell's entry as well as stored in the answer.
            Assert.True(await fixture.OnMain(() => All(((ViewCell)cell).View).OfType<Entry>().Any(e => e.Text == number.AnswerValue)));
        }

        [Theory]
        [InlineData("Loader", "LD-01 | Wheel Loader", "LD-02 | Skid Steer")]
        [InlineData("Truck", "TR-01 | Dump Truck")]
        [InlineData("Crane", "CR-01 | Tower Crane")]
        public async Task TableList_OffersTheEntriesOfTheEarlierAnswersCascade(string category, params string[] entries)
        {
            var page = await Open("Equipment");

            // The category list offers Loader, Truck and Crane, in that order.
            Assert.Equal(new[] { "Loader", "Truck", "Crane" }, await Pick(await Cell("Equipment category"), category));
            // The equipment list offers only the entries of the chosen category, and the answer
            // stored is the whole entry, for example "LD-01 | Wheel Loader".
            Assert.Equal(entries, await Pick(await Cell("Equipment"), entries[0]));
            Assert.Equal(entries[0], page.CurrentFormSubmissionQuestions.First(q => q.Question == "Equipment").FormSubmissionAnswer.AnswerValue);
        }

        [Fact]
        public async Task Duplicate_AddsACopyOfTheCategoryOrQuestion_DeleteRemovesIt()
        {
            var page = await Open("Equipment");
            // Duplicating the category adds tabs and selects the second one, which shows the
            // delete button.
            await Do(() => page.DuplicateCommand.Execute(null));
            await fixture.WaitFor(() => page.Tabs?.Count == 2 && page.SelectedTab?.TabNumber == 2 && page.DeleteButtonIsVisible);
            await Settled();
            await Pick(await Cell("Equipment category"), "Crane");
            var id = await Save(page);
            var saved = Answers(await fixture.Resolve<BelraRo.Core.Interfaces.IFormSubmissionService>().GetFormSubmission(id));
            // The original copy stays empty and the duplicate holds Crane, giving ";Crane" in
            // batch order.
            Assert.Equal(";Crane", saved["Equipment category"]);

            fixture.Answers.Enqueue(AppResources.Yes);
            // Yes confirms the deletion; the tabs then go away, and only the original's empty
            // answer is stored.
            await Do(() => page.DeleteCommand.Execute(null));
            await fixture.WaitFor(() => page.Tabs?.Count == 0);
            await Save(page);
            saved = Answers(await fixture.Resolve<BelraRo.Core.Interfaces.IFormSubmissionService>().GetFormSubmission(id));
            Assert.Equal("", saved["Equipment category"]);

            await Settled();
            var original = (CustomViewCell)await Cell("Equipment");
            // Duplicating a single question adds a copy right after it, the second match by
            // question text.
            await Do(() => original.DuplicateCommand.Execute(original.Question));
            await fixture.WaitFor(() => page.CurrentFormSubmissionQuestions.Count(q => q.Question == "Equipment") == 2);
            var copy = (CustomViewCell)await Cell("Equipment", 1);
            // Only the copy shows the delete icon; the original question cannot be deleted.
            Assert.False(((CustomViewCell)await Cell("Equipment")).DeleteIconIsVisible);
            Assert.True(copy.DeleteIconIsVisible);
            await Do(() => copy.DeleteCommand.Execute(copy.Question));
            await fixture.WaitFor(() => page.CurrentFormSubmissionQuestions.Count(q => q.Question == "Equipment") == 1);
        }
    }
}
