/*
 * Provides a base view model for filling in, checking, saving, submitting and routing form
 * submissions. It works on the static CurrentFormSubmission and CurrentFormSubmissionCategory, so
 * every instance shares the same form, and these must be set before the validation, submit or
 * route methods are called. SubmitForm saves through the form submission service, then resyncs to
 * the server. Around that it tracks the submission in app-wide state and broadcasts refresh
 * messages. RouteCommandHandler checks connectivity and validation before opening the routing
 * screen. MapToNewQuestion and MapToNewAnswer build copies of a question with a fresh empty
 * answer, and FormSubmissionQuestionComparer treats questions with the same Token as equal.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using BelraRo;
using BelraRo.Base;
using BelraRo.Core;
using Autofac;
using BelraRo.Core.Enums;
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;
using BelraRo.Enum;
using BelraRo.Interfaces;
using BelraRo.Resources;
using BelraRo.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using BelraRo.Helpers;

namespace BelraRo.Base
{
    public class BaseFormsSubmissionViewModel : AddEditViewModel<FormSubmissionQuestion>
    {
        private ObservableCollection<FormSubmissionQuestion> _currentFormSubmissionQuestions;        

        public IFormSubmissionService _formSubmissionService;
        private readonly INavigationService _navigationService;

        /// <summary>
        /// These statics are shared by all instances and pages deriving from this view model, so
        /// setting them in one place changes what every other instance validates and submits.
        /// </summary>
        public static FormSubmissionCategory CurrentFormSubmissionCategory { get; set; }
        public static FormSubmission CurrentFormSubmission { get; set; }

        /// <summary>
        /// The Equals check in the setter skips the change notification when the same collection is
        /// assigned again.
        /// </summary>
        public ObservableCollection<FormSubmissionQuestion> CurrentFormSubmissionQuestions
        {
            get => _currentFormSubmissionQuestions;
            set
            {
                if (Equals(CurrentFormSubmissionQuestions, value))
                {
                    return;
                }

                _currentFormSubmissionQuestions = value;
                OnPropertyChanged();
            }
        }

        public int BackgroundTaskID
        {
            get => _backgroundTaskID;
            set
            {
                if (_backgroundTaskID == value)
                {
                    return;
                }

                _backgroundTaskID = value;
                OnPropertyChanged();
            }
        }

        public static List<FormSubmissionQuestion> deletedFormSubmissionQuestions { get; set; }
        public static IFormViewModel formViewModel { get; set; }
        int _backgroundTaskID;

        public BaseFormsSubmissionViewModel(IApp app, IDialogsService dialogsService, INavigationService navigationService,
            IInsightsService insightsService, IFormSubmissionService formSubmissionService) : base(app, dialogsService,
            navigationService, insightsService)
        {
            _formSubmissionService = formSubmissionService;
            _navigationService = navigationService;
        }

        public override void Init(object args)
        {
            base.Init(args);
        }

        /// <summary>
        /// Returns true only when form and form.Form are non-null and either the form itself is
        /// routable or the stored user/job form is routable.
        /// </summary>
        public async Task<bool> CheckFormIsRoutable(IFormViewModel form)
        {
            // The repository lookup runs before the null check and uses the static
            // CurrentFormSubmission, not the form argument.
            var result = await CheckUserOrJobFormIsRoutable(CurrentFormSubmission);
            if (form?.Form != null && (form.Form.IsRoutable || result))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Picks the user-form or job-form repository by comparing EntityType with the enum
        /// member's name. It then finds the stored form whose ServerId equals EntityId. A null
        /// submission, an unmatched type, no stored form or a null IsRoutable all give false.
        /// </summary>
        private async Task<bool> CheckUserOrJobFormIsRoutable(FormSubmission form)
        {
            if (form == null)
            {
                return false;
            }

            else if (form.EntityType.Equals(FormTypes.UserForm.ToString()))
            {
                // The repository is resolved from the app's container on every call, not injected.
                UserForm userForm =
                    await ((BelraRo.App.Current as IApp)?.Container.Resolve<IUserFormRepository>())
                    .FirstOrDefaultAsync(a => a.ServerId == form.EntityId);
                if (userForm != null)
                {
                    if (userForm.IsRoutable != null)
                    {
                        return userForm.IsRoutable.Value;
                    }
                }

                return false;
            }
            else if (form.EntityType.Equals(FormTypes.JobForm.ToString()))
            {
                JobForm jobForm = await ((BelraRo.App.Current as IApp)?.Container.Resolve<IJobFormRepository>())
                    .FirstOrDefaultAsync(a => a.ServerId == form.EntityId);
                if (jobForm != null)
                {
                    if (jobForm.IsRoutable != null)
                    {
                        return jobForm.IsRoutable.Value;
                    }
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// Runs category validation through the service, then judges validity from the HasError
        /// flags rather than from a return value. The category is invalid if the
        /// CurrentFormSubmission category with the same OriginalCategoryId has any question with
        /// HasError.
        /// </summary>
        public async Task<bool> IsCurrentCategoryValid()
        {
            try
            {
                var form = CurrentFormSubmission;

                await _formSubmissionService.ValidateCategory(CurrentFormSubmissionCategory);
                if (form.FormSubmissionCategories.FirstOrDefault(a =>
                        a.OriginalCategoryId == CurrentFormSubmissionCategory.OriginalCategoryId &&
                        a.FormSubmissionQuestions.Any(b => b.HasError)) !=
                    null)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and reported, and the method then falls through and
                // returns true.
                DebugLog.WriteLine(ex.Message);
                Insights.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
            return true;
        }

        /// <summary>
        /// Copies the question's settings but sets Id to 0, so the copy is a new record. It raises
        /// SortOrder by one, for example 4 becomes 5, so the copy sorts right after the original.
        /// Token is copied unchanged, so FormSubmissionQuestionComparer treats the copy as equal to
        /// the original.
        /// </summary>
        public FormSubmissionQuestion MapToNewQuestion(FormSubmissionQuestion question)
        {
            try
            {
                return new FormSubmissionQuestion()
                {
                    AllowDescription = question.AllowDescription,
                    AllowVendor = question.AllowVendor,
                    AllowDuplication = question.AllowDuplication,
                    FormSubmissionAnswerId = question.FormSubmissionAnswerId,
                    FormSubmissionCategory = question.FormSubmissionCategory,
                    EntryType = question.EntryType,
                    Question = question.Question,
                    FormSubmissionAnswer = MapToNewAnswer(question.FormSubmissionAnswer),
                    FormSubmissionCategoryId = question.FormSubmissionCategoryId,
                    OriginalFormCategoryQuestionServerId = question.OriginalFormCategoryQuestionServerId,
                    SortOrder = question.SortOrder + 1,
                    HasError = question.HasError,
                    IsRequired = question.IsRequired,
                    IsRequiredOnSubmit = question.IsRequiredOnSubmit,
                    FormSubmissionQuestionFieldMask = question.FormSubmissionQuestionFieldMask,
                    ErrorMessage = question.ErrorMessage,
                    BatchNumber = question.BatchNumber,
                    Id = 0,
                    Token = question.Token
                };
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                Insights.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
            // Reached only when building the copy throws, for example when question is null.
            return null;
        }

        /// <summary>
        /// Keeps only the value type and the question reference of the given answer. All ids and
        /// values are reset to empty or unpublished, so the copy starts unanswered. A null answer
        /// throws inside the try, and the method returns null.
        /// </summary>
        public FormSubmissionAnswer MapToNewAnswer(FormSubmissionAnswer formSubmissionAnswer)
        {
            try
            {
                return new FormSubmissionAnswer()
                {
                    AnswerValueType = formSubmissionAnswer.AnswerValueType,
                    FormSubmissionQuestion = formSubmissionAnswer.FormSubmissionQuestion,
                    FormSubmissionQuestionId = 0,
                    AnswerValue = string.Empty,
                    Id = 0,
                    IsPublished = false,
                    SubContractorId = null,
                    TextAnswer = string.Empty
                };
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                Insights.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
            return null;
        }

        /// <summary>
        /// A finalSubmission of false saves the form as a draft without marking it submitted, but
        /// it still attempts the server resync.
        /// </summary>
        public async Task SubmitForm(bool finalSubmission)
        {
            FormSubmission formSubmission = null;
            try
            {
                // This app-wide flag stays set only for a final submission and is cleared again in
                // the finally block.
                BelraRo.App.CurrentApp.IsSubmissionInProgress = finalSubmission;
                formSubmission = CurrentFormSubmission;
                formSubmission.IsSubmitted = finalSubmission;
                if (finalSubmission)
                {
                    // The form is listed in SubmittingFormIds only for a final submission. Removal
                    // later matches on DateCreated, not on the object reference.
                    BelraRo.App.CurrentApp.SubmittingFormIds.Add(formSubmission);
                }

                await _formSubmissionService.SaveFormSubmission(formSubmission);

                // Listeners are told to refresh their counts once after the local save and again
                // after the resync, so the screens reflect both states.
                MessagingCenter.Send((object) this, "UpdateUnfinishedDataIfNeeded");
                MessagingCenter.Send((object) this, "UpdateUnsyncedDataIfNeeded");
                MessagingCenter.Send((object) this, "UpdateTilesWithCount");

                var responseMessage = string.Empty;

                // The alert shows the routing message instead of the normal success message when
                // the saved form is routed.
                if (await _formSubmissionService.ResyncSubmittedFormToServer(formSubmission.Id, responseMessage))
                {

                    DebugLog.WriteTitle("FORM SUBMITTED SUCCESSFULLY");
                    // Dialogs are marshalled to the main thread because this code may continue on
                    // a background thread after the awaits.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        var message = AppResources.FormSubmissionSuccessMessage;
                        if (formSubmission.IsRouted)
                        {
                            message = AppResources.RoutingSuccessMessage;
                        }

                        Dialogs.Alert(message, AppResources.Alert, AppResources.OK);
                        DebugLog.WriteLine("Success, Form Submitted.");
                    });
                }
                else
                {
                    DebugLog.WriteTitle("FORM SUBMISSION FAILED");
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Dialogs.Alert(AppResources.FormSubmissionFailedMessage, AppResources.Alert, AppResources.OK);
                    });
                }

                // The entry is removed here on the normal path, and the finally block repeats the
                // same DateCreated lookup. This clears the entry even when an exception skips this
                // code.
                if (BelraRo.App.CurrentApp.SubmittingFormIds != null && BelraRo.App.CurrentApp.SubmittingFormIds.Count > 0)
                {
                    var sameFormSubmission = BelraRo.App.CurrentApp.SubmittingFormIds.FirstOrDefault(x =>
                        x.DateCreated == formSubmission.DateCreated);
                    if (sameFormSubmission != null)
                    {
                        BelraRo.App.CurrentApp.SubmittingFormIds.Remove(sameFormSubmission);
                    }
                }

                MessagingCenter.Send((object)this, "UpdateUnfinishedDataIfNeeded");
                MessagingCenter.Send((object)this, "UpdateUnsyncedDataIfNeeded");
                MessagingCenter.Send((object)this, "UpdateTilesWithCount");
            }
            catch (UnauthorizedException ex)
            {
                // An unauthorized response ends the session. It lowers the submission count, drops
                // the SQLite connection, saves and resets preferences, hides the tutorial and
                // returns to login.
                DebugLog.WriteTitle("THROW UNAUTHORIZED EXCEPTION");
                Insights.ReportException(ex, DebugLog.ReturnData(ex.Message));
                FormSubmissionHelper.Instance.DecreaseSubmissionCount();
                App.Container.Resolve<IAppDatabase>().RemoveSQLiteConnection();
                AuthHelper.SaveAndResetPrefeences();
                Preferences.Set(AppPreferences.ShowTutorial.ToString(), false);
                Device.BeginInvokeOnMainThread(async () =>
                {
                    _navigationService.SetMainViewModel<LoginViewModel>();
                    // The two-second delay lets the login screen appear before the unauthorized
                    // alert is shown over it.
                    await Task.Delay(2000);
                    Dialogs.Alert(AppResources.UnauthorizedErrorMessage, AppResources.Unauthorized, AppResources.OK);
                });
            }
            catch (Exception ex)
            {
                DebugLog.WriteTitle("THROW EXCEPTION");
                Insights.ReportException(ex, DebugLog.ReturnData(ex.Message));
                // Other failures lower the submission count, refresh the listeners and show the
                // exception message as the alert text.
                FormSubmissionHelper.Instance.DecreaseSubmissionCount();
                MessagingCenter.Send((object)this, "UpdateUnfinishedDataIfNeeded");
                MessagingCenter.Send((object)this, "UpdateUnsyncedDataIfNeeded");
                MessagingCenter.Send((object)this, "UpdateTilesWithCount");
                Device.BeginInvokeOnMainThread(() =>
                {
                    Dialogs.Alert(ex.Message, AppResources.Alert, AppResources.OK);
                });
            }
            finally
            {
                BelraRo.App.CurrentApp.IsSubmissionInProgress = false;
                if (finalSubmission && formSubmission != null && BelraRo.App.CurrentApp.SubmittingFormIds != null)
                {
                    var remainingFormSubmission = BelraRo.App.CurrentApp.SubmittingFormIds.FirstOrDefault(x =>
                        x.DateCreated == formSubmission.DateCreated);
                    if (remainingFormSubmission != null)
                    {
                        BelraRo.App.CurrentApp.SubmittingFormIds.Remove(remainingFormSubmission);
                    }
                }
            }
        }

        /// <summary>
        /// The method is async void, so callers cannot await it. Every exception is caught and
        /// reported inside it.
        /// </summary>
        public async void RouteCommandHandler(FormSubmission _formSubmission)
        {
            var setBusy = false;
            try
            {
                // Routing needs a connection, so without internet access the user is told about
                // offline mode and nothing else happens.
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Dialogs.Alert(AppResources.OfflineModeMessage, AppResources.Alert, AppResources.OK);
                    });
                    return;
                }

                // When the version comparison returns zero or more, the user picks whether the
                // routing screen shows groups or users. Cancelling, or an empty choice, ends the
                // method before IsBusy is touched.
                if (VersionHelper.VersionCompare_5_0_14() >= 0)
                {
                    var groupOverUserVisibility = new string[] { AppResources.Groups, AppResources.Users };

                    var action = await Dialogs.ActionMenu("", AppResources.Cancel, null, groupOverUserVisibility);
                    if (string.IsNullOrEmpty(action) || action == AppResources.Cancel)
                    {
                        return;
                    }

                    if (action == AppResources.Groups)
                    {
                        BelraRo.App.IsGroupsVisible = true;
                    }
                    else if (action == AppResources.Users)
                    {
                        BelraRo.App.IsGroupsVisible = false;
                    }
                }
                else
                {
                    // Otherwise only users are shown.
                    BelraRo.App.IsGroupsVisible = false;
                }


                // The IsBusy check comes after the menu, so a second tap can still open the menu
                // but cannot route twice.
                if (IsBusy){
                    return;
                }

                IsBusy = true;
                // setBusy records that this call set IsBusy, so the finally block clears IsBusy
                // only when this call set it.
                setBusy = true;

                // A true result from ValidateFormSubmission is treated as missing required data.
                // An alert is shown naming the first category that has a question with HasError.
                if (await _formSubmissionService.ValidateFormSubmission(CurrentFormSubmission))
                {
                    var formSubmissionCategory = CurrentFormSubmission.FormSubmissionCategories.FirstOrDefault(a=> a.FormSubmissionQuestions.Any(b=> b.HasError));

                    string defaultRouteErrorMessage = "Please fill the data in required fields to route the form.";
                    var errorMessage = string.Format(!string.IsNullOrEmpty(defaultRouteErrorMessage) ? defaultRouteErrorMessage : AppResources.RequiredFieldMissingMessageForCategory, formSubmissionCategory.Name);

                    await Dialogs.AlertAsync(errorMessage, AppResources.Alert, AppResources.OK);
                    return;
                }

                // Validation uses CurrentFormSubmission, but the _formSubmission argument is what
                // is passed on to RouteUserViewModel.
                if(Navigation != null)
                    await Navigation.NavigateToAsync<RouteUserViewModel>(_formSubmission);

            }
            catch (Exception ex)
            {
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
    }

    /// <summary>
    /// Equality depends only on Token, so two different question objects with the same Token count
    /// as one in Distinct, Except or a HashSet.
    /// </summary>
    public class FormSubmissionQuestionComparer : IEqualityComparer<FormSubmissionQuestion>
    {
        public bool Equals(FormSubmissionQuestion x, FormSubmissionQuestion y)
        {
            return x.Token == y.Token;
        }

        public int GetHashCode(FormSubmissionQuestion obj)
        {
            // Boxing Token lets the null check work whatever its type, and a null Token hashes to
            // 0. Equal tokens always give equal hashes, as Equals requires.
            return (obj.Token as object)?.GetHashCode() ?? 0;
        }
    }
}
