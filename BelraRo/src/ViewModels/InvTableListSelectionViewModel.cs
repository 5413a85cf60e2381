/*
 * Backs a page that lists one kind of inventory record, picked by App.TableListDataType: items,
 * item units with a fallback to custom units, location areas, or active locations. The page
 * returns the chosen row to whoever opened it. Init takes an InvMobileSelectedData holding the
 * question and the records already picked, creates the semaphore and calls LoadData, which
 * publishes the first page as both FilteredItemsList and FilteredItems. LoadMoreDataCommand queues
 * LoadMoreDataAsync to append later pages, counted by batchNumber for the plain list and by
 * searchBatchNumber for the current search. Setting SearchText replaces FilteredItems with the
 * first page of matches, or with FilteredItemsList when the text is blank. Tapping a row or
 * setting SelectedItem writes the row's Result into the answer, completes ResultTask and pops the
 * page.
 */
namespace BelraRo.ViewModels
{
    using BelraRo.Core;
    using BelraRo.Core.Interfaces.Repository;
    using BelraRo.Core.Models;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Xamarin.Forms;
    using BelraRo.Base;
    using BelraRo.Enums;
    using BelraRo.Interfaces;
    using BelraRo.Resources;
    using Newtonsoft.Json;

    /// <summary>
    /// Each row is a TableListSelectedModel. Its Result is the display text that becomes the
    /// answer, Item holds the record serialized with Newtonsoft.Json, and Type and TableName tell
    /// callers which list and table the row came from. The four list types are matched with the
    /// same exact strings in LoadData, LoadMoreDataAsync and the SearchText setter, so a new type
    /// has to be added in all three places.
    /// </summary>
    public class InvTableListSelectionViewModel : BaseFormsSubmissionViewModel
    {
        private string emptyViewErrorText;
        /// <summary>
        /// Rows of every unfiltered page loaded so far. LoadData replaces this list and
        /// LoadMoreDataAsync appends to it only while no search text is set, so it never holds
        /// search results.
        /// </summary>
        private List<TableListSelectedModel> _filteredItemsList;
        /// <summary>
        /// The collection the list view shows. Loading and searching replace it with a new
        /// collection, while paging appends to the existing one in place.
        /// </summary>
        private ObservableCollection<TableListSelectedModel> _filteredItems;
        private FormSubmissionQuestion question;
        /// <summary>
        /// Set from the Init argument. It carries the Question and the records already picked; the
        /// code uses them both to scope queries (selected item, item unit, header location) and to
        /// mark the matching row IsSelected.
        /// </summary>
        InvMobileSelectedData _invMobileSelectedData;
        private bool _isChecked;
        /// <summary>
        /// The question's existing answer text, copied in Init only when it is non-empty. LoadData
        /// compares it with location and location-area rows by text, and uses it as the gate for
        /// its final preselection pass.
        /// </summary>
        public string SelectedValue;
        /// <summary>
        /// Page index for the unfiltered list, passed with batchSize to every unfiltered repository
        /// query. LoadData uses it as it stands (0 on the first load); LoadMoreDataAsync increments
        /// it before each query while the search text is empty.
        /// </summary>
        public int batchNumber = 0;
        /// <summary>
        /// Page index within the current search. The SearchText setter resets it to 0 because the
        /// setter itself fetches page 0, and LoadMoreDataAsync increments it before fetching, so
        /// its first search page is 1.
        /// </summary>
        private int searchBatchNumber = 0;

        private readonly IInvMobileLocationRepository invMobileLocationRepository;
        private readonly IInvMobileLocationAreaRepository invMobileLocationAreaRepository;
        private readonly IInvMobileItemRepository invMobileItemRepository;
        private readonly IInvMobileItemUomRepository invMobileItemUomRepository;
        private readonly IInvMobileCustomUomRepository invMobileCustomUomRepository;

        // Number of items remaining in the list, that should invoke loading the next page from the server
        private int _itemThreshold;

        /// <summary>
        /// Set true by LoadMoreDataCommand before it takes the semaphore, and cleared at the very
        /// end of LoadMoreDataAsync. While it is true, further load-more commands return at once.
        /// </summary>
        bool _isUpdating = false;
        /// <summary>
        /// Page size passed with batchNumber or searchBatchNumber to every repository query in this
        /// class.
        /// </summary>
        public int batchSize = 50;
        /// <summary>
        /// Created in Init with one slot. LoadMoreDataCommand takes the slot and LoadMoreDataAsync
        /// releases it, so at most one extra page loads at a time. The field is null until Init
        /// runs, so the command depends on Init having run first.
        /// </summary>
        private SemaphoreSlim _semaphoreSlim;
        private TableListSelectedModel _selectedItem;

        /// <summary>
        /// Like the other properties here, it raises PropertyChanged only when the value changes.
        /// The ordinal comparison treats a change of letter case as a change.
        /// </summary>
        public string EmptyViewErrorText
        {
            get => emptyViewErrorText;
            set
            {
                if (string.Equals(emptyViewErrorText, value, StringComparison.Ordinal))
                {
                    return;
                }

                emptyViewErrorText = value;
                OnPropertyChanged(nameof(EmptyViewErrorText));
            }
        }

        /// <summary>
        /// object.Equals on a List compares references. Assigning the same list object raises
        /// nothing, while a new list with identical contents still notifies.
        /// </summary>
        public List<TableListSelectedModel> FilteredItemsList
        {
            get => _filteredItemsList;
            set
            {
                if (Equals(FilteredItemsList, value))
                {
                    return;
                }

                _filteredItemsList = value;
                OnPropertyChanged(nameof(FilteredItemsList));
            }
        }

        /// <summary>
        /// The setter notifies only when a whole new collection is assigned. Rows added in place by
        /// LoadMoreDataAsync reach the view through the collection's own change events.
        /// </summary>
        public ObservableCollection<TableListSelectedModel> FilteredItems
        {
            get => _filteredItems;
            set
            {
                if (Equals(FilteredItems, value))
                {
                    return;
                }

                _filteredItems = value;
                OnPropertyChanged(nameof(FilteredItems));
            }
        }

        public FormSubmissionQuestion Question
        {
            get => question;
            set
            {
                if (Equals(question, value))
                {
                    return;
                }

                question = value;
                OnPropertyChanged(nameof(Question));
            }
        }

        /// <summary>
        /// Holds the Init argument. Its Question and Selected* members are read throughout the
        /// class to scope queries and to preselect rows.
        /// </summary>
        public InvMobileSelectedData invMobileSelectedData
        {
            get => _invMobileSelectedData;
            set
            {
                if (Equals(_invMobileSelectedData, value))
                {
                    return;
                }

                _invMobileSelectedData = value;
                OnPropertyChanged(nameof(invMobileSelectedData));
            }
        }


        /// <summary>
        /// Copied from Question.IsSearchByCurrentJob in Init; nothing else in this class reads it.
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                if (_isChecked == value)
                {
                    return;
                }

                _isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }

        /// <summary>
        /// LoadData sets this to 20 only when the first page has rows, so an empty list keeps 0.
        /// The early return repeats the equality check that SetProperty performs.
        /// </summary>
        public int ItemThreshold
        {
            get => _itemThreshold;
            set
            {
                if (_itemThreshold == value)
                {
                    return;
                }

                SetProperty(ref _itemThreshold, value);
            }
        }

        /// <summary>
        /// Only stores the five repositories. No data is loaded until Init is called with the
        /// selection argument.
        /// </summary>
        public InvTableListSelectionViewModel(IApp app, IDialogsService dialogsService,
          INavigationService navigationService, IInsightsService insightsService, BelraRo.Core.Interfaces.IFormSubmissionService formSubmissionService, IInvMobileLocationRepository invMobileLocationRepository, IInvMobileLocationAreaRepository invMobileLocationAreaRepository, IInvMobileItemRepository invMobileItemRepository, IInvMobileItemUomRepository invMobileItemUomRepository, IInvMobileCustomUomRepository invMobileCustomUomRepository) :
          base(app, dialogsService, navigationService, insightsService, formSubmissionService)
        {
            this.invMobileLocationRepository = invMobileLocationRepository;
            this.invMobileLocationAreaRepository = invMobileLocationAreaRepository;
            this.invMobileItemRepository = invMobileItemRepository;
            this.invMobileItemUomRepository = invMobileItemUomRepository;
            this.invMobileCustomUomRepository = invMobileCustomUomRepository;
        }

        /// <summary>
        /// Setting a non-null row does the same as TableListItemTapped: it submits that row as the
        /// answer and closes the page.
        /// </summary>
        public TableListSelectedModel SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (Equals(_selectedItem, value))
                {
                    return;
                }

                _selectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
                // The null check lets the selection be cleared through this setter without
                // submitting an answer.
                if (_selectedItem is not null)
                {
                    // The work is posted to the main thread, and the lambda reads _selectedItem
                    // when it runs, not when the setter was called.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        var tappedModel = _selectedItem;
                        // The row's display text becomes the answer. Result.Extra carries the
                        // whole row, including the serialized record in Item, so the caller can
                        // recover the full record as well as the text.
                        this.Question.FormSubmissionAnswer.AnswerValue = tappedModel.Result;
                        Result.Status = AddEditResultStatus.Saved;
                        Result.Model = this.Question;
                        Result.Extra = tappedModel;
                        // Completes the task the opening page awaits. TrySetResult returns false
                        // instead of throwing when the task is already complete, so a second
                        // selection does not throw here.
                        this.ResultTask.TrySetResult(this.Result);
                        await this.Navigation.PopAsync();
                    });
                }
            }
        }

        private string searchText;

        /// <summary>
        /// Private wrapper over searchText. It raises change for both SearchText and itself, and
        /// the search queries read the text through it.
        /// </summary>
        private string _searchText
        {
            get => searchText;
            set
            {
                if (string.Equals(searchText, value, StringComparison.Ordinal))
                {
                    return;
                }

                searchText = value;
                OnPropertyChanged(nameof(SearchText));
                OnPropertyChanged(nameof(_searchText));
            }
        }

        /// <summary>
        /// The setter stores the text, resets the search page counter, posts a first-page query for
        /// the active list type to the main thread and raises SearchText change. The query results
        /// arrive after the setter has returned.
        /// </summary>
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                // Setting the same text again does nothing: no query is run and searchBatchNumber
                // keeps its count.
                if (string.Equals(SearchText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _searchText = value;
                // Reset because the query below fetches page 0 of the new search. Without the
                // reset, the next LoadMoreDataAsync would continue from the old search's page
                // count.
                searchBatchNumber = 0;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    DebugLog.WriteLine("Device.BeginInvokeOnMainThread 0");
                    try
                    {
                        // A TableListDataType matching none of the four strings leaves
                        // FilteredItems unchanged.
                        if (this.App.TableListDataType.Equals("TableList_InvMobileItem"))
                        {
                            // IsNullOrWhiteSpace also covers the empty case. A blank search
                            // restores every unfiltered page loaded so far, wrapped in a new
                            // collection so later appends to FilteredItems do not grow
                            // FilteredItemsList.
                            if (string.IsNullOrEmpty(value) || string.IsNullOrWhiteSpace(value))
                            {
                                FilteredItems = new ObservableCollection<TableListSelectedModel>(FilteredItemsList);
                                return;
                            }

                            // When the App holds a barcode-associated item list, the search
                            // filters that in-memory list instead of querying the repository, and
                            // shows every match rather than one page.
                            if (this.App.InvMobileItemsAssociateWithBarcode is null)
                            {
                                // The match is case-insensitive because both sides are lowered,
                                // and it hits the item number or the name. For example, text
                                // "bolt" matches a row named "Hex Bolt". Only page 0 of batchSize
                                // rows is fetched.
                                var filteredItems = await invMobileItemRepository.FindAllAsync(x => x.ItemNumber.ToLower().Contains(_searchText.ToLower()) || x.Name.ToLower().Contains(_searchText.ToLower()), batchSize, 0);
                                var tableListFilteredItems = new List<TableListSelectedModel>();
                                foreach (var v in filteredItems)
                                {
                                    // The display text is "ItemNumber | Name". This exact string
                                    // becomes the answer when the row is tapped, and LoadData
                                    // matches against it on the next open.
                                    var result = string.Format("{0} | {1}", v.ItemNumber, v.Name);
                                    var model = new TableListSelectedModel
                                    {
                                        Id = v.Id,
                                        Result = result,
                                        Question = Question,
                                        Item = JsonConvert.SerializeObject(v),
                                        Type = "TableList_InvMobileItem",
                                        TableName = "InvMobile_Item",
                                    };
                                    // Marks the row whose Id equals the item already picked, so
                                    // the current choice stays highlighted in the search results.
                                    if (invMobileSelectedData is not null)
                                    {
                                        if (invMobileSelectedData.SelectedInvMobileItem is not null)
                                        {
                                            model.IsSelected = invMobileSelectedData.SelectedInvMobileItem.Id == v.Id;
                                        }
                                    }

                                    tableListFilteredItems.Add(model);
                                }

                                FilteredItems = new ObservableCollection<TableListSelectedModel>(tableListFilteredItems);
                            }
                            else
                            {
                                // Where is deferred and is enumerated once by the foreach below;
                                // the same case-insensitive number-or-name test applies as in the
                                // repository query.
                                var filteredItems = this.App.InvMobileItemsAssociateWithBarcode.Where(x => x.ItemNumber.ToLower().Contains(_searchText.ToLower()) || x.Name.ToLower().Contains(_searchText.ToLower()));
                                var tableListFilteredItems = new List<TableListSelectedModel>();

                                foreach (var v in filteredItems)
                                {
                                    var result = string.Format("{0} | {1}", v.ItemNumber, v.Name);
                                    var model = new TableListSelectedModel
                                    {
                                        Id = v.Id,
                                        Result = result,
                                        Question = Question,
                                        Item = JsonConvert.SerializeObject(v),
                                        Type = "TableList_InvMobileItem",
                                        TableName = "InvMobile_Item",
                                    };
                                    if (invMobileSelectedData is not null)
                                    {
                                        if (invMobileSelectedData.SelectedInvMobileItem is not null)
                                        {
                                            model.IsSelected = invMobileSelectedData.SelectedInvMobileItem.Id == v.Id;
                                        }
                                    }

                                    tableListFilteredItems.Add(model);
                                }

                                FilteredItems = new ObservableCollection<TableListSelectedModel>(tableListFilteredItems);
                            }
                        }
                        else if (this.App.TableListDataType.Equals("TableList_InvMobileItemUom"))
                        {
                            if (string.IsNullOrEmpty(value) || string.IsNullOrWhiteSpace(value))
                            {
                                FilteredItems = new ObservableCollection<TableListSelectedModel>(FilteredItemsList);
                                return;
                            }

                            // Stays null when no item unit has been picked. That sends the search
                            // straight to the custom-unit fallback below.
                            List<InvMobile_ItemUom> invMobile_ItemUoms = null;
                            if (invMobileSelectedData is not null)
                            {
                                if (invMobileSelectedData.SelectedInvMobileItemUom is not null)
                                {
                                    // The search is scoped by the picked item unit's INVItemId
                                    // (LoadData scopes by the picked item's INVItemId) and by UOM
                                    // text. ConfigureAwait(true) resumes on the captured context,
                                    // so FilteredItems is replaced on the UI thread.
                                    invMobile_ItemUoms = await this.invMobileItemUomRepository.FindAllAsync(dto => dto.INVItemId == invMobileSelectedData.SelectedInvMobileItemUom.INVItemId && dto.UOM.ToLower().Contains(_searchText.ToLower()), this.batchSize, 0).ConfigureAwait(true);
                                    // When no item unit matches, FilteredItems is left as it is
                                    // here and the custom-unit search below decides what is shown.
                                    if (invMobile_ItemUoms is not null && invMobile_ItemUoms.Count > 0)
                                    {
                                        var tableListFilteredItems = new List<TableListSelectedModel>();
                                        foreach (var item in invMobile_ItemUoms)
                                        {
                                            var model = new TableListSelectedModel
                                            {
                                                Id = item.Id,
                                                Result = item.UOM,
                                                Question = Question,
                                                Item = JsonConvert.SerializeObject(item),
                                                Type = "TableList_InvMobileItemUom",
                                                TableName = "InvMobile_ItemUom",
                                            };
                                            if (invMobileSelectedData is not null)
                                            {
                                                if (invMobileSelectedData.SelectedInvMobileItemUom is not null)
                                                {
                                                    model.IsSelected = invMobileSelectedData.SelectedInvMobileItemUom.Id == item.Id;
                                                }
                                            }

                                            tableListFilteredItems.Add(model);
                                        }

                                        FilteredItems = new ObservableCollection<TableListSelectedModel>(tableListFilteredItems);
                                    }
                                }
                            }

                            // Custom-unit fallback, taken when the item-unit search returned null
                            // or no rows. For example, with a unit picked but text "box" matching
                            // none of that item's units, custom units containing "box" are listed
                            // instead.
                            if (invMobile_ItemUoms is null || (invMobile_ItemUoms is not null && invMobile_ItemUoms.Count == 0))
                            {
                                var customUom = await this.invMobileCustomUomRepository.FindAllAsync(x => x.UOM.ToLower().Contains(_searchText.ToLower()), this.batchSize, 0).ConfigureAwait(true);
                                // A non-null empty result still replaces FilteredItems, with an
                                // empty collection, which brings up the empty view.
                                if (customUom is not null)
                                {
                                    List<TableListSelectedModel> lisTableListSelectedModels = new List<TableListSelectedModel>();
                                    foreach (var item in customUom)
                                    {
                                        // Custom-unit rows keep Type "TableList_InvMobileItemUom"
                                        // but set TableName "InvMobile_CustomUom". Code that
                                        // receives the row tells the two unit sources apart by
                                        // TableName.
                                        var model = new TableListSelectedModel
                                        {
                                            Id = item.Id,
                                            Result = item.UOM,
                                            Question = Question,
                                            Item = JsonConvert.SerializeObject(item),
                                            Type = "TableList_InvMobileItemUom",
                                            TableName = "InvMobile_CustomUom",
                                        };
                                        if (invMobileSelectedData is not null)
                                        {
                                            if (invMobileSelectedData.SelectedInvMobileCustomUom is not null)
                                            {
                                                model.IsSelected = invMobileSelectedData.SelectedInvMobileCustomUom.Id == item.Id;
                                            }
                                        }

                                        lisTableListSelectedModels.Add(model);
                                    }

                                    FilteredItems = new ObservableCollection<TableListSelectedModel>(lisTableListSelectedModels);
                                }
                            }
                        }
                        else if (this.App.TableListDataType.Equals("TableList_InvMobileItemLocationArea"))
                        {
                            if (string.IsNullOrEmpty(value) || string.IsNullOrWhiteSpace(value))
                            {
                                FilteredItems = new ObservableCollection<TableListSelectedModel>(FilteredItemsList);
                                return;
                            }

                            // Stays null unless a header is picked. In that case no areas are
                            // queried and FilteredItems keeps its current rows.
                            List<InvMobile_LocationArea> invMobile_LocationAreas = null;
                            if (invMobileSelectedData is not null)
                            {
                                if (invMobileSelectedData.SelectedInvMobilHeader is not null)
                                {
                                    // Areas are limited to the header's InvLocationId, with names
                                    // containing the text in any case.
                                    invMobile_LocationAreas = await this.invMobileLocationAreaRepository.FindAllAsync(dto => dto.INVLocationId == invMobileSelectedData.SelectedInvMobilHeader.InvLocationId && dto.Name.ToLower().Contains(_searchText.ToLower()), this.batchSize, 0).ConfigureAwait(true);
                                }
                            }

                            if (invMobile_LocationAreas is not null)
                            {
                                List<TableListSelectedModel> tableListFilteredItems = new List<TableListSelectedModel>();
                                foreach (var item in invMobile_LocationAreas)
                                {
                                    var model = new TableListSelectedModel
                                    {
                                        Id = item.Id,
                                        Result = item.Name,
                                        Question = Question,
                                        Item = JsonConvert.SerializeObject(item),
                                        Type = "TableList_InvMobileItemLocationArea",
                                        TableName = "InvMobile_LocationArea",
                                    };
                                    if (invMobileSelectedData is not null)
                                    {
                                        if (invMobileSelectedData.SelectedInvMobileLocationArea is not null)
                                        {
                                            model.IsSelected = invMobileSelectedData.SelectedInvMobileLocationArea.Id == item.Id;
                                        }
                                    }

                                    tableListFilteredItems.Add(model);
                                }

                                FilteredItems = new ObservableCollection<TableListSelectedModel>(tableListFilteredItems);
                            }
                        }
                        else if (this.App.TableListDataType.Equals("TableList_InvMobileItemLocation"))
                        {
                            if (string.IsNullOrEmpty(value) || string.IsNullOrWhiteSpace(value))
                            {
                                FilteredItems = new ObservableCollection<TableListSelectedModel>(FilteredItemsList);
                                return;
                            }

                            // Only active locations are searched. The text is matched,
                            // case-insensitively, against name, first address line, city and zip
                            // code, and only the first page is fetched.
                            var locations = await invMobileLocationRepository.FindAllAsync(dto => dto.IsActive == true && (dto.Name.ToLower().Contains(_searchText.ToLower()) || dto.Address1.ToLower().Contains(_searchText.ToLower()) || dto.City.ToLower().Contains(_searchText.ToLower()) || dto.ZipCode.ToLower().Contains(_searchText.ToLower())), this.batchSize, 0);
                            var tableListFilteredItems = new List<TableListSelectedModel>();
                            foreach (var location in locations)
                            {
                                // The per-row try logs and skips a row that fails while the
                                // remaining rows are still added.
                                try
                                {
                                    // Same "Name | Address1 | City-ZipCode" shape as LoadData.
                                    // LoadData's text preselection compares whole strings of this
                                    // shape.
                                    var result = $"{location.Name} | {location.Address1} | {location.City}-{location.ZipCode}";
                                    var model = new TableListSelectedModel
                                    {
                                        Id = location.Id,
                                        Result = result,
                                        Question = Question,
                                        Item = JsonConvert.SerializeObject(location),
                                        Type = "TableList_InvMobileItemLocation",
                                        TableName = "InvMobile_Location",
                                    };
                                    if (invMobileSelectedData is not null)
                                    {
                                        if (invMobileSelectedData.SelectedInvMobilHeader is not null)
                                        {
                                            // A location row counts as selected when its Id equals
                                            // the picked header's InvLocationId, not any Selected*
                                            // location field.
                                            model.IsSelected = invMobileSelectedData.SelectedInvMobilHeader.InvLocationId == location.Id;
                                        }
                                    }

                                    tableListFilteredItems.Add(model);
                                }
                                catch (Exception ex)
                                {
                                    DebugLog.WriteLine(ex.Message);
                                }
                            }

                            FilteredItems = new ObservableCollection<TableListSelectedModel>(tableListFilteredItems);
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugLog.WriteLine(ex.Message);
                    }
                });

                OnPropertyChanged(nameof(SearchText));
            }
        }

        /// <summary>
        /// Each read of the property builds a new Command. Guarding with _isUpdating and the
        /// semaphore's count drops requests that arrive while a page is still loading, instead of
        /// queueing them.
        /// </summary>
        public ICommand LoadMoreDataCommand
        {
            get
            {
                return new Command(async () =>
                {
                    if (!_isUpdating)
                    {
                        // A count of 0 means a page load holds the slot. Returning instead of
                        // waiting keeps repeated requests from piling up behind it.
                        if (_semaphoreSlim.CurrentCount == 0)
                        {
                            return;
                        }

                        try
                        {
                            _isUpdating = true;
                            await _semaphoreSlim.WaitAsync();
                            // LoadMoreDataAsync is async void and is only queued here. It releases
                            // the semaphore and clears _isUpdating once its rows have arrived, so
                            // the count logged below is the count before the new page.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                LoadMoreDataAsync();
                            });

                            DebugLog.WriteLine("new count : " + FilteredItems.Count);
                        }
                        catch (Exception ex)
                        {
                            DebugLog.WriteLine(ex.Message);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Appends the next page for the current list type to FilteredItems, and, while no search
        /// is active, to FilteredItemsList. Only unfiltered pages go there, so a blank search
        /// restores every page loaded so far and no search results.
        /// </summary>
        async void LoadMoreDataAsync()
        {
            try
            {
                DebugLog.WriteLine("threshold Reached");
                // tempCount is only logged and is not used to decide anything.
                var tempCount = FilteredItems.Count;
                DebugLog.WriteLine("current count : " + tempCount);
                // IsBusy is cleared on both the success path and the catch path below.
                IsBusy = true;
                // batchNumber goes up before the query. The first call after LoadData therefore
                // passes 1, after the initial load passed 0. searchBatchNumber counts the pages of
                // the current search the same way and restarts when the search text changes.
                if (string.IsNullOrEmpty(SearchText))
                {
                    batchNumber++;
                }
                else
                {
                    searchBatchNumber++;
                }
                // Each branch fetches the next page, either unfiltered or for the search, and
                // appends rows to FilteredItems in place.
                if (this.App.TableListDataType.Equals("TableList_InvMobileItemLocation"))
                {
                    var locations = new List<InvMobile_Location>();
                    if (!string.IsNullOrEmpty(SearchText))
                    {
                        // Same active-location text filter as the SearchText setter, now at
                        // searchBatchNumber. For example, the first call after typing fetches page
                        // 1, after the setter's page 0.
                        locations = await invMobileLocationRepository.FindAllAsync(dto => dto.IsActive == true && (dto.Name.ToLower().Contains(SearchText.ToLower()) || dto.Address1.ToLower().Contains(SearchText.ToLower()) || dto.City.ToLower().Contains(SearchText.ToLower()) || dto.ZipCode.ToLower().Contains(SearchText.ToLower())), this.batchSize, this.searchBatchNumber);
                    }
                    else
                    {
                        // Unfiltered active locations at batchNumber. For example, after LoadData
                        // took page 0 and two earlier calls took pages 1 and 2, this call fetches
                        // page 3.
                        locations = await invMobileLocationRepository.FindAllAsync(dto => dto.IsActive == true, this.batchSize, this.batchNumber);
                    }

                    foreach (var location in locations)
                    {
                        try
                        {
                            var result = $"{location.Name} | {location.Address1} | {location.City}-{location.ZipCode}";
                            // Rows added here for locations carry no TableName and are not marked
                            // IsSelected.
                            var model = new TableListSelectedModel
                            {
                                Id = location.Id,
                                Result = result,
                                Question = Question,
                                Item = JsonConvert.SerializeObject(location),
                                Type = "TableList_InvMobileItemLocation",
                            };
                            FilteredItems.Add(model);
                            if (string.IsNullOrEmpty(SearchText)) FilteredItemsList.Add(model);
                        }
                        catch (Exception ex)
                        {
                            DebugLog.WriteLine(ex.Message);
                        }
                    }
                }
                else if (this.App.TableListDataType.Equals("TableList_InvMobileItem"))
                {
                    var items = new List<InvMobile_Item>();
                    if (!string.IsNullOrEmpty(SearchText))
                    {
                        items = await this.invMobileItemRepository.FindAllAsync(x => x.ItemNumber.ToLower().Contains(SearchText.ToLower()) || x.Name.ToLower().Contains(_searchText.ToLower()), this.batchSize, this.searchBatchNumber);
                    }
                    else
                    {
                        // Unfiltered items, paged with no other condition.
                        items = await this.invMobileItemRepository.AllAsync(this.batchSize, this.batchNumber);
                    }

                    // As in LoadData, a barcode-associated item list held by the App replaces
                    // whatever page was fetched.
                    if (this.App.InvMobileItemsAssociateWithBarcode is not null)
                    {
                        items = this.App.InvMobileItemsAssociateWithBarcode;
                    }

                    // An empty page adds nothing, though the page counter above has already
                    // advanced.
                    if (items.Count > 0)
                    {
                        foreach (var item in items)
                        {
                            var result = string.Format("{0} | {1}", item.ItemNumber, item.Name);
                            var model = new TableListSelectedModel
                            {
                                Id = item.Id,
                                Result = result,
                                Question = Question,
                                Item = JsonConvert.SerializeObject(item),
                                Type = "TableList_InvMobileItem",
                                TableName = "InvMobile_Item",
                            };
                            if (invMobileSelectedData is not null)
                            {
                                if (invMobileSelectedData.SelectedInvMobileItem is not null)
                                {
                                    model.IsSelected = invMobileSelectedData.SelectedInvMobileItem.Id == item.Id;
                                }
                            }

                            FilteredItems.Add(model);
                            if (string.IsNullOrEmpty(SearchText)) FilteredItemsList.Add(model);
                        }
                    }
                }
                else if (this.App.TableListDataType.Equals("TableList_InvMobileItemUom"))
                {
                    List<InvMobile_ItemUom> invMobile_ItemUoms = null;
                    // Starts as an empty list, so the null check below only matters for what the
                    // repository returns.
                    List<InvMobile_CustomUom> customUom = new List<InvMobile_CustomUom>();
                    if (invMobileSelectedData is not null)
                    {
                        bool isSearching = !string.IsNullOrEmpty(SearchText);
                        // Picks which selection must exist before querying: the picked item unit
                        // while searching, the picked item otherwise. If it is missing,
                        // invMobile_ItemUoms stays null and the custom-unit fallback below is
                        // considered.
                        if (isSearching ? invMobileSelectedData.SelectedInvMobileItemUom is not null : invMobileSelectedData.SelectedInvMobileItem is not null)
                        {
                            // Without search text, paging follows the first load and scopes by the
                            // selected item's INVItemId. With search text, it follows the search and
                            // scopes by the selected item unit's INVItemId and the text.
                            if (isSearching)
                            {
                                invMobile_ItemUoms = await this.invMobileItemUomRepository.FindAllAsync(dto => dto.INVItemId == invMobileSelectedData.SelectedInvMobileItemUom.INVItemId && dto.UOM.ToLower().Contains(SearchText.ToLower()), this.batchSize, this.searchBatchNumber).ConfigureAwait(true);
                            }
                            else
                            {
                                invMobile_ItemUoms = await this.invMobileItemUomRepository.FindAllAsync(dto => dto.INVItemId == invMobileSelectedData.SelectedInvMobileItem.INVItemId, this.batchSize, this.batchNumber).ConfigureAwait(true);
                            }
                            if (invMobile_ItemUoms is not null && invMobile_ItemUoms.Count > 0)
                            {
                                foreach (var item in invMobile_ItemUoms)
                                {
                                    var model = new TableListSelectedModel
                                    {
                                        Id = item.Id,
                                        Result = item.UOM,
                                        Question = Question,
                                        Item = JsonConvert.SerializeObject(item),
                                        Type = "TableList_InvMobileItemUom",
                                        TableName = "InvMobile_ItemUom",
                                    };

                                    if (invMobileSelectedData is not null)
                                    {
                                        if (invMobileSelectedData.SelectedInvMobileItemUom is not null)
                                        {
                                            model.IsSelected = invMobileSelectedData.SelectedInvMobileItemUom.Id == item.Id;
                                        }
                                    }
                                    FilteredItems.Add(model);
                                    if (string.IsNullOrEmpty(SearchText)) FilteredItemsList.Add(model);
                                }
                            }
                        }
                    }

                    // The custom units are paged only when the item-unit page came back null or
                    // empty and the list shows no item units, following the same fallback rule as
                    // the first load.
                    if ((invMobile_ItemUoms is null || invMobile_ItemUoms.Count == 0) && !FilteredItems.Any(x => x.TableName == "InvMobile_ItemUom"))
                    {
                        if (!string.IsNullOrEmpty(SearchText))
                        {
                            // Custom units whose UOM contains the search text, at
                            // searchBatchNumber.
                            customUom = await this.invMobileCustomUomRepository.FindAllAsync(x => x.UOM.ToLower().Contains(SearchText.ToLower()), this.batchSize, this.searchBatchNumber).ConfigureAwait(true);
                        }
                        else
                        {
                            // Unfiltered custom units at batchNumber, continuing the pages
                            // LoadData began.
                            customUom = await this.invMobileCustomUomRepository.AllAsync(this.batchSize, this.batchNumber).ConfigureAwait(true);
                        }

                        if (customUom is not null)
                        {
                            foreach (var item in customUom)
                            {
                                var model = new TableListSelectedModel
                                {
                                    Id = item.Id,
                                    Result = item.UOM,
                                    Question = Question,
                                    Item = JsonConvert.SerializeObject(item),
                                    Type = "TableList_InvMobileItemUom",
                                    TableName = "InvMobile_CustomUom",
                                };
                                if (invMobileSelectedData is not null)
                                {
                                    if (invMobileSelectedData.SelectedInvMobileCustomUom is not null)
                                    {
                                        model.IsSelected = invMobileSelectedData.SelectedInvMobileCustomUom.Id == item.Id;
                                    }
                                }

                                FilteredItems.Add(model);
                                if (string.IsNullOrEmpty(SearchText)) FilteredItemsList.Add(model);
                            }
                        }
                    }
                }
                else if (this.App.TableListDataType.Equals("TableList_InvMobileItemLocationArea"))
                {
                    // Stays null unless a header is picked, and then nothing is appended.
                    List<InvMobile_LocationArea> invMobile_LocationAreas = null;
                    if (invMobileSelectedData is not null)
                    {
                        if (invMobileSelectedData.SelectedInvMobilHeader is not null)
                        {
                            if (!string.IsNullOrEmpty(SearchText))
                            {
                                // Areas of the header's location whose name contains the search
                                // text, at searchBatchNumber.
                                invMobile_LocationAreas = await this.invMobileLocationAreaRepository.FindAllAsync(dto => dto.INVLocationId == invMobileSelectedData.SelectedInvMobilHeader.InvLocationId && dto.Name.ToLower().Contains(SearchText.ToLower()), this.batchSize, this.searchBatchNumber).ConfigureAwait(true);
                            }
                            else
                            {
                                invMobile_LocationAreas = await this.invMobileLocationAreaRepository.FindAllAsync(dto => dto.INVLocationId == invMobileSelectedData.SelectedInvMobilHeader.InvLocationId, this.batchSize, this.batchNumber).ConfigureAwait(true);
                            }
                        }
                    }

                    if (invMobile_LocationAreas is not null)
                    {
                        foreach (var item in invMobile_LocationAreas)
                        {
                            var model = new TableListSelectedModel
                            {
                                Id = item.Id,
                                Result = item.Name,
                                Question = Question,
                                Item = JsonConvert.SerializeObject(item),
                                Type = "TableList_InvMobileItemLocationArea",
                                TableName = "InvMobile_LocationArea",
                            };
                            if (invMobileSelectedData is not null)
                            {
                                if (invMobileSelectedData.SelectedInvMobileLocationArea is not null)
                                {
                                    model.IsSelected = invMobileSelectedData.SelectedInvMobileLocationArea.Id == item.Id;
                                }
                            }

                            FilteredItems.Add(model);
                            if (string.IsNullOrEmpty(SearchText)) FilteredItemsList.Add(model);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                IsBusy = false;
            }

            DebugLog.WriteLine("threshold Data Added");

            // Clearing _isUpdating and releasing the slot together let the next
            // LoadMoreDataCommand through. Without the Release, every later command would find a
            // count of 0 and return.
            IsBusy = false;
            _isUpdating = false;
            _semaphoreSlim.Release();
        }

        /// <summary>
        /// Handles item-tap events. obj.Item must be a TableListSelectedModel, which holds while
        /// the list is bound to FilteredItems. The steps that follow match the SelectedItem setter.
        /// </summary>
        public ICommand TableListItemTapped
        {
            get
            {
                return new Command<ItemTappedEventArgs>((obj) =>
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // Takes the row from the event arguments, where the SelectedItem setter
                        // reads the field.
                        var tappedModel = (TableListSelectedModel)obj.Item;
                        this.Question.FormSubmissionAnswer.AnswerValue = tappedModel.Result;
                        Result.Status = AddEditResultStatus.Saved;
                        Result.Model = this.Question;
                        Result.Extra = tappedModel;
                        this.ResultTask.TrySetResult(this.Result);
                        await this.Navigation.PopAsync();
                    });
                });
            }
        }

        /// <summary>
        /// This override is async void, so whatever calls Init cannot await LoadData. The semaphore
        /// is created before LoadData starts, so paging can run once the first rows appear.
        /// </summary>
        public override async void Init(object args)
        {
            base.Init(args);
            if (args is not null)
            {
                // The argument is expected to be an InvMobileSelectedData; its Question drives the
                // title, IsChecked and the preselected answer.
                this.invMobileSelectedData = args as InvMobileSelectedData;
                this.Question = invMobileSelectedData.Question;
                if (this.Question is not null)
                {
                    IsChecked = this.Question.IsSearchByCurrentJob;
                    // Only a non-empty answer is copied. For a new answer SelectedValue stays
                    // null, which turns off both text preselection and the final preselection pass
                    // in LoadData.
                    if (!string.IsNullOrEmpty(this.Question.FormSubmissionAnswer.AnswerValue))
                    {
                        SelectedValue = this.Question.FormSubmissionAnswer.AnswerValue;
                    }
                }
            }

            _semaphoreSlim = new SemaphoreSlim(1, 1);
            // The title is the question text with colons removed, for example "Location:" becomes
            // "Location". The null-conditional operators leave Title null when there is no
            // question.
            this.Title = this.Question?.Question?.Replace(":", "");
            // This fixed text is shown by the empty view when no rows load.
            EmptyViewErrorText = "No data available!";
            await LoadData();
        }

        /// <summary>
        /// Builds the first page for the active list type into a local list, then publishes it as
        /// FilteredItemsList and as FilteredItems. When TableListDataType is empty it returns
        /// before touching IsBusy or either list.
        /// </summary>
        private async Task LoadData()
        {
            if (string.IsNullOrEmpty(this.App.TableListDataType))
            {
                return;
            }

            IsBusy = true;
            List<TableListSelectedModel> _listData = new List<TableListSelectedModel>();
            if (this.App.TableListDataType.Equals("TableList_InvMobileItem"))
            {
                // Page batchNumber (0 on first open) of all items, unless the barcode-associated
                // list replaces it just below.
                var items = await this.invMobileItemRepository.AllAsync(batchSize, batchNumber);
                if (this.App.InvMobileItemsAssociateWithBarcode is not null)
                {
                    items = this.App.InvMobileItemsAssociateWithBarcode;
                }

                foreach (var item in items)
                {
                    var result = string.Format("{0} | {1}", item.ItemNumber, item.Name);
                    var model = new TableListSelectedModel
                    {
                        Id = item.Id,
                        Result = result,
                        Question = Question,
                        Item = JsonConvert.SerializeObject(item),
                        Type = "TableList_InvMobileItem",
                        TableName = "InvMobile_Item",
                    };
                    if (invMobileSelectedData is not null)
                    {
                        if (invMobileSelectedData.SelectedInvMobileItem is not null)
                        {
                            model.IsSelected = invMobileSelectedData.SelectedInvMobileItem.Id == item.Id;
                        }
                    }

                    _listData.Add(model);
                }
            }
            else if (this.App.TableListDataType.Equals("TableList_InvMobileItemUom"))
            {
                List<InvMobile_ItemUom> invMobile_ItemUoms = null;
                if (invMobileSelectedData is not null)
                {
                    // Item units are loaded only when an item has been picked; otherwise the
                    // branch goes straight to custom units.
                    if (invMobileSelectedData.SelectedInvMobileItem is not null)
                    {
                        // The first load and paging scope units by the selected item's INVItemId,
                        // while search scopes by the selected item unit's INVItemId.
                        invMobile_ItemUoms = await this.invMobileItemUomRepository.FindAllAsync(dto => dto.INVItemId == invMobileSelectedData.SelectedInvMobileItem.INVItemId, this.batchSize, this.batchNumber).ConfigureAwait(true);
                        if (invMobile_ItemUoms is not null && invMobile_ItemUoms.Count > 0)
                        {
                            foreach (var item in invMobile_ItemUoms)
                            {
                                var model = new TableListSelectedModel
                                {
                                    Id = item.Id,
                                    Result = item.UOM,
                                    Question = Question,
                                    Item = JsonConvert.SerializeObject(item),
                                    Type = "TableList_InvMobileItemUom",
                                    TableName = "InvMobile_ItemUom",
                                };
                                if (invMobileSelectedData is not null)
                                {
                                    if (invMobileSelectedData.SelectedInvMobileItemUom is not null)
                                    {
                                        model.IsSelected = invMobileSelectedData.SelectedInvMobileItemUom.Id == item.Id;
                                    }
                                }

                                _listData.Add(model);
                            }
                        }
                    }
                }

                // Fallback taken when no item units came back. For example, with no item picked,
                // page 0 of all custom units is listed.
                if (invMobile_ItemUoms is null || (invMobile_ItemUoms is not null && invMobile_ItemUoms.Count == 0))
                {
                    var customUom = await this.invMobileCustomUomRepository.AllAsync(this.batchSize, this.batchNumber).ConfigureAwait(true);
                    if (customUom is not null)
                    {
                        foreach (var item in customUom)
                        {
                            var model = new TableListSelectedModel
                            {
                                Id = item.Id,
                                Result = item.UOM,
                                Question = Question,
                                Item = JsonConvert.SerializeObject(item),
                                Type = "TableList_InvMobileItemUom",
                                TableName = "InvMobile_CustomUom",
                            };
                            if (invMobileSelectedData is not null)
                            {
                                if (invMobileSelectedData.SelectedInvMobileCustomUom is not null)
                                {
                                    model.IsSelected = invMobileSelectedData.SelectedInvMobileCustomUom.Id == item.Id;
                                }
                            }

                            _listData.Add(model);
                        }
                    }
                }
            }
            else if (this.App.TableListDataType.Equals("TableList_InvMobileItemLocationArea"))
            {
                List<InvMobile_LocationArea> invMobile_LocationAreas = null;
                if (invMobileSelectedData is not null)
                {
                    if (invMobileSelectedData.SelectedInvMobilHeader is not null)
                    {
                        invMobile_LocationAreas = await this.invMobileLocationAreaRepository.FindAllAsync(dto => dto.INVLocationId == invMobileSelectedData.SelectedInvMobilHeader.InvLocationId, this.batchSize, this.batchNumber).ConfigureAwait(true);
                    }
                }

                if (invMobile_LocationAreas is not null)
                {
                    foreach (var item in invMobile_LocationAreas)
                    {
                        // IsSelected starts as an exact match of the saved answer against the area
                        // name. The Id comparison below overrides it whenever a location area has
                        // been picked.
                        var model = new TableListSelectedModel
                        {
                            Id = item.Id,
                            Result = item.Name,
                            IsSelected = !string.IsNullOrEmpty(SelectedValue) && SelectedValue == item.Name,
                            Question = Question,
                            Item = JsonConvert.SerializeObject(item),
                            Type = "TableList_InvMobileItemLocationArea",
                            TableName = "InvMobile_LocationArea",
                        };
                        if (invMobileSelectedData is not null)
                        {
                            if (invMobileSelectedData.SelectedInvMobileLocationArea is not null)
                            {
                                model.IsSelected = invMobileSelectedData.SelectedInvMobileLocationArea.Id == item.Id;
                            }
                        }

                        _listData.Add(model);
                    }
                }
            }
            else if (this.App.TableListDataType.Equals("TableList_InvMobileItemLocation"))
            {
                // Only active locations are loaded, paged like the other lists.
                var locations = await invMobileLocationRepository.FindAllAsync(dto => dto.IsActive == true, this.batchSize, this.batchNumber);
                // Caps the rows taken at 100. For example, 50 returned rows give upperLimit 50,
                // and 130 give 100.
                var upperLimit = locations.Count > 100 ? 100 : locations.Count;
                for (var i = 0; i < upperLimit; i++)
                {
                    try
                    {
                        var result = $"{locations[i].Name} | {locations[i].Address1} | {locations[i].City}-{locations[i].ZipCode}";
                        // The text match compares the whole "Name | Address1 | City-ZipCode"
                        // string with the saved answer, so it only hits when all four parts are
                        // unchanged.
                        var model = new TableListSelectedModel
                        {
                            Id = locations[i].Id,
                            Result = result,
                            IsSelected = !string.IsNullOrEmpty(SelectedValue) && SelectedValue == result,
                            Question = Question,
                            Item = JsonConvert.SerializeObject(locations[i]),
                            Type = "TableList_InvMobileItemLocation",
                            TableName = "InvMobile_Location",
                        };
                        if (invMobileSelectedData is not null)
                        {
                            if (invMobileSelectedData.SelectedInvMobilHeader is not null)
                            {
                                model.IsSelected = invMobileSelectedData.SelectedInvMobilHeader.InvLocationId == locations[i].Id;
                            }
                        }

                        _listData.Add(model);
                    }
                    catch (Exception ex)
                    {
                        DebugLog.WriteLine(ex.Message);
                    }
                }
            }

            // Only a non-empty first page sets the threshold; an empty list keeps 0.
            if (_listData.Count > 0)
            {
                ItemThreshold = 20;
            }

            // FilteredItemsList is the _listData object itself, while FilteredItems is a separate
            // collection of the same rows. Appending to one therefore does not add to the other.
            FilteredItemsList = _listData;
            FilteredItems = new ObservableCollection<TableListSelectedModel>(_listData);
            // Final preselection pass. It runs only when some row's Result contains the saved
            // answer, ignoring case; for example, answer "each" found inside a row "Each"
            // qualifies.
            if (!string.IsNullOrEmpty(SelectedValue))
            {
                // selectedModel only gates the pass. The row actually marked is found by the Id of
                // the current pick, and it may differ from the text-matched row.
                var selectedModel = FilteredItems.FirstOrDefault(x => x.Result.ToLower().Contains(SelectedValue.ToLower()));
                if (selectedModel is not null)
                {
                    if (this.App.TableListDataType.Equals("TableList_InvMobileItem"))
                    {
                        if (invMobileSelectedData is not null)
                        {
                            if (invMobileSelectedData.SelectedInvMobileItem is not null)
                            {
                                var row = FilteredItems.FirstOrDefault(x => x.Id == invMobileSelectedData.SelectedInvMobileItem.Id);
                                if (row is not null)
                                {
                                    row.IsSelected = true;
                                }
                            }
                        }
                    }
                    else if (this.App.TableListDataType.Equals("TableList_InvMobileItemUom"))
                    {
                        if (invMobileSelectedData is not null)
                        {
                            if (invMobileSelectedData.SelectedInvMobileItemUom is not null)
                            {
                                // The picked item unit is checked before the picked custom unit,
                                // so at most one of them is marked here.
                                var row = FilteredItems.FirstOrDefault(x => x.Id == invMobileSelectedData.SelectedInvMobileItemUom.Id);
                                if (row is not null)
                                {
                                    row.IsSelected = true;
                                }
                            }
                            else if (invMobileSelectedData.SelectedInvMobileCustomUom is not null)
                            {
                                var row = FilteredItems.FirstOrDefault(x => x.Id == invMobileSelectedData.SelectedInvMobileCustomUom.Id);
                                if (row is not null)
                                {
                                    row.IsSelected = true;
                                }
                            }
                        }
                    }
                    else if (this.App.TableListDataType.Equals("TableList_InvMobileItemLocationArea"))
                    {
                        if (invMobileSelectedData is not null)
                        {
                            if (invMobileSelectedData.SelectedInvMobileLocationArea is not null)
                            {
                                var row = FilteredItems.FirstOrDefault(x => x.Id == invMobileSelectedData.SelectedInvMobileLocationArea.Id);
                                if (row is not null)
                                {
                                    row.IsSelected = true;
                                }
                            }
                        }
                    }
                    else if (this.App.TableListDataType.Equals("TableList_InvMobileItemLocation"))
                    {
                        if (invMobileSelectedData is not null)
                        {
                            if (invMobileSelectedData.SelectedInvMobilHeader is not null)
                            {
                                // Location rows are matched by the header's InvLocationId, the
                                // same rule used when the rows were built.
                                var row = FilteredItems.FirstOrDefault(x => x.Id == invMobileSelectedData.SelectedInvMobilHeader.InvLocationId);
                                if (row is not null)
                                {
                                    row.IsSelected = true;
                                }
                            }
                        }
                    }
                }
            }

            // Raises FilteredItems change again after the IsSelected updates above. The setter
            // already notified when the collection was assigned.
            OnPropertyChanged(nameof(FilteredItems));
            IsBusy = false;
        }

        /// <summary>
        /// On Android the page waits 200 ms before the base closing runs; on other platforms it
        /// closes at once. The method is async void, so its caller does not wait for the delay.
        /// </summary>
        public override async void OnClosing()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                await Task.Delay(200);
            }

            base.OnClosing();
        }
    }
}
