/*
 * Builds the question list for one inventory line, tracks the item, unit of measure and area the
 * user chooses, and writes the answers into an InvMobile_HeaderDetails row. Init loads the header
 * and, for an edit, the stored selections; LoadDefaultValues and ReloadTableData change those
 * selections, and RefreshItems then rebuilds the list. Several values are shared with other
 * screens through App: the selected item, the scanned barcode, the items matching a barcode and
 * the area of the last saved line. Answers are found by token, such as #ITEM or #AREA, so every
 * token read here has to exist in the generated list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using BelraRo.Base;
using BelraRo.Core;
using BelraRo.Core.Enums;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;
using BelraRo.Helpers;
using BelraRo.Interfaces;
using BelraRo.Models;
using BelraRo.Resources;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace BelraRo.ViewModels
{
    /// <summary>
    /// Adds a line to a count sheet or pick ticket, or edits one. The argument is the header (new
    /// line), a ScannedInvHeaderDataValue (new line for a scanned value) or the line itself (edit).
    /// The answer cells do not refresh on their own, so every change rebuilds ListItems through
    /// InvMobileHelper, which also decides which fields are locked.
    /// </summary>
    public class AddInventoryCountSheetItemViewModel : BaseViewModel
    {
        /// <summary>
        /// The header the line belongs to; SaveItem does nothing while it is null.
        /// </summary>
        public InvMobile_Header invMobileHeader;
        /// <summary>
        /// The line being edited; it is null for a new line, and SaveItem then creates one.
        /// </summary>
        public InvMobile_HeaderDetails invMobileHeaderDetails;
        /// <summary>
        /// Selections saved by id on the line; each stays null until it is picked, matched by a
        /// scan or loaded for an edit.
        /// </summary>
        public InvMobile_Item selectedInvMobileItem;
        public InvMobile_ItemUom selectedInvMobileItemUom;
        /// <summary>
        /// Only one of the item unit and the custom unit is kept, because choosing either one
        /// clears the other.
        /// </summary>
        public InvMobile_CustomUom selectedInvMobileCustomUom;
        public InvMobile_LocationArea selectedInvMobileLocationArea;

        private readonly IInvMobileHeaderRepository _invMobileHeaderRepository;
        private readonly IInvMobileHeaderDetailsRepository _invMobileHeaderDetailsRepository;
        private readonly IInvMobileItemRepository _invMobileItemRepository;
        private readonly IInvMobileItemUomRepository _invMobileItemUomRepository;
        private readonly IInvMobileItemBarcodesRepository _invMobileItemBarcodesRepository;
        private readonly IInvMobileLocationAreaRepository _invMobileLocationAreaRepository;
        private ObservableCollection<FormSubmissionQuestion> _listItems;
        private bool _isEdit;
        private string _inventoryName;
        private bool _isPickTicket;
        /// <summary>
        /// True when a barcode matched exactly one item; RefreshItems copies it onto the second and
        /// third questions to lock them.
        /// </summary>
        private bool _itemLocked;

        public ObservableCollection<FormSubmissionQuestion> ListItems
        {
            get => _listItems;
            set
            {
                // Reference comparison: a new collection with the same content still notifies, and
                // RefreshItems relies on this to redraw the cells.
                if (Equals(_listItems, value))
                    return;
                _listItems = value;
                OnPropertyChanged(nameof(ListItems));
            }
        }

        public bool IsEdit
        {
            get => _isEdit;
            set
            {
                if (_isEdit == value)
                    return;
                _isEdit = value;
                OnPropertyChanged(nameof(IsEdit));
            }
        }

        public string InventoryName
        {
            get => _inventoryName;
            set
            {
                if (string.Equals(_inventoryName, value, StringComparison.Ordinal))
                    return;
                _inventoryName = value;
                OnPropertyChanged(nameof(InventoryName));
            }
        }

        public ICommand CreateCommand { get; }
        public ICommand BackCommand { get; }

        public AddInventoryCountSheetItemViewModel(IApp app, IDialogsService dialogsService, INavigationService navigationService, IInsightsService insightsService,
            IInvMobileHeaderRepository invMobileHeaderRepository, IInvMobileHeaderDetailsRepository invMobileHeaderDetailsRepository,
            IInvMobileItemRepository invMobileItemRepository, IInvMobileItemUomRepository invMobileItemUomRepository,
            IInvMobileItemBarcodesRepository invMobileItemBarcodesRepository, IInvMobileLocationAreaRepository invMobileLocationAreaRepository)
            : base(app, dialogsService, navigationService, insightsService)
        {
            Title = AppResources.AddItem;
            _invMobileHeaderRepository = invMobileHeaderRepository;
            _invMobileHeaderDetailsRepository = invMobileHeaderDetailsRepository;
            _invMobileItemRepository = invMobileItemRepository;
            _invMobileItemUomRepository = invMobileItemUomRepository;
            _invMobileItemBarcodesRepository = invMobileItemBarcodesRepository;
            _invMobileLocationAreaRepository = invMobileLocationAreaRepository;
            ListItems = new ObservableCollection<FormSubmissionQuestion>();
            CreateCommand = new Command(SaveItem);
            // Going back writes nothing; only CreateCommand saves.
            BackCommand = new Command(async () => await Navigation.PopAsync());
        }

        /// <summary>
        /// async void: the page gets no signal when loading ends, and an exception inside the try
        /// is only logged, leaving the list as far as it got.
        /// </summary>
        public override async void Init(object args)
        {
            base.Init(args);
            try
            {
                string scannedValue = null;
                if (args is InvMobile_Header header)
                {
                    invMobileHeader = header;
                }
                else if (args is ScannedInvHeaderDataValue scanned)
                {
                    invMobileHeader = scanned.invMobileHeader;
                    scannedValue = scanned.barcodeScannedValue;
                }
                else if (args is InvMobile_HeaderDetails details)
                {
                    invMobileHeaderDetails = details;
                    IsEdit = true;
                    InventoryName = details.ItemName;
                    // For an edit, the header, item, unit and area are read back through the ids
                    // stored on the line.
                    invMobileHeader = await _invMobileHeaderRepository.FirstOrDefaultAsync(x => x.InvMobileHeaderId == details.InvMobileHeaderId);
                    // A null id is replaced by -1 so the query has a value; the lookup then gives
                    // null unless a row has the id -1.
                    int itemId = details.InvItemId ?? -1, uomId = details.InvItemUomId ?? -1, areaId = details.InvLocationAreaId ?? -1;
                    selectedInvMobileItem = await _invMobileItemRepository.FirstOrDefaultAsync(x => x.INVItemId == itemId);
                    selectedInvMobileItemUom = await _invMobileItemUomRepository.FirstOrDefaultAsync(x => x.INVItemUomId == uomId);
                    selectedInvMobileLocationArea = await _invMobileLocationAreaRepository.FirstOrDefaultAsync(x => x.INVLocationAreaId == areaId);
                }

                // A null header, as after an argument of another type, counts as a count sheet
                // because the comparison with the enum value is false.
                _isPickTicket = invMobileHeader?.InvMobileHeaderTypeId == (int)HeaderType.PickTicket;
                // Shared through App before the questions are built; it is null for a new line.
                App.SelectedInvMobileItem = selectedInvMobileItem;
                // Passing null builds the questions from scratch, while RefreshItems passes the
                // current list so the answers carry over.
                ListItems = new ObservableCollection<FormSubmissionQuestion>(InvMobileHelper.GetListItems(await CreateQuestions(null)));

                // A new line starts in the area of the line added before it.
                if (!IsEdit && App.SubsequentInvLocationArea != null)
                {
                    // Answer uses First, so a list without an #AREA question throws and Init stops
                    // in its catch.
                    selectedInvMobileLocationArea = App.SubsequentInvLocationArea;
                    Answer("#AREA").AnswerValue = selectedInvMobileLocationArea.Name;
                    await RefreshItems();
                }

                if (!string.IsNullOrEmpty(scannedValue))
                {
                    // The chained assignment stores the same scanned string in the #BARCODE answer
                    // and in App.ScannedBarcode.
                    App.ScannedBarcode = Answer("#BARCODE").AnswerValue = scannedValue;
                    // Not awaited because it is async void: Init returns while the item lookup is
                    // still running.
                    LoadDefaultValues(scannedValue);
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Fills the item from a scanned or typed value: items whose number equals it, else items
        /// whose barcode equals it. One match locks the item fields; several matches limit the item
        /// picker to them.
        /// </summary>
        public async void LoadDefaultValues(string barcodeValue)
        {
            try
            {
                // A match on the item number wins; barcodes are searched only when no active item
                // has this number.
                var items = await _invMobileItemRepository.FindAllAsync(x => x.ItemNumber == barcodeValue && x.IsActive);
                if (items.Count == 0)
                {
                    foreach (var barcode in await _invMobileItemBarcodesRepository.FindAllAsync(x => x.BarCode == barcodeValue && x.IsActive == true))
                    {
                        // Each active barcode row leads to its item; missing or inactive items are
                        // skipped, and an item reached through two barcodes is added once.
                        // Example: barcodes for items 7, 7 and 9 give two items.
                        var itemId = barcode.INVItemId ?? -1;
                        var item = await _invMobileItemRepository.FirstOrDefaultAsync(x => x.INVItemId == itemId && x.IsActive);
                        if (item != null && items.All(x => x.INVItemId != item.INVItemId))
                            items.Add(item);
                    }
                }

                // The match list is shared only when there are several matches; zero or one match
                // clears it.
                App.InvMobileItemsAssociateWithBarcode = items.Count > 1 ? items : null;
                _itemLocked = items.Count == 1;
                // With no match the fields stay unlocked and the current item is kept; only the
                // barcode answer has changed.
                if (items.Count == 1)
                {
                    await SelectItem(items[0]);
                }
                else if (items.Count > 1)
                {
                    // Several matches clear any earlier item so the user has to choose one of
                    // them.
                    selectedInvMobileItem = App.SelectedInvMobileItem = null;
                    Answer("#ITEM").AnswerValue = Answer("#ITEMNAME").AnswerValue = null;
                }
                await RefreshItems();
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Takes the choice returned by the inventory picker.
        /// </summary>
        public async void ReloadTableData(TableListSelectedModel selectedModel)
        {
            try
            {
                // Type names the list the choice came from, and Item holds that row as JSON; a
                // null model only rebuilds the list.
                switch (selectedModel?.Type)
                {
                    case "TableList_InvMobileItem":
                        await SelectItem(JsonConvert.DeserializeObject<InvMobile_Item>(selectedModel.Item));
                        break;
                    // This guarded case has to come before the plain case with the same label; the
                    // other way round, the compiler rejects it as unreachable.
                    case "TableList_InvMobileItemUom" when selectedModel.TableName == "InvMobile_CustomUom":
                        selectedInvMobileCustomUom = JsonConvert.DeserializeObject<InvMobile_CustomUom>(selectedModel.Item);
                        selectedInvMobileItemUom = null;
                        break;
                    case "TableList_InvMobileItemUom":
                        selectedInvMobileItemUom = JsonConvert.DeserializeObject<InvMobile_ItemUom>(selectedModel.Item);
                        selectedInvMobileCustomUom = null;
                        break;
                    case "TableList_InvMobileItemLocationArea":
                        selectedInvMobileLocationArea = JsonConvert.DeserializeObject<InvMobile_LocationArea>(selectedModel.Item);
                        break;
                }
                // Every choice, even one of an unknown type, ends with a rebuild so the new value
                // shows.
                await RefreshItems();
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// The item brings its number, name and inventory unit of measure.
        /// </summary>
        private async Task SelectItem(InvMobile_Item item)
        {
            selectedInvMobileItem = App.SelectedInvMobileItem = item;
            Answer("#ITEM").AnswerValue = item.ItemNumber;
            Answer("#ITEMNAME").AnswerValue = item.Name;
            // A null unit id becomes -1; when no unit row matches, the #UOM answer is set to null.
            var uomId = item.InventoryINVItemUomId ?? -1;
            selectedInvMobileItemUom = await _invMobileItemUomRepository.FirstOrDefaultAsync(x => x.INVItemUomId == uomId);
            // Clears a custom unit so the line does not keep one chosen for an earlier item.
            selectedInvMobileCustomUom = null;
            Answer("#UOM").AnswerValue = selectedInvMobileItemUom?.UOM;
        }

        /// <summary>
        /// Throws InvalidOperationException when no question has the token; each caller shown here
        /// runs it inside a try that logs the error.
        /// </summary>
        private FormSubmissionAnswer Answer(string token) => ListItems.First(x => x.Token == token).FormSubmissionAnswer;

        /// <summary>
        /// Pick tickets and count sheets get different question sets; both builders get the line
        /// being edited, the current questions and the edit flag.
        /// </summary>
        private Task<List<InvQuestionItem>> CreateQuestions(List<FormSubmissionQuestion> questions) => _isPickTicket
            ? InvMobileHelper.CreatePickTicketItemQuestions(invMobileHeaderDetails, questions, IsEdit)
            : InvMobileHelper.CreateCountSheetItemQuestions(invMobileHeaderDetails, questions, IsEdit);

        private async Task RefreshItems()
        {
            // The second and third questions are locked by position, not by token, and the lock
            // takes effect through the rebuild; a list of fewer than three questions throws
            // ArgumentOutOfRangeException.
            var questions = ListItems.ToList();
            questions[1].HasLocked = questions[2].HasLocked = _itemLocked;
            ListItems = new ObservableCollection<FormSubmissionQuestion>(InvMobileHelper.GetListItems(await CreateQuestions(questions)));
        }

        private async void SaveItem()
        {
            // IsBusy blocks a second tap while a save runs; without a header there is nothing to
            // attach the line to.
            if (IsBusy || invMobileHeader == null)
                return;

            // Any required question with an empty answer stops the save before anything is
            // written.
            if (ListItems.Any(x => x.IsRequired && string.IsNullOrEmpty(x.FormSubmissionAnswer.AnswerValue)))
            {
                await Dialogs.AlertAsync(AppResources.RequiredFieldMissingMessage, AppResources.Alert, AppResources.OK);
                return;
            }

            IsBusy = true;
            try
            {
                // An empty or unparseable quantity is stored as null, not zero; parsing follows
                // the current culture.
                double? ToQuantity(string token) => double.TryParse(Answer(token).AnswerValue, out var value) ? value : (double?)null;
                string Text(string token) => Answer(token).AnswerValue;

                // An existing line is updated in place; a new one gets a fresh GUID id, the
                // header's id, New status and, on a pick ticket, a New details status.
                var details = invMobileHeaderDetails ?? new InvMobile_HeaderDetails
                {
                    InvMobileHeaderDetailsId = Guid.NewGuid().ToString(),
                    InvMobileHeaderId = invMobileHeader.InvMobileHeaderId,
                    InvMobileHeaderDetailsStatusId = _isPickTicket ? (int)PickticketDetailsStatus.New : (int?)null,
                    Status = InventoryCountSheetStatus.New.ToString(),
                    DateCreated = DateTime.UtcNow,
                    IsActive = true
                };
                details.Barcode = Text("#BARCODE");
                details.ItemNumber = Text("#ITEM");
                details.ItemName = Text("#ITEMNAME");
                details.Uom = Text("#UOM");
                details.Area = Text("#AREA");
                details.Comments = Text("#COMMENT");
                // Pick tickets store the picked quantity in QtyCount, count sheets the counted
                // one.
                details.QtyCount = ToQuantity(_isPickTicket ? "#QUANTITYPICKED" : "#QUANTITYCOUNTED");
                if (_isPickTicket)
                    details.QtyRequested = ToQuantity("#QUANTITYREQUESTED");
                details.InvItemId = selectedInvMobileItem?.INVItemId;
                details.InvItemUomId = selectedInvMobileItemUom?.INVItemUomId;
                details.InvLocationAreaId = selectedInvMobileLocationArea?.INVLocationAreaId;
                // The audit fields are refreshed on every save, new or edited, and the times are
                // UTC.
                details.AuditDate = DateTime.UtcNow;
                details.AuditPersonnelKey = App.CurrentUser?.UserId;

                DebugLog.WriteLine("SAVE InvMobile_HeaderDetails : " + JsonConvert.SerializeObject(details));
                // IsEdit picks update or insert; it is set only when Init received an existing
                // line.
                if (IsEdit)
                    await _invMobileHeaderDetailsRepository.UpdateAsync(details);
                else
                    await _invMobileHeaderDetailsRepository.InsertAsync(details);

                // Set only after the write succeeds, so a failed save keeps the earlier area for
                // the next line.
                App.SubsequentInvLocationArea = selectedInvMobileLocationArea;
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            finally
            {
                // Cleared even after a failure so the button works again; a failed save leaves the
                // user on the page.
                IsBusy = false;
            }
        }
    }
}
