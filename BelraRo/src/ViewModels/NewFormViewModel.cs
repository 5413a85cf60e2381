/*
 * Runs the page where one category of a form submission is filled in. It shows the category's
 * questions, moves between categories, and lets duplicate-enabled categories repeat their
 * questions as numbered batches shown as tabs. Init takes the category and builds the visible
 * question list, toolbar state and tabs, and GoToCategory repeats that work whenever Next or
 * Previous changes category. Batches live in each question's BatchNumber and are ordered by
 * SortOrder; SetupTabs and LoadCurrentCategoryQuestions turn them into Tabs and the visible
 * CurrentFormSubmissionQuestions. Removed questions gather in deletedFormSubmissionQuestions until
 * Save purges them, while Submit validates, leaves the page and hands off to SubmitForm.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using BelraRo.Base;
using BelraRo.Core;
using BelraRo.Core.Enum;
using BelraRo.Core.Extensions;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Interfaces.Services;
using BelraRo.Core.Models;
using BelraRo.Enum;
using BelraRo.Interfaces;
using BelraRo.Models;
using BelraRo.Pages;
using BelraRo.Resources;
using BelraRo.ViewModels;
using BelraRo.Views;
using FFImageLoading.Forms;
using Plugin.FilePicker;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;
using RedCorners;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BelraRo.ViewModels
{
    /// <summary>
    /// The class is not partial, so the submission, current category, visible question list and
    /// deleted-question list come from the base class. This class adds tab, toolbar, navigation and
    /// command handling on top of them.
    /// </summary>
    public class NewFormViewModel : BaseFormsSubmissionViewModel
    {
        /// <summary>
        /// Set by the view. It is invoked after Previous and after adding a batch so the iOS table
        /// can redraw; when it is null, nothing is called.
        /// </summary>
        public Action ReloadiOSTableView;

        /// <summary>
        /// The category shown on the page. Init replaces it with the navigation argument and
        /// GoToCategory keeps it equal to CurrentFormSubmissionCategory. GetDefaultValue,
        /// TableListClickCommandMethod and SaveFormSubmission read it.
        /// </summary>
        public Core.Models.FormSubmissionCategory category;

        /// <summary>
        /// Holds CurrentFormSubmission.EntityType as text once Init has got that far; it is empty
        /// before that.
        /// </summary>
        public string EntiryType;

        #region Private Variables

        bool _updateBindingContextOfViewCellRequired;
        string _jobName;
        readonly IFormCategoryQuestionsQueryService _formCategoryQustionQueryService;
        readonly IMediaPickerService _mediaPickerService;
        readonly IFormAnswerImageService _formAnswerImageService;
        readonly IPermissionService _permissionService;
        readonly IQuestionAutoIncrementService _questionAutoIncrementService;
        readonly IFormSubmissionAnswerService _formSubmissionAnswerService;
        readonly IFormSubmissionQuestionService _formSubmissionQuestionService;
        readonly ISettingsRepository _settingsRepository;
        readonly IFormSubmissionAnswerRepository _formSubmissionAnswerRepository;

        public bool UpdateBindingContextOfViewCellRequired
        {
            get => _updateBindingContextOfViewCellRequired;
            set
            {
                if (_updateBindingContextOfViewCellRequired == value)
                    return;
                _updateBindingContextOfViewCellRequired = value;
                OnPropertyChanged(nameof(UpdateBindingContextOfViewCellRequired));
            }
        }

        public string JobName
        {
            get => _jobName;
            set
            {
                if (string.Equals(_jobName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _jobName = value;
                OnPropertyChanged(nameof(JobName));
            }
        }

        #endregion Private Variables


        #region Public Command's

        /// <summary>
        /// Both open selection pages for the tapped question, passing the button's QuestionId.
        /// TableList and ListTable lead to different view models.
        /// </summary>
        public ICommand TableListClickCommand { get; }
        public ICommand ListTableClickCommand { get; }

        public ICommand SignatureCommand { get; }
        public ICommand BarcodeCommand { get; }
        public ICommand RequestNextCommand { get; }
        public ICommand SelectPhotoCommand { get; }
        public ICommand QuestionDeleteCommand { get; }
        public ICommand DuplicateCommand { get; }
        public ICommand NextCommand { get; }
        public ICommand SubmitCommand { get; }
        public ICommand PreviousCommand { get; }
        public ICommand DeleteCommand { get; }
        /// <summary>
        /// Unlike the get-only commands above, Save and Route can be replaced after construction
        /// and raise a change notification when they are.
        /// </summary>
        ICommand _saveCommand;

        public ICommand SaveCommand
        {
            get => _saveCommand;
            set
            {
                if (object.Equals(_saveCommand, value))
                    return;

                _saveCommand = value;
                OnPropertyChanged(nameof(SaveCommand));
            }
        }

        ICommand _routeCommand;

        public ICommand RouteCommand
        {
            get => _routeCommand;
            set
            {
                if (object.Equals(_routeCommand, value))
                    return;

                _routeCommand = value;
                OnPropertyChanged(nameof(RouteCommand));
            }
        }

        #endregion Public Command's

        #region Private Public Variable's

        /// <summary>
        /// Answer items matched by QuestionId, which the photo and auto-increment handlers update.
        /// SaveFormSubmission copies them back into the category's questions by title.
        /// </summary>
        ObservableCollection<FormItemModel> _formData;

        public ObservableCollection<FormItemModel> FormData
        {
            get => _formData;
            set
            {
                if (object.Equals(_formData, value))
                    return;
                _formData = value;
                OnPropertyChanged(nameof(FormData));
            }
        }


        GridLength _duplicateRowHeight;
        List<TabModel> _tabs;
        TabModel _selectedTab;
        List<string> _vendors;
        public List<int> QuestionServerIds = new List<int>();

        public GridLength DuplicateRowHeight
        {
            get => _duplicateRowHeight;
            set
            {
                if (EqualityComparer<GridLength>.Default.Equals(_duplicateRowHeight, value))
                    return;
                _duplicateRowHeight = value;
                OnPropertyChanged(nameof(DuplicateRowHeight));
            }
        }

        public List<TabModel> Tabs
        {
            get => _tabs;
            set
            {
                if (object.Equals(_tabs, value))
                    return;
                _tabs = value;
                OnPropertyChanged(nameof(Tabs));
            }
        }

        public List<string> Vendors
        {
            get => _vendors;
            set
            {
                if (object.Equals(_vendors, value))
                    return;
                _vendors = value;
                OnPropertyChanged(nameof(Vendors));
            }
        }

        /// <summary>
        /// Button state flags. CreateToolbarItems and LoadCurrentCategoryQuestions set most of
        /// them, while Init sets IsRouteEnable from the form's routing check.
        /// </summary>
        bool _canDuplicate;
        bool _deleteButtonIsVisible;
        bool _shouldEnablePrevious;
        bool _shouldEnableNext;
        bool _submitIconIsVisible;
        bool _routeIconIsVisible;
        bool _isRouteEnable;

        public bool CanDuplicate
        {
            get => _canDuplicate;
            set
            {
                if (_canDuplicate == value)
                    return;
                _canDuplicate = value;
                OnPropertyChanged(nameof(CanDuplicate));
            }
        }

        public bool DeleteButtonIsVisible
        {
            get => _deleteButtonIsVisible;
            set
            {
                if (_deleteButtonIsVisible == value)
                    return;
                _deleteButtonIsVisible = value;
                OnPropertyChanged(nameof(DeleteButtonIsVisible));
            }
        }

        public bool ShouldEnablePrevious
        {
            get => _shouldEnablePrevious;
            set
            {
                if (_shouldEnablePrevious == value)
                    return;
                _shouldEnablePrevious = value;
                OnPropertyChanged(nameof(ShouldEnablePrevious));
            }
        }

        public bool ShouldEnableNext
        {
            get => _shouldEnableNext;
            set
            {
                if (_shouldEnableNext == value)
                    return;
                _shouldEnableNext = value;
                OnPropertyChanged(nameof(ShouldEnableNext));
            }
        }

        public bool SubmitIconIsVisible
        {
            get => _submitIconIsVisible;
            set
            {
                if (_submitIconIsVisible == value)
                    return;
                _submitIconIsVisible = value;
                OnPropertyChanged(nameof(SubmitIconIsVisible));
            }
        }

        public bool RouteIconIsVisible
        {
            get => _routeIconIsVisible;
            set
            {
                if (_routeIconIsVisible == value)
                    return;
                _routeIconIsVisible = value;
                OnPropertyChanged(nameof(RouteIconIsVisible));
            }
        }

        public bool IsRouteEnable
        {
            get => _isRouteEnable;
            set
            {
                if (_isRouteEnable == value)
                    return;
                _isRouteEnable = value;
                OnPropertyChanged(nameof(IsRouteEnable));
            }
        }

        /// <summary>
        /// Page bound to this view model. When it is set, NextCommandMethod uses it to reload the
        /// iOS table and to scroll to the top.
        /// </summary>
        public NewFormPage BindedViewModelPage;

        /// <summary>
        /// Selecting a tab moves the IsSelected flag from the old tab to the new one and reloads
        /// the visible questions with that tab's batch. Assigning null only stores the value and
        /// notifies.
        /// </summary>
        public TabModel SelectedTab
        {
            get => _selectedTab;
            set
            {
                if (object.Equals(_selectedTab, value))
                    return;
                _selectedTab = value;
                OnPropertyChanged(nameof(SelectedTab));
                if (value != null)
                {
                    // SingleOrDefault throws if two tabs are flagged, so the old flag is cleared
                    // before the new one is set.
                    var currentlySelectedTab = Tabs.SingleOrDefault(t => t.IsSelected == true);
                    if (currentlySelectedTab != null)
                    {
                        currentlySelectedTab.IsSelected = false;
                    }
                    value.IsSelected = true;
                    LoadCurrentCategoryQuestions(value.TabNumber);
                }
            }
        }

        string _duplicateButtonTitle;
        /// <summary>
        /// Caption of the add-batch button. Init sets it from resources and replaces it with the
        /// DuplicateCategoryCaption setting when that setting is present.
        /// </summary>
        public string DuplicateButtonTitle
        {
            get => _duplicateButtonTitle;
            set
            {
                if (string.Equals(_duplicateButtonTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                _duplicateButtonTitle = value;
                OnPropertyChanged(nameof(DuplicateButtonTitle));
            }
        }
        #endregion Private Public Variable's

        #region Init

        /// <summary>
        /// Stores the services and binds each command to its handler. QuestionDeleteCommand
        /// resolves to the FormSubmissionQuestion overload of DeleteCommandMethod. DeleteCommand
        /// and DuplicateCommand are built from Command(Action&lt;object&gt;), so they resolve to
        /// the overloads taking object.
        /// </summary>
        public NewFormViewModel(IApp app, IDialogsService dialogsService, INavigationService navigationService,
            IInsightsService insightsService, IFormSubmissionService formSubmissionService, IFormCategoryQuestionsQueryService formCategoryQustionQueryService,
            IFormAnswerImageService formAnswerImageService, IMediaPickerService mediaPickerService, IQuestionAutoIncrementService questionAutoIncrementService,
            IFormSubmissionAnswerService formSubmissionAnswerService, IFormSubmissionQuestionService formSubmissionQuestionService,
            IPermissionService permissionService, IFormSubmissionAnswerRepository formSubmissionAnswerRepository, ISettingsRepository settingsRepository) 
            : base(app, dialogsService, navigationService, insightsService, formSubmissionService)
        {
            _permissionService = permissionService;
            _formCategoryQustionQueryService = formCategoryQustionQueryService;
            _mediaPickerService = mediaPickerService;
            _formAnswerImageService = formAnswerImageService;
            _questionAutoIncrementService = questionAutoIncrementService;
            _formSubmissionAnswerService = formSubmissionAnswerService;
            _formSubmissionQuestionService = formSubmissionQuestionService;
            _settingsRepository = settingsRepository;
            _formSubmissionAnswerRepository = formSubmissionAnswerRepository;

            QuestionDeleteCommand = new Command<FormSubmissionQuestion>(DeleteCommandMethod);
            TableListClickCommand = new Command<CustomImageButton>(TableListClickCommandMethod);
            ListTableClickCommand = new Command<CustomImageButton>(ListTableClickCommandMethod);
            SignatureCommand = new Command<CustomImageButton>(SignatureCommandMethod);
            BarcodeCommand = new Command<CustomImageButton>(BarcodeCommandMethod);
            RequestNextCommand = new Command(RequestNextCommandMethod);
            SelectPhotoCommand = new Command<CustomImageButton>(SelectPhotoCommandMethod);
            DuplicateCommand = new Command(DuplicateCommandMethod);
            // Next and Previous carry CanExecute checks on ShouldEnableNext and
            // ShouldEnablePrevious, which CreateToolbarItems sets from the category position.
            NextCommand = new Command(NextCommandMethod, (obj) => ShouldEnableNext);
            SubmitCommand = new Command(SubmitCommandMethod);
            PreviousCommand = new Command(PreviousCommandMethod, (obj) => ShouldEnablePrevious);
            DeleteCommand = new Command(DeleteCommandMethod);
            SaveCommand = new Command(SaveCommandMethod);
            RouteCommand = new Command(RouteCommandMethod);

            EntiryType = string.Empty;

            QuestionServerIds = new List<int>();
        }
        #endregion Init

        #region Public Event's

        /// <summary>
        /// Duplicates a single question in place through UpdateDuplicateTab.
        /// </summary>
        private void DuplicateCommandMethod(FormSubmissionQuestion formSubmissionQuestion)
        {
            UpdateDuplicateTab(formSubmissionQuestion);
        }

        /// <summary>
        /// Removes a single question through UpdateDuplicateTab; QuestionDeleteCommand calls this
        /// overload.
        /// </summary>
        public void DeleteCommandMethod(FormSubmissionQuestion formSubmissionQuestion)
        {
            UpdateDuplicateTab(formSubmissionQuestion, true);
        }

        /// <summary>
        /// Duplicates or removes one question of the current category and shifts the SortOrder of
        /// every later question. Example with SortOrders 1 to 4: deleting 2 turns 3 and 4 into 2
        /// and 3, and duplicating 2 turns 3 and 4 into 4 and 5, inserting the copy from
        /// MapToNewQuestion after the original. The visible list is then rebuilt from the whole
        /// category by SortOrder, and when CanDuplicate is true, SetupTabs narrows it back to one
        /// batch.
        /// </summary>
        public void UpdateDuplicateTab(FormSubmissionQuestion formSubmissionQuestion, bool isDelete = false)
        {
            try
            {

                if (formSubmissionQuestion == null)
                {
                    return;
                }

                // Matches on SortOrder, question text and batch together, because batch copies
                // share their question text with the originals.
                var question = CurrentFormSubmissionCategory.FormSubmissionQuestions.FirstOrDefault(q => q.SortOrder == formSubmissionQuestion.SortOrder && q.Question == formSubmissionQuestion.Question && q.BatchNumber == formSubmissionQuestion.BatchNumber);
                if (question == null)
                {
                    return;
                }

                // This is a lazy query. The foreach below enumerates it before the list is
                // changed, so it still sees every later question.
                var neededToBeUpdatedData = CurrentFormSubmissionCategory.FormSubmissionQuestions.Where(q => q.SortOrder > question.SortOrder);

                if (isDelete)
                {
                    foreach (var item in neededToBeUpdatedData)
                    {
                        item.SortOrder = item.SortOrder - 1;
                    }

                    CurrentFormSubmissionCategory.FormSubmissionQuestions.Remove(question);
                    // The deleted list is created on first use. SaveCommandMethod later passes
                    // each entry to DeleteDuplicateQuestions.
                    if (deletedFormSubmissionQuestions == null)
                    {
                        deletedFormSubmissionQuestions = new List<FormSubmissionQuestion>();
                    }
                    deletedFormSubmissionQuestions.Add(question);
                }
                else
                {
                    foreach (var item in neededToBeUpdatedData)
                    {
                        item.SortOrder = item.SortOrder + 1;
                    }
                    var duplicateQuestion = MapToNewQuestion(question);
                    if (duplicateQuestion != null)
                    {
                        // The copy goes directly after the original in list order; the OrderBy
                        // below sorts by SortOrder anyway.
                        var insertIndex = CurrentFormSubmissionCategory.FormSubmissionQuestions.IndexOf(question);
                        CurrentFormSubmissionCategory.FormSubmissionQuestions.Insert(insertIndex + 1, duplicateQuestion);
                    }
                }

                var neededDataForQuestions = CurrentFormSubmissionCategory.FormSubmissionQuestions.OrderBy(a => a.SortOrder).ToList();
                CurrentFormSubmissionQuestions = new ObservableCollection<FormSubmissionQuestion>(neededDataForQuestions);

                OnPropertyChanged(nameof(CurrentFormSubmissionCategory));

                if (CanDuplicate) SetupTabs();
            }
            catch (Exception ex)
            {
                // Failures are logged and reported, and the category is left in whatever state it
                // had reached.
                DebugLog.WriteLine(ex.Message);
                Insights.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }

        /// <summary>
        /// Removes the whole batch of the selected tab after confirmation, closes the gap in batch
        /// numbers and persists the result. Example with batches 1 to 3 and tab 2 selected: batch
        /// 2's questions are removed, batch 3 becomes batch 2, and its image-upload answers get
        /// TabName "Tab-2". Removed questions go to the deleted list and are deleted from storage
        /// where a stored record exists. Then the tabs are rebuilt and the submission is saved.
        /// </summary>
        async void DeleteCommandMethod(object obj)
        {
            try
            {
                DebugLog.WriteLine("");
                if (await Dialogs.QuestionAsync(AppResources.DeleteCategory, AppResources.DeleteConfirmPopupTitle, AppResources.Yes, AppResources.Cancel))
                {
                    // SelectedTab must be set here; the batch removed is the one whose number
                    // equals its TabNumber.
                    var batchNumber = Convert.ToInt32(SelectedTab.TabNumber);
                    // Counts distinct batch numbers before removal, so with batches 1, 2 and 3 it
                    // stays 3 after batch 2 goes.
                    var totalBatchSize = CurrentFormSubmissionCategory.FormSubmissionQuestions.Select(x => x.BatchNumber.ToString()).Distinct().ToList().Count;
                    var deletedQuestions = CurrentFormSubmissionCategory.FormSubmissionQuestions.FindAll(q => q.BatchNumber == batchNumber);
                    CurrentFormSubmissionCategory.FormSubmissionQuestions.RemoveAll(q => q.BatchNumber == batchNumber);
                    // Deleting the highest batch needs no renumbering. For any other batch, each
                    // following batch number moves down by one in ascending order, so the numbers
                    // stay contiguous.
                    if (batchNumber < totalBatchSize)
                    {
                        for (var index = batchNumber + 1; index <= totalBatchSize; index++)
                        {
                            CurrentFormSubmissionCategory.FormSubmissionQuestions.Where(q => q.BatchNumber == index).ToList().ForEach(q => q.BatchNumber = index - 1);
                            // After each renumbering step, every remaining question of the
                            // category is written back with its answer, so stored batch numbers
                            // and image tab names follow the new numbering.
                            foreach (var item in CurrentFormSubmissionCategory.FormSubmissionQuestions)
                            {
                                await _formSubmissionQuestionService.InsertOrReplace(item);
                                // For image answers, TabName is derived from the batch number;
                                // batch 2 gives "Tab-2".
                                if (item.FormSubmissionAnswer.AnswerValueType.Equals("ImageUpload"))
                                {
                                    item.FormSubmissionAnswer.TabName = "Tab-" + item.BatchNumber;
                                }
                                await _formSubmissionAnswerRepository.UpdateAsync(item.FormSubmissionAnswer);
                            }
                        }
                    }

                    if (deletedFormSubmissionQuestions == null)
                    {
                        deletedFormSubmissionQuestions = new List<FormSubmissionQuestion>();
                    }

                    foreach (var item in deletedQuestions)
                    {
                        deletedFormSubmissionQuestions.Add(item);
                        // Storage deletes run only when RecordExist finds a record, so questions
                        // that were never stored are only added to the deleted list.
                        if (await _formSubmissionQuestionService.RecordExist(item) != null)
                        {
                            await _formSubmissionQuestionService.Delete(item);
                        }
                        if (await _formSubmissionAnswerService.RecordExist(item.FormSubmissionAnswer) != null)
                        {
                            await _formSubmissionAnswerService.Delete(item.FormSubmissionAnswer);
                        }
                    }
                    // SetupTabs selects the new last tab before the submission is saved.
                    SetupTabs();
                    await _formSubmissionService.SaveFormSubmission(CurrentFormSubmission);
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                Insights.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }

        /// <summary>
        /// Steps back one category, which Previous's CanExecute allows only when
        /// ShouldEnablePrevious is true. After GoToCategory, auto-increment questions are filled
        /// with one fetch per distinct OriginalFormCategoryQuestionServerId. With more than one
        /// tab, a value is fetched only while tab 1 is selected, and it overwrites the existing
        /// answer. With no tabs or one tab, only empty answers are filled.
        /// </summary>
        async void PreviousCommandMethod(object obj)
        {
            try
            {
                DebugLog.WriteLine("");
                var currentCategoryIndex = CurrentFormSubmission.FormSubmissionCategories.IndexOf(CurrentFormSubmissionCategory);
                CurrentFormSubmissionCategory = CurrentFormSubmission.FormSubmissionCategories[currentCategoryIndex - 1];

                GoToCategory(CurrentFormSubmissionCategory);
                var currentCategory = CurrentFormSubmissionCategory;
                // Picks out auto-increment questions by comparing AnswerValueType with the enum
                // member's name as text.
                var distinctCategory = currentCategory?.FormSubmissionQuestions?.Where(x => x.FormSubmissionAnswer.AnswerValueType.Equals(BelraRo.Enum.AnswerType.AutoIncrement.ToString())).ToList();

                if (distinctCategory != null && distinctCategory.Count > 0)
                {
                    // DistinctBy keeps the first question for each
                    // OriginalFormCategoryQuestionServerId, so later batch copies of the same
                    // question are not given values here.
                    var distinctQuestions = distinctCategory.DistinctBy(x => x.OriginalFormCategoryQuestionServerId).ToList();
                    foreach (var item in distinctQuestions)
                    {
                        if (Tabs != null && Tabs?.Count > 1)
                        {
                            if (SelectedTab?.TabNumber == 1)
                            {
                                item.FormSubmissionAnswer.AnswerValue = await GetIncrementedValue(item);
                            }
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(item.FormSubmissionAnswer.AnswerValue))
                            {
                                item.FormSubmissionAnswer.AnswerValue = await GetIncrementedValue(item);
                            }                            
                        }
                    }
                }

                if (ReloadiOSTableView != null)
                {
                    ReloadiOSTableView.Invoke();
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                Insights.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }

        /// <summary>
        /// Purges each question gathered in the deleted list through DeleteDuplicateQuestions and
        /// saves the whole submission. It then sends UpdateTilesWithCount so subscribers can
        /// refresh and shows a toast on the main thread. Failures are reported but not written to
        /// the debug log.
        /// </summary>
        async void SaveCommandMethod(object obj)
        {
            try
            {
                DebugLog.WriteLine("");
                if(deletedFormSubmissionQuestions != null)
                {
                    foreach (var item in deletedFormSubmissionQuestions)
                    {
                        await _formSubmissionService.DeleteDuplicateQuestions(item);
                    }
                }
                await _formSubmissionService.SaveFormSubmission(CurrentFormSubmission);
                MessagingCenter.Send<object>(this, "UpdateTilesWithCount");
                Device.BeginInvokeOnMainThread(() =>
                {
                    Dialogs.ShowToast(AppResources.FormSavedSuccessMessage);
                });
            }
            catch (Exception ex)
            {
                Insights.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }


        /// <summary>
        /// Hands the current submission to RouteCommandHandler.
        /// </summary>
        void RouteCommandMethod(object obj)
        {
            DebugLog.WriteLine("");
            RouteCommandHandler(CurrentFormSubmission);
        }

        /// <summary>
        /// Submitting needs internet; when offline, it only shows an alert. When validation finds a
        /// missing answer, the page jumps to the first category with a question whose HasError is
        /// set and shows an alert. Otherwise, after confirmation, it pops the modal page, resets
        /// navigation to default, shows a started alert and runs SubmitForm, with short delays
        /// between those steps.
        /// </summary>
        async void SubmitCommandMethod(object obj)
        {
            var setBusy = false;
            try
            {
                DebugLog.WriteLine("");
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Dialogs.Alert(AppResources.OfflineModeMessage, AppResources.Alert, AppResources.OK);
                    });
                    return;
                }

                // Blocks a second submit while one is running. The finally block clears the flag
                // only when this call set it.
                if (IsBusy)
                {
                    return;
                }
                IsBusy = true;
                setBusy = true;

                //This will show an alert if required field is missing
                if (await _formSubmissionService.ValidateFormSubmission(CurrentFormSubmission))
                {
                    //GO to the first category where data is missing
                    var firstCategoryWithMissingData = CurrentFormSubmission.FormSubmissionCategories.FirstOrDefault(a => a.FormSubmissionQuestions.Any(b => b.HasError));
                    // GoToCategory receives null when no category has a question with HasError
                    // set; its catch then logs and reports the resulting exception.
                    GoToCategory(firstCategoryWithMissingData);
                    await Dialogs.AlertAsync(AppResources.RequiredFieldMissingMessage, AppResources.Alert, AppResources.OK);
                    return;
                }

                // Declining leaves the page open, and the finally block still clears the busy
                // flag.
                if (await Dialogs.QuestionAsync(Resources.AppResources.SubmitConformationMessage, AppResources.SubmitConformationTitle, AppResources.Submit, AppResources.Cancel))
                {
                    await Task.Delay(200);
                    //Pop from New Form Page so that we can navigate to Root page after form submit
                    Navigation.PopModalAsync();
                    await Task.Delay(100);
                    //Fix for comeback after restart app user was given edit home.
                    Navigation.SetNavigationToDefault();
                    await Task.Delay(1000);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Dialogs.Alert(AppResources.SubmissionStartedMessage, AppResources.SubmissionStartedTitle, AppResources.OK);
                    });
                    await SubmitForm(true);

                    IsBusy = false;
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                Insights.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
            finally
            {
                if (setBusy)
                {
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Moves forward only when the current category validates; on the last category nothing
        /// moves. Entering the next category runs the same auto-increment fill as
        /// PreviousCommandMethod. When validation fails, an alert is shown, the list is rebuilt,
        /// and the iOS table reload is queued after 100 ms. Either way the page scrolls to the top.
        /// </summary>
        public async void NextCommandMethod(object obj)
        {
            try
            {
                DebugLog.WriteLine("");
                if (await IsCurrentCategoryValid())
                {
                    if (CurrentFormSubmission != null && CurrentFormSubmission.FormSubmissionCategories != null
                        && CurrentFormSubmission.FormSubmissionCategories.Count > 0)
                    {
                        var currentCategoryIndex = CurrentFormSubmission.FormSubmissionCategories.IndexOf(CurrentFormSubmissionCategory);
                        var newCategoryIndex = currentCategoryIndex + 1;
                        // Guards the end of the list. With 3 categories at index 2,
                        // newCategoryIndex is 3, which is not below Count, so nothing changes.
                        if (CurrentFormSubmission.FormSubmissionCategories.Count > newCategoryIndex)
                        {
                            CurrentFormSubmissionCategory = CurrentFormSubmission.FormSubmissionCategories[currentCategoryIndex + 1];
                            GoToCategory(CurrentFormSubmissionCategory);
                            var currentCategory = CurrentFormSubmissionCategory;
                            var distinctCategory = currentCategory?.FormSubmissionQuestions?.Where(x => x.FormSubmissionAnswer.AnswerValueType.Equals(BelraRo.Enum.AnswerType.AutoIncrement.ToString())).ToList();

                            if (distinctCategory != null && distinctCategory.Count > 0)
                            {
                                var distinctQuestions = distinctCategory.DistinctBy(x => x.OriginalFormCategoryQuestionServerId).ToList();
                                foreach (var item in distinctQuestions)
                                {
                                    // Same tab rule as in PreviousCommandMethod: with several
                                    // tabs, values are fetched only on tab 1; otherwise only empty
                                    // answers are filled.
                                    if (Tabs != null && Tabs?.Count > 1)
                                    {
                                        if (SelectedTab?.TabNumber == 1)
                                        {
                                            item.FormSubmissionAnswer.AnswerValue = await GetIncrementedValue(item);
                                        }                                        
                                    }
                                    else
                                    {
                                        if (string.IsNullOrEmpty(item.FormSubmissionAnswer.AnswerValue))
                                        {
                                            item.FormSubmissionAnswer.AnswerValue = await GetIncrementedValue(item);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Dialogs.Alert(AppResources.RequiredFieldMissingMessage, AppResources.Alert, AppResources.OK);
                    });
                    // The cells show their errors only when they are built again.
                    ReloadListData();
                    await Task.Delay(100);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        //Reload the iOS table view
                        if (BindedViewModelPage != null)
                        {
                            BindedViewModelPage.ReloadiOSTable();
                        }
                    });
                }
                //Scroll to top
                BindedViewModelPage?.ScrollToTop();
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                Insights.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }

        /// <summary>
        /// Adds a new batch to a duplicate-enabled category once the current batch validates. Batch
        /// 1's questions, in SortOrder, are copied with empty answers, publish flags off and no
        /// subcontractor, and the copies are appended to the category and to the visible list.
        /// SetupTabs then rebuilds the tabs and selects the new one. The iOS table reload after the
        /// try block runs even after a validation alert or an exception.
        /// </summary>
        async void DuplicateCommandMethod(object obj)
        {
            try
            {
                DebugLog.WriteLine("");
                if (await IsCurrentCategoryValid())
                {
                    if (!CurrentFormSubmissionCategory.DuplicateEnabled)
                        return;

                    var newCategoryAnswers = new List<Core.Models.FormSubmissionQuestion>();
                    var currentFormSubmissionCategoryQuestions = CurrentFormSubmissionCategory.FormSubmissionQuestions.Where(x => x.BatchNumber == 1).OrderBy(a => a.SortOrder).ToList();
                    var firstQuestion = currentFormSubmissionCategoryQuestions.FirstOrDefault();
                    // The new batch number is the count of distinct batches plus one; with batches
                    // 1 and 2, it is 3.
                    var last = CurrentFormSubmissionCategory.FormSubmissionQuestions.Select(x => x.BatchNumber.ToString()).Distinct().ToList().Count + 1;
                    // SortOrders of the copies continue past the current maximum. With a maximum
                    // of 10, index starts at 12 and the pre-increment gives 13, 14 and so on, so
                    // copies sort after every existing question.
                    var index = CurrentFormSubmissionCategory.FormSubmissionQuestions.Max(a => a.SortOrder) + 2;
                    foreach (var item in currentFormSubmissionCategoryQuestions)
                    {
                        // Copies keep the template's question text, ids, answer type, mask and
                        // error state. Only answer text, publish flags and subcontractor are
                        // reset.
                        Core.Models.FormSubmissionQuestion newQuestion = new Core.Models.FormSubmissionQuestion
                        {
                            AllowDuplication = item.AllowDuplication,
                            AllowDescription = item.AllowDescription,
                            AllowVendor = item.AllowVendor,
                            FormSubmissionAnswer = new Core.Models.FormSubmissionAnswer
                            {
                                AnswerValue = string.Empty,
                                AnswerValueType = item.FormSubmissionAnswer.AnswerValueType,
                                FormSubmissionQuestion = item.FormSubmissionAnswer.FormSubmissionQuestion,
                                FormSubmissionQuestionId = item.FormSubmissionAnswer.FormSubmissionQuestionId,
                                IsPublished = false,
                                SubContractorId = null,
                                TextAnswer = string.Empty,
                            },
                            FormSubmissionCategory = item.FormSubmissionCategory,
                            FormSubmissionAnswerId = item.FormSubmissionAnswerId,
                            FormSubmissionCategoryId = item.FormSubmissionCategoryId,
                            OriginalFormCategoryQuestionServerId = item.OriginalFormCategoryQuestionServerId,
                            IsPublished = false,
                            SortOrder = ++index,
                            Question = item.Question,
                            Token = item.Token,
                            IsRequired = item.IsRequired,
                            EntryType = item.EntryType,
                            FormSubmissionQuestionFieldMask = item.FormSubmissionQuestionFieldMask,
                            HasError = item.HasError,
                            ErrorMessage = item.ErrorMessage,
                            BatchNumber = last,
                        };
                        newCategoryAnswers.Add(newQuestion);
                    }
                    CurrentFormSubmissionCategory.FormSubmissionQuestions.AddRange(newCategoryAnswers);

                    newCategoryAnswers.ForEach(x =>
                    {
                        // The visible collection receives the copies as well, although SetupTabs
                        // below replaces it with the selected batch's questions.
                        CurrentFormSubmissionQuestions.Add(x);
                    });

                    OnPropertyChanged(nameof(CurrentFormSubmissionQuestions));

                    SetupTabs();
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Dialogs.Alert(AppResources.RequiredFieldMissingMessage, AppResources.Alert, AppResources.OK);
                    });
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                Insights.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
            if (ReloadiOSTableView != null)
            {
                ReloadiOSTableView.Invoke();
            }
        }

        /// <summary>
        /// Takes a picture, stores it as a new FormAnswerImage and attaches it to the FormData item
        /// with the button's QuestionId. The image goes into ImageList, and its Id is appended to
        /// the comma-separated AnswerText. Example: AnswerText "4" with new Id 7 gives "4,7", while
        /// a null or empty AnswerText gives ",7", trimmed to "7". If no FormData item matches,
        /// reading AnswerText throws and the catch reports it.
        /// </summary>
        async void SelectPhotoCommandMethod(CustomImageButton obj)
        {
            try
            {
                DebugLog.WriteLine("");
                var questionId = obj.QuestionId;
                var file = await _mediaPickerService.TakePicture();
                var imageSource = new Xamarin.Forms.Image { Source = file.Path };
                if (imageSource != null)
                {

                    var path = file.Path;

                    DebugLog.WriteLine("ImagePath : " + file.Path);

                    var answerImage = new Core.Models.FormAnswerImage
                    {
                        Path = path,
                        IsNew = true,
                    };
                    await _formAnswerImageService.Save(answerImage);

                    var imageId = answerImage.Id;

                    var previousValue = FormData.FirstOrDefault(x => x.QuestionId == questionId).AnswerText + "," + imageId;

                    if (previousValue != null)
                    {
                        var photo = new ImagePickerModel()
                        {
                            Id = answerImage.Id,
                            path = answerImage.Path,
                        };

                        if (FormData.FirstOrDefault(x => x.QuestionId == questionId) != null)
                        {
                            FormData.FirstOrDefault(x => x.QuestionId == questionId).ImageList.Add(photo);
                            FormData.FirstOrDefault(x => x.QuestionId == questionId).AnswerText = previousValue.TrimStart(',');
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                Insights.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }

        /// <summary>
        /// After the user confirms, fetches the next sequence value for the button's question using
        /// the submission token. The value goes into the matching FormData item's AnswerText, and
        /// SaveFormSubmission then copies FormData back into the category. The loading indicator is
        /// hidden in finally even when the fetch fails, and failures are only logged.
        /// </summary>
        async void RequestNextCommandMethod(object obj)
        {
            DebugLog.WriteLine("");
            var result = await Dialogs.QuestionAsync(AppResources.AutoIncrementConformationMessage, AppResources.AutoIncrementConformationTitle, AppResources.Yes, AppResources.No);

            if (result)
            {
                try
                {
                    Dialogs.ShowLoading(AppResources.AutoIncrementLoading);

                    // A parameter that is not a CustomImageButton leads to question id 0.
                    var qustionId = (obj as CustomImageButton)?.QuestionId ?? 0;

                    var response = await _questionAutoIncrementService.GetNextSequence(qustionId, CurrentFormSubmission.Token);

                    if (response != null && FormData.FirstOrDefault(x => x.QuestionId == qustionId) != null)
                    {
                        FormData.FirstOrDefault(x => x.QuestionId == qustionId).AnswerText = response.ToString();
                    }

                    SaveFormSubmission();
                }
                catch (Exception ex)
                {
                    DebugLog.WriteLine(ex.Message);
                }
                finally
                {
                    Dialogs.HideLoading();
                }
            }
        }

        /// <summary>
        /// Opens the barcode page modally, wrapped in a BaseNavigationPage and resolved for the
        /// button's QuestionId, from the current page's navigation.
        /// </summary>
        void BarcodeCommandMethod(CustomImageButton obj)
        {
            var page = new Base.BaseNavigationPage(Navigation.ResolvePageFor<BarcodeScanningViewModel>(obj.QuestionId));

            Navigation.CurrentPage?.Navigation?.PushModalAsync(page);
        }

        /// <summary>
        /// Navigates to the signature pad for the button's question; nothing happens when
        /// Navigation is null.
        /// </summary>
        void SignatureCommandMethod(CustomImageButton obj)
        {
            Navigation?.NavigateToAsync<SignaturePadViewModel>(obj.QuestionId);
        }

        /// <summary>
        /// Navigates to the list-table selection for the button's question; nothing happens when
        /// Navigation is null.
        /// </summary>
        void ListTableClickCommandMethod(CustomImageButton obj)
        {
            Navigation?.NavigateToAsync<ListTableSelectionViewModel>(obj.QuestionId);
        }

        /// <summary>
        /// Resets CurrentFormSubmissionCategory to the category field before opening the table-list
        /// selection for the question.
        /// </summary>
        void TableListClickCommandMethod(CustomImageButton obj)
        {
            CurrentFormSubmissionCategory = category;
            Navigation?.NavigateToAsync<TableListSelectionViewModel>(obj.QuestionId);
        }

        #endregion Public Event's

        #region Methods

        /// <summary>
        /// Asks the permission service for storage permission and returns its boolean result.
        /// </summary>
        internal async Task<bool> GetLocationPermission()
        {
            return await _permissionService.GetPermission(Permission.Storage);
        }

        /// <summary>
        /// Sets up the page for the category passed as args: title, duplicate caption, visible
        /// questions in SortOrder, route availability, toolbar state, entity type and, when
        /// duplication is enabled, tabs. IsRouteEnable is computed before CreateToolbarItems
        /// because that method copies it into RouteIconIsVisible.
        /// </summary>
        public override async void Init(object args)
        {
            base.Init(args);
            try
            {
                DebugLog.WriteLine("");

                MessagingCenter.Send(this, "Set JobCategory Name");
                if (category == null)
                {
                    category = new Core.Models.FormSubmissionCategory();
                }

                // When args is not a FormSubmissionCategory, category becomes null and reading its
                // Name throws. The catch reports the exception, and the rest of the setup is
                // skipped.
                var navigationItem = args as Core.Models.FormSubmissionCategory;
                category = navigationItem;
                Title = category.Name;
                JobName = JobName;

                DuplicateButtonTitle = AppResources.NewEntry;

                // A non-empty DuplicateCategoryCaption setting replaces the default NewEntry
                // caption.
                var duplicateNameConfig = await _settingsRepository.FirstOrDefaultAsync(dto => dto.Key.Equals("DuplicateCategoryCaption"));
                if (duplicateNameConfig != null && !string.IsNullOrEmpty(duplicateNameConfig.Value))
                {
                    DuplicateButtonTitle = duplicateNameConfig.Value;
                }

                CurrentFormSubmissionCategory = category;
                CanDuplicate = CurrentFormSubmissionCategory.DuplicateEnabled;

                // Questions of every batch are shown in SortOrder until SetupTabs narrows them to
                // one batch.
                var neededDataForQuestions = category.FormSubmissionQuestions.OrderBy(a => a.SortOrder).ToList();
                CurrentFormSubmissionQuestions = new ObservableCollection<Core.Models.FormSubmissionQuestion>(neededDataForQuestions);

                // Routing is checked only when formViewModel and its Form are set; otherwise
                // IsRouteEnable keeps its value.
                if (formViewModel != null && formViewModel.Form != null)
                {
                    IsRouteEnable = await CheckFormIsRoutable(formViewModel);
                }     
                
                CreateToolbarItems();

                EntiryType = CurrentFormSubmission.EntityType.ToString();

                if (CanDuplicate) SetupTabs();
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                Insights.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }

        /// <summary>
        /// Fills auto-increment answers among the visible questions with the same rules used on
        /// category changes. There is one fetch per distinct OriginalFormCategoryQuestionServerId;
        /// with several tabs a value is fetched only on tab 1, and otherwise only when the answer
        /// is empty. A null visible list makes the ObservableCollection constructor throw, and that
        /// exception is only logged.
        /// </summary>
        public async Task setAutoIncrementValue()
        {
            try
            {
                DebugLog.WriteLine("");
                var filterAutoIncrementQuestions = CurrentFormSubmissionQuestions?.Where(x => x.FormSubmissionAnswer.AnswerValueType.Equals(BelraRo.Enum.AnswerType.AutoIncrement.ToString())).ToList();
                var distinctCategory = new ObservableCollection<Core.Models.FormSubmissionQuestion>(filterAutoIncrementQuestions);
                if (distinctCategory != null && distinctCategory.Count > 0)
                {
                    var distinctQuestions = distinctCategory.DistinctBy(x => x.OriginalFormCategoryQuestionServerId).ToList();
                    foreach (var item in distinctQuestions)
                    {
                        if (Tabs != null && Tabs?.Count > 1)
                        {
                            if (SelectedTab?.TabNumber == 1)
                            {
                                item.FormSubmissionAnswer.AnswerValue = await GetIncrementedValue(item);
                            }                            
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(item.FormSubmissionAnswer.AnswerValue))
                            {
                                item.FormSubmissionAnswer.AnswerValue = await GetIncrementedValue(item);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Finds the FormFormCategory whose CategoryId equals the current category's
        /// OriginalCategoryId, then the form with that ServerId. It asks the sequence service for
        /// the question's OriginalFormCategoryQuestionServerId with the form's token, whereas
        /// RequestNextCommandMethod passes the submission token. Services are resolved from the
        /// application container. It returns an empty string when the category, link or form is
        /// missing or the call throws, and the loading indicator is hidden in every case.
        /// </summary>
        private async Task<string> GetIncrementedValue(FormSubmissionQuestion question)
        {
            var returnValue = string.Empty;
            var Dialogs = ((IApp)Application.Current).Container.Resolve<IDialogsService>();
            try
            {
                Dialogs.ShowLoading(AppResources.AutoIncrementLoading);
                var currentCategory = CurrentFormSubmissionCategory;
                if (currentCategory != null)
                {
                    var _questionAutoIncrementService = ((IApp)Application.Current).Container.Resolve<IQuestionAutoIncrementService>();

                    var _formFormCategoryRepository = ((IApp)Application.Current).Container.Resolve<IFormFormCategoryRepository>();
                    var formFormCategory = await _formFormCategoryRepository.FirstOrDefaultAsync(x => x.CategoryId == currentCategory.OriginalCategoryId);
                    if (formFormCategory != null)
                    {
                        var _formRepository = ((IApp)Application.Current).Container.Resolve<IFormRepository>();
                        var form = await _formRepository.FirstOrDefaultAsync(x => x.ServerId == formFormCategory.FormId);
                        if (form != null)
                        {
                            returnValue = await _questionAutoIncrementService.GetNextSequence(question.OriginalFormCategoryQuestionServerId, form.Token);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            finally
            {
                Dialogs.HideLoading();
            }
            return returnValue;
        }

        /// <summary>
        /// Delegates to the query service with the current submission and the category field;
        /// sortOrder defaults to 0.
        /// </summary>
        public Task<string> GetDefaultValue(int questionId, int sortOrder = 0)
        {

            return _formCategoryQustionQueryService.GetDefaultValue(CurrentFormSubmission, category, questionId, sortOrder);
        }

        /// <summary>
        /// When there is more than one distinct batch number, builds one TabModel per batch and
        /// selects the last; the SelectedTab setter then loads that batch. With a single batch, an
        /// existing tab list is emptied. Example: batches 1, 2 and 3 give tabs 1 to 3 with tab 3
        /// selected, which makes CanDuplicate true and shows the delete button. Exceptions are only
        /// logged.
        /// </summary>
        private void SetupTabs()
        {
            try
            {
                DebugLog.WriteLine("");
                var questions = CurrentFormSubmissionCategory.FormSubmissionQuestions;
                var question = questions.FirstOrDefault();
                var totalBatchSize = CurrentFormSubmissionCategory.FormSubmissionQuestions.Select(x => x.BatchNumber.ToString()).Distinct().ToList().Count;
                if (totalBatchSize > 1)
                {
                    if (questions.All(q => q.BatchNumber == 1))
                    {
                        int repetitionSize = questions.Count / totalBatchSize;
                        int newBatchIndex = 1;
                        int counter = 1;
                        foreach (var qt in questions)
                        {
                            qt.BatchNumber = newBatchIndex;
                            if (counter++ % repetitionSize == 0)
                            {
                                newBatchIndex++;
                            }
                        }
                    }
                }

                if (totalBatchSize > 1)
                {
                    var tabs = new List<TabModel>();

                    for (var t = 1; t <= totalBatchSize; ++t)
                    {
                        tabs.Add(new TabModel { TabNumber = t });
                    }
                    Tabs = tabs;

                    // Selecting the last tab makes LoadCurrentCategoryQuestions set CanDuplicate
                    // to true, because it compares the tab number with the tab count.
                    SelectedTab = Tabs.SingleOrDefault(t => t.TabNumber == totalBatchSize);
                }
                else
                {
                    // An existing list is emptied in place rather than replaced; a null Tabs stays
                    // null.
                    Tabs?.Clear();
                }

                if (Tabs != null)
                {
                    OnPropertyChanged(nameof(Tabs));
                }

                // SelectedTab may still hold a tab from an earlier build. With one batch, batch 1
                // is loaded; since Tabs is empty, index 1 against a count of 0 sets CanDuplicate
                // to true and hides delete.
                if (SelectedTab != null)
                {
                    LoadCurrentCategoryQuestions(totalBatchSize > 1 ? SelectedTab.TabNumber : 1);
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Shows only the questions of the given batch, in SortOrder, and sets the batch buttons:
        /// duplication only when index is at least the tab count, and delete everywhere but batch
        /// 1. Example with 3 tabs: tab 3 allows duplication, tab 2 shows delete but cannot
        /// duplicate, and tab 1 hides delete. Tabs must not be null when this runs.
        /// </summary>
        public void LoadCurrentCategoryQuestions(int index)
        {
            var selectedTab = Convert.ToInt32(index);
            CanDuplicate = selectedTab >= Tabs.Count;
            DeleteButtonIsVisible = selectedTab != 1;
            var _filteredQuestions = CurrentFormSubmissionCategory.FormSubmissionQuestions.Where(x => x.BatchNumber == selectedTab).OrderBy(a => a.SortOrder).ToList();
            CurrentFormSubmissionQuestions = new ObservableCollection<Core.Models.FormSubmissionQuestion>(_filteredQuestions.ToList());
            OnPropertyChanged(nameof(CurrentFormSubmissionQuestions));
        }

        /// <summary>
        /// Clears toolbar items and sets navigation and submit state from the current category's
        /// position. Example with 3 categories at index 2: Next is disabled, Previous is enabled,
        /// submit is shown and the route icon follows IsRouteEnable. A single category shows submit
        /// at once. In other cases SubmitIconIsVisible and RouteIconIsVisible keep their earlier
        /// values. If the category is not found, index -1 enables Next and disables Previous.
        /// </summary>
        public void CreateToolbarItems()
        {
            ToolbarItems.Clear();
            var currentCategoryIndex = CurrentFormSubmission.FormSubmissionCategories.IndexOf(CurrentFormSubmissionCategory);
            var categoryCount = CurrentFormSubmission.FormSubmissionCategories.Count;
            if (categoryCount > 1)
            {
                ShouldEnableNext = currentCategoryIndex < (categoryCount - 1);
                ShouldEnablePrevious = currentCategoryIndex > 0;
                if (currentCategoryIndex == categoryCount - 1)
                {
                    SubmitIconIsVisible = true;
                    RouteIconIsVisible = IsRouteEnable;
                }
            }
            if (categoryCount == 1)
            {
                SubmitIconIsVisible = true;
                RouteIconIsVisible = IsRouteEnable;
            }
        }

        /// <summary>
        /// Makes the given category current in both the base property and the category field, then
        /// rebuilds the visible list, toolbar state, title and tabs. CreateToolbarItems runs after
        /// the assignment, so its position check uses the new category. Without duplication, the
        /// tabs are emptied with a notification and delete is hidden; with it, SetupTabs takes
        /// over.
        /// </summary>
        void GoToCategory(Core.Models.FormSubmissionCategory formSubmissionCategory)
        {
            try
            {
                DebugLog.WriteLine("");
                CurrentFormSubmissionCategory = category = formSubmissionCategory;
                var neededDataForQuestions = CurrentFormSubmissionCategory.FormSubmissionQuestions.OrderBy(a => a.SortOrder).ToList();
                CurrentFormSubmissionQuestions = new ObservableCollection<Core.Models.FormSubmissionQuestion>(neededDataForQuestions);

                CreateToolbarItems();

                Title = CurrentFormSubmissionCategory.Name;
                JobName = JobName;
                CanDuplicate = CurrentFormSubmissionCategory.DuplicateEnabled;

                if (CanDuplicate) SetupTabs(); else { Tabs?.Clear(); OnPropertyChanged(nameof(Tabs)); DeleteButtonIsVisible = false; }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                Insights.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }

        /// <summary>
        /// Copies each FormData AnswerText into the first category question whose Question text
        /// equals the item's QuestionTitle. It then puts the category's question list onto the
        /// submission category with the same Token. FormData is reassigned as a new collection so a
        /// change notification is raised. A title with no matching question throws, which is logged
        /// and reported and leaves later items uncopied.
        /// </summary>
        void SaveFormSubmission()
        {
            try
            {
                for (int i = 0; i < FormData.Count; i++)
                {
                    var questionAnswer = category.FormSubmissionQuestions.FirstOrDefault(a => a.Question == FormData[i].QuestionTitle);
                    questionAnswer.FormSubmissionAnswer.AnswerValue = FormData[i].AnswerText;
                }

                CurrentFormSubmission.FormSubmissionCategories.FirstOrDefault(x => x.Token == category.Token).FormSubmissionQuestions = category.FormSubmissionQuestions;
                FormData = new ObservableCollection<FormItemModel>(FormData);
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                Insights.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }

        /// <summary>
        /// Copies the items, clears the old collection, which raises a reset on it, then assigns
        /// the copy as a new collection holding the same questions.
        /// </summary>
        public void ReloadListData()
        {
            var tempData = new ObservableCollection<FormSubmissionQuestion>(CurrentFormSubmissionQuestions);
            CurrentFormSubmissionQuestions.Clear();
            CurrentFormSubmissionQuestions = new ObservableCollection<FormSubmissionQuestion>(tempData);
        }

        /// <summary>
        /// Walks the questions after the changed one in the visible list and stops at the first
        /// whose answer type is set and is not TableList. Each following TableList answer is
        /// checked against fresh cascade values and cleared when no Result matches it or the lookup
        /// throws. Example: after question 2 changes, TableList questions 3 and 4 are re-checked
        /// and the walk stops at text question 5. If the question is not in the list, IndexOf gives
        /// -1 and the walk starts at the top.
        /// </summary>
        internal async void UpdateTableListValuesIfNeeded(FormSubmissionQuestion submissionQuestion)
        {
            //Recalculate TableList selectedValues
            var selectedIndex = CurrentFormSubmissionQuestions.IndexOf(submissionQuestion);
            var tableListDependentQuestions = CurrentFormSubmissionQuestions.Skip(selectedIndex + 1).ToList();

            foreach (var question in tableListDependentQuestions)
            {
                var questionType = question.FormSubmissionAnswer?.AnswerValueType;

                if (!string.IsNullOrEmpty(questionType) && !questionType.Equals("TableList"))
                    break;

                // Questions with no answer or an empty value have nothing to clear, so the walk
                // moves past them.
                if (question.FormSubmissionAnswer == null
                    || String.IsNullOrEmpty(question.FormSubmissionAnswer.AnswerValue))
                    continue;

                try
                {
                    var tableListValues = await _formCategoryQustionQueryService.GetCascadeValues(CurrentFormSubmission, CurrentFormSubmissionCategory, question.OriginalFormCategoryQuestionServerId, 0);

                    // A null result leaves the answer as it is; only a non-null list without a
                    // matching Result clears it.
                    if (tableListValues != null && tableListValues.Find(dto => dto.Result.Equals(question.FormSubmissionAnswer.AnswerValue)) == null)
                    {
                        question.FormSubmissionAnswer.AnswerValue = string.Empty;
                    }
                }
                catch (Exception)
                {
                    question.FormSubmissionAnswer.AnswerValue = string.Empty;
                }
            }
        }

        #endregion Methods
    }
}
