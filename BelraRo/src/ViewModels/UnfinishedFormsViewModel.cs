/*
 * Lists the form submissions that the submission service reports as unfinished, and lets the user
 * open one in a modal category page or delete it. Each submission becomes a display model built
 * from the form, job form and job repositories. Loading runs in Init and again whenever the
 * "UpdateUnfinishedDataIfNeeded" message arrives, and both paths go through InitUnfinishedForms
 * and AddUnfinishedFroms. Deleting a form, and each message-driven reload, sends
 * "UpdateTilesWithCount" so that subscribers can refresh their counts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using BelraRo.Base;
using BelraRo.Core;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;
using BelraRo.Interfaces;
using BelraRo.Models;
using BelraRo.Resources;
using Microsoft.AppCenter.Analytics;
using Syncfusion.ListView.XForms;
using ItemTappedEventArgs = Syncfusion.ListView.XForms.ItemTappedEventArgs;
using Xamarin.Forms;

namespace BelraRo.ViewModels
{
    public class UnfinishedFormsViewModel : BaseViewModel
    {
        #region Private Variables

        private readonly IFormSubmissionService _formSubmissionService;
        private readonly IFormRepository _formRepository;
        private readonly IJobFormRepository _jobFormRepository;
        private readonly IJobRepository _jobRepository;
        private readonly ISyncDataInfoRepository _syncDataInfoRepository;
        private string _emptyViewErrorText;
        /// <summary>
        /// Bound list of display rows. It stays null until the first submission is processed, and
        /// AddUnfinishedFroms swaps in a new instance after each submission.
        /// </summary>
        private ObservableCollection<UnfinishedFormsModel> _unfinishedForms;
        private UnfinishedFormsModel _selectedForm;
        private ICommand _tapCommand;
        private ICommand _showOptionCommand;

        #endregion

        #region Properties

        public string EmptyViewErrorText
        {
            get => _emptyViewErrorText;
            set
            {
                // Ordinal comparison, so only a real text change raises PropertyChanged.
                if (string.Equals(_emptyViewErrorText, value, StringComparison.Ordinal))
                    return;
                _emptyViewErrorText = value;
                OnPropertyChanged(nameof(EmptyViewErrorText));
            }
        }

        public ObservableCollection<UnfinishedFormsModel> UnfinishedForms
        {
            get => _unfinishedForms;
            set
            {
                // ObservableCollection compares by reference here, so every rebuilt copy from
                // AddUnfinishedFroms raises PropertyChanged, even when its contents are the same.
                if (Equals(UnfinishedForms, value))
                    return;
                _unfinishedForms = value;
                OnPropertyChanged(nameof(UnfinishedForms));
            }
        }

        public ICommand TapCommand
        {
            get => _tapCommand;
            set
            {
                if (Equals(_tapCommand, value))
                    return;
                _tapCommand = value;
                OnPropertyChanged(nameof(TapCommand));
            }
        }

        public ICommand ShowOptionCommand
        {
            get => this._showOptionCommand;
            set
            {
                if (Equals(this._showOptionCommand, value))
                    return;
                this._showOptionCommand = value;
                this.OnPropertyChanged(nameof(ShowOptionCommand));
            }
        }

        #endregion

        #region Constructors

        public UnfinishedFormsViewModel(IApp app,
            IDialogsService dialogsService,
            INavigationService navigationService,
            IInsightsService insightsService,
            IFormSubmissionService formSubmissionService,
            IFormRepository formRepository,
            IJobFormRepository jobFormRepository,
            IJobRepository jobRepository,
            ISyncDataInfoRepository syncDataInfoRepository)
            : base(app, dialogsService, navigationService, insightsService)
        {
            Title = AppResources.UnfinishedForms;

            _formSubmissionService = formSubmissionService;
            _formRepository = formRepository;
            _jobFormRepository = jobFormRepository;
            _jobRepository = jobRepository;
            _syncDataInfoRepository = syncDataInfoRepository;

            // TapCommand receives the raw list tap arguments, while ShowOptionCommand receives the
            // row model directly.
            TapCommand = new Command(OnItemTappedHandler);
            ShowOptionCommand = new Command<UnfinishedFormsModel>(async obj => await ShowOption(obj));

            // Subscribing in the constructor means reload messages are handled even before Init
            // has run.
            SubscribeMessagingCenterEvents();
        }

        #endregion

        public UnfinishedFormsModel SelectedForm
        {
            get => _selectedForm;
            set
            {
                if (Equals(value, _selectedForm))
                    return;
                _selectedForm = value;
                OnPropertyChanged(nameof(SelectedForm));

                // The selection is cleared straight after it is handled, so tapping the same row
                // again still counts as a change. For example, select A, the value resets to null,
                // then select A again and it passes the Equals check.
                if (value != null)
                {
                    ItemSelectedMethod(value);
                    _selectedForm = null;
                    OnPropertyChanged(nameof(SelectedForm));
                }
            }
        }

        #region Overrides

        public override async void Init(object args)
        {
            base.Init(args);

            // Init is async void, so the empty-view text is set only after the first load
            // completes, and no caller can await that load.
            await InitUnfinishedForms();

            EmptyViewErrorText = AppResources.UnfinishedEmptyViewText;
        }

        public override void OnClosing()
        {
            base.OnClosing();

            MessagingCenter.Unsubscribe<object>(this, "UpdateTilesWithCount");
        }

        #endregion

        public void SubscribeMessagingCenterEvents()
        {
            // Each message clears the list, reloads it, and then tells listeners to refresh their
            // tile counts.
            MessagingCenter.Subscribe<object>(this, "UpdateUnfinishedDataIfNeeded", async (obj) =>
            {
                DebugLog.WriteTitle("UpdateUnfinishedDataIfNeeded triggered.");
                await UpdateUnfinishedDataIfNeeded();

                MessagingCenter.Send<object>(this, "UpdateTilesWithCount");
            });
        }

        private async Task InitUnfinishedForms()
        {
            // The submissions are materialised first and then added one at a time, so the rows
            // appear in the order the service returns them.
            var currentFormSubmissions = (await _formSubmissionService.GetUnfinishedForms()).ToList();

            foreach (var formSubmission in currentFormSubmissions)
            {
                await AddUnfinishedFroms(formSubmission);
            }
        }

        public void OnItemTappedHandler(object obj)
        {
            // Any argument that is not a Syncfusion tap with an UnfinishedFormsModel as its item
            // is ignored.
            var itemTappedMethod = obj as ItemTappedEventArgs;
            if (itemTappedMethod != null && itemTappedMethod.ItemData != null)
            {
                var selectedItemData = itemTappedMethod.ItemData as UnfinishedFormsModel;
                if (selectedItemData != null)
                    ItemSelectedMethod(selectedItemData);
            }
        }

        private async Task ShowOption(UnfinishedFormsModel unfinishedFormsModel)
        {
            if (unfinishedFormsModel == null)
                return;

            var actions = new List<string> { AppResources.DeleteForm };
            // A menu with one action (delete) plus cancel. Only a result containing the delete
            // text goes on to the confirmation step.
            var result = await Dialogs.ActionMenu(AppResources.SelectOptionTagLine, AppResources.Cancel, null, actions.ToArray());

            if (result.Contains(AppResources.DeleteForm))
            {
                await DeleteFormMethod(unfinishedFormsModel);
            }
        }

        private async Task DeleteFormMethod(UnfinishedFormsModel unfinishedFormsModel)
        {
            try
            {
                if (unfinishedFormsModel != null)
                {
                    if (await Dialogs.QuestionAsync(AppResources.DeleteFormConfirmationMessage, AppResources.DeleteConfirmPopupTitle, AppResources.Yes, AppResources.No))
                    {
                        // The row leaves the visible list before the service delete runs. If the
                        // delete throws, the catch below logs it and the row stays removed from
                        // the list.
                        UnfinishedForms.Remove(unfinishedFormsModel);
                        await _formSubmissionService.DeleteFormSubmission(unfinishedFormsModel.FormSubmissionId);

                        MessagingCenter.Send<object>(this, "UpdateTilesWithCount");
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                Insights.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }

        private void ItemSelectedMethod(UnfinishedFormsModel unfinishedFormsModel)
        {
            try
            {
                if (unfinishedFormsModel != null)
                {
                    // Task.Run keeps the sync checks off the UI thread, and this method returns at
                    // once. The outer catch sees only errors from starting the task. Errors inside
                    // it go to the inner catch.
                    Task.Run(async () =>
                    {
                        try
                        {
                            // Opening is refused while a sync is running, and the alert is
                            // marshalled to the main thread because this code runs on a worker
                            // thread.
                            if (this.App.IsSyncInProgress)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    Dialogs.Alert(AppResources.UnableToOpenCategory, AppResources.Alert, AppResources.OK);
                                });
                                return;
                            }

                            // Only the first sync info record is checked. If there is no record at
                            // all, the form opens as if the sync had completed.
                            var syncInfo = await _syncDataInfoRepository.FirstOrDefaultAsync();
                            if (syncInfo != null)
                                if (!syncInfo.SyncCompleted)
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        Dialogs.Alert(AppResources.SyncIncompleteMessage, AppResources.Alert, AppResources.OK);
                                    });
                                    return;
                                }
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                // IsBusy is read and set on the main thread, so rapid repeated
                                // taps push at most one modal page while a push is in progress.
                                if (!IsBusy)
                                {
                                    IsBusy = true;
                                    // The category page is resolved with the submission id as its
                                    // argument and wrapped in its own navigation page.
                                    // SetNavigation then points later navigation at that modal
                                    // stack.
                                    var navigationPage = new BaseNavigationPage(Navigation.ResolvePageFor<CategoryViewModel>(unfinishedFormsModel.FormSubmissionId));
                                    await Navigation.CurrentPage.Navigation.PushModalAsync(navigationPage);
                                    Navigation.SetNavigation(navigationPage.Navigation);
                                    IsBusy = false;

                                }
                            });
                        }
                        catch (Exception ex)
                        {
                            Insights.ReportException(ex);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                Insights.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }

        public async Task UpdateUnfinishedDataIfNeeded()
        {
            if (UnfinishedForms != null)
            {
                // Clearing first removes rows for submissions that are no longer unfinished. When
                // the list is still null, AddUnfinishedFroms creates it.
                UnfinishedForms.Clear();
            }

            await InitUnfinishedForms();
        }
        
        private async Task AddUnfinishedFroms(FormSubmission formSubmission)
        {
            try
            {
                if (UnfinishedForms == null)
                    UnfinishedForms = new ObservableCollection<UnfinishedFormsModel>();

                var formName = await _formSubmissionService.GetFormNameFromFormSubmission(formSubmission);

                // A null form name gives a null Title rather than an empty one.
                var unfinishedForms = new UnfinishedFormsModel
                {
                    FormSubmissionId = formSubmission.Id,
                    Title = formName?.Trim()
                };
                // The reference line is filled in and made visible only when the submission has a
                // non-empty reference.
                if (!string.IsNullOrEmpty(formSubmission.FormReference))
                {
                    unfinishedForms.FormReference = string.Format(AppResources.FormReferenceData, formSubmission.FormReference);
                    unfinishedForms.IsFormReferenceVisible = true;
                }

                var jobTitle = string.Empty;
                // Case-insensitive match on the entity type. A null EntityType throws here, and
                // the catch below skips just this submission. For job forms, the chain is EntityId
                // to job form ServerId, then JobId to job ServerId.
                if (formSubmission.EntityType.ToLower() == "JobForm".Trim().ToLower())
                {
                    unfinishedForms.FormType = AppResources.JobForm;
                    var jobForm = await _jobFormRepository.FirstOrDefaultAsync(dto => dto.ServerId == formSubmission.EntityId);
                    if (jobForm != null)
                    {
                        var job = await _jobRepository.FirstOrDefaultAsync(dto => dto.ServerId == jobForm.JobId);
                        if (job != null)
                        {
                            // If either lookup finds nothing, jobTitle stays empty and the job
                            // line stays hidden.
                            jobTitle = string.Format(AppResources.JobData, job.Name?.Trim(), job.JobNumber?.Trim());
                        }
                    }
                }
                else
                {
                    unfinishedForms.FormType = AppResources.UserForm;
                }

                // The form is matched by Token. If no form matches, the submission gets no row at
                // all, although the collection is still rebuilt below.
                var currentForm = await _formRepository.FirstOrDefaultAsync(x => x.Token == formSubmission.Token);
                if (currentForm != null)
                {
                    unfinishedForms.Detail = currentForm.Description?.Trim();
                    // The date is formatted with its default ToString, which follows the current
                    // culture.
                    unfinishedForms.LastUpdated = string.Format(AppResources.LastUpdatedDateData, formSubmission.LastUpdatedDate.ToString());
                    unfinishedForms.JobTitle = jobTitle?.Trim();

                    if (!string.IsNullOrEmpty(unfinishedForms.JobTitle))
                    {
                        unfinishedForms.IsJobVisible = true;
                    }

                    // The FormSubmissionId check stops the same submission from being listed
                    // twice, for example when two reloads overlap.
                    if (UnfinishedForms.Where(x => x.FormSubmissionId == unfinishedForms.FormSubmissionId)
                            .FirstOrDefault() == null)
                    {
                        UnfinishedForms.Add(unfinishedForms);
                    }
                }

                // Replacing the collection with a copy raises PropertyChanged for the whole list
                // after every submission, so loading n submissions rebuilds it n times.
                UnfinishedForms = new ObservableCollection<UnfinishedFormsModel>(UnfinishedForms);
            }
            catch (Exception ex)
            {
                // A failure affects only this submission. It is logged and reported, and the
                // calling loop carries on with the next one.
                DebugLog.WriteLine(ex.Message);
                Insights.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }
    }
}
