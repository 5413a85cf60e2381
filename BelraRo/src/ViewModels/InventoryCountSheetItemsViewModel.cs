/*
 * Backs the page that lists the active lines of one inventory count sheet or pick ticket header.
 * It also handles searching, barcode lookup, add/edit/delete navigation, rejection and submission
 * for that header. Init stores the header and works out its type. OnAppearing sets the toolbar
 * icon flags from the header's type and status, then reloads the rows, whose edit and delete flags
 * copy AddIconVisibility. InventoryItems holds the full loaded list and Inventories the possibly
 * filtered copy shown in the view. Submission pushes the header, then its active rows, then a
 * completion call through IInvMobileService, changing the header's status around each step and
 * reporting failures with URL and payload details.
 */
using BelraRo.Core;
using BelraRo.Core.Enums;
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Interfaces.Services;
using BelraRo.Core.Models;
using BelraRo.Extension;
using BelraRo.Helpers;
using BelraRo.Interfaces;
using BelraRo.Models;
using BelraRo.Resources;
using Newtonsoft.Json;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Syncfusion.ListView.XForms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BelraRo.ViewModels
{
    /// <summary>
    /// invMobileSyncHeader is set only in Init and is read by the load, add, reject, submit and
    /// barcode paths, so Init must run with an InvMobile_Header before OnAppearing or any of those
    /// commands.
    /// </summary>
    public class InventoryCountSheetItemsViewModel : Base.BaseViewModel
    {
        #region Bindable Properties

        /// <summary>
        /// Init sets this to either the pick ticket text or the count sheet text, depending on
        /// IsPickTicket at that moment.
        /// </summary>
        string _emptyViewErrorText;

        /// <summary>
        /// Gets or sets the empty view error text.
        /// </summary>
        /// <value>The empty view error text.</value>
        public string EmptyViewErrorText
        {
            get => _emptyViewErrorText;
            set
            {
                if (string.Equals(_emptyViewErrorText, value, StringComparison.Ordinal))
                    return;
                _emptyViewErrorText = value;
                OnPropertyChanged(nameof(EmptyViewErrorText));
            }
        }

        /// <summary>
        /// Full list of active rows from the last load. Searches filter a copy of it and never
        /// change it, and barcode lookup matches rows in it by ItemNumber, so it must be loaded
        /// before a scan is handled.
        /// </summary>
        private List<InvMobile_HeaderDetails> _inventoryItems;

        public List<InvMobile_HeaderDetails> InventoryItems
        {
            get => _inventoryItems;
            set
            {
                // Reference comparison through object.Equals. Every load assigns a new list
                // instance, so each load raises the change notification even when the rows are the
                // same.
                if (Equals(InventoryItems, value))
                {
                    return;
                }

                _inventoryItems = value;
                OnPropertyChanged(nameof(InventoryItems));
            }
        }

        /// <summary>
        /// The subtitle
        /// </summary>
        string _subtitle;

        /// <summary>
        /// Gets or sets the subtitle.
        /// </summary>
        /// <value>The subtitle.</value>
        public string SubTitle
        {
            get => _subtitle;
            set
            {
                if (string.Equals(_subtitle, value, StringComparison.Ordinal))
                    return;
                _subtitle = value;
                OnPropertyChanged(nameof(SubTitle));
            }
        }

        private bool submitIconVisibility = false;
        /// <summary>
        /// Bool to hide or show IconView
        /// </summary>
        public bool SubmitIconVisibility
        {
            get
            {
                return submitIconVisibility;
            }
            set
            {
                if (submitIconVisibility == value)
                {
                    return;
                }
                submitIconVisibility = value;
                // ToolbarIconVisibility has no setter and is computed from this flag, so its
                // notification is raised here along with this property's own.
                OnPropertyChanged(nameof(ToolbarIconVisibility));
                OnPropertyChanged(nameof(SubmitIconVisibility));
            }
        }
        
        private bool addIconVisibility = false;
        /// <summary>
        /// Bool to hide or show IconView
        /// </summary>
        public bool AddIconVisibility
        {
            get
            {
                return addIconVisibility;
            }
            set
            {
                if (addIconVisibility == value)
                {
                    return;
                }
                addIconVisibility = value;
                // Raised for the same reason as in SubmitIconVisibility: the toolbar flag is
                // derived from this value too.
                OnPropertyChanged(nameof(ToolbarIconVisibility));
                OnPropertyChanged(nameof(AddIconVisibility));
            }
        }

        private bool rejectIconVisibility = false;
        /// <summary>
        /// Bool to hide or show IconView
        /// </summary>
        public bool RejectIconVisibility
        {
            get
            {
                return rejectIconVisibility;
            }
            set
            {
                if (rejectIconVisibility == value)
                {
                    return;
                }
                rejectIconVisibility = value;
                // The reject flag also feeds ToolbarIconVisibility, so both notifications are
                // raised whenever it changes.
                OnPropertyChanged(nameof(ToolbarIconVisibility));
                OnPropertyChanged(nameof(RejectIconVisibility));
            }
        }

        bool _toolbarIconVisibility = false;
        /// <summary>
        /// Bool to hide or show IconView
        /// </summary>
        public bool ToolbarIconVisibility {
            // True only when the submit icon is shown together with the add icon or the reject
            // icon. Example: a count sheet not yet submitted has Submit and Add true and Reject
            // false, giving true. A pick ticket in a closed status has all three false, giving
            // false.
            get 
            {
                if (SubmitIconVisibility)
                {
                    if (AddIconVisibility || RejectIconVisibility)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        ObservableCollection<InvMobile_HeaderDetails> _inventories;
        /// <summary>
        /// Collection bound to the list view. It is always replaced with a new instance rather than
        /// edited in place, so the setter's reference check lets every replacement notify the view.
        /// </summary>
        public ObservableCollection<InvMobile_HeaderDetails> Inventories
        {
            get => _inventories;
            set
            {
                if (Equals(Inventories, value))
                {
                    return;
                }

                _inventories = value;
                OnPropertyChanged(nameof(Inventories));
            }
        }

        /// <summary>
        /// Search text
        /// </summary>
        string _searchText;
        public string SearchText
        {
            get => _searchText;
            set
            {
                if (string.Equals(_searchText, value, StringComparison.Ordinal))
                    return;

                _searchText = value;
                OnPropertyChanged(nameof(SearchText));
                // Every value that passes the equality check starts a new filtering run. Runs are
                // not cancelled, so quick typing queues several delayed runs, each replacing
                // Inventories when it finishes.
                OnSearchTextChanged();

            }
        }
        /// <summary>
        /// Last accepted barcode, from the scanner page or passed to
        /// LoadItemsAssociatedWithBarcode. The follow-up helpers read it to pre-fill the add page
        /// argument or to set the search text.
        /// </summary>
        public string ScannedValue;


        bool _isPickTicket;
        /// <summary>
        /// Gets or sets whether the selected header is a pick ticket.
        /// </summary>
        /// <value>True if the selected header is a pick ticket.</value>
        public bool IsPickTicket
        {
            get => _isPickTicket;
            set
            {
                if (_isPickTicket == value)
                    return;

                _isPickTicket = value;
                OnPropertyChanged(nameof(IsPickTicket));
            }
        }

        #endregion

        #region Commands

        ICommand _plusCommand;
        /// <summary>
        /// Gets or sets the command called when plus button is clicked
        /// </summary>
        public ICommand PlusCommand
        {
            get => _plusCommand;
            set
            {
                if (Equals(PlusCommand, value))
                {
                    return;
                }

                _plusCommand = value;
                OnPropertyChanged(nameof(PlusCommand));
            }
        }

        ICommand _rejectCommand;
        /// <summary>
        /// Gets or sets the command called when reject button is clicked
        /// </summary>
        public ICommand RejectCommand
        {
            get => _rejectCommand;
            set
            {
                if (Equals(RejectCommand, value))
                {
                    return;
                }

                _rejectCommand = value;
                OnPropertyChanged(nameof(RejectCommand));
            }
        }

        ICommand _itemDeleteCommand;
        /// <summary>
        /// Gets or sets the command called when deleting an item
        /// </summary>
        public ICommand ItemDeleteCommand
        {
            get => _itemDeleteCommand;
            set
            {
                if (Equals(ItemDeleteCommand, value))
                {
                    return;
                }

                _itemDeleteCommand = value;
                OnPropertyChanged(nameof(ItemDeleteCommand));
            }
        }

        ICommand _itemEditCommand;
        /// <summary>
        /// Gets or sets the command called when editing an item
        /// </summary>
        public ICommand ItemEditCommand
        {
            get => _itemEditCommand;
            set
            {
                if (Equals(ItemEditCommand, value))
                {
                    return;
                }

                _itemEditCommand = value;
                OnPropertyChanged(nameof(ItemEditCommand));
            }
        }
        ICommand _submitCommand;
        /// <summary>
        /// Gets or sets the command called when submit button is clicked
        /// </summary>
        public ICommand SubmitCommand
        {
            get => _submitCommand;
            set
            {
                if (Equals(SubmitCommand, value))
                {
                    return;
                }

                _submitCommand = value;
                OnPropertyChanged(nameof(SubmitCommand));
            }
        }

        ICommand _barcodeCommand;
        /// <summary>
        /// Gets or sets the command called when barcode scan button is clicked
        /// </summary>
        public ICommand BarcodeScannedCommand
        {
            get => _barcodeCommand;
            set
            {
                if (Equals(BarcodeScannedCommand, value))
                {
                    return;
                }

                _barcodeCommand = value;
                OnPropertyChanged(nameof(BarcodeScannedCommand));
            }
        }
        
        #endregion

        #region Private Variables

        readonly INavigationService navigationService;
        readonly IDialogsService dialogsService;
        readonly IInsightsService insightsService;
        readonly IInvMobileService invMobileService;
        readonly IRejectionCommentPopup rejectionCommentPopup;
        readonly IPermissionService permissionService;
        /// <summary>
        /// Header this page works on, set only in Init. Its status id is changed in memory during
        /// submission, and written to the local header repository only on some paths of the submit
        /// flows.
        /// </summary>
        InvMobile_Header invMobileSyncHeader;
        readonly IInvMobileHeaderDetailsRepository invMobileHeaderDetailsRepository;
        readonly IInvMobileHeaderRepository invMobileHeaderRepository;
        readonly IInvMobileItemRepository invMobileItemRepository;
        readonly IInvMobileLocationAreaRepository invMobileLocationAreaRepository;
        readonly IInvMobileItemBarcodesRepository invMobileItemBarcodesRepository;
        readonly IInvMobileImagesRepository invMobileImagesRepository;
        #endregion
        
        public InventoryCountSheetItemsViewModel(IApp app,
            IDialogsService dialogsService,
            INavigationService navigationService,
            IInsightsService insightsService,
            IInvMobileService invMobileService,
            IInvMobileHeaderRepository invMobileHeaderRepository,
            IInvMobileHeaderDetailsRepository invMobileHeaderDetailsRepository,
            IInvMobileItemRepository invMobileItemRepository,
            IInvMobileLocationAreaRepository invMobileLocationAreaRepository,
            IInvMobileItemBarcodesRepository invMobileItemBarcodesRepository,
            IRejectionCommentPopup rejectionCommentPopup,
            IPermissionService permissionService,
            IInvMobileImagesRepository invMobileImagesRepository) : base(app, dialogsService, navigationService, insightsService)
        {
            Title = AppResources.InventoryCountItems;
            this.dialogsService = dialogsService;
            this.insightsService = insightsService;
            this.navigationService = navigationService;
            this.invMobileService = invMobileService;
            this.invMobileHeaderRepository = invMobileHeaderRepository;
            this.invMobileHeaderDetailsRepository = invMobileHeaderDetailsRepository;
            this.invMobileItemRepository = invMobileItemRepository;
            this.invMobileLocationAreaRepository = invMobileLocationAreaRepository;
            this.invMobileItemBarcodesRepository = invMobileItemBarcodesRepository;
            this.rejectionCommentPopup = rejectionCommentPopup;
            this.invMobileImagesRepository = invMobileImagesRepository;
            this.permissionService = permissionService;

            // Command does not await these handlers. The delete, submit and barcode handlers catch
            // and log their own exceptions, while the add and edit handlers have no catch of their
            // own.
            PlusCommand = new Command(AddItemHandler);
            RejectCommand = new Command(RejectCommandHandler);
            ItemDeleteCommand = new Command(DeleteItemHandler);
            ItemEditCommand = new Command(EditItemHandler);
            SubmitCommand = new Command(SubmitCommandHandler);
            BarcodeScannedCommand = new Command(BarcodeScannedCommandHandler);
        }

        /// <summary>
        /// Only an InvMobile_Header argument changes state. Any other argument leaves the header
        /// and IsPickTicket as they were, and the empty text below still follows whatever
        /// IsPickTicket holds.
        /// </summary>
        public override void Init(object args)
        {
            base.Init(args);
            if (args is InvMobile_Header invMobileHeader)
            {
                this.invMobileSyncHeader = invMobileHeader;
                // Pick tickets are recognised by the header type id alone. Every other type id is
                // treated as an inventory count sheet everywhere in this class.
                IsPickTicket = invMobileHeader.InvMobileHeaderTypeId == (int)Core.Enums.HeaderType.PickTicket;

                // Raises the notification again even though the setter above already did when the
                // value changed, so bound views refresh even when it did not change.
                OnPropertyChanged(nameof(IsPickTicket));
                SubTitle = invMobileHeader.Name;
                OnPropertyChanged(nameof(SubTitle));
            }

            if (IsPickTicket)
            {
                EmptyViewErrorText = AppResources.PickTicketCountItemsEmptyViewText;
            }
            else
            {
                EmptyViewErrorText = AppResources.InventoryCountItemsEmptyViewText;
            }
        }

        /// <summary>
        /// async void, and runs each time the page appears. It recomputes IsPickTicket and the icon
        /// flags from the header's current status before reloading rows. Any exception, including a
        /// missing header, is only logged.
        /// </summary>
        public override async void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                // Selected InvMobileHeader type PickTicket or InventoryCountSheet
                IsPickTicket = invMobileSyncHeader.InvMobileHeaderTypeId == (int)Core.Enums.HeaderType.PickTicket;
                if (IsPickTicket) // InvMobileHeader is PickTicket
                {
                    #region Pick Ticket Strict conditions are check here
                    // A pick ticket in any of these four statuses is treated as closed. Submit,
                    // reject and add icons are all hidden, which also turns off row edit and
                    // delete on the next load. Any other status shows all three.
                    if (invMobileSyncHeader.InvMobileHeaderTypeStatusId == (int)PickTicketTypeStatus.SubmitSucceed
                       || invMobileSyncHeader.InvMobileHeaderTypeStatusId == (int)PickTicketTypeStatus.Rejected
                       || invMobileSyncHeader.InvMobileHeaderTypeStatusId == (int)PickTicketTypeStatus.PartialPick
                       || invMobileSyncHeader.InvMobileHeaderTypeStatusId == (int)PickTicketTypeStatus.Complete)
                    {
                        SubmitIconVisibility = false;
                        RejectIconVisibility = false;
                        AddIconVisibility = false;
                    }
                    else
                    {
                        SubmitIconVisibility = true;
                        RejectIconVisibility = true;
                        AddIconVisibility = true;
                    }
                    #endregion
                }
                else // InvMobileHeader is InventoryCountSheet
                {
                    RejectIconVisibility = false;
                    // Count sheets never show reject. Submit and add share one flag, true for
                    // every status except SubmitSucceed. Example: a sheet in SubmittedPending
                    // still shows both icons.
                    SubmitIconVisibility = AddIconVisibility = invMobileSyncHeader.InvMobileHeaderTypeStatusId != (int)InventoryCountSheetStatus.SubmitSucceed;
                }

                    // default scanned barcode value from base view model is nullified
                    App.CountSheetItemStage = 0;
                // Resets the app-wide scan and selection values before the rows load.
                // BarcodeScannedCommandHandler sets App.ScannedBarcode again after a later scan.
                App.TableListDataType = string.Empty;
                App.ScannedBarcode = string.Empty;
                App.SelectedInvMobileItem = null;
                App.InvMobileItemsAssociateWithBarcode = null;
                App.SubsequentInvLocationArea = null;
                
                // Must follow the icon updates above, because each loaded row copies
                // AddIconVisibility into IsEditable and IsDeletable.
                await LoadInventoryCountSheetItemData();
            }
            catch(Exception exc)
            {
                DebugLog.WriteLine(exc.Message);
            }
        }

        /// <summary>
        /// Loads only active lines of the current header and fills in display-only fields:
        /// StatusText, ItemNumber, IsHeaderTypePickTicket, and for pick tickets Area. InventoryItems
        /// keeps the full list for searching, while Inventories is a new collection bound to the
        /// list view.
        /// </summary>
        async Task LoadInventoryCountSheetItemData()
        {
            try
            {
                // Only rows of this header with IsActive true are read, so rows soft-deleted by
                // DeleteItemHandler drop out here.
                List<InvMobile_HeaderDetails> invMobileHeaderDetails = await invMobileHeaderDetailsRepository.FindAllAsync(dto => dto.InvMobileHeaderId == invMobileSyncHeader.InvMobileHeaderId && dto.IsActive == true);

                foreach (InvMobile_HeaderDetails item in invMobileHeaderDetails)
                {
                    // Status text comes from the count sheet status enum's key/value list for
                    // every header type, pick tickets included. The first key equal to item.Status
                    // wins, and a status with no match leaves StatusText as it was.
                    foreach (var itemListStatus in typeof(InventoryCountSheetStatus).ToList())
                    {
                        if (item.Status == itemListStatus.Key)
                        {
                            item.StatusText = itemListStatus.Value;
                            break;
                        }
                    }

                    // One synchronous lookup per row. A row with no InvItemId matches nothing, so
                    // its ItemNumber becomes null and the ItemNumber match in
                    // LoadItemsAssociatedWithBarcode cannot find that row.
                    InvMobile_Item invMobileItem = invMobileItemRepository.Find(dto => item.InvItemId != null && dto.INVItemId == item.InvItemId);
                    item.ItemNumber = invMobileItem?.ItemNumber;
                    // Lines of an open sheet or ticket can be edited and deleted (tap and swipe actions).
                    item.IsEditable = item.IsDeletable = AddIconVisibility;
        
                    if (IsPickTicket == false)
                    {
                        // Row menus and the requested quantity show only on pick tickets.
                        item.IsHeaderTypePickTicket = false;
                    }
                    else
                    {
                        item.IsHeaderTypePickTicket = true;

                        // Area is looked up only for pick ticket rows that carry a location area
                        // id, one awaited query per row. An id with no matching area gives a null
                        // name.
                        if (item.InvLocationAreaId != null)
                        {
                            InvMobile_LocationArea locationArea = await invMobileLocationAreaRepository.FirstOrDefaultAsync(dto => dto.INVLocationAreaId== item.InvLocationAreaId);
                            item.Area = locationArea?.Name;
                        }
                    }
                }

                // Both lists are replaced together. The current SearchText is not reapplied, so
                // after a reload the view shows all rows even while a search term is set.
                InventoryItems = invMobileHeaderDetails;
                Inventories = new ObservableCollection<InvMobile_HeaderDetails>(invMobileHeaderDetails);
            }
            catch (Exception excOnLoad)
            {
                // A failed load is only logged, which leaves the previous InventoryItems and
                // Inventories in place.
                DebugLog.WriteLine(excOnLoad.Message);
            }
        }

        /// <summary>
        /// Filters by case-insensitive substring on ItemName or Barcode. Example: text "AB" matches
        /// an ItemName "Cable", because both sides are lowered before Contains. Empty text skips
        /// the delay and restores a copy of the full list. A null InventoryItems gives an empty
        /// collection.
        /// </summary>
        async void OnSearchTextChanged()
        {
            try
            {
                List<InvMobile_HeaderDetails> updatedInventories = new List<InvMobile_HeaderDetails>();

                if (!string.IsNullOrEmpty(SearchText) && InventoryItems != null)
                {
                    // Half-second pause before filtering. SearchText is read again after it, so
                    // every pending run filters with the latest text rather than the text that
                    // started it.
                    await Task.Delay(500);

                    updatedInventories = InventoryItems
                        .Where(dto => (!string.IsNullOrEmpty(dto.ItemName) && dto.ItemName.ToLower().Contains(SearchText.ToLower()))
                        || (!string.IsNullOrEmpty(dto.Barcode) && dto.Barcode.ToLower().Contains(SearchText.ToLower())))
                        .ToList();
                }
                else if (InventoryItems != null)
                    updatedInventories = InventoryItems.ToList();

                // Setting null first makes the view see two changes, first no collection and then
                // the new one.
                Inventories = null;
                Inventories = new ObservableCollection<InvMobile_HeaderDetails>(updatedInventories);
            }
            catch (Exception exc)
            {
                DebugLog.WriteLine(exc.Message);
            }
        }

        /// <summary>
        /// Passes the header itself as the navigation argument. The scan helpers instead pass a
        /// ScannedInvHeaderDataValue holding both the header and the scanned value.
        /// </summary>
        async void AddItemHandler()
        {
            DebugLog.WriteLine("");
            
            // Launch the AddInventoryCountSheetItemViewModel Page with invMobileSyncHeader as argument for adding new item in InventorySheet
            await Navigation.NavigateToAsync<AddInventoryCountSheetItemViewModel>(invMobileSyncHeader);
        }

        /// <summary>
        /// The popup reports a comment and a cancel flag. An empty reason shows an alert and stops.
        /// A non-empty reason goes into the header's RejectionComments, then the rejection is
        /// submitted.
        /// </summary>
        void RejectCommandHandler()
        {
            DebugLog.WriteLine("");
            // The callback runs when the popup reports back. When isCancel is true nothing else
            // happens and the header is untouched.
            rejectionCommentPopup.ShowPopup((comment, isCancel) =>
            {
                DebugLog.WriteLine("Comment | " + comment);
                if (!isCancel)
                {
                    if (string.IsNullOrEmpty(comment))
                    {
                        // The alert is posted to the main thread and not awaited. The header is
                        // not changed and the popup is not reopened, so the user must tap reject
                        // again.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            dialogsService.AlertAsync("Please enter reason for rejection", AppResources.Alert, AppResources.OK);
                        });
                        return;
                    }
                    invMobileSyncHeader.RejectionComments = comment;
                    // Passing true skips the submit confirmation and the signature step and sets
                    // the Rejected status, but header, rows and completion are still pushed. The
                    // call is not awaited, since the handler is async void.
                    SubmitPickTicketCommandHandler(true);
                }
            });
        }
        
        /// <summary>
        /// Only editable rows navigate. IsEditable was copied from AddIconVisibility at load time,
        /// so taps on a closed pick ticket or a submitted sheet do nothing. The tapped row is
        /// passed as the navigation argument.
        /// </summary>
        public async void TapCommandHandler(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            try
            {
                DebugLog.WriteLine("");
                if (e.ItemData is InvMobile_HeaderDetails item)
                {
                    DebugLog.WriteLine("Name | " + item.ItemName);
                    if (item.IsEditable)
                    {
                        await Navigation.NavigateToAsync<AddInventoryCountSheetItemViewModel>(item);
                    }
                }
            }
            catch (Exception exc)
            {
                DebugLog.WriteLine(exc.Message);
            }
        }

        /// <summary>
        /// Soft delete. After the user confirms, the row stays in the table with IsActive false and
        /// the reload filters it out. A non-row argument or a No answer changes nothing.
        /// </summary>
        async void DeleteItemHandler(object obj)
        {
            DebugLog.WriteLine("");
            try
            {
                if (obj is InvMobile_HeaderDetails selectedItem)
                {
                    if (await dialogsService.QuestionAsync(AppResources.DeleteHeaderDetailConfirmationMessage,
                                                       AppResources.ConfirmationRequired,
                                                       AppResources.Yes,
                                                       AppResources.No))
                    {
                        await Task.Delay(100);
                        // Updating the selected item's IsActive attribute to false to show as deleted
                        selectedItem.IsActive = false;
                        await invMobileHeaderDetailsRepository.UpdateAsync(selectedItem);
                        await Task.Delay(250);
                        // The reload replaces InventoryItems and Inventories with new instances,
                        // so the removed row disappears and any active search filter is dropped.
                        await LoadInventoryCountSheetItemData();
                        // Raises the Inventories notification once more after the one the reload's
                        // setter already raised.
                        OnPropertyChanged(nameof(Inventories));
                    }
                }
            }
            catch (Exception exc)
            {
                DebugLog.WriteLine(exc.Message);
            }
        }

        /// <summary>
        /// Pick ticket submission, also used for rejection. It checks for active rows, asks for
        /// confirmation unless rejecting, chooses the new status, pushes the header and then the
        /// rows, marks the acknowledged rows and saves them and the header locally, then makes the
        /// completion call. Each failing step restores the saved status in memory, pops the page,
        /// alerts, fills additionalErrorInfo and throws to the catch for reporting.
        /// </summary>
        async void SubmitPickTicketCommandHandler(bool isPickTicketRejected = false)
        {
            DebugLog.WriteLine("");
            Dictionary<string, string> additionalErrorInfo = new Dictionary<string, string>();
            // UpdateHeaderTypeStatus changes the header itself, so the original status id is kept
            // here, and the restore calls below write that value back.
            int? originalHeaderTypeStatusId = invMobileSyncHeader?.InvMobileHeaderTypeStatusId;
            try
            {
                DebugLog.WriteLine("Header ID : " + invMobileSyncHeader.InvMobileHeaderId);
                #region Pick Ticket Strict conditions are check here
                var headerDetailsRecords = await invMobileHeaderDetailsRepository.FindAllAsync(dto => dto.InvMobileHeaderId == invMobileSyncHeader.InvMobileHeaderId && dto.IsActive == true);

                await Task.Delay(200);
                // A null result is not treated as empty and carries on. An empty list alerts and
                // returns before any status change, and the finally still hides a loading
                // indicator that was never shown.
                if (headerDetailsRecords != null && headerDetailsRecords.Count == 0)
                {
                    await dialogsService.AlertAsync(AppResources.NoPickTicketItemAvailableMessage, AppResources.Alert, AppResources.OK);
                    return;
                }
                #endregion

                #region Submit Button Handling ==========================
                // Rejection skips this question. Answering No returns with the header and rows
                // unchanged.
                if (!isPickTicketRejected)
                {
                    if (!await dialogsService.QuestionAsync(AppResources.SubmitPickTicketConfirmation,
                                                              AppResources.ConfirmationRequired,
                                                              AppResources.Yes,
                                                              AppResources.No))
                    {
                        // Remark: Clicked on NO button on the UIAlert view, so return from the function
                        return;
                    }
                }

                // The new status depends on the current one. Rejection gives Rejected,
                // PartialPicked gives PartialPick, and ApprovedPicked gives ApprovedPickSubmitted.
                // Any other status goes through the signature pad and ends at PendingApproval.
                if (isPickTicketRejected)
                {
                    await Task.Delay(200);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        dialogsService.ShowLoading(AppResources.SubmittingData);
                    });
                    // Selected Header's Status to Rejected
                    invMobileSyncHeader.UpdateHeaderTypeStatus((int)PickTicketTypeStatus.Rejected);
                }
                // PickTicketTypeStatus 29 = Partial Picked record can be submitted for multiple times
                else if (invMobileSyncHeader.InvMobileHeaderTypeStatusId == (int)PickTicketTypeStatus.PartialPicked)
                {
                    await Task.Delay(200);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        dialogsService.ShowLoading(AppResources.SubmittingData);
                    });
                    invMobileSyncHeader.UpdateHeaderTypeStatus((int)PickTicketTypeStatus.PartialPick);
                }
                else if (invMobileSyncHeader.InvMobileHeaderTypeStatusId == (int)PickTicketTypeStatus.ApprovedPicked)
                {
                    await Task.Delay(200);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        dialogsService.ShowLoading(AppResources.SubmittingData);
                    });
                    invMobileSyncHeader.UpdateHeaderTypeStatus((int)PickTicketTypeStatus.ApprovedPickSubmitted);
                }
                else
                {
                    // Navigating User to the Next Page with argument type of FormSubmissionQuestion
                    var result = await navigationService.NavigateToAddEditModel<InvSignaturePadViewModel, FormSubmissionQuestion>(new FormSubmissionQuestion());

                    // Any result other than Saved from the signature page ends the submission with
                    // the header status untouched.
                    if (result.Status != Enums.AddEditResultStatus.Saved)
                        return;

                    // if Signatures signed and user clicked on the SAVE button
                    if (result.Status == Enums.AddEditResultStatus.Saved)
                    {
                        // The signature is stored as an image row linked to the header id. It gets
                        // a new GUID key, IsSiganture set to 1, and audit fields from the current
                        // user and local time. It is inserted locally before it is pushed.
                        InvMobile_Images invMobile_Images = new InvMobile_Images();
                        invMobile_Images.InvMobileImagesId = Guid.NewGuid().ToString();
                        invMobile_Images.InvMobileHeaderId = invMobileSyncHeader.InvMobileHeaderId;
                        invMobile_Images.ImageFileName = result.Model.FormSubmissionAnswer.AnswerValue;
                        invMobile_Images.ImageData = result.ImageData;
                        invMobile_Images.IsSiganture = 1;
                        invMobile_Images.IsActive = true;
                        invMobile_Images.AuditDate = DateTime.Now;
                        invMobile_Images.AuditPersonnelKey = App.CurrentUser.UserId;
                        await invMobileImagesRepository.InsertAsync(invMobile_Images);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            dialogsService.ShowLoading(AppResources.Loading);
                        });
                        List<string> invMobileImagesInsertOrUpdateResults = await invMobileService.InvMobileImagesInsertOrUpdate(invMobile_Images);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            dialogsService.HideLoading();
                        });
                        // Only an empty, non-null result stops here, popping the page and
                        // alerting. A null result continues to the header push. The header status
                        // has not been changed yet at this point.
                        if (invMobileImagesInsertOrUpdateResults != null && invMobileImagesInsertOrUpdateResults.Count == 0)
                        {
                            await navigationService.PopAsync();
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                dialogsService.Alert(AppResources.SomethingWrong, AppResources.Alert, AppResources.OK);
                            });
                            return;
                        }

                        await Task.Delay(200);
                        Device.BeginInvokeOnMainThread(() =>
                         {
                             dialogsService.ShowLoading(AppResources.SubmittingData);
                         });
                        // If header's status is submit then only signature can be signed
                        // Moving header's status from submit to pending approval
                        invMobileSyncHeader.UpdateHeaderTypeStatus((int)PickTicketTypeStatus.PendingApproval);
                    }
                }
                #endregion

                #region Insert Or Update InvMobileHeader =======================
                DebugLog.WriteTitle("InvMobileHeader Insert OR Update");
                
                await Task.Delay(200);
                // Any non-empty result counts as success. A null or empty result falls to the last
                // else branch, which restores the status, records the header URL and payload, and
                // throws.
                List<string> invMobileHeaderInsertOrUpdateResults = await invMobileService.InvMobileHeaderInsertOrUpdate(invMobileSyncHeader, Utils.SetOrGetDeviceId(), App.CurrentUser.UserId);
                if (invMobileHeaderInsertOrUpdateResults != null && invMobileHeaderInsertOrUpdateResults.Any())
                {
                    #region Insert Or Update InvMobileHeaderDetails =======================
                    DebugLog.WriteLine("");
                    DebugLog.WriteLine("DB || Header Details || " + JsonConvert.SerializeObject(headerDetailsRecords));
                    // To make HeaderDetails insert/update request using headerDetailsRecords
                    DebugLog.WriteTitle("InvMobileHeaderDetails Insert OR Update");

                    // Sends every active row read at the start of this method, not the possibly
                    // filtered list on screen.
                    List<string> invMobileHeaderDetailsInsertOrUpdateResults = await invMobileService.InvMobileHeaderDetailsInsertOrUpdate(headerDetailsRecords, Utils.SetOrGetDeviceId(), App.CurrentUser.UserId);

                    var headerDetailsResults = invMobileHeaderDetailsInsertOrUpdateResults;
                    if (headerDetailsResults != null && headerDetailsResults.Any())
                    {
                        // Only rows whose ids appear in the returned list get a new status.
                        // Example: if three rows are sent and two ids come back, just those two
                        // are marked and saved, and the third keeps its old status locally.
                        var submittedHeaderDetailsItems = headerDetailsRecords.FindAll(dto => headerDetailsResults.Contains(dto.InvMobileHeaderDetailsId));

                        #region Update all sent rows in DB, Set Status to Success code
                        if (isPickTicketRejected)
                        {
                            // Row Status is a string holding the enum member name, not its numeric
                            // value.
                            submittedHeaderDetailsItems.ForEach(dto => dto.Status = PickTicketTypeStatus.Rejected.ToString());
                        }
                        else
                        {
                            // Row status follows the header status set above. PartialPick and
                            // ApprovedPickSubmitted are copied through, and PendingApproval, like
                            // any other value, gives PendingApproval.
                            switch (invMobileSyncHeader.InvMobileHeaderTypeStatusId)
                            {
                                case (int)PickTicketTypeStatus.PartialPick:
                                    submittedHeaderDetailsItems.ForEach(dto => dto.Status = PickTicketTypeStatus.PartialPick.ToString());
                                    break;
                                case (int)PickTicketTypeStatus.ApprovedPickSubmitted:
                                    submittedHeaderDetailsItems.ForEach(dto => dto.Status = PickTicketTypeStatus.ApprovedPickSubmitted.ToString());
                                    break;
                                default:
                                    submittedHeaderDetailsItems.ForEach(dto => dto.Status = PickTicketTypeStatus.PendingApproval.ToString());
                                    break;
                            }
                        }
                        
                        await Task.Delay(200);
                        // Updating the all submitted InvMobileHeaderDetails row's Status
                        invMobileSyncHeader.AuditDate = DateTime.UtcNow;
                        // The header, with its new status and a UTC audit date, is saved locally
                        // before the completion call. A later completion failure restores the
                        // status only in memory, so the saved table row keeps the new status.
                        await invMobileHeaderRepository.UpdateAsync(invMobileSyncHeader);
                        await Task.Delay(200);
                        // The acknowledged rows are saved with their new status strings before the
                        // completion call as well.
                        await invMobileHeaderDetailsRepository.UpdateAllAsync(submittedHeaderDetailsItems);
                        #endregion

                        #region Submit again wifi is onlline
                        await Task.Delay(200);

                        DebugLog.WriteLine("");
                        DebugLog.WriteTitle("Process Push Header Complete");
                        // Completion call for this header. A false result goes to the failure
                        // branch below, which reports the completion URL.
                        var processPushHeaderCompleteResponse = await invMobileService.ProcessPushHeaderCompleteAsync(invMobileSyncHeader.InvMobileHeaderId,
                                                                              Utils.SetOrGetDeviceId(), App.CurrentUser.UserId);

                        if (processPushHeaderCompleteResponse)
                        {
                            // Re-applies the status the header already holds. Each case in the
                            // switch below maps a value to itself.
                            if (isPickTicketRejected)
                            {
                                // Remark: Selected InvMobileHeader's Status to Rejected
                                invMobileSyncHeader.UpdateHeaderTypeStatus((int)PickTicketTypeStatus.Rejected);
                            }
                            else
                            {
                                switch (invMobileSyncHeader.InvMobileHeaderTypeStatusId)
                                {
                                    case (int)PickTicketTypeStatus.PartialPick:
                                        invMobileSyncHeader.UpdateHeaderTypeStatus((int)PickTicketTypeStatus.PartialPick);
                                        break;
                                    case (int)PickTicketTypeStatus.ApprovedPickSubmitted:
                                        invMobileSyncHeader.UpdateHeaderTypeStatus((int)PickTicketTypeStatus.ApprovedPickSubmitted);
                                        break;
                                    default:
                                        invMobileSyncHeader.UpdateHeaderTypeStatus((int)PickTicketTypeStatus.PendingApproval);
                                        break;
                                }
                            }

                            string submittedMessage = AppResources.DataSubmittedSuccessfully;
                            if (isPickTicketRejected)
                            {
                                submittedMessage = AppResources.PickTicketRejectedSuccessfully;
                            }
                            DebugLog.WriteLine("Data submitted successfully!");
                            // The page is popped first. Hiding the loading indicator and showing
                            // the message are then both posted to the main thread and not awaited.
                            await navigationService.PopAsync();
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                dialogsService.HideLoading();
                            });
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                dialogsService.Alert(submittedMessage, AppResources.Alert, AppResources.OK);
                            });
                        }
                        else
                        {
                            // Selected InvMobileHeader's Status is to Failed
                            invMobileSyncHeader.UpdateHeaderTypeStatus(originalHeaderTypeStatusId.Value);

                            DebugLog.WriteLine("3 || Something went wrong!!");
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                dialogsService.HideLoading();
                            });
                            await navigationService.PopAsync();
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                dialogsService.AlertAsync(AppResources.SomethingWrong, AppResources.Alert, AppResources.OK);
                            });

                            // Records the completion URL built from the same header, device and
                            // user values as the failed call. The thrown exception carries no
                            // message, so these entries are what identify the failure in the
                            // report.
                            additionalErrorInfo["Url"] = URLHelper.GetInvMobileHeaderProcessPushCompleteUrl(invMobileSyncHeader.InvMobileHeaderId, 
                                                                              Utils.SetOrGetDeviceId(), App.CurrentUser.UserId);
                            // Throwing error to catch block
                            throw new Exception();
                        }
                        #endregion
                    }
                    else
                    {
                        // Selected InvMobileHeader's Status is to Failed
                        invMobileSyncHeader.UpdateHeaderTypeStatus(originalHeaderTypeStatusId.Value);

                        DebugLog.WriteLine("2 || Something went wrong!!");
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            dialogsService.HideLoading();
                        });
                        await navigationService.PopAsync();
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            dialogsService.AlertAsync(AppResources.SomethingWrong, AppResources.Alert, AppResources.OK);
                        });
                        // Inserting custom values to additionalErrorInfo dictionary values to track the error in Appcenter
                        additionalErrorInfo["Url"] = URLHelper.GetInvMobileHeaderDetailsInsertOrUpdateUrl(Utils.SetOrGetDeviceId(), App.CurrentUser.UserId);
                        // Payload for the report is every active row read at the start, serialized
                        // as JSON.
                        additionalErrorInfo["Payload"] = JsonConvert.SerializeObject(headerDetailsRecords);

                        // Throwing error to catch block
                        throw new Exception();
                    }
                    #endregion
                }
                else
                {
                    // Selected InvMobileHeader's Status is to Failed
                    invMobileSyncHeader.UpdateHeaderTypeStatus(originalHeaderTypeStatusId.Value);

                    DebugLog.WriteLine("1 || Something went wrong!!");
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        dialogsService.HideLoading();
                    });
                    await navigationService.PopAsync();
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        dialogsService.AlertAsync(AppResources.SomethingWrong, AppResources.Alert, AppResources.OK);
                    });
                    // Inserting custom values to additionalErrorInfo dictionary values to track the error in Appcenter
                    additionalErrorInfo["Url"] = URLHelper.GetInvMobileHeaderInsertOrUpdateUrl(Utils.SetOrGetDeviceId(), App.CurrentUser.UserId);
                    // The header is serialized after its status was restored, so the payload shows
                    // the original status rather than the one that was pushed.
                    additionalErrorInfo["Payload"] = JsonConvert.SerializeObject(invMobileSyncHeader);

                    // Throwing error to catch block
                    throw new Exception();
                }
                #endregion
            }
            catch (Exception excOnSubmit)
            {
                // Also runs after each deliberate throw above. The restore uses the saved original
                // status, so .Value throws again if that status is null, and then the report call
                // is never reached.
                invMobileSyncHeader.UpdateHeaderTypeStatus(originalHeaderTypeStatusId.Value);

                DebugLog.WriteLine(excOnSubmit.Message);
                // Reports the exception with whatever URL and payload entries were recorded. A
                // failure before any were set reports an empty dictionary.
                insightsService.ReportException(excOnSubmit, additionalErrorInfo);
            }
            finally
            {
                // Hides loading on every exit, including the early returns where none was shown.
                Device.BeginInvokeOnMainThread(() =>
                {
                    dialogsService.HideLoading();
                });
            }
        }

        /// <summary>
        /// Handler for the submit icon. IsBusy blocks a second tap while a count sheet submission
        /// runs. Without full internet access the user gets an alert and nothing else, for both
        /// header types. Pick tickets are handed to SubmitPickTicketCommandHandler. The count sheet
        /// flow below mirrors that one, using SubmittedPending and SubmittedFailed and no signature
        /// step.
        /// </summary>
        async void SubmitCommandHandler(object obj)
        {
            DebugLog.WriteLine("");
            Dictionary<string, string> additionalErrorInfo = new Dictionary<string, string>();
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                // Xamarin.Essentials reports full internet access only as NetworkAccess.Internet.
                // Local, constrained or unknown access all count as offline here.
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Dialogs.Alert(AppResources.OfflineModeMessage, AppResources.Alert, AppResources.OK);
                    });
                    return;
                }

                DebugLog.WriteLine("Header ID : " + invMobileSyncHeader.InvMobileHeaderId);

                // Checking PickTicket InvMobile types
                if (IsPickTicket)
                {
                    // Not awaited. The pick ticket handler is async void, so this method returns
                    // at once, and its finally clears IsBusy and hides loading while that
                    // submission is still running.
                    SubmitPickTicketCommandHandler();
                    return;
                }

                var headerDetailsRecords = await invMobileHeaderDetailsRepository.FindAllAsync(dto => dto.InvMobileHeaderId == invMobileSyncHeader.InvMobileHeaderId && dto.IsActive == true);

                //Remark: no records are inserted then show message and return to empty count item page
                if (headerDetailsRecords != null && headerDetailsRecords.Count == 0)
                {
                    // As in the pick ticket flow, only an empty, non-null list stops here. This
                    // happens before IsBusy is cleared by the finally and before any status
                    // change.
                    await dialogsService.AlertAsync(AppResources.NoItemCountedMessage, AppResources.Alert, AppResources.OK);
                    return;
                }
                // Remark: Need to display alert to user asking confirmation about data whether to continue to Submit else return
                bool isOk = await dialogsService.QuestionAsync(AppResources.SubmitCountSheetConfirmation,
                                                               AppResources.ConfirmationRequired,
                                                               AppResources.Yes,
                                                               AppResources.No);

                if (!isOk) // if 'No' button is clicked then return out of the function
                {
                    return;
                }

                // Loading is shown and the header is marked SubmittedPending in memory before the
                // push, so the pushed header carries that status.
                Device.BeginInvokeOnMainThread(() =>
                {
                    dialogsService.ShowLoading(AppResources.SubmittingData);
                });
                // Selected InvMobileHeader's Status from CountSaved to SubmittedPending
                invMobileSyncHeader.UpdateHeaderTypeStatus((int)InventoryCountSheetStatus.SubmittedPending, false);

                #region Insert Or Update InvMobileHeader =======================
                await Task.Delay(200);
                // Same rule as the pick ticket flow: any non-empty result is success, and null or
                // empty leads to the last else branch.
                var invMobileHeaderInsertOrUpdateResults = await invMobileService.InvMobileHeaderInsertOrUpdate(invMobileSyncHeader, Utils.SetOrGetDeviceId(), App.CurrentUser.UserId);
                if (invMobileHeaderInsertOrUpdateResults != null && invMobileHeaderInsertOrUpdateResults.Any())
                {
                    #region Insert Or Update InvMobileHeaderDetails =======================
                    DebugLog.WriteLine("");
                    DebugLog.WriteLine("DB || Header Details || " + JsonConvert.SerializeObject(headerDetailsRecords));
                    // To make HeaderDetails insert/update request using headerDetailsRecords
                    var invMobileHeaderDetailsInsertOrUpdateResults = await invMobileService.InvMobileHeaderDetailsInsertOrUpdate(headerDetailsRecords, Utils.SetOrGetDeviceId(), App.CurrentUser.UserId);

                    var headerDetailsResults = invMobileHeaderDetailsInsertOrUpdateResults;
                    if (headerDetailsResults != null && headerDetailsResults.Any())
                    {
                        // Only rows whose ids were returned are marked. Example: if five rows are
                        // sent and four ids come back, the fifth keeps its old status in the local
                        // table.
                        var submittedHeaderDetailsItems = headerDetailsRecords.FindAll(dto => headerDetailsResults.Contains(dto.InvMobileHeaderDetailsId));

                        #region Update all sent rows in DB, Set Status to Success code
                        // Acknowledged rows are marked SubmittedSuccessFully before the
                        // push-complete call. Unlike the pick ticket path, the header itself is
                        // saved only once the server confirms completion.
                        submittedHeaderDetailsItems.ForEach(dto => dto.Status = InventoryCountSheetStatus.SubmittedSuccessFully.ToString());

                        // Updating the all submitted InvMobileHeaderDetails row's Status
                        await Task.Delay(200);
                        // Rows are saved locally before the completion call. If completion then
                        // fails, they stay marked SubmittedSuccessFully while the header gets
                        // SubmittedFailed only in memory.
                        await invMobileHeaderDetailsRepository.UpdateAllAsync(submittedHeaderDetailsItems);
                        #endregion

                        #region Submit again wifi is onlline
                        await Task.Delay(200);
                        DebugLog.WriteLine("");
                        var processPushHeaderCompleteResponse = await invMobileService.ProcessPushHeaderCompleteAsync(invMobileSyncHeader.InvMobileHeaderId, 
                                                                                  Utils.SetOrGetDeviceId(), App.CurrentUser.UserId);
                        if (processPushHeaderCompleteResponse)
                        {
                            // Selected InvMobileHeader's Status to SubmittedPending
                            invMobileSyncHeader.UpdateHeaderTypeStatus((int)InventoryCountSheetStatus.SubmittedPending, false);
                            // The only local save of the header in this flow, made after the
                            // server confirms completion.
                            await invMobileHeaderRepository.UpdateAsync(invMobileSyncHeader);
                            DebugLog.WriteLine("Data submitted successfully!");
                            await navigationService.PopAsync();
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                dialogsService.HideLoading();
                            });
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                dialogsService.Alert(AppResources.DataSubmittedSuccessfully, AppResources.Alert, AppResources.OK);
                            });
                        }
                        else
                        {
                            // Selected InvMobileHeader's Status is to Failed
                            invMobileSyncHeader.UpdateHeaderTypeStatus((int)InventoryCountSheetStatus.SubmittedFailed, false);

                            DebugLog.WriteLine("3 || Something went wrong!!");
                            Device.BeginInvokeOnMainThread(() =>
                            {
                             dialogsService.HideLoading();
                            });
                            await navigationService.PopAsync();
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                dialogsService.AlertAsync(AppResources.SomethingWrong, AppResources.Alert, AppResources.OK);
                            });
                            // Records the completion URL for the report before throwing an
                            // exception that carries no message of its own.
                            additionalErrorInfo["Url"] = URLHelper.GetInvMobileHeaderProcessPushCompleteUrl(invMobileSyncHeader.InvMobileHeaderId, 
                                                                              Utils.SetOrGetDeviceId(), App.CurrentUser.UserId);
                            // Throwing error to catch block
                            throw new Exception();
                        }
                        #endregion
                    }
                    else
                    {
                        // Selected InvMobileHeader's Status is to Failed
                        invMobileSyncHeader.UpdateHeaderTypeStatus((int)InventoryCountSheetStatus.SubmittedFailed, false);

                        DebugLog.WriteLine("2 || Something went wrong!!");
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            dialogsService.HideLoading();
                        });
                        await navigationService.PopAsync();
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            dialogsService.AlertAsync(AppResources.SomethingWrong, AppResources.Alert, AppResources.OK);
                        });
                        // Inserting custom values to additionalErrorInfo dictionary values to track the error in Appcenter
                        additionalErrorInfo["Url"] = URLHelper.GetInvMobileHeaderDetailsInsertOrUpdateUrl(Utils.SetOrGetDeviceId(), App.CurrentUser.UserId);
                        // Payload for the report is the full set of active rows read before the
                        // push.
                        additionalErrorInfo["Payload"] = JsonConvert.SerializeObject(headerDetailsRecords);

                        // Throwing error to catch block
                        throw new Exception();
                    }
                    #endregion
                }
                else
                {
                    // Selected InvMobileHeader's Status is to Failed
                    invMobileSyncHeader.UpdateHeaderTypeStatus((int)InventoryCountSheetStatus.SubmittedFailed, false);

                    DebugLog.WriteLine("1 || Something went wrong!!");
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        dialogsService.HideLoading();
                    });
                    await navigationService.PopAsync();
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        dialogsService.AlertAsync(AppResources.SomethingWrong, AppResources.Alert, AppResources.OK);
                    });
                    // Inserting custom values to additionalErrorInfo dictionary values to track the error in Appcenter
                    additionalErrorInfo["Url"] = URLHelper.GetInvMobileHeaderInsertOrUpdateUrl(Utils.SetOrGetDeviceId(), App.CurrentUser.UserId);
                    // The header is serialized after it was set to SubmittedFailed, so the payload
                    // shows that status.
                    additionalErrorInfo["Payload"] = JsonConvert.SerializeObject(invMobileSyncHeader);

                    // Throwing error to catch block
                    throw new Exception();
                }
                #endregion
            }
            catch (Exception excOnSubmitCommand)
            {
                // Every failure, deliberate or not, ends here with SubmittedFailed in memory and a
                // report carrying the recorded entries. The finally clears IsBusy again.
                IsBusy = false;
                invMobileSyncHeader.UpdateHeaderTypeStatus((int)InventoryCountSheetStatus.SubmittedFailed, false);

                DebugLog.WriteLine(excOnSubmitCommand.Message);
                insightsService.ReportException(excOnSubmitCommand, additionalErrorInfo);
            }
            finally
            {
                // Runs after every exit, including the offline return and the pick ticket
                // hand-off, so the next tap is accepted.
                IsBusy = false;
                Device.BeginInvokeOnMainThread(() =>
                {
                    dialogsService.HideLoading();
                });
            }
        }

        /// <summary>
        /// Asks for camera permission, then opens the barcode page with a single optional
        /// BarcodeManual question. It acts on the answer only when that page returns Saved, and a
        /// denied permission shows an alert instead.
        /// </summary>
        async void BarcodeScannedCommandHandler(object obj)
        {
            DebugLog.WriteLine("");
            try
            {
                var permission = await permissionService.GetPermission(Permission.Camera);

                if (permission == true)
                {
                    
                    // The question is built with an empty answer and IsRequired false. The typed
                    // or scanned value returns in FormSubmissionAnswer.AnswerValue.
                    FormSubmissionQuestion fsQuestion = InvMobileHelper.GetSingleFormSubmissionQuestion(new InvQuestionItem() { QuestionTitle = "Barcode", QuestionType = "BarcodeManual", Token = "Barcode", AnswerValue = "", IsRequired = false});
                    AddEditResult<FormSubmissionQuestion> result = await navigationService.NavigateToAddEditModel<BarcodeScanningViewModel, FormSubmissionQuestion>(fsQuestion);
                    if (result.Status == Enums.AddEditResultStatus.Saved)
                    {                        
                        // if barcode scanner value or submitted by keypad is accepted 
                        App.ScannedBarcode = ScannedValue = result.Model.FormSubmissionAnswer.AnswerValue;
                        // The IsPickTicket test applies only to the SubmitSucceed comparison,
                        // while Rejected, PartialPick and Complete are compared for either header
                        // type. Headers matching this condition only filter the list by the
                        // scanned value instead of starting the add or edit flow.
                        if ((IsPickTicket && invMobileSyncHeader.InvMobileHeaderTypeStatusId == (int)PickTicketTypeStatus.SubmitSucceed)
                           || invMobileSyncHeader.InvMobileHeaderTypeStatusId == (int)PickTicketTypeStatus.Rejected
                           || invMobileSyncHeader.InvMobileHeaderTypeStatusId == (int)PickTicketTypeStatus.PartialPick
                           || invMobileSyncHeader.InvMobileHeaderTypeStatusId == (int)PickTicketTypeStatus.Complete)
                        {
                            SearchText = ScannedValue; 
                            return;
                        }

                        // call handler to check the response from barcode item data
                        // load the items in the list
                        LoadItemsAssociatedWithBarcode(result.Model.FormSubmissionAnswer.AnswerValue);
                    }
                }
                else
                {
                    // Shown when permission is not granted. No scan page is opened and nothing
                    // else changes.
                    await dialogsService.AlertAsync("Sorry! Permission not granted to camera.", "Camera Not Supported", "OK");
                }
            }
            catch (Exception excOnBarcodeScanned)
            {
                DebugLog.WriteLine(excOnBarcodeScanned.Message);
            }
        }

        /// <summary>
        /// Decides what a scanned value opens by trying three sources in order. First come rows
        /// already on this header matched by ItemNumber, then active items matched by ItemNumber,
        /// then active barcode records matched by BarCode. All comparisons are exact and
        /// case-sensitive. The chosen helper is async void and not awaited, and a null
        /// InventoryItems throws, which is only logged.
        /// </summary>
        public async void LoadItemsAssociatedWithBarcode(string scannedValue)
        {
            try
            {
                DebugLog.WriteLine("SCANNED VALUE || " + scannedValue);
                ScannedValue = scannedValue;

                // This item query runs for every scan, even when a row on the header matches and
                // its result goes unused.
                var invMobileItemMatched = await invMobileItemRepository.FindAllAsync(dto => dto.ItemNumber.Equals(ScannedValue) && dto.IsActive == true);

                // Searching in Collection View using scanned barcode, Remark: for the first time this condition is true and will fetch recoreds from table
                List<InvMobile_HeaderDetails> invmMobileHeaderDetailsMatched = InventoryItems.FindAll(dto => string.Equals(dto.ItemNumber, scannedValue) && dto.IsActive == true);
                // if no records are found in InvMobileHeaderDetails records, then check in InvMobileItem
                if (invmMobileHeaderDetailsMatched == null || invmMobileHeaderDetailsMatched != null && invmMobileHeaderDetailsMatched.Count == 0)
                {

                    // if no records are found in InvMobileItem records, then check in InvMobileItemBarcodes
                    if (invMobileItemMatched == null || invMobileItemMatched != null && invMobileItemMatched.Count == 0)
                    {
                        // Reached only when neither the header rows nor the item table match the
                        // scanned value.
                        var invMobileItemBarcodesMatched = await invMobileItemBarcodesRepository.FindAllAsync(dto => dto.BarCode.Equals(ScannedValue) && dto.IsActive == true);

                        if (invMobileItemBarcodesMatched == null || (invMobileItemBarcodesMatched != null && invMobileItemBarcodesMatched.Count == 0))
                        {
                            // Zero barcode records offer to add a new item using the scanned
                            // value.
                            ExecuteNoItemAssociatedWithBarcode();
                        }
                        // Multiple records are found.
                        if (invMobileItemBarcodesMatched != null && invMobileItemBarcodesMatched.Count > 1)
                        {
                            // More than one barcode record gives the same add prompt used for
                            // several matching items.
                            ExecuteMoreItemAssociatedWithBarcode(true);
                        }

                        // If only one single record found
                        if (invMobileItemBarcodesMatched.Count == 1)
                        {
                            // InvMobileItemBarcodes's INVItemId != -1) then open model to add item 
                            // because selected item is not in stock

                            int selctedItemNumber = invMobileItemBarcodesMatched[0].INVItemId != null ? (int)invMobileItemBarcodesMatched[0].INVItemId : -1;
                            // A single barcode record with no INVItemId maps to -1, and then
                            // nothing happens. Otherwise the user is asked, and on Yes the add
                            // page opens with the header and the scanned value.
                            if (selctedItemNumber != -1)
                            {
                                ExecuteSingleItemAssociatedWithBarcode(true, null);
                            }
                        }
                    }
                    else
                    {
                        // if more than 1 record found with same scanned barcode then show multiple 
                        if (invMobileItemMatched.Count > 1)
                        {
                            // Several active items share this item number, so the user is asked
                            // before the add page opens with the scanned value.
                            ExecuteMoreItemAssociatedWithBarcode(true);
                        }

                        // if only single record found with same scanned barcode then open model to edit item
                        if (invMobileItemMatched.Count == 1)
                        {
                            // One matching item: the user is asked first, then the add page gets
                            // the scanned value rather than the item itself.
                            ExecuteSingleItemAssociatedWithBarcode(true, null);
                        }
                    }
                }
                else // if records are found in InvMobileHeaderDetails records , then Copy it to display and then open the model to edit this item
                {
                    // Several rows on this header share the number.
                    // ExecuteMoreItemAssociatedWithBarcode(false) has no await on that path, so
                    // the list is filtered to the scanned value before the alert is awaited.
                    if (invmMobileHeaderDetailsMatched != null && invmMobileHeaderDetailsMatched.Count > 1)
                    {
                        ExecuteMoreItemAssociatedWithBarcode(false);
                        await Dialogs.AlertAsync(AppResources.MoreThanOneItemFoundPickTicketMessage,
                                              AppResources.Alert,
                                              AppResources.OK);
                    }

                    else if (invmMobileHeaderDetailsMatched != null && invmMobileHeaderDetailsMatched.Count == 1)
                    {
                        // Exactly one row opens that row directly with no question. Example:
                        // scanning an ItemNumber already counted once on this sheet opens its
                        // existing line.
                        ExecuteSingleItemAssociatedWithBarcode(false, invmMobileHeaderDetailsMatched[0]);
                    }
                        
                }

                DebugLog.WriteLine("======================================");
                DebugLog.WriteLine("Barcode     | " + ScannedValue);
                DebugLog.WriteLine("======================================");

            }
            catch (Exception excitemsBarcode)
            {
                DebugLog.WriteLine(excitemsBarcode.Message);
            }
        }

        /// <summary>
        /// With true, asks the user and opens the add page with the header and the scanned value on
        /// Yes. With false, it only puts the scanned value into SearchText, which starts the list
        /// filter.
        /// </summary>
        async void ExecuteMoreItemAssociatedWithBarcode(bool selectedItemFromInvItems = false)
        {
            try
            {
                DebugLog.WriteLine("");

                if (selectedItemFromInvItems)
                {
                    bool isOk = await Dialogs.QuestionAsync(AppResources.PickTicketMoreThanOneItemFromInventoryMessage,
                                                            AppResources.Alert,
                                                            AppResources.Yes,
                                                            AppResources.No);

                    if (isOk) // if Yes 
                    {
                        ScannedInvHeaderDataValue scannedInvHeaderData = new ScannedInvHeaderDataValue();
                        scannedInvHeaderData.barcodeScannedValue = ScannedValue;
                        scannedInvHeaderData.invMobileHeader = invMobileSyncHeader;

                        await Navigation.NavigateToAsync<AddInventoryCountSheetItemViewModel>(scannedInvHeaderData);
                    }
                }
                else
                {
                   
                    SearchText = ScannedValue;
                }

        }
            catch(Exception exc)
        {
                DebugLog.WriteLine(exc.Message);
            }
        }
        /// <summary>
        /// With true, asks first and stops on No. A given row is opened as itself; otherwise the
        /// add page gets the header together with ScannedValue.
        /// </summary>
        async void ExecuteSingleItemAssociatedWithBarcode(bool selectedItemFromInvItems = false, InvMobile_HeaderDetails selectedInvHeaderDetail = null)
        {
            try
            {
                DebugLog.WriteLine("");

                if (selectedItemFromInvItems)
                {
                    bool isOk = await Dialogs.QuestionAsync(AppResources.PickTicketSingleItemFromInventoryMessage,
                                                            AppResources.Alert,
                                                            AppResources.Yes,
                                                            AppResources.No);

                    if (!isOk) // if No 
                    {
                        return;
                    }
                }

                InvMobile_HeaderDetails model = null;
                if (selectedInvHeaderDetail != null)
                {
                    model = selectedInvHeaderDetail;
                    await Navigation.NavigateToAsync<AddInventoryCountSheetItemViewModel>(selectedInvHeaderDetail);
                }
                else
                {
                    ScannedInvHeaderDataValue scannedInvHeaderData = new ScannedInvHeaderDataValue();
                    scannedInvHeaderData.barcodeScannedValue = ScannedValue;
                    scannedInvHeaderData.invMobileHeader = invMobileSyncHeader;

                    await Navigation.NavigateToAsync<AddInventoryCountSheetItemViewModel>(scannedInvHeaderData);
                }

            }
            catch (Exception exc)
            {
                DebugLog.WriteLine(exc.Message);
            }
        }

        /// <summary>
        /// Offers to add an item for a value found in none of the three sources. Yes opens the add
        /// page with the header and the scanned value; No does nothing.
        /// </summary>
        async void ExecuteNoItemAssociatedWithBarcode()
        {
            try
            {
                DebugLog.WriteLine("");

                bool isOk = await Dialogs.QuestionAsync(AppResources.PickTicketNoItemFromInventoryMessage,
                                                        AppResources.Alert,
                                                        AppResources.Yes,
                                                        AppResources.No);

                if (isOk) // if Yes 
                {
                    ScannedInvHeaderDataValue scannedInvHeaderData = new ScannedInvHeaderDataValue();
                    scannedInvHeaderData.barcodeScannedValue = ScannedValue;
                    scannedInvHeaderData.invMobileHeader = invMobileSyncHeader;

                    await Navigation.NavigateToAsync<AddInventoryCountSheetItemViewModel>(scannedInvHeaderData);
                }
            }
            catch (Exception exc)
            {
                DebugLog.WriteLine(exc.Message);
            }
        }
        /// <summary>
        /// Unlike TapCommandHandler, this opens the row without checking IsEditable. A non-row
        /// argument does nothing, and no exception is caught here.
        /// </summary>
        async void EditItemHandler(object obj)
        {
            DebugLog.WriteLine("");
            if (obj is InvMobile_HeaderDetails item)
            {
                await Navigation.NavigateToAsync<AddInventoryCountSheetItemViewModel>(item);
            }
        }
    }
}
