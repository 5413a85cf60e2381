/*
 * End-to-end tests of the inventory feature, driven through the app's view models on the shared
 * fixture: the dashboard sync, creating, editing and deleting count sheets, adding and submitting
 * counted items, and picking, submitting and rejecting pick tickets. Each test reaches its screen
 * through chained helpers: OpenDashboard logs in and waits for the inventory sync, OpenList picks
 * a dashboard tile, OpenCreate and CreateSheet fill the create form, and OpenItems opens one
 * sheet's lines. Every UI step runs on the main thread through Run or fixture.OnMain. Answers to
 * dialogs are queued in fixture.Answers before the action that raises them, and the dialogs shown
 * are read back from fixture.Dialogs. Results are checked in the local repositories and again on
 * the server's REST API through Server.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using BelraRo.Core.Enums;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Interfaces.Services;
using BelraRo.Core.Models;
using BelraRo.Interfaces;
using BelraRo.Popups;
using BelraRo.Resources;
using BelraRo.ViewModels;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace BelraRo.Tests
{
    /// <summary>
    /// xUnit gives every class in the "App" collection the same AppFixture and runs those classes
    /// one after another, so these tests share one app, one login and one local database.
    /// </summary>
    [Collection("App")]
    public class InventoryTests : IAsyncLifetime
    {
        /// <summary>
        /// Header ids of the three seeded pick tickets, one per test: the first is opened as
        /// PT-0001, the second as PT-0002 and the third as PT-0003.
        /// </summary>
        const string PickToPick = "9b1c6d2e-0000-4000-8000-000000000001", PickPartial = "9b1c6d2e-0000-4000-8000-000000000002", PickToReject = "9b1c6d2e-0000-4000-8000-000000000003";
        readonly AppFixture fixture;

        public InventoryTests(AppFixture fixture) => this.fixture = fixture;

        /// <summary>
        /// The fixture exposes the app untyped; the cast gives access to the sync flag, the current
        /// user and the application mode that the tests read and set.
        /// </summary>
        IApp App => (IApp)fixture.App;

        public Task InitializeAsync() => Task.CompletedTask;

        /// <summary>
        /// Runs after each test, whether it passed or failed.
        /// </summary>
        public async Task DisposeAsync()
        {
            // The offline submit test switches the network off, so it is switched back on here
            // before the next test logs in or syncs.
            Connectivity.NetworkAccess = NetworkAccess.Internet;
            // A sync still running from this test would write into the tables the next test reads,
            // so teardown waits for it to end, with a timeout argument of 60.
            await fixture.WaitFor(() => !App.IsSyncInProgress, 60);
        }

        [Fact]
        public async Task Dashboard_FromDrawer_SyncsInventoryAndShowsTileCounts()
        {
            var dashboard = await OpenDashboard();

            // Active headers of type 2; their number must match the badge on the second tile
            // checked below.
            var pickTickets = await fixture.OnMain(() => fixture.Resolve<IInvMobileHeaderRepository>().FindAllAsync(x => x.InvMobileHeaderTypeId == 2 && x.IsActive == true));
            Assert.Contains(pickTickets, x => x.InvMobileHeaderId == PickToPick);
            Assert.NotEmpty(await fixture.OnMain(() => fixture.Resolve<IInvMobileHeaderDetailsRepository>().FindAllAsync(x => x.InvMobileHeaderId == PickToPick)));
            // The seed's items arrive in full: exactly two item rows after the sync.
            Assert.Equal(2, (await fixture.OnMain(() => fixture.Resolve<IInvMobileItemRepository>().AllAsync())).Count);
            var tiles = await fixture.OnMain(() => dashboard.TabsCollection.ToList());
            // The tile order matters, because the badge check reads the second tile by index.
            Assert.Equal(new[] { "Count Sheet", "Pick Ticket" }, tiles.Select(t => t.Name));
            Assert.All(tiles, t => Assert.True(t.TileVisibility));
            Assert.Equal(pickTickets.Count, tiles[1].BadgeCount);

            // The server was told the rows arrived, so asking again brings nothing new.
            Assert.Empty(await Server("InvMobileHeader/GetAll?deviceId=" + Core.Helpers.Utils.SetOrGetDeviceId() + "&userId=" + App.CurrentUser.UserId));
        }

        [Fact]
        public async Task CountSheet_Create_IsListedWithStatusLocationAndSearch()
        {
            // A six-character random suffix keeps the name unique on each run, since sheets from
            // earlier runs stay in the local tables.
            var name = "Count " + Guid.NewGuid().ToString("N").Substring(0, 6);
            var list = await OpenList("Count Sheet");
            // Two Yes answers are queued, one for each tap, so a second confirmation cannot stall
            // on an empty queue; the surplus is cleared once the save is done.
            fixture.Answers.Enqueue(AppResources.Yes);
            fixture.Answers.Enqueue(AppResources.Yes);
            var create = await OpenCreate(list, name);
            // A second tap while the first save runs saves nothing more.
            await Run(() =>
            {
                create.CreateCommand.Execute(null);
                create.CreateCommand.Execute(null);
            });
            await fixture.WaitForViewModel<InventoryCountSheetViewModel>();
            await fixture.WaitFor(() => list.InvMobileHeaderCollection?.Any(x => x.Name == name) == true);
            // Gives a second save time to land before the stored headers are counted, so
            // Assert.Single would catch a duplicate.
            await Task.Delay(500);
            fixture.Answers.Clear();
            Assert.Single(await Headers(), x => x.Name == name);

            var sheet = await fixture.OnMain(() => list.InvMobileHeaderCollection.Single(x => x.Name == name));
            Assert.Equal("New", sheet.Status);
            Assert.Equal("Location : Main Warehouse", sheet.Location);
            Assert.Equal(0, sheet.ItemCount);
            // "Count " is six characters long, so Substring(6) searches on the random suffix
            // alone, for example "a1b2c3"; the filtered list must then hold only this sheet.
            await Run(() => list.SearchText = name.Substring(6));
            Assert.Equal(new[] { name }, await fixture.OnMain(() => list.InvMobileHeaderCollection.Select(x => x.Name).ToList()));
        }

        /// <summary>
        /// The emptied argument is the index of the cleared question on the create form: 1 for the
        /// location, 2 for the count date, and -1 to clear nothing, which leaves only the warning
        /// that a sheet is already open at this location.
        /// </summary>
        [Theory]
        [InlineData(1, nameof(AppResources.InventoryLocationErrorMessage))]
        [InlineData(2, nameof(AppResources.CountDateErrorMessage))]
        [InlineData(-1, nameof(AppResources.CountSheetAlreadyAvailableForThisLocation))]
        public async Task CountSheet_Create_RefusesEmptyRequiredFieldsAndWarnsOfOneInProgress(int emptied, string message)
        {
            var list = await OpenList("Count Sheet");
            // A sheet already in progress at the main warehouse makes every case reach the warning
            // for a duplicate location, unless a required field fails first.
            await CreateSheet("In progress", list);
            fixture.Dialogs.Clear();
            var create = await OpenCreate(list, "Another");
            await Run(() =>
            {
                if (emptied >= 0)
                {
                    create.ListItems[emptied].FormSubmissionAnswer.AnswerValue = "";
                }
            });
            // No answers the in-progress question, so the save is dropped in the -1 case.
            fixture.Answers.Enqueue(AppResources.No);

            await Run(() => create.CreateCommand.Execute(null));

            // Only the text before the first '{' is matched, because the resource may hold a
            // format placeholder that the shown dialog has filled in.
            var text = AppResources.ResourceManager.GetString(message).Split('{')[0];
            await fixture.WaitFor(() => fixture.Dialogs.Any(d => d.Contains(text)));
            // A refused save leaves the user on the create page with this view model still bound.
            Assert.Same(create, fixture.Shown.BindingContext);
            Assert.DoesNotContain(await Headers(), x => x.Name == "Another");
            // Leaves the create page so the next test starts from a known screen.
            await fixture.OnMain(() => fixture.Resolve<INavigationService>().PopAsync());
        }

        [Fact]
        public async Task CountSheet_EditThenDeleteOneAndSeveral()
        {
            var list = await CreateSheet("Edit me");
            var sheet = await fixture.OnMain(() => list.InvMobileHeaderCollection.First(x => x.Name == "Edit me"));
            await Run(() => list.ItemEditCommand.Execute(sheet));
            var edit = await fixture.WaitForViewModel<CreateInventoryCountSheetViewModel>();
            // The edit form opens with the sheet's four questions loaded: name at index 0 and
            // count date at index 2.
            await fixture.WaitFor(() => edit.IsEdit && edit.ListItems.Count == 4);
            await Run(() => edit.ListItems[0].FormSubmissionAnswer.AnswerValue = "Edited");
            await Run(() => edit.ListItems[2].FormSubmissionAnswer.AnswerValue = "12/25/2026");
            fixture.Answers.Enqueue(AppResources.Yes);
            await Run(() => edit.CreateCommand.Execute(null));
            await fixture.WaitForViewModel<InventoryCountSheetViewModel>();
            await fixture.WaitFor(() => list.InvMobileHeaderCollection.Any(x => x.Name == "Edited"));
            // Editing the date rewrites the stored DateCreatedLocal, which starts with the entered
            // date.
            Assert.StartsWith("12/25/2026", (await Headers()).Single(x => x.InvMobileHeaderId == sheet.InvMobileHeaderId).DateCreatedLocal);
            fixture.Answers.Clear();

            fixture.Answers.Enqueue(AppResources.Yes);
            await Run(() => list.ItemDeleteCommand.Execute(list.InvMobileHeaderCollection.First(x => x.Name == "Edited")));
            await fixture.WaitFor(() => list.InvMobileHeaderCollection.All(x => x.Name != "Edited"));
            // A single delete keeps the row: it is only marked inactive and given the Delete
            // status.
            var deleted = (await Headers()).Single(x => x.InvMobileHeaderId == sheet.InvMobileHeaderId);
            Assert.False(deleted.IsActive);
            Assert.Equal((int)CountSheetTypeStatus.Delete, deleted.InvMobileHeaderTypeStatusId);

            await CreateSheet("Several", list);
            // SelectCommand switches the list into selection mode, and SelectAll then marks every
            // sheet shown.
            await Run(() => list.SelectCommand.Execute(null));
            await Run(() => list.SelectAllCommand.Execute(null));
            fixture.Answers.Enqueue(AppResources.Yes);
            await Run(() => list.MultipleDeleteCommand.Execute(null));
            // After the multiple delete the list leaves selection mode and is empty.
            await fixture.WaitFor(() => !list.IsSelection && list.InvMobileHeaderCollection.Count == 0);
            // Unlike the single delete above, rows removed by the multiple delete no longer appear
            // among the stored headers at all.
            Assert.DoesNotContain(await Headers(), x => x.Name == "Several");
        }

        [Fact]
        public async Task CountItems_AddByBarcodePickAreaAndSubmit_ServerHoldsThem()
        {
            var name = "Submit " + Guid.NewGuid().ToString("N").Substring(0, 6);
            var items = await OpenItems(await CreateSheet(name), name);
            await Run(() => items.PlusCommand.Execute(null));
            var add = await fixture.WaitForViewModel<AddInventoryCountSheetItemViewModel>();
            // An add form for a count sheet carries seven questions; a pick ticket's edit form
            // carries eight.
            await fixture.WaitFor(() => add.ListItems.Count == 7);

            // Loading a scanned barcode fills the item name, item number and unit of measure from
            // the synced items.
            await Run(() => add.LoadDefaultValues("0001234500024"));
            await fixture.WaitFor(() => Answer(add, "#ITEMNAME") == "Hard Hat");
            Assert.Equal("HAT-200", await fixture.OnMain(() => Answer(add, "#ITEM")));
            Assert.Equal("EA", await fixture.OnMain(() => Answer(add, "#UOM")));
            // The area list is filtered by the sheet, so the header is handed to the picker
            // through SelectedInvMobilHeader.
            await Pick(add.ListItems.First(x => x.Token == "#AREA"), new InvMobileSelectedData { SelectedInvMobilHeader = add.invMobileHeader }, "Aisle B", add.ReloadTableData);
            await fixture.WaitFor(() => Answer(add, "#AREA") == "Aisle B");
            await Run(() => add.ListItems.First(x => x.Token == "#QUANTITYCOUNTED").FormSubmissionAnswer.AnswerValue = "7");
            await Run(() => add.CreateCommand.Execute(null));
            await fixture.WaitForViewModel<InventoryCountSheetItemsViewModel>();
            await fixture.WaitFor(() => items.Inventories?.Count == 1);
            var line = await fixture.OnMain(() => items.Inventories[0]);
            Assert.Equal(("HAT-200", 7.0, "Aisle B"), (line.ItemNumber, line.QtyCount.Value, line.Area));

            // Yes confirms the submit and OK dismisses the success alert; both are queued before
            // the command that shows them.
            fixture.Answers.Enqueue(AppResources.Yes);
            fixture.Answers.Enqueue(AppResources.OK);
            await Run(() => items.SubmitCommand.Execute(null));
            await fixture.WaitFor(() => fixture.Dialogs.Any(d => d.Contains(AppResources.DataSubmittedSuccessfully)));
            await fixture.WaitForViewModel<InventoryCountSheetViewModel>();

            var sent = (await fixture.OnMain(() => fixture.Resolve<IInvMobileHeaderDetailsRepository>().FindAllAsync(x => x.InvMobileHeaderDetailsId == line.InvMobileHeaderDetailsId))).Single();
            // On the device, the submitted line is marked as sent successfully and the header
            // moves to the MobileSubmitted status.
            Assert.Equal(InventoryCountSheetStatus.SubmittedSuccessFully.ToString(), sent.Status);
            Assert.Equal((int)CountSheetTypeStatus.MobileSubmitted, (await Headers()).Single(x => x.Name == name).InvMobileHeaderTypeStatusId);
            // The query uses another device id, because the server only hands a device the rows it
            // has not yet confirmed, and this device has already confirmed its own. The server's
            // JSON names carry an InvMobile_ prefix.
            var held = await Server("InvMobileHeaderDetails/GetAll?deviceId=other&userId=" + App.CurrentUser.UserId);
            Assert.Contains(held, d => (string)d["InvMobile_HeaderDetailsId"] == line.InvMobileHeaderDetailsId && (double)d["QtyCount"] == 7);
            var header = (await Server("InvMobileHeader/GetAll?deviceId=other&userId=" + App.CurrentUser.UserId)).Single(h => (string)h["Name"] == name);
            Assert.Equal((int)CountSheetTypeStatus.MobileSubmitted, (int)header["InvMobile_HeaderTypeStatusId"]);
            Assert.NotNull((string)header["DateSubmitted"]);
        }

        /// <summary>
        /// An item number and a barcode both lead to the single-item question and a filled item
        /// name; an unknown value leads to the no-item question and an empty name.
        /// </summary>
        [Theory]
        [InlineData("GLV-100", nameof(AppResources.PickTicketSingleItemFromInventoryMessage), "Safety Gloves")]
        [InlineData("0001234500017", nameof(AppResources.PickTicketSingleItemFromInventoryMessage), "Safety Gloves")]
        [InlineData("NO-SUCH", nameof(AppResources.PickTicketNoItemFromInventoryMessage), null)]
        public async Task CountItems_ScannedValue_FindsTheItemByNumberOrBarcode(string scanned, string question, string itemName)
        {
            var items = await OpenItems(await CreateSheet("Scan"), "Scan");
            fixture.Dialogs.Clear();
            // Yes accepts the question that follows the scan, which then opens the add form.
            fixture.Answers.Enqueue(AppResources.Yes);

            await Run(() => items.LoadItemsAssociatedWithBarcode(scanned));

            var add = await fixture.WaitForViewModel<AddInventoryCountSheetItemViewModel>();
            Assert.Contains(fixture.Dialogs, d => d.Contains(AppResources.ResourceManager.GetString(question)));
            // The scanned text is kept as the barcode answer in every case, found or not.
            await fixture.WaitFor(() => add.ListItems.Count == 7 && Answer(add, "#BARCODE") == scanned);
            // Gives the lookup time to finish, so a null item name for the unknown value is final
            // and not just still loading.
            await Task.Delay(500);
            Assert.Equal(itemName, await fixture.OnMain(() => Answer(add, "#ITEMNAME")));
            // Goes back to the items page without saving the line.
            await Run(() => add.BackCommand.Execute(null));
            await fixture.WaitForViewModel<InventoryCountSheetItemsViewModel>();
        }

        [Fact]
        public async Task CountItems_AddRefusedUntilFilled_ThenDeleteSoftDeletesTheLine()
        {
            var items = await OpenItems(await CreateSheet("Delete item"), "Delete item");
            await Run(() => items.PlusCommand.Execute(null));
            var add = await fixture.WaitForViewModel<AddInventoryCountSheetItemViewModel>();
            await fixture.WaitFor(() => add.ListItems.Count == 7);
            // Saving the empty form is refused with the required-field message, and the form stays
            // open.
            await Run(() => add.CreateCommand.Execute(null));
            await fixture.WaitFor(() => fixture.Dialogs.Any(d => d.Contains(AppResources.RequiredFieldMissingMessage)));
            // Here the item is found by its item number, not by its barcode.
            await Run(() => add.LoadDefaultValues("GLV-100"));
            await fixture.WaitFor(() => Answer(add, "#UOM") == "EA");
            await Run(() => add.ListItems.First(x => x.Token == "#QUANTITYCOUNTED").FormSubmissionAnswer.AnswerValue = "3");
            await Run(() => add.CreateCommand.Execute(null));
            await fixture.WaitForViewModel<InventoryCountSheetItemsViewModel>();
            await fixture.WaitFor(() => items.Inventories?.Count == 1);
            var line = await fixture.OnMain(() => items.Inventories[0]);

            fixture.Answers.Enqueue(AppResources.Yes);
            await Run(() => items.ItemDeleteCommand.Execute(line));

            await fixture.WaitFor(() => items.Inventories.Count == 0);
            var stored = (await fixture.OnMain(() => fixture.Resolve<IInvMobileHeaderDetailsRepository>().FindAllAsync(x => x.InvMobileHeaderDetailsId == line.InvMobileHeaderDetailsId))).Single();
            // Deleting a line is soft as well: the row stays stored with IsActive false.
            Assert.False(stored.IsActive);
        }

        /// <summary>
        /// Online with no counted items, the submit is refused with the no-items message; offline
        /// it is refused with the offline message, before the items are checked.
        /// </summary>
        [Theory]
        [InlineData(false, nameof(AppResources.NoItemCountedMessage))]
        [InlineData(true, nameof(AppResources.OfflineModeMessage))]
        public async Task CountItems_Submit_RefusedWithoutItemsOrOffline(bool offline, string message)
        {
            var items = await OpenItems(await CreateSheet("Refused"), "Refused");
            fixture.Dialogs.Clear();
            Connectivity.NetworkAccess = offline ? NetworkAccess.None : NetworkAccess.Internet;

            await Run(() => items.SubmitCommand.Execute(null));

            await fixture.WaitFor(() => fixture.Dialogs.Any(d => d.Contains(AppResources.ResourceManager.GetString(message))));
            // The network is restored before the assertion below, so a failing assertion does not
            // leave the next steps offline.
            Connectivity.NetworkAccess = NetworkAccess.Internet;
            // A refused submit stays on the items page.
            Assert.Same(items, fixture.Shown.BindingContext);
        }

        [Fact]
        public async Task PickTicket_PickAndSubmitWithSignature_PostsImageAndPendingApproval()
        {
            var items = await OpenItems(await OpenList("Pick Ticket"), "PT-0001");
            // The seeded ticket PT-0001 holds two lines.
            await fixture.WaitFor(() => items.Inventories?.Count == 2);
            await Run(() => items.ItemEditCommand.Execute(items.Inventories.First(x => x.ItemNumber == "GLV-100")));
            var edit = await fixture.WaitForViewModel<AddInventoryCountSheetItemViewModel>();
            await fixture.WaitFor(() => edit.ListItems.Count == 8);
            // A pick ticket line adds a picked-quantity question; picking 2 of GLV-100 shows up as
            // that line's QtyCount.
            await Run(() => edit.ListItems.First(x => x.Token == "#QUANTITYPICKED").FormSubmissionAnswer.AnswerValue = "2");
            await Run(() => edit.CreateCommand.Execute(null));
            await fixture.WaitForViewModel<InventoryCountSheetItemsViewModel>();
            await fixture.WaitFor(() => items.Inventories?.Any(x => x.QtyCount == 2) == true);

            fixture.Answers.Enqueue(AppResources.Yes);
            fixture.Answers.Enqueue(AppResources.OK);
            // Submitting a fully picked ticket opens the signature pad before anything is sent.
            await Run(() => items.SubmitCommand.Execute(null));
            var signature = await fixture.WaitForViewModel<InvSignaturePadViewModel>();
            // A single three-point stroke is enough for the pad to count as signed.
            await Run(() => signature.SignaturePad.Strokes.Add(new[] { new Point(2, 2), new Point(40, 12), new Point(70, 4) }));
            await Run(() => signature.SaveCommand.Execute(null));

            await fixture.WaitFor(() => fixture.Dialogs.Any(d => d.Contains(AppResources.DataSubmittedSuccessfully)));
            // A signed ticket goes to PendingApproval, and the signature is stored as an image row
            // with IsSiganture set to 1.
            Assert.Equal((int)PickTicketTypeStatus.PendingApproval, (await Headers()).Single(x => x.InvMobileHeaderId == PickToPick).InvMobileHeaderTypeStatusId);
            var image = (await fixture.OnMain(() => fixture.Resolve<IInvMobileImagesRepository>().FindAllAsync(x => x.InvMobileHeaderId == PickToPick))).Single();
            Assert.Equal(1, image.IsSiganture);
            var header = (await Server("InvMobileHeader/GetAll?deviceId=other&userId=" + App.CurrentUser.UserId)).Single(h => (string)h["InvMobile_HeaderId"] == PickToPick);
            Assert.Equal((int)PickTicketTypeStatus.PendingApproval, (int)header["InvMobile_HeaderTypeStatusId"]);
            // Asking for the images table from row version 0 returns all its rows, so the
            // signature's id must be among them.
            Assert.Contains(await Server("InventorySync/GetTableData?tableName=InvMobile_Images&rowversion=0"), i => (string)i["InvMobile_ImagesId"] == image.InvMobileImagesId);
        }

        [Fact]
        public async Task PickTicket_SelectMode_OffersOnlyDeletableTickets_AlsoAfterASearch()
        {
            var list = await OpenList("Pick Ticket");
            await fixture.WaitFor(() => list.InvMobileHeaderCollection?.Count > 0);
            await Run(() => list.SelectCommand.Execute(null));
            // A search while in selection mode must still leave only deletable tickets; the delay
            // lets the filter apply.
            await Run(() => list.SearchText = "PT");
            await Task.Delay(300);
            Assert.All(await fixture.OnMain(() => list.InvMobileHeaderCollection.ToList()), x => Assert.True(x.IsDeletable));
        }

        [Fact]
        public async Task PickTicket_PartialPicked_SubmitSetsPartialPickWithoutSignature()
        {
            // PT-0002 is submitted without picking anything; the test never answers a signature
            // pad, and the status becomes PartialPick.
            var items = await OpenItems(await OpenList("Pick Ticket"), "PT-0002");
            await fixture.WaitFor(() => items.Inventories?.Count == 1);
            fixture.Answers.Enqueue(AppResources.Yes);
            fixture.Answers.Enqueue(AppResources.OK);

            await Run(() => items.SubmitCommand.Execute(null));

            await fixture.WaitFor(() => fixture.Dialogs.Any(d => d.Contains(AppResources.DataSubmittedSuccessfully)));
            Assert.Equal((int)PickTicketTypeStatus.PartialPick, (await Headers()).Single(x => x.InvMobileHeaderId == PickPartial).InvMobileHeaderTypeStatusId);
            var line = (await Server("InvMobileHeaderDetails/GetAll?deviceId=other&userId=" + App.CurrentUser.UserId)).Single(d => (string)d["InvMobile_HeaderId"] == PickPartial);
            // The server keeps the line's quantity of 6.
            Assert.Equal(6, (double)line["QtyCount"]);
        }

        [Fact]
        public async Task PickTicket_Reject_AsksForACommentThenSetsRejectedWithIt()
        {
            var items = await OpenItems(await OpenList("Pick Ticket"), "PT-0003");
            await fixture.WaitFor(() => items.Inventories?.Count == 1);
            fixture.Dialogs.Clear();

            await Run(() => items.RejectCommand.Execute(null));
            await fixture.WaitForViewModel<RejectionCommentPopupViewModel>();
            // Rejecting with an empty comment brings up a request for a reason and leaves the
            // status unchanged.
            await TapButton("Reject it!");
            await fixture.WaitFor(() => fixture.Dialogs.Any(d => d.Contains("Please enter reason for rejection")));
            Assert.NotEqual((int)PickTicketTypeStatus.Rejected, (await Headers()).Single(x => x.InvMobileHeaderId == PickToReject).InvMobileHeaderTypeStatusId);

            // OK dismisses the success alert after the second, commented rejection.
            fixture.Answers.Enqueue(AppResources.OK);
            await Run(() => items.RejectCommand.Execute(null));
            var popup = await fixture.WaitForViewModel<RejectionCommentPopupViewModel>();
            // Lets the popup finish appearing before its comment is set.
            await Task.Delay(300);
            await Run(() => popup.RejectionComment = "Wrong site");
            await TapButton("Reject it!");

            await fixture.WaitFor(() => fixture.Dialogs.Any(d => d.Contains(AppResources.PickTicketRejectedSuccessfully)));
            Assert.Equal((int)PickTicketTypeStatus.Rejected, (await Headers()).Single(x => x.InvMobileHeaderId == PickToReject).InvMobileHeaderTypeStatusId);
            var header = (await Server("InvMobileHeader/GetAll?deviceId=other&userId=" + App.CurrentUser.UserId)).Single(h => (string)h["InvMobile_HeaderId"] == PickToReject);
            // The server holds both the Rejected status and the comment that was typed.
            Assert.Equal(((int)PickTicketTypeStatus.Rejected, "Wrong site"), ((int)header["InvMobile_HeaderTypeStatusId"], (string)header["RejectionComments"]));
        }

        // Logs in, takes the company's settings and users as the main sync does, and opens INVENTORY from the drawer; its sync has finished on return.
        // The server sends a device the headers it has not yet confirmed; other tests may since have emptied the local tables
        // (Reset Synced Data, another company), so each run comes as a new device.
        async Task<InvDashboardViewModel> OpenDashboard()
        {
            // Answers left in the queue by an earlier test would answer this test's first dialogs,
            // so the queue is emptied first.
            fixture.Answers.Clear();
            await fixture.Login();
            Preferences.Set(AppPreferences.DeviceId.ToString(), Guid.NewGuid().ToString());
            await fixture.WaitFor(() => !App.IsSyncInProgress, 60);
            await fixture.OnMain(async () =>
            {
                // Settings and users are synced here, on the main thread, and the current user is
                // read again from what was synced.
                await fixture.Resolve<IFormCategoryQuestionsQueryService>().SyncSettingsData();
                await fixture.Resolve<ISystemUserService>().SyncAllSystemUsers();
                App.CurrentUser = await fixture.Resolve<ISystemUserService>().GetCurrentUser();
            });
            // The subscription is made before the drawer tap, so a HideSyncBar message from a
            // quick sync is not missed.
            var synced = new TaskCompletionSource<bool>();
            MessagingCenter.Subscribe<Helpers.SyncHelper, string>(this, "HideSyncBar", (sender, arg) => synced.TrySetResult(true));
            var drawer = await fixture.OnMain(() => (DrawerMenuViewModel)((FlyoutPage)fixture.App.MainPage).Flyout.BindingContext);
            await Run(() => drawer.SystemFeatureSelected.Execute("INVENTORY"));
            var dashboard = await fixture.WaitForViewModel<InvDashboardViewModel>();
            // Waits up to 120 seconds for the inventory sync to announce that it has finished.
            await synced.Task.WaitAsync(TimeSpan.FromSeconds(120));
            // Unsubscribes so that later syncs do not call back into this test instance.
            MessagingCenter.Unsubscribe<Helpers.SyncHelper, string>(this, "HideSyncBar");
            await fixture.WaitFor(() => dashboard.TabsCollection?.Count == 2);
            return dashboard;
        }

        /// <summary>
        /// Opens the dashboard, selects the named tile, and returns the list once its data has
        /// loaded.
        /// </summary>
        async Task<InventoryCountSheetViewModel> OpenList(string tile)
        {
            var dashboard = await OpenDashboard();
            await Run(() => dashboard.SelectedDashboardItem = dashboard.TabsCollection.First(t => t.Name == tile));
            var list = await fixture.WaitForViewModel<InventoryCountSheetViewModel>();
            // Opening a tile switches the app into inventory mode.
            Assert.Equal(Enum.AppMode.Inventory, App.ApplicationMode);
            await fixture.WaitFor(() => list.InvMobileHeaderList != null);
            return list;
        }

        /// <summary>
        /// Opens the create form from the list, types the name into question 0 and picks "Main
        /// Warehouse" for the location question at index 1; it does not save.
        /// </summary>
        async Task<CreateInventoryCountSheetViewModel> OpenCreate(InventoryCountSheetViewModel list, string name)
        {
            await Run(() => list.PlusCommand.Execute(null));
            var create = await fixture.WaitForViewModel<CreateInventoryCountSheetViewModel>();
            await fixture.WaitFor(() => create.ListItems.Count == 4);
            await Run(() => create.ListItems[0].FormSubmissionAnswer.AnswerValue = name);
            await Pick(create.ListItems[1], new InvMobileSelectedData(), "Main Warehouse", create.ReloadTableData);
            return create;
        }

        // Creates a count sheet at the main warehouse from the count sheet list, and returns the list showing it.
        async Task<InventoryCountSheetViewModel> CreateSheet(string name, InventoryCountSheetViewModel list = null)
        {
            // With no list given, a new list is opened from the dashboard; passing a list reuses
            // the screen the caller is already on.
            list ??= await OpenList("Count Sheet");
            // The Yes is queued before the form opens, for the save's confirmation; if the save
            // never asks, it is cleared at the end.
            fixture.Answers.Enqueue(AppResources.Yes);
            var create = await OpenCreate(list, name);
            await Run(() => create.CreateCommand.Execute(null));
            await fixture.WaitForViewModel<InventoryCountSheetViewModel>();
            await fixture.WaitFor(() => list.InvMobileHeaderCollection?.Any(x => x.Name == name) == true);
            fixture.Answers.Clear();
            return list;
        }

        /// <summary>
        /// Taps the first sheet with the given name and waits for its lines to load.
        /// </summary>
        async Task<InventoryCountSheetItemsViewModel> OpenItems(InventoryCountSheetViewModel list, string name)
        {
            await Run(() => list.TapCommand.Execute(list.InvMobileHeaderCollection.First(x => x.Name == name)));
            var items = await fixture.WaitForViewModel<InventoryCountSheetItemsViewModel>();
            await fixture.WaitFor(() => items.Inventories != null);
            return items;
        }

        // Does what a picker cell does: opens the inventory pick page for the question, taps the row, hands the choice to the page.
        async Task Pick(FormSubmissionQuestion question, InvMobileSelectedData data, string row, Action<TableListSelectedModel> reload)
        {
            // The picker reads the question from the data it is handed, so the question is set
            // before navigating.
            data.Question = question;
            var result = await fixture.OnMain(() =>
            {
                // The picker reads which table to list from App.TableListDataType, so it is set
                // from the answer's value type before navigating.
                App.TableListDataType = question.FormSubmissionAnswer.AnswerValueType;
                // The navigation call returns a task that completes with the user's choice; it is
                // wrapped in Task.FromResult so that OnMain hands back that pending task without
                // waiting for it.
                return Task.FromResult(fixture.Resolve<INavigationService>().NavigateToAddEditModel<InvTableListSelectionViewModel, FormSubmissionQuestion>(data));
            });
            var picker = await fixture.WaitForViewModel<InvTableListSelectionViewModel>();
            // Rows are matched by prefix, because a row's Result can carry more than the name.
            await fixture.WaitFor(() => picker.FilteredItems?.Any(x => x.Result.StartsWith(row)) == true);
            await Run(() => picker.TableListItemTapped.Execute(new ItemTappedEventArgs(null, picker.FilteredItems.First(x => x.Result.StartsWith(row)), 0)));
            // Waits up to 30 seconds for the tap to complete the navigation's result.
            var choice = await result.WaitAsync(TimeSpan.FromSeconds(30));
            // The form updates only from the choice's Extra, handed over here as a picker cell
            // would hand it over.
            await Run(() => reload(choice.Extra));
        }

        /// <summary>
        /// Lets any Action run on the main thread through the fixture's value-returning OnMain.
        /// </summary>
        Task Run(Action action) => fixture.OnMain(() =>
        {
            action();
            return true;
        });

        Task TapButton(string text)
        {
            // Searches the logical tree depth first and returns the first Button whose text
            // matches exactly.
            Element Find(Element e) => e is Button b && b.Text == text ? e : ((IElementController)e).LogicalChildren.Select(Find).FirstOrDefault(x => x != null);
            var page = fixture.Shown;
            return Run(() => ((IButtonController)Find(page)).SendClicked());
        }

        /// <summary>
        /// Gives null when the form has no question with that token.
        /// </summary>
        static string Answer(AddInventoryCountSheetItemViewModel add, string token) => add.ListItems.FirstOrDefault(x => x.Token == token)?.FormSubmissionAnswer.AnswerValue;

        /// <summary>
        /// All stored headers, inactive and deleted ones included.
        /// </summary>
        Task<System.Collections.Generic.List<InvMobile_Header>> Headers() => fixture.OnMain(() => fixture.Resolve<IInvMobileHeaderRepository>().AllAsync());

        // What the company's server holds, asked as jane.
        async Task<JArray> Server(string path)
        {
            // A new client is made for each call and disposed when the call returns.
            using var client = new HttpClient();
            // Basic authentication with a fixed user name and password, encoded as Base64.
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("jane:jane1234")));
            // The path is added after the company's /demo/api/ route, and the response body must
            // be a JSON array.
            return JArray.Parse(await client.GetStringAsync(fixture.ServerUrl + "/demo/api/" + path));
        }
    }
}
