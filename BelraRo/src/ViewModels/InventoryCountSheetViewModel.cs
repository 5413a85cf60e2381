/*
 * Backs a list screen of inventory headers that serves both count sheets and pick tickets, with
 * the mode chosen in Init from its argument. OnAppearing clears the search and calls
 * LoadTableData, which reads the active headers of the matching type, fills display strings on
 * each one, and stores them as InvMobileHeaderList, the full list, and InvMobileHeaderCollection,
 * the bound list. Search text and selection mode rebuild the bound collection from the full list.
 * Taps, swipes and the option menu either navigate to other view models or delete headers, and a
 * multi-select mode with a select-all toggle drives bulk deletion.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using BelraRo.Base;
using BelraRo.Core;
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;
using BelraRo.Core.Enums;
using BelraRo.Resources;
using BelraRo.Enum;
using BelraRo.Interfaces;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;

namespace BelraRo.ViewModels
{
    public class InventoryCountSheetViewModel : BaseViewModel
    {
        bool _isSelection;
        /// <summary>
        /// True while the list is in multi-select mode. OnSelectionChange then toggles a row's
        /// IsSelected instead of opening it, and in pick-ticket mode the bound list holds only
        /// deletable rows.
        /// </summary>
        public bool IsSelection
        {
            get => _isSelection;

            set
            {
                if (_isSelection == value)
                    return;

                _isSelection = value;

                OnPropertyChanged("IsSelection");
            }
        }


        /// <summary>
        /// Records whether every row in the bound collection is selected, and so which way
        /// SelectAllHandler goes next. OnSelectionChange, SelectAllHandler and
        /// SelectItemTappedHandler set it together with SelectAllText and SelectAllIcon, so the
        /// three stay in step.
        /// </summary>
        public bool IsAllItemsSelect = false;

        /// <summary>
        /// Starts at the select-all label. It is swapped for the unselect-all label only when every
        /// row is selected.
        /// </summary>
        string _textSelectAll = AppResources.SelectAll;
        public string SelectAllText
        {
            get => _textSelectAll;

            set
            {
                if (string.Equals(_textSelectAll, value, StringComparison.Ordinal))
                    return;
                _textSelectAll = value;
                OnPropertyChanged("SelectAllText");
            }
        }

        /// <summary>
        /// Icon paired with SelectAllText. Its two values are swapped in the same places as the
        /// label.
        /// </summary>
        string _iconSelectAll = "\uF111";

        public string SelectAllIcon
        {
            get => _iconSelectAll;

            set
            {
                if (string.Equals(_iconSelectAll, value, StringComparison.Ordinal))
                    return;

                _iconSelectAll = value;

                OnPropertyChanged("SelectAllIcon");
            }
        }

        /// <summary>
        /// Set in Init from the mode, so the empty list shows a pick-ticket or count-sheet message.
        /// </summary>
        string _emptyViewErrorText;

        public string EmptyViewErrorText
        {
            get => _emptyViewErrorText;

            set
            {
                if (string.Equals(_emptyViewErrorText, value, StringComparison.Ordinal))
                    return;

                _emptyViewErrorText = value;

                OnPropertyChanged("EmptyViewErrorText");
            }
        }

        /// <summary>
        /// The full, unfiltered result of the last LoadTableData. Search always filters from this
        /// list and never from the bound collection, so clearing the search brings every row back.
        /// </summary>
        public List<InvMobile_Header> InvMobileHeaderList;

        ObservableCollection<InvMobile_Header> _invMobileHeaderCollection;
        public ObservableCollection<InvMobile_Header> InvMobileHeaderCollection
        {
            get => _invMobileHeaderCollection;

            set
            {
                // The change is raised under two property names, so bindings to either name
                // refresh when a new collection is assigned.
                if (Equals(InvMobileHeaderCollection, value))
                    return;

                _invMobileHeaderCollection = value;
                OnPropertyChanged("InventoryCountSheetCollection");
                OnPropertyChanged(nameof(InvMobileHeaderCollection));
            }
        }

        string _searchText;
        public string SearchText
        {
            get => _searchText;

            set
            {
                if (string.Equals(_searchText, value, StringComparison.Ordinal))
                    return;

                _searchText = value;

                OnPropertyChanged("SearchText");

                // Filtering runs only when the text really changes, after the change notice.
                // Assigning the same text again leaves the bound list as it is.
                OnSearchTextChanged();
            }
        }

        string _screenTitle;
        public string ScreenTitle
        {
            get => _screenTitle;

            set
            {
                if (string.Equals(_screenTitle, value, StringComparison.Ordinal))
                    return;

                _screenTitle = value;

                OnPropertyChanged("ScreenTitle");
            }
        }

        bool _isPickTicket;
        /// <summary>
        /// Set true in Init when the screen is opened for pick tickets. Nothing in this class sets
        /// it back to false after the constructor, and it decides the header type loaded, the
        /// search fields, the labels and the delete behaviour.
        /// </summary>
        public bool IsPickTicket
        {
            get => _isPickTicket;

            set
            {
                if (_isPickTicket == value)
                    return;

                _isPickTicket = value;

                OnPropertyChanged("IsPickTicket");
            }
        }

        /// <summary>
        /// Lookup sources for LoadTableData, which joins headers with their type, status,
        /// locations, areas, requester profile and detail rows.
        /// </summary>
        readonly IInvMobileHeaderRepository invMobileHeaderRepository;
        readonly IInvMobileHeaderTypeRepository invMobileHeaderTypeRepository;
        readonly IInvMobileHeaderDetailsRepository invMobileHeaderDetailsRepository;
        readonly IInvMobileHeaderTypeStatusRepository invMobileHeaderTypeStatusRepository;
        readonly IInvMobileLocationRepository invMobileLocationRepository;
        readonly IInvMobileLocationAreaRepository invMobileLocationAreaRepository;
        readonly IInvMobileUserProfileRepository invMobileUserProfileRepository;

        ICommand _tapCommand;
        public ICommand TapCommand
        {
            get => _tapCommand;

            set
            {
                if (Equals(_tapCommand, value))
                    return;

                _tapCommand = value;
                OnPropertyChanged("TapCommand");
            }
        }

        ICommand _plusCommand;
        public ICommand PlusCommand
        {
            get => _plusCommand;

            set
            {
                if (Equals(_plusCommand, value))
                    return;

                _plusCommand = value;
                OnPropertyChanged("PlusCommand");
            }
        }

        ICommand _selectCommand;
        public ICommand SelectCommand
        {
            get => _selectCommand;

            set
            {
                if (Equals(_selectCommand, value))
                    return;

                _selectCommand = value;
                OnPropertyChanged("SelectCommand");
            }
        }

        ICommand _itemDeleteCommand;
        public ICommand ItemDeleteCommand
        {
            get => _itemDeleteCommand;

            set
            {
                if (Equals(_itemDeleteCommand, value))
                    return;

                _itemDeleteCommand = value;
                OnPropertyChanged("ItemDeleteCommand");
            }
        }

        ICommand _itemEditCommand;
        public ICommand ItemEditCommand
        {
            get => _itemEditCommand;

            set
            {
                if (Equals(_itemEditCommand, value))
                    return;

                _itemEditCommand = value;
                OnPropertyChanged("ItemEditCommand");
            }
        }

        ICommand _selectionChanged;
        public ICommand SelectionChanged
        {
            get => _selectionChanged;

            set
            {
                if (Equals(_selectionChanged, value))
                    return;

                _selectionChanged = value;
                OnPropertyChanged("SelectionChanged");
            }
        }

        ICommand _multipleDeleteCommand;
        public ICommand MultipleDeleteCommand
        {
            get => _multipleDeleteCommand;

            set
            {
                if (Equals(_multipleDeleteCommand, value))
                    return;

                _multipleDeleteCommand = value;
                OnPropertyChanged("MultipleDeleteCommand");
            }
        }

        ICommand _selectAllCommand;
        public ICommand SelectAllCommand
        {
            get => _selectAllCommand;

            set
            {
                if (Equals(_selectAllCommand, value))
                    return;

                _selectAllCommand = value;
                OnPropertyChanged("SelectAllCommand");
            }
        }

        /// <summary>
        /// Get-only and set once in the constructor, unlike the other commands, which have
        /// change-notifying setters.
        /// </summary>
        public ICommand ShowOptionCommand { get; }

        readonly IDialogsService dialogsService;

        /// <summary>
        /// Stores the repositories and dialog service and wires each command to its handler. The
        /// constructor leaves IsPickTicket false, so Init must run afterwards to switch the screen
        /// to pick tickets.
        /// </summary>
        public InventoryCountSheetViewModel(IApp app, IDialogsService dialogsService,
            INavigationService navigationService,
            IInsightsService insightsService, IInvMobileHeaderRepository invMobileSync_HeaderRepository, IInvMobileHeaderTypeRepository invMobileHeaderTypeRepository, IInvMobileHeaderTypeStatusRepository invMobileHeaderTypeStatusRepository, IInvMobileLocationRepository invMobileLocationRepository, IInvMobileLocationAreaRepository invMobileLocationAreaRepository, IInvMobileHeaderDetailsRepository invMobileHeaderDetailsRepository, IInvMobileUserProfileRepository invMobileUserProfileRepository) : base(app, dialogsService, navigationService, insightsService)
        {
            Title = AppResources.InventoryCount;
            invMobileHeaderRepository = invMobileSync_HeaderRepository;
            this.invMobileHeaderTypeRepository = invMobileHeaderTypeRepository;
            this.invMobileHeaderTypeStatusRepository = invMobileHeaderTypeStatusRepository;
            this.invMobileLocationRepository = invMobileLocationRepository;
            this.invMobileLocationAreaRepository = invMobileLocationAreaRepository;
            this.invMobileHeaderDetailsRepository = invMobileHeaderDetailsRepository;
            this.invMobileUserProfileRepository = invMobileUserProfileRepository;
            this.dialogsService = dialogsService;
            IsPickTicket = false;
            TapCommand = new Command(OnItemTappedHandler);
            PlusCommand = new Command(PlusItemTappedHandler);
            SelectCommand = new Command(SelectItemTappedHandler);
            ItemDeleteCommand = new Command(DeleteItemHandler);
            ItemEditCommand = new Command(EditItemHandler);
            SelectionChanged = new Command(OnSelectionChange);
            MultipleDeleteCommand = new Command(MultipleDeleteItemHandler);
            SelectAllCommand = new Command(SelectAllHandler);
            ShowOptionCommand = new Command<InvMobile_Header>(ShowOption);
        }

        /// <summary>
        /// Rebuilds the bound collection from InvMobileHeaderList using the current search text.
        /// Any exception, such as a header with no name, is swallowed, and the bound list then
        /// keeps its previous contents.
        /// </summary>
        void OnSearchTextChanged()
        {
            try
            {
                List<InvMobile_Header> results = new List<InvMobile_Header>();
                // With empty text, or before any load, no filter applies. If InvMobileHeaderList
                // is still null, results stays an empty list and the bound collection becomes
                // empty.
                if (!string.IsNullOrEmpty(SearchText) && InvMobileHeaderList != null)
                {
                    if (IsPickTicket)
                    {
                        // Case-insensitive substring match on the name, or on the reference id as
                        // text. For example, with reference id 4512 the search "51" matches here
                        // but not in count-sheet mode, which checks only the name.
                        results = InvMobileHeaderList?.Where(x => x.Name.ToLower().Contains(SearchText.ToLower()) || x.InvReferenceId.ToString().ToLower().Contains(SearchText.ToLower())).ToList();
                    }
                    else
                    {
                        results = InvMobileHeaderList?.Where(x => x.Name.ToLower().Contains(SearchText.ToLower())).ToList();
                    }
                }
                else if (InvMobileHeaderList != null)
                {
                    results = InvMobileHeaderList.ToList();
                }

                // In pick-ticket selection mode only deletable rows stay visible, matching the
                // filter that SelectItemTappedHandler applies when selection begins.
                InvMobileHeaderCollection = new ObservableCollection<InvMobile_Header>((IsSelection && IsPickTicket) ? results.Where(x => x.IsDeletable) : results);

            }
            catch (Exception) { }
        }

        /// <summary>
        /// Handles a row selection from the SfListView passed as the command parameter. In
        /// selection mode it toggles the row's mark and updates the select-all state. Otherwise it
        /// opens the row just as a tap does.
        /// </summary>
        void OnSelectionChange(object obj)
        {
            DebugLog.WriteLine("");
            if (obj is SfListView listView)
            {
                object objSelectedItem = listView.CurrentItem;

                if (objSelectedItem is InvMobile_Header selectedItem)
                {
                    if (IsSelection)
                    {
                        // Looks up the same instance in the bound collection by reference, then
                        // flips IsSelected once and writes the result to both references.
                        var itemToMark = InvMobileHeaderCollection.FirstOrDefault(x => x == selectedItem);
                        selectedItem.IsSelected = itemToMark.IsSelected = !itemToMark.IsSelected;

                        // Raised by name so list bindings re-read the rows and show the new mark,
                        // because the collection itself has not changed.
                        OnPropertyChanged("InvMobileHeaderCollection");

                        // Keeps the select-all toggle consistent with the rows. For example, with
                        // three rows of which two are marked, marking the third makes All true, so
                        // IsAllItemsSelect becomes true and the label turns to unselect-all.
                        if (InvMobileHeaderCollection.Any(x => x.IsSelected == false))
                        {
                            IsAllItemsSelect = false;

                            SelectAllText = AppResources.SelectAll;
                            SelectAllIcon = "\uF111";
                        }
                        else if (InvMobileHeaderCollection.All(x => x.IsSelected == true))
                        {
                            IsAllItemsSelect = true;

                            SelectAllText = AppResources.UnSelectAll;
                            SelectAllIcon = "\uF058";
                        }
                    }
                    else
                    {
                        OnItemTappedHandler(selectedItem);
                    }
                }

            }
        }

        /// <summary>
        /// The string "Pick Ticket" as the argument switches to pick-ticket mode. Any other
        /// argument leaves the current mode, then the empty text and title are chosen to match.
        /// </summary>
        public override void Init(object args)
        {
            base.Init(args);

            if (args is string str && str.ToString().Equals("Pick Ticket"))
            {
                IsPickTicket = true;
            }
            EmptyViewErrorText = (IsPickTicket) ? AppResources.PickTicketEmptyViewText : AppResources.InventoryCountEmptyViewText;
            ScreenTitle = (IsPickTicket) ? AppResources.PickTitleTitle : AppResources.InventoryCountTitle;
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            // Device and user logging is wrapped on its own, so a failure reading the current user
            // is only logged and does not stop the reload below.
            try
            {
                DebugLog.WriteLine("==================================================");
                DebugLog.WriteLine("Device ID          || " + BelraRo.Core.Helpers.Utils.SetOrGetDeviceId());
                DebugLog.WriteLine("User ID            || " + App.CurrentUser.UserId);
                DebugLog.WriteLine("==================================================");
            }
            catch (Exception ex) { DebugLog.WriteLine(ex.Message); }

            // Marks the app as in inventory mode and clears any carried-over location area before
            // the list reloads.
            App.ApplicationMode = AppMode.Inventory;
            App.SubsequentInvLocationArea = null;
            // Clearing the search first refilters from the previous full list, so the screen shows
            // unfiltered rows while LoadTableData fetches fresh ones.
            SearchText = string.Empty;

            LoadTableData();
        }

        /// <summary>
        /// Loads the active headers of the current type, newest audit date first, and decorates
        /// each one with display strings. It is async void, so callers go on without waiting, and
        /// IsBusy marks the work from start to finish. Any exception is written to the debug log,
        /// and both lists then keep their previous contents.
        /// </summary>
        async void LoadTableData()
        {
            IsBusy = true;
            ScreenTitle = (IsPickTicket) ? AppResources.PickTitleTitle : AppResources.InventoryCountTitle;
            try
            {
                DebugLog.WriteLine("");
                // All active detail rows are read once up front. Each header's item count is then
                // counted in memory instead of with one query per header.
                var headerDetailsData = await invMobileHeaderDetailsRepository.FindAllAsync(dto => dto.IsActive == true);

                InvMobile_HeaderType headerType = null;
                if (IsPickTicket)
                {
                    // The header type is found by its exact name, and its id then limits the
                    // header query to that type.
                    headerType = await invMobileHeaderTypeRepository.FirstOrDefaultAsync(dto => dto.Name.Equals("Pick Ticket"));
                }
                else
                {
                    headerType = await invMobileHeaderTypeRepository.FirstOrDefaultAsync(dto => dto.Name.Equals("Count Sheet"));
                }
                var type = (IsPickTicket) ? "Pick Ticket" : "Count Sheet";
                var tableData = await invMobileHeaderRepository.FindAsync(dto => dto.InvMobileHeaderTypeId == headerType.InvMobileHeaderTypeId && dto.IsActive == true);
                // Sorting by AuditDate descending puts the most recently changed headers first.
                tableData = tableData.OrderByDescending(dto => dto.AuditDate)
                         .ToList();
                DebugLog.WriteLine("Data Type : " + type);
                DebugLog.WriteLine("Table Data Count : " + tableData.Count);

                List<InvMobile_Header> _tableData = new List<InvMobile_Header>();
                foreach (var item in tableData)
                {
                    // The status is matched on both the type id and the status id. If no row
                    // matches, Status stays an empty string.
                    var headerStatus = await invMobileHeaderTypeStatusRepository.FirstOrDefaultAsync(dto => dto.InvMobileHeaderTypeId == item.InvMobileHeaderTypeId && dto.InvMobileHeaderTypeStatusId == item.InvMobileHeaderTypeStatusId);

                    item.Status = string.Empty;
                    if (headerStatus != null)
                    {
                        item.Status = headerStatus.Name;
                    }
                    // The only text that differs between modes in the location label is the
                    // prefix. A missing location formats as the prefix with an empty name.
                    var locationText = "Location : {0}";
                    if (IsPickTicket)
                    {
                        locationText = "Source Location : {0}";
                    }
                    var headerLocation = await invMobileLocationRepository.FirstOrDefaultAsync(dto => dto.INVLocationId == item.InvLocationId);
                    item.Location = string.Format(locationText, headerLocation?.Name);

                    var headerDestinationLocation = await invMobileLocationRepository.FirstOrDefaultAsync(dto => dto.INVLocationId == item.INVLocationIdDest);
                    var headerDestinationLocationArea = await invMobileLocationAreaRepository.FirstOrDefaultAsync(dto => dto.INVLocationAreaId == item.INVLocationAreaIdDest);
                    var destLocation = string.Format("Destination Location : {0}", headerDestinationLocation?.Name);
                    // The area is appended only when it has a name. For example, location Main
                    // with area Shelf A gives "Destination Location : Main | Shelf A", while an
                    // area with no name gives just "Destination Location : Main".
                    if (headerDestinationLocationArea != null && !string.IsNullOrEmpty(headerDestinationLocationArea.Name))
                    {
                        destLocation = string.Format("Destination Location : {0}", headerDestinationLocation?.Name) + " | " + headerDestinationLocationArea.Name;
                    }
                    item.DestinationLocation = destLocation;
                    // Name and reference id joined with " - ". For example, name Order with
                    // reference 42 gives "Order - 42".
                    item.PickTicketName = string.Format("{0} - {1}", item.Name, item.InvReferenceId);

                    var headerRequestedUser = await invMobileUserProfileRepository.FirstOrDefaultAsync(dto => dto.UserId.Equals(item.UserIdRequester));
                    // A requester with no profile gives a blank name, so the label still shows
                    // "Requester : " with nothing after it.
                    var requesterName = string.Format("{0} {1}", headerRequestedUser?.FirstName, headerRequestedUser?.LastName);
                    item.RequesterDisplayName = string.Format("Requester : {0}", requesterName);

                    // Counts the active detail rows that carry this header's id. For example,
                    // three such rows give ItemCount 3, and a header with none gives 0.
                    var itemCount = headerDetailsData.FindAll(dto => dto.InvMobileHeaderId == item.InvMobileHeaderId)?.Count;
                    item.ItemCount = itemCount;

                    if (IsPickTicket)
                    {
                        // In pick-ticket mode every status id from Submitted through
                        // MobileSubmitted, both ends included, shows the submitted date. Any other
                        // status shows the last audit date.
                        if ((item.InvMobileHeaderTypeStatusId >= (int)PickTicketTypeStatus.Submitted) && (item.InvMobileHeaderTypeStatusId <= (int)PickTicketTypeStatus.MobileSubmitted))
                        {
                            item.UpdatedDate = "Submitted Date: " + item.DateSubmittedLocal;
                        }
                        else
                        {
                            item.UpdatedDate = "Last Updated Date : " + item.AuditDateLocal;
                        }
                    }
                    else
                    {
                        // In count-sheet mode only the MobileSubmitted status shows the submitted
                        // date.
                        if (item.InvMobileHeaderTypeStatusId == (int)CountSheetTypeStatus.MobileSubmitted)
                        {
                            item.UpdatedDate = "Submitted Date: " + item.DateSubmittedLocal;
                        }
                        else
                        {
                            item.UpdatedDate = "Last Updated Date : " + item.AuditDateLocal;
                        }
                    }
                    _tableData.Add(item);
                }

                OnPropertyChanged("IsPickTicket");
                // The bound collection is replaced with all loaded rows, so any search text or
                // selection filter shown before the reload is not applied to this result.
                InvMobileHeaderCollection = new ObservableCollection<InvMobile_Header>(_tableData);
                InvMobileHeaderList = _tableData;
                OnPropertyChanged("IsPickTicket");
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// The IsBusy check drops repeated taps while a navigation is under way. The tapped header
        /// is passed on as the navigation argument.
        /// </summary>
        async void OnItemTappedHandler(object obj)
        {
            if (IsBusy)
                return;
            IsBusy = true;
            DebugLog.WriteLine("");

            await Navigation.NavigateToAsync<InventoryCountSheetItemsViewModel>(obj);
            IsBusy = false;
        }

        /// <summary>
        /// Opens the create screen with no argument, the same view model that EditItemHandler opens
        /// with a header.
        /// </summary>
        async void PlusItemTappedHandler(object obj)
        {
            if (IsBusy)
                return;
            IsBusy = true;
            DebugLog.WriteLine("");

            await Navigation.NavigateToAsync<CreateInventoryCountSheetViewModel>(null);
            IsBusy = false;
        }

        /// <summary>
        /// Toggles selection mode. Leaving it resets the select-all state and reloads from the
        /// repositories. Entering it in pick-ticket mode narrows the bound list to deletable rows.
        /// </summary>
        void SelectItemTappedHandler(object obj)
        {
            DebugLog.WriteLine("");
            ScreenTitle = (IsPickTicket) ? AppResources.PickTitleTitle : AppResources.InventoryCountTitle;
            IsSelection = !IsSelection;
            if (IsSelection == false)
            {
                IsAllItemsSelect = false;
                SelectAllText = AppResources.SelectAll;
                SelectAllIcon = "\uF111";
                LoadTableData();
            }
            else
            {
                if (IsPickTicket)
                {
                    InvMobileHeaderCollection = new ObservableCollection<InvMobile_Header>(InvMobileHeaderCollection.Where(x => x.IsDeletable));
                }
            }
        }

        /// <summary>
        /// Deletes one header after a yes/no confirmation. It is used by the swipe command and by
        /// ShowOption.
        /// </summary>
        async void DeleteItemHandler(object obj)
        {
            try
            {
                DebugLog.WriteLine("");
                if (obj is InvMobile_Header selectedItem)
                {
                    var response = await dialogsService.QuestionAsync(AppResources.DeleteHeaderConfirmationMessage, AppResources.ConfirmationRequired, AppResources.Yes, AppResources.No);
                    if (response)
                    {
                        await System.Threading.Tasks.Task.Delay(250);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            dialogsService.ShowLoading(AppResources.Loading);
                        });
                        // The header is not removed. It is marked inactive and, for count sheets
                        // only, given the Delete status before saving. Because LoadTableData reads
                        // only active headers, the row drops out after the reload, and pick
                        // tickets keep their status id.
                        selectedItem.IsActive = false;
                        if (!IsPickTicket)
                        {
                            selectedItem.InvMobileHeaderTypeStatusId = (int)CountSheetTypeStatus.Delete;
                        }

                        await invMobileHeaderRepository.UpdateAsync(selectedItem);
                        await System.Threading.Tasks.Task.Delay(250);
                        // LoadTableData returns void and is not awaited, so HideLoading runs while
                        // the reload is still going on, and IsBusy shows the reload's own
                        // progress.
                        LoadTableData();
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            dialogsService.HideLoading();
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            finally
            {
                // Runs on every path, including a No answer, a parameter that is not a header, or
                // an exception, and hides the loading indicator on the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    dialogsService.HideLoading();
                });
            }
        }

        /// <summary>
        /// The row's arrow offers what the row allows, edit and delete, each done as its swipe does.
        /// </summary>
        async void ShowOption(InvMobile_Header header)
        {
            var actions = new List<string>();
            if (header.IsEditable)
                actions.Add("Edit");
            if (header.IsDeletable)
                actions.Add(AppResources.Delete);
            // A header that can be neither edited nor deleted opens no menu at all.
            if (actions.Count == 0)
                return;

            var result = await dialogsService.ActionMenu(AppResources.SelectOptionTagLine, AppResources.Cancel, null, actions.ToArray());
            // The result is compared with the same strings that were offered. Cancel, or any other
            // value, matches neither branch and does nothing.
            if (result == "Edit")
                EditItemHandler(header);
            else if (result == AppResources.Delete)
                DeleteItemHandler(header);
        }

        /// <summary>
        /// Opens the create screen with the header as its argument. Navigation errors are only
        /// logged.
        /// </summary>
        async void EditItemHandler(object obj)
        {
            try
            {
                DebugLog.WriteLine("");
                if (obj is InvMobile_Header selectedItem)
                {
                    await Navigation.NavigateToAsync<CreateInventoryCountSheetViewModel>(selectedItem);
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Bulk delete for the rows marked in selection mode. If no row is marked, an alert is
        /// shown instead of the confirmation.
        /// </summary>
        async void MultipleDeleteItemHandler()
        {
            try
            {
                DebugLog.WriteLine("");
                // Only rows in the bound collection are considered, so rows hidden by the search
                // or the deletable filter are never deleted even if they were marked earlier.
                var selectedItems = InvMobileHeaderCollection.Where(x => x.IsSelected).ToList();
                if (selectedItems != null && selectedItems.Count > 0)
                {

                    var response = await dialogsService.QuestionAsync(AppResources.DeleteHeaderConfirmationMessage, AppResources.ConfirmationRequired, AppResources.Yes, AppResources.No);
                    if (response)
                    {
                        dialogsService.ShowLoading(AppResources.DeletingItems);
                        foreach (var item in selectedItems)
                        {
                            // Unlike the single delete, each header is passed to DeleteAsync, one
                            // at a time in order, rather than being marked inactive.
                            await invMobileHeaderRepository.DeleteAsync(item);
                        }
                        // Selection mode ends before the reload, so the refreshed list shows in
                        // normal mode.
                        IsSelection = false;
                        LoadTableData();
                        dialogsService.HideLoading();
                    }
                }
                else
                {
                    await dialogsService.AlertAsync(AppResources.SelectAnyItemToDelete, AppResources.Alert, AppResources.OK);
                }
            }
            catch (Exception ex)
            {
                // The loading indicator is hidden here as well, because an exception can come
                // after ShowLoading.
                DebugLog.WriteLine(ex.Message);
                dialogsService.HideLoading();
            }
        }

        /// <summary>
        /// Marks or unmarks every row in the bound collection, depending on IsAllItemsSelect. A
        /// null or empty collection leaves everything unchanged, the flag included.
        /// </summary>
        void SelectAllHandler()
        {
            try
            {
                DebugLog.WriteLine("");
                if (InvMobileHeaderCollection != null && InvMobileHeaderCollection.Count > 0)
                {
                    if (IsAllItemsSelect == false)
                    {
                        SelectAllText = AppResources.UnSelectAll;
                        SelectAllIcon = "\uF058";
                        // The collection is copied to a List only to use ForEach. The row objects
                        // are the same ones, so setting IsSelected changes the displayed rows.
                        InvMobileHeaderCollection.ToList().ForEach(x => x.IsSelected = true);
                    }
                    else
                    {
                        SelectAllText = AppResources.SelectAll;
                        SelectAllIcon = "\uF111";

                        InvMobileHeaderCollection.ToList().ForEach(x => x.IsSelected = false);
                    }
                    // The flag is flipped after the rows change. For example, from false every row
                    // is marked and the flag becomes true, so the next call unmarks them all.
                    IsAllItemsSelect = !IsAllItemsSelect;
                    // Raised by name so list bindings re-read the rows' IsSelected values.
                    OnPropertyChanged("InvMobileHeaderCollection");
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }
    }
}
