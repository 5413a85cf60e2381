/*
 * Backs a page that creates a new inventory count sheet header or edits an existing one from four
 * form answers: name, location, count date and comments. Init takes an optional existing header,
 * switches to edit mode and starts LoadDataItems, which builds the question list through
 * InvMobileHelper and resolves the header's location. The view calls ReloadTableData after a
 * location pick and OnClear when a field is cleared, and both write into the list by fixed
 * position. CreateCommand and BackCommand both lead into CreateOrUpdateInventoryCountSheet, which
 * validates, checks for open sheets at the same location, then inserts or updates and pops the
 * page.
 */
using BelraRo.Base;
using BelraRo.Core;
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;
using BelraRo.Helpers;
using BelraRo.Interfaces;
using BelraRo.Resources;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace BelraRo.ViewModels
{
    public class CreateInventoryCountSheetViewModel : BaseViewModel
    {
        private ObservableCollection<FormSubmissionQuestion> listItems;
        /// <summary>
        /// Header being edited; it stays null in create mode, and LoadDataItems and ReloadTableData
        /// use that null to tell the modes apart.
        /// </summary>
        private InvMobile_Header invMobileHeader;
        private bool isEdit;
        private string inventoryName;
        /// <summary>
        /// Location the sheet will use: set from the header's location in edit mode or from the
        /// picker result in ReloadTableData, and cleared by OnClear. The open-sheet lookup and the
        /// insert both read its INVLocationId.
        /// </summary>
        private InvMobile_Location selectedInvMobileLocation;
        private readonly IInvMobileHeaderRepository invMobileHeaderRepository;
        private readonly IInvMobileHeaderTypeRepository invMobileHeaderTypeRepository;
        private readonly IInvMobileHeaderTypeStatusRepository invMobileHeaderTypeStatusRepository;
        private readonly IInvMobileLocationRepository invMobileLocationRepository;
        private readonly INavigationService navigationService;
        private readonly IDialogsService dialogsService;
        private ICommand createCommand;
        private ICommand backCommand;
        public ObservableCollection<FormSubmissionQuestion> ListItems
        {
            get => listItems;
            set
            {
                // Equals compares collection references here, so assigning a new collection raises
                // the change even when its content matches.
                if (Equals(ListItems, value))
                {
                    return;
                }
                listItems = value;
                OnPropertyChanged();
            }
        }

        public bool IsEdit
        {
            get => isEdit;
            set
            {
                if (isEdit == value)
                {
                    return;
                }

                isEdit = value;
                OnPropertyChanged();
            }
        }

        public string InventoryName
        {
            get => inventoryName;
            set
            {
                if (string.Equals(inventoryName, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                inventoryName = value;
                OnPropertyChanged();
            }
        }

        public ICommand CreateCommand
        {
            get => createCommand;
            set
            {
                if (Equals(createCommand, value))
                {
                    return;
                }

                createCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand BackCommand
        {
            get => backCommand;
            set
            {
                if (Equals(backCommand, value))
                {
                    return;
                }

                backCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts with an empty list so bindings have a collection before LoadDataItems fills it,
        /// and wires both commands to their handlers.
        /// </summary>
        public CreateInventoryCountSheetViewModel(IApp app,
            IDialogsService dialogsService,
            INavigationService navigationService,
            IInsightsService insightsService,
            IInvMobileHeaderRepository invMobileHeaderRepository,
            IInvMobileHeaderTypeRepository invMobileHeaderTypeRepository,
            IInvMobileHeaderTypeStatusRepository invMobileHeaderTypeStatusRepository,
            IInvMobileLocationRepository invMobileLocationRepository) : base(app, dialogsService, navigationService, insightsService)
        {
            Title = AppResources.CreateInventory;
            this.invMobileHeaderRepository = invMobileHeaderRepository;
            this.invMobileHeaderTypeRepository = invMobileHeaderTypeRepository;
            this.invMobileHeaderTypeStatusRepository = invMobileHeaderTypeStatusRepository;
            this.invMobileLocationRepository = invMobileLocationRepository;
            this.navigationService = navigationService;
            this.dialogsService = dialogsService;

            ListItems = new ObservableCollection<FormSubmissionQuestion>();

            CreateCommand = new Command(CreateOrUpdateInventoryCountSheet);
            BackCommand = new Command(BackButtonHanlder);
        }

        public override void Init(object args)
        {
            base.Init(args);
            // Only a header argument switches to edit mode; any other argument leaves IsEdit and
            // the stored header as they were.
            if (args is InvMobile_Header invMobileHeader)
            {
                this.invMobileHeader = invMobileHeader;
                InventoryName = invMobileHeader.Name;
                IsEdit = true;
            }
            // Clearing the selection means create mode starts with no location; in edit mode
            // LoadDataItems looks it up again from the header.
            selectedInvMobileLocation = null;
            // Not awaited: LoadDataItems is async void, so Init returns before ListItems is
            // replaced.
            LoadDataItems();
        }

        public async void BackButtonHanlder()
        {
            try
            {
                DebugLog.WriteLine("");
                // The form counts as not empty if any answer has text; an untouched form pops
                // without asking.
                var isNotEmpty = false;
                if (ListItems != null)
                {
                    var isNotEmptyQuestion = ListItems.FirstOrDefault(dto => !string.IsNullOrEmpty(dto.FormSubmissionAnswer.AnswerValue));
                    if (isNotEmptyQuestion != null)
                    {
                        isNotEmpty = true;
                    }
                }

            if (!isNotEmpty)
                {
                    await navigationService.PopAsync();
                    return;
                }

                var confirm = await dialogsService.QuestionAsync(AppResources.CreateCountSheetConfirmationMessage,
                    AppResources.ConfirmationRequired,
                    AppResources.Yes,
                    AppResources.No);

                // Yes runs the save path, which pops the page itself after a successful save and
                // keeps it open when a validation alert fires; No discards the answers and pops.
                if (confirm)
                {
                    CreateOrUpdateInventoryCountSheet(null);
                    return;
                }

                await navigationService.PopAsync();
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        public void OnClear(FormSubmissionQuestion item)
        {
            try
            {
                DebugLog.WriteLine("");
                // Tokens are compared case-insensitively by lowering both sides, and the token
                // picks which fixed slot is cleared: index 1 for location, index 2 for count date.
                if (item.Token.ToLower().Equals("#InventoryLocation".ToLower()))
                {
                    // Dropping the stored location as well keeps a later save from using a
                    // location the form no longer shows.
                    selectedInvMobileLocation = null;
                    ListItems[1].FormSubmissionAnswer.AnswerValue = string.Empty;
                }

                if (item.Token.ToLower().Equals("#CountDate".ToLower()))
                {
                    ListItems[2].FormSubmissionAnswer.AnswerValue = string.Empty;
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Async void, so callers never wait for it. A failed save shows an alert and keeps the
        /// page open; otherwise it pops the page at the end.
        /// </summary>
        private async void CreateOrUpdateInventoryCountSheet(object obj)
        {
            try
            {
                // Guards against re-entry while a save is running; the finally block clears it.
                if (IsBusy)
                {
                    return;
                }
                IsBusy = true;

                DebugLog.WriteLine("");

                // Answers are read by position, so ListItems must hold name, location, count date
                // and comments at indexes 0 to 3; a shorter list throws and lands in the catch
                // below, which shows the generic alert.
                var name = ListItems[0].FormSubmissionAnswer.AnswerValue;
                var inventoryLocation = ListItems[1].FormSubmissionAnswer.AnswerValue;
                var countDate = ListItems[2].FormSubmissionAnswer.AnswerValue;
                var comments = ListItems[3].FormSubmissionAnswer.AnswerValue;

                DebugLog.WriteLine("======================================");
                DebugLog.WriteLine("Name               | " + name);
                DebugLog.WriteLine("Inventory Location | " + inventoryLocation);
                DebugLog.WriteLine("Count Date         | " + countDate);
                DebugLog.WriteLine("Comments           | " + comments);
                DebugLog.WriteLine("======================================");

                // Each check fires only for a question flagged IsRequired; the first failing one
                // alerts and returns, and the finally block releases IsBusy.
                if (string.IsNullOrEmpty(name) && ListItems[0].IsRequired)
                {
                    await Dialogs.AlertAsync("Please enter the name value", AppResources.Alert, AppResources.OK);
                    return;
                }

                if (string.IsNullOrEmpty(inventoryLocation) && ListItems[1].IsRequired)
                {
                    await Dialogs.AlertAsync(AppResources.InventoryLocationErrorMessage, AppResources.Alert, AppResources.OK);
                    return;
                }

                if (string.IsNullOrEmpty(countDate) && ListItems[2].IsRequired)
                {
                    await Dialogs.AlertAsync(AppResources.CountDateErrorMessage, AppResources.Alert, AppResources.OK);
                    return;
                }

                if (string.IsNullOrEmpty(comments) && ListItems[3].IsRequired)
                {
                    await Dialogs.AlertAsync("Please enter the comment value", AppResources.Alert, AppResources.OK);
                    return;
                }

                // Looks for active sheets with status New at the chosen location, so the user can
                // confirm before adding another one there.
                var inventoryMobileHeaders = await invMobileHeaderRepository.FindAllAsync(dto => dto.InvLocationId == selectedInvMobileLocation.INVLocationId && dto.InvMobileHeaderTypeStatusId == (int)Core.Enums.CountSheetTypeStatus.New && dto.IsActive == true);
                if (inventoryMobileHeaders != null && inventoryMobileHeaders.Count > 0)
                {
                    var showConfirmation = true;
                    // While editing, exactly one match skips the prompt; two or more matches while
                    // editing, or any match while creating, asks first.
                    if (IsEdit && inventoryMobileHeaders.Count == 1)
                    {
                        showConfirmation = false;
                    }

                    if (showConfirmation)
                    {
                        var inventoryMobileHeaderTypeStatus = await invMobileHeaderTypeStatusRepository.FirstOrDefaultAsync(dto => dto.InvMobileHeaderTypeStatusId ==
                        (int)Core.Enums.CountSheetTypeStatus.New);

                        // The status name fills the message placeholder; if no status row is
                        // found, null is passed to the format call.
                        var alertMessage = string.Format(AppResources.CountSheetAlreadyAvailableForThisLocation, inventoryMobileHeaderTypeStatus?.Name);

                        var confirm = await dialogsService.QuestionAsync(alertMessage,
                    AppResources.ConfirmationRequired,
                    AppResources.Yes,
                    AppResources.No);

                        if (!confirm)
                        {
                            return;
                        }
                    }
                }

                // Edit mode hands off to UpdateInventoryCountSheet without awaiting it; that
                // method pops the page itself, and this return skips the pop at the end of this
                // method.
                if (IsEdit)
                {
                    UpdateInventoryCountSheet();
                    IsBusy = false;
                    return;
                }

                // Parses the count date with en-US rules, so the answer is read month first
                // whatever the device culture. The current time of day is then added: a chosen day
                // at midnight plus a clock reading of 14:30 gives 14:30 on that day.
                var culture = new CultureInfo("en-US");
                var countDateTime = Convert.ToDateTime(countDate, culture);
                var timeOfDay = DateTime.Now.TimeOfDay;
                countDateTime = countDateTime + timeOfDay;

                InvMobile_HeaderTypeStatus headerTypeStatus = null;
                // Looks up the Count Sheet header type and its New status. If either is missing,
                // or no location is selected, the method returns quietly and the page stays open
                // with no alert.
                InvMobile_HeaderType headerType = await invMobileHeaderTypeRepository.FirstOrDefaultAsync(dto => dto.Name.Equals("Count Sheet"));
                if (headerType != null)
                {
                    headerTypeStatus = await invMobileHeaderTypeStatusRepository.FirstOrDefaultAsync(dto => dto.InvMobileHeaderTypeId == headerType.InvMobileHeaderTypeId && dto.InvMobileHeaderTypeStatusId == (int)Core.Enums.CountSheetTypeStatus.New);
                }

                if (headerType == null || headerTypeStatus == null || selectedInvMobileLocation == null)
                {
                    return;
                }
                // now is already UTC, so the ToUniversalTime calls on it below leave the value
                // unchanged.
                var now = DateTime.UtcNow;
                // The new header starts unassigned with zero items; DateCreated carries the chosen
                // count date in UTC, while the audit and processed dates use the current UTC time.
                var newInvMobilHeader = new InvMobile_Header
                {
                    InvMobileHeaderId = Guid.NewGuid().ToString(),
                    UserIdCreated = App.CurrentUser.UserId,
                    UserIdAssignedTo = string.Empty,
                    UserIdCurrentUser = App.CurrentUser.UserId,
                    UserIdRequester = string.Empty,
                    InvMobileHeaderTypeStatusId = headerTypeStatus.InvMobileHeaderTypeStatusId,
                    InvMobileHeaderTypeId = headerType.InvMobileHeaderTypeId,
                    InvLocationId = selectedInvMobileLocation.INVLocationId,
                    InvReferenceId = null,
                    Name = name,
                    ItemCount = 0,
                    Comments = comments,
                    RejectionComments = string.Empty,
                    IsActive = true,
                    AuditDate = now.ToUniversalTime(),
                    AuditPersonnelKey = App.CurrentUser.UserId,
                    DateCreated = countDateTime.ToUniversalTime(),
                    DateSubmitted = null,
                    DateProcessed = now.ToUniversalTime(),
                    ProcessInd = false,
                    Status = headerTypeStatus.Name
                };
                DebugLog.WriteLine("INSERT INVMOBILE_HEADER : " + JsonConvert.SerializeObject(newInvMobilHeader));
                await invMobileHeaderRepository.InsertAsync(newInvMobilHeader);
            }
            catch (Exception ex)
            {
                // Any exception, including a count date that fails to parse, shows a generic alert
                // and keeps the page open.
                DebugLog.WriteLine(ex.Message);
                await Dialogs.AlertAsync(AppResources.SomethingWrong, AppResources.Alert, AppResources.OK);
                return;
            }
            finally
            {
                IsBusy = false;
            }

            // Reached only when the insert finished without an exception and no earlier return was
            // taken.
            await navigationService.PopAsync();
        }

        /// <summary>
        /// Changes the stored header in place with the form answers and saves it. Unlike the create
        /// path, it writes the location text to Location and does not set InvLocationId, which
        /// ReloadTableData sets when a location is picked.
        /// </summary>
        private async void UpdateInventoryCountSheet()
        {
            try
            {
                DebugLog.WriteLine("");
                DateTime countDateTime;
                // Tries the exact MM/dd/yyyy format first, then falls back to a parse in the
                // current culture. The date plus the current time of day is stored in UTC, as
                // the create path does.
                if (DateTime.TryParseExact(ListItems[2].FormSubmissionAnswer.AnswerValue, "MM'/'dd'/'yyyy", null, DateTimeStyles.None, out countDateTime))
                {
                    countDateTime += DateTime.Now.TimeOfDay;
                }
                else
                {
                    countDateTime = Convert.ToDateTime(ListItems[2].FormSubmissionAnswer.AnswerValue);
                    countDateTime += DateTime.Now.TimeOfDay;
                }
                invMobileHeader.DateCreated = countDateTime.ToUniversalTime();
                invMobileHeader.Name = ListItems[0].FormSubmissionAnswer.AnswerValue;
                invMobileHeader.Location = ListItems[1].FormSubmissionAnswer.AnswerValue;
                invMobileHeader.Comments = ListItems[3].FormSubmissionAnswer.AnswerValue;
                invMobileHeader.AuditDate = DateTime.UtcNow;
                DebugLog.WriteLine("UPDATE Header : " + JsonConvert.SerializeObject(invMobileHeader));
                await invMobileHeaderRepository.UpdateAsync(invMobileHeader);
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                await Dialogs.AlertAsync(AppResources.SomethingWrong, AppResources.Alert, AppResources.OK);
                return;
            }
            await navigationService.PopAsync();
        }

        private async void LoadDataItems()
        {
            try
            {
                DebugLog.WriteLine("");

                // In edit mode the header's location is loaded so the questions can show it and
                // the save path can check it.
                if (invMobileHeader != null)
                {
                    var inventoryMobileLocation = await invMobileLocationRepository.FirstOrDefaultAsync(item => item.INVLocationId == (int)invMobileHeader.InvLocationId);
                    selectedInvMobileLocation = inventoryMobileLocation;
                }

                // In create mode both the header and the location passed to the helper are null.
                var questions = InvMobileHelper.CreateCountSheetQuestions(invMobileHeader, selectedInvMobileLocation);
                var listItems = InvMobileHelper.GetCreateCountSheetListItems(questions, invMobileHeader);

                // Replacing the whole collection raises the ListItems change so the view rebinds
                // to the new questions.
                ListItems = new ObservableCollection<FormSubmissionQuestion>(listItems);
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Applies a picker result: the displayed text always goes to the location slot, while only
        /// a result of type TableList_InvMobileItemLocation replaces the stored location from its
        /// JSON item.
        /// </summary>
        public void ReloadTableData(TableListSelectedModel selectedModel)
        {
            try
            {
                DebugLog.WriteLine("");

                // Name and location are read before the overwrite below, so location holds the
                // text that was shown before this pick.
                var name = ListItems[0].FormSubmissionAnswer.AnswerValue;
                var location = ListItems[1].FormSubmissionAnswer.AnswerValue;
                ListItems[1].FormSubmissionAnswer.AnswerValue = selectedModel.Result;

                if (selectedModel.Type.Equals("TableList_InvMobileItemLocation"))
                {
                    selectedInvMobileLocation = JsonConvert.DeserializeObject<InvMobile_Location>(selectedModel.Item);
                    if (invMobileHeader != null)
                    {
                        // In edit mode the new location id goes straight into the header, since
                        // UpdateInventoryCountSheet does not copy it from the selection.
                        invMobileHeader.InvLocationId = selectedInvMobileLocation.INVLocationId;
                    }
                }

                // Fills an empty name with the location's name, but only when location text was
                // already shown before this pick and a location is stored.
                if (string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(location) && selectedInvMobileLocation != null)
                {
                    ListItems[0].FormSubmissionAnswer.AnswerValue = selectedInvMobileLocation.Name;
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }
    }
}
