/*
 * Drives the category screen of a form submission. Init receives either a saved submission id or a
 * form view model, loads or creates the FormSubmission, then attaches, sorts and de-duplicates its
 * categories and fills empty answers with defaults. Picking a category opens that category's
 * question page, and the commands save, submit, route, copy, summarize or leave the form. The
 * submission is held in the private _formSubmission and copied into the base class's
 * CurrentFormSubmission during Init, which the save, submit and routing paths then read.
 * Submitting and routing both pop the modal page, reset navigation, wait briefly and then call
 * SubmitForm.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Essentials;
using BelraRo.Base;
using BelraRo.Core;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Interfaces.Services;
using BelraRo.Core.Models;
using BelraRo.Core.Extensions;
using BelraRo.Core.Enum;
using BelraRo.Enum;
using BelraRo.Resources;
using BelraRo.Services;
using BelraRo.Interfaces;

namespace BelraRo.ViewModels
{
    /// <summary>
    /// CategoryViewModel
    /// </summary>
    public class CategoryViewModel : BaseFormsSubmissionViewModel, ICanCancelClosing
    {
        private INavigationService _navigationService;
        private IInsightsService _insightsService;
        private readonly IFormCategoryQuestionsQueryService _formCategoryQustionQueryService;
        private IFormRepository _formRepository;
        private IUserFormRepository _userFormRepository;
        private IJobFormRepository _jobFormRepository;
        /// <summary>
        /// Set in Init from an IFormViewModel argument, or rebuilt in SetUnfinishdForm from the
        /// stored user or job form. It is then passed to the category loading service and the
        /// routability check.
        /// </summary>
        private IFormViewModel form;
        private ICommand saveCommand;
        private ICommand sendCommand;
        private ICommand summaryCommand;
        private ICommand routeCommand;
        private ICommand copyCommand;
        private ICommand exitFormCommand;
        /// <summary>
        /// Holds the argument only when Init is given an int, meaning a saved submission is
        /// reopened rather than a new one created.
        /// </summary>
        private int formSubmissionId;
        private List<FormSubmissionCategory> categories;
        private bool isRouteEnable;
        private bool isCopyVisible;
        private FormSubmission currentFormSubmission;

        /// <summary>
        /// Each command and flag setter below returns early on an equal value, so bindings are
        /// notified only on a real change.
        /// </summary>
        public ICommand SaveCommand
        {
            get => saveCommand;
            set
            {
                if (Equals(saveCommand, value)) return;
                saveCommand = value;
                OnPropertyChanged(nameof(SaveCommand));
            }
        }

        public ICommand SendCommand
        {
            get => sendCommand;
            set
            {
                if (Equals(sendCommand, value)) return;
                sendCommand = value;
                OnPropertyChanged(nameof(SendCommand));
            }
        }

        public ICommand SummaryCommand
        {
            get => summaryCommand;
            set
            {
                if (Equals(summaryCommand, value)) return;
                summaryCommand = value;
                OnPropertyChanged(nameof(SummaryCommand));
            }
        }

        public ICommand RouteCommand
        {
            get => routeCommand;
            set
            {
                if (Equals(routeCommand, value))
                    return;

                routeCommand = value;
                OnPropertyChanged(nameof(RouteCommand));
            }
        }

        public ICommand CopyCommand
        {
            get => copyCommand;
            set
            {
                if (Equals(copyCommand, value))
                    return;

                copyCommand = value;
                OnPropertyChanged(nameof(CopyCommand));
            }
        }

        public ICommand ExitFormCommand
        {
            get => exitFormCommand;
            set
            {
                if (Equals(exitFormCommand, value))
                    return;

                exitFormCommand = value;
                OnPropertyChanged(nameof(ExitFormCommand));
            }
        }

        /// <summary>
        /// Categories available tp corrospondoing form
        /// </summary>
        public List<FormSubmissionCategory> Categories
        {
            get => categories;
            set
            {
                // The check compares the property getter against value, which reads the same
                // backing field.
                if (Equals(Categories, value))
                    return;

                categories = value;
                OnPropertyChanged(nameof(Categories));
            }
        }

        public bool IsRouteEnable
        {
            get => isRouteEnable;
            set
            {
                if (isRouteEnable == value)
                    return;

                isRouteEnable = value;
                OnPropertyChanged(nameof(IsRouteEnable));
            }
        }

        public bool IsCopyVisible
        {
            get => isCopyVisible;
            set
            {
                if (isCopyVisible == value)
                    return;

                isCopyVisible = value;
                OnPropertyChanged(nameof(IsCopyVisible));
            }
        }

        /// <summary>
        /// Private holder for the submission being built. Init copies it into the base
        /// CurrentFormSubmission after loading, and Copy and Route pass it directly.
        /// </summary>
        private FormSubmission _formSubmission
        {
            get => currentFormSubmission;
            set
            {
                if (Equals(currentFormSubmission, value))
                    return;

                currentFormSubmission = value;
                OnPropertyChanged(nameof(_formSubmission));
            }
        }

        /// <summary>
        /// These constant members are part of the closing contract. The page always pops as a
        /// modal, and the cancel control is hidden and untitled.
        /// </summary>
        public bool IsModalPopping => true;

        /// <summary>
        /// Holds the answer of the last exit confirmation. CanClose writes it, and
        /// ExitFormCommandMethod reads it because CanClose itself always returns true.
        /// </summary>
        bool poppingConfimationFlag;

        public bool PoppingConfirmationFlag
        {
            get { return poppingConfimationFlag; }
            set
            {
                if (poppingConfimationFlag == value) return;
                poppingConfimationFlag = value;
                OnPropertyChanged(nameof(PoppingConfirmationFlag));
            }
        }

        public string CancelTitle => string.Empty;

        public bool IsHideCancel => true;

        public string _formTitle;

        /// <summary>
        /// Title to dispaly on top on the Header
        /// </summary>
        public string FormTitle
        {
            // Reads return the stored title in upper case, while the setter compares the raw value
            // ordinally. For example, setting "Site Check" stores it unchanged and reads back
            // "SITE CHECK".
            get => _formTitle?.ToUpper();
            set
            {
                if (string.Equals(_formTitle, value, StringComparison.Ordinal))
                    return;

                _formTitle = value;
                OnPropertyChanged(nameof(FormTitle));
            }
        }

        private FormSubmissionCategory selectedCategory;
        /// <summary>
        /// The selected Categroy in the form
        /// </summary>
        public FormSubmissionCategory SelectedCategory
        {
            get => selectedCategory;
            set
            {
                if (Equals(selectedCategory, value))
                    return;

                selectedCategory = value;
                OnPropertyChanged(nameof(SelectedCategory));

                // The selection acts as a tap trigger. The chosen category is sent to
                // NewFormViewModel, and the selection is then cleared with a second change
                // notification, so the list shows nothing selected and the same category can be
                // tapped again.
                if (value != null)
                {
                    try
                    {
                        // The navigation task is not awaited, so the catch below only sees
                        // exceptions thrown before the call first yields.
                        _navigationService.NavigateToAsync<NewFormViewModel>(value);
                    }
                    catch (Exception ex)
                    {
                        _insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
                        DebugLog.WriteLine(ex.Message);
                    }

                    selectedCategory = null;
                    OnPropertyChanged(nameof(SelectedCategory));
                }
            }
        }

        #region Constructors

        public CategoryViewModel(IApp app,
                                 IDialogsService dialogsService,
                                 INavigationService navigationService,
                                 IInsightsService insightsService,
                                 IFormSubmissionService formSubmissionService,
                                 IFormCategoryQuestionsQueryService formCategoryQustionQueryService,
                                 IFormRepository formRepository,
                                 IUserFormRepository userFormRepository,
                                 IJobFormRepository jobFormRepository) : base(app, dialogsService, navigationService, insightsService, formSubmissionService)
        {
            // The base class also receives these services. The copies kept here are the ones this
            // class's own methods use.
            _navigationService = navigationService;
            _insightsService = insightsService;
            _formCategoryQustionQueryService = formCategoryQustionQueryService;
            _formRepository = formRepository;
            _userFormRepository = userFormRepository;
            _jobFormRepository = jobFormRepository;

            // The commands are created here so that CreateToolbarItems and XAML bindings find
            // non-null instances once construction ends.
            ExitFormCommand = new Command(ExitFormCommandMethod);
            SaveCommand = new Command(SaveCommandMethod);
            SendCommand = new Command(SendCommandMethod);
            SummaryCommand = new Command(SummaryCommandMethod);
            RouteCommand = new Command(RouteCommandMethod);
            CopyCommand = new Command(CopyCommandMethod);
        }

        private void CopyCommandMethod(object obj)
        {
            try
            {
                if (Navigation != null)
                {
                    // Sends the current submission, not its id, so the copy page starts from the
                    // in-memory state, including unsaved answers.
                    Navigation?.NavigateToAsync<CopyViewModel>(_formSubmission);
                }
            }
            catch (Exception ex)
            {
                _insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }

        private void RouteCommandMethod(object obj)
        {
            DebugLog.WriteLine("");
            // Routing is delegated to the base handler with the private submission. Its outcome
            // returns through OnNavigationServiceNotification as a RoutingUpdate.
            RouteCommandHandler(_formSubmission);
        }

        private void SummaryCommandMethod(object obj)
        {
            if (Navigation != null)
            {
                // The summary page gets an untyped two-item list: the category list first, then
                // the upper-cased title.
                Navigation.NavigateToAsync<SummaryViewModel>(new ArrayList { Categories, FormTitle });
            }
        }

        private async void SendCommandMethod(object obj)
        {
            try
            {
                // Submission is refused while offline before any busy flag is set, so a later
                // retry is not blocked.
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    Device.BeginInvokeOnMainThread(() => Dialogs.Alert(AppResources.OfflineModeMessage, AppResources.Alert, AppResources.OK));
                    return;
                }

                // IsBusy guards against a double tap starting two submissions. Each branch below,
                // and the catch, clears it again.
                if (IsBusy) return;
                IsBusy = true;
                // A true result from validation is handled as the failure path. The first category
                // holding a question marked HasError is looked up, and an alert is shown instead
                // of submitting.
                if (await _formSubmissionService.ValidateFormSubmission(CurrentFormSubmission))
                {
                    IsBusy = false;
                    var invaldCategory = (CurrentFormSubmission.FormSubmissionCategories.FirstOrDefault(a => a.FormSubmissionQuestions.Any(b => b.HasError)));
                    string requiredFieldMissingMessage = "Please fill the data in required fields to submit the form.";
                    // The literal above is non-empty, so it is the format string used here and the
                    // resource text is not reached.
                    string messageError = string.Format(!string.IsNullOrEmpty(requiredFieldMissingMessage) ? requiredFieldMissingMessage : AppResources.RequiredFieldMissingMessageForCategory, invaldCategory.Name);
                    await Dialogs.AlertAsync(messageError, AppResources.Alert, AppResources.OK);
                }
                else if (await Dialogs.QuestionAsync(AppResources.SubmitConformationMessage, AppResources.SubmitConformationTitle, AppResources.Submit, AppResources.Cancel))
                {
                    //Pop moda- page before showing the message.
                   await Task.Delay(200);
                    // The modal pop is not awaited. The short delays before and after give the pop
                    // and the navigation reset time to finish before the alert and the upload
                    // begin.
                    Navigation.PopModalAsync();
                    await Task.Delay(100);
                    Navigation.SetNavigationToDefault();
                    await Task.Delay(1000);

                    Device.BeginInvokeOnMainThread(() => Dialogs.Alert(AppResources.SubmissionStartedMessage, AppResources.SubmissionStartedTitle, AppResources.OK));
                    // The alert is queued on the main thread and does not wait for dismissal, so
                    // the upload starts while it is still on screen.
                    await SubmitForm(true);
                    IsBusy = false;
                }
                else
                {
                    // On cancel the user stays on the page, and the busy flag is cleared so Submit
                    // can be pressed again.
                    Dialogs.HideLoading();
                    IsBusy = false;
                }
            }
            catch (Exception ex)
            {
                _insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
                IsBusy = false;
            }
        }

        #endregion

        #region Methods
        private async void SaveCommandMethod(object obj)
        {
            try
            {

                // Questions removed during editing, kept in the base class, are deleted one by one
                // before the save. This stops the stored submission from keeping them after the
                // save.
                if (deletedFormSubmissionQuestions != null)
                {
                    foreach (FormSubmissionQuestion i in deletedFormSubmissionQuestions)
                    {
                        await _formSubmissionService.DeleteDuplicateQuestions(i);
                    }
                }

                // Saves the base CurrentFormSubmission, which Init pointed at the same object as
                // _formSubmission.
                await _formSubmissionService.SaveFormSubmission(CurrentFormSubmission);

                // Notifies subscribers to refresh their counts. The toast is marshalled to the
                // main thread because this runs after awaits.
                MessagingCenter.Send<object>(this, "UpdateTilesWithCount");
                Device.BeginInvokeOnMainThread(() => Dialogs.ShowToast(AppResources.FormSavedSuccessMessage));
            }
            catch (Exception ex)
            {
                _insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }

        public async override void Init(object args)
        {
            // The base initialization runs first, before the mode is set and the submission is
            // loaded.
            base.Init(args);

            try
            {
                App.ApplicationMode = AppMode.Normal;

                // An int argument reopens a stored submission by id, and an IFormViewModel
                // argument starts a new one from that form. Any other argument loads nothing, and
                // the status check below then fails into the catch.
                if (args is int)
                {
                    formSubmissionId = (int)args;
                    await SetUnfinishdForm();
                }
                else if (args is IFormViewModel)
                {
                    formViewModel = form = (IFormViewModel)args;
                    FormTitle = form?.Form?.Name;
                    await SetForm();
                }

                // Hands the loaded or created submission to the base class, which the save, send
                // and validation paths read.
                CurrentFormSubmission = _formSubmission;

                if (form != null && form.Form != null)
                {
                    // Routing is enabled only when a form with a Form object is known, and the
                    // base check decides whether it can be routed.
                    IsRouteEnable = await CheckFormIsRoutable(form);
                }

                if (!string.IsNullOrEmpty(CurrentFormSubmission.Status))
                {
                    // Copy is hidden only for Draft submissions. Any other status, and an empty or
                    // null status, show it.
                    if (CurrentFormSubmission.Status.Equals(FormSubmissionStatus.Draft.ToString()))
                    {
                        IsCopyVisible = false;
                    }

                    else
                    {
                        IsCopyVisible = true;
                    }
                }
                else
                {
                    IsCopyVisible = true;
                }
                // The order matters: defaults are filled per category, so the categories must be
                // attached and sorted first.
                await InitCategories();
                await LoadDefaultValues();
            }
            catch (Exception ex)
            {
                _insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }

        /// <summary>
        /// For every question in every category, the service supplies a default answer. It is
        /// written only when the question's current answer is null or empty, so answers from a
        /// saved submission are kept. An exception stops the remaining questions and is only
        /// written to the debug log.
        /// </summary>
        private async Task LoadDefaultValues()
        {
            try
            {
                DebugLog.WriteLine("---------------------");
                DebugLog.WriteLine("SET DEFAULT VALUES");
                DebugLog.WriteLine("---------------------");

                for (var i = 0; i < Categories.Count; i++)
                {
                    var questions = Categories[i].FormSubmissionQuestions;

                    foreach (var question in questions)
                    {
                        string answer = await _formCategoryQustionQueryService.GetDefaultValue(CurrentFormSubmission, Categories[i], question.OriginalFormCategoryQuestionServerId);
                        DebugLog.WriteLine("DEFAULT VALUES | " + question.OriginalFormCategoryQuestionServerId + " | " + answer);

                        if (string.IsNullOrEmpty(question.FormSubmissionAnswer.AnswerValue))
                        {
                            question.FormSubmissionAnswer.AnswerValue = answer;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        public async override void OnNavigationServiceNotification(object sender, ViewModelNotificationType notificationType, object args)
        {
            base.OnNavigationServiceNotification(sender, notificationType, args);

            try
            {
                // Only a RoutingUpdate sent by the routing user page triggers the routed
                // submission, and every other notification is ignored here.
                if (sender is RouteUserViewModel && notificationType == ViewModelNotificationType.RoutingUpdate)
                {
                    await UpdateFormSubmission();
                }
            }
            catch (Exception ex)
            {
                _insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }

        private async Task UpdateFormSubmission()
        {
            try
            {
                // Routing proceeds only when the submission is flagged as routed and at least one
                // target is set: a user, a user route group or a route group. Otherwise the
                // notification does nothing.
                if (CurrentFormSubmission != null && CurrentFormSubmission.IsRouted)
                {
                    if (!string.IsNullOrEmpty(CurrentFormSubmission.RouteFormToUser) ||
                        !string.IsNullOrEmpty(CurrentFormSubmission.UserRouteGroupID) ||
                        !string.IsNullOrEmpty(CurrentFormSubmission.RouteGroupID))
                    {
                        //Pop moda- page before showing the message.
                        await Task.Delay(200);
                        // This follows the same pop, reset and delay sequence as a confirmed
                        // Submit before the alert and the upload.
                        Navigation.PopModalAsync();
                        await Task.Delay(100);
                        Navigation.SetNavigationToDefault();
                        await Task.Delay(1000);

                        if (CurrentFormSubmission.IsRouted)
                        {
                            Device.BeginInvokeOnMainThread(() => Dialogs.Alert(AppResources.RoutingStartedMessage, AppResources.RoutingStartedTitle, AppResources.OK));
                        }
                        else
                        {
                            await Dialogs.AlertAsync(AppResources.SubmissionStartedMessage, AppResources.SubmissionStartedTitle, AppResources.OK);
                        }

                        await SubmitForm(true);
                    }
                }
            }
            catch (Exception ex)
            {
                _insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }

        /// <summary>
        /// Rebuilds the toolbar from scratch so repeated calls do not duplicate buttons. It binds
        /// the Save and Submit buttons to the commands made in the constructor.
        /// </summary>
        public void CreateToolbarItems()
        {
            ToolbarItems.Clear();

            ToolbarItems.Add(new ToolbarItem
            {
                Text = "Save",
                Icon = "save",
                Command = SaveCommand,
            });

            ToolbarItems.Add(new ToolbarItem
            {
                Text = "Submit",
                Icon = "Right_Tick",
                Command = SendCommand,
            });
        }

        /// <summary>
        /// Init Method for Unfinished or Saved form submission
        /// </summary>
        /// <returns></returns>
        private async Task SetUnfinishdForm()
        {
            // An empty FormSubmission is placed first, so a failure later in this method leaves a
            // non-null submission for Init rather than null.
            try
            {
                if (_formSubmission == null)
                {
                    _formSubmission = new FormSubmission();
                }

                // This first load is used to read EntityType and EntityId. The form is then
                // resolved through the user form or job form repository, matched by server id, and
                // its Form is looked up by FormId.
                var formSubmission = await _formSubmissionService.GetFormSubmissionWithChildren(formSubmissionId);

                if (formSubmission.EntityType.Equals(FormTypes.UserForm.ToString()))
                {
                    var userForm = await _userFormRepository.FirstOrDefaultAsync(a => a.ServerId == formSubmission.EntityId);
                    form = new UserFormViewModel()
                    {
                        UserForm = userForm,
                        Form = await _formRepository.FirstOrDefaultAsync(a => a.Id == userForm.FormId)
                    };
                    // The submission is fetched again by id after the form is resolved, and that
                    // copy replaces the placeholder.
                    _formSubmission = await _formSubmissionService.GetFormSubmission(formSubmissionId);
                }
                else if (formSubmission.EntityType.Equals(FormTypes.JobForm.ToString()))
                {
                    var jobForm = await _jobFormRepository.FirstOrDefaultAsync(a => a.ServerId == formSubmission.EntityId);
                    form = new JobFormViewModel()
                    {
                        JobForm = jobForm,
                        Form = await _formRepository.FirstOrDefaultAsync(a => a.Id == jobForm.FormId)
                    };
                    _formSubmission = await _formSubmissionService.GetFormSubmission(formSubmissionId);
                }
                // The title comes from the resolved form, because no form view model was passed in
                // on this path.
                FormTitle = form.Form.Name;

            }
            catch (Exception ex)
            {
                _insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }

        private async Task SetForm()
        {
            try
            {
                if (_formSubmission == null)
                {
                    _formSubmission = new FormSubmission();
                }

                // A new submission is built by the service method that matches the concrete form
                // view model type. Any other type keeps the empty placeholder.
                if (form is UserFormViewModel)
                {
                    _formSubmission = await _formSubmissionService.CreateFromUserFormViewModel(form as UserFormViewModel);
                }
                else if (form is JobFormViewModel)
                {
                    _formSubmission = await _formSubmissionService.CreateFromJobFormViewModel(form as JobFormViewModel);
                }
            }
            catch (Exception ex)
            {
                _insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }

        private async Task InitCategories()
        {
            try
            {
                if (Categories == null)
                {
                    Categories = new List<FormSubmissionCategory>();
                }

                //Attach Form Questions and Answers

                await _formSubmissionService.LoadCategoriesForFormSubmission(_formSubmission, form);
                //Sort Categories
                Categories = _formSubmission?.FormSubmissionCategories?
                    .OrderBy(a => a.SortOrder)
                    .DistinctBy(p => p.OriginalCategoryId).ToList();

                if (CurrentFormSubmission != null)
                {
                    // The cleaned list is written back so that saving and validation work on the
                    // same category objects the screen shows.
                    CurrentFormSubmission.FormSubmissionCategories = Categories;
                }

            }
            catch (Exception ex)
            {
                _insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }
        #endregion

        #region ICanCanceClosing

        /// <summary>
        /// Records the user's exit choice in PoppingConfirmationFlag and always returns true,
        /// including when the dialog throws. Callers have to read the flag to learn the answer.
        /// </summary>
        public async Task<bool> CanClose()
        {
            try
            {
                PoppingConfirmationFlag = await Dialogs.QuestionAsync(AppResources.ExitConfirmation,
                                          AppResources.Alert, AppResources.Yes, AppResources.No);

            }
            catch (Exception ex)
            {
                _insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }

            return true;
        }

        public async void ExitFormCommandMethod(object obj)
        {
            try
            {
                await CanClose();
                // The page is popped and navigation reset only when the user confirmed. Answering
                // No leaves the form open and its edits unsaved.
                if (PoppingConfirmationFlag == true)
                {
                    //Pop Current ViewModel
                    Navigation.PopModalAsync();
                    Navigation.SetNavigationToDefault();
                }
            }
            catch (Exception ex)
            {
                _insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }

        #endregion
    }
}
