/*
 * Shows the forms of one job as a searchable list and opens the categories of a chosen form. Init
 * takes the job id, and LoadJobForms then fetches the forms, drops any without a Form and sorts
 * the rest by name. It stamps each form with the current user's last submission date before
 * copying them into the filtered list the view binds to. SearchText narrows that filtered list,
 * and setting SelectedForm checks the sync state before pushing a modal category page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BelraRo.Base;
using BelraRo.Core;
using BelraRo.Core.Enums;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;
using BelraRo.Enum;
using BelraRo.Interfaces;
using BelraRo.Resources;
using Xamarin.Forms;

namespace BelraRo.ViewModels
{
    public class JobFormsViewModel : BaseViewModel
    {
        /// <summary>
        /// Job whose forms are listed; it is set only in Init from its argument and is passed to
        /// GetJobForms.
        /// </summary>
        int JobId;
        string _pageTitle;

        /// <summary>
        /// Init copies this text into Title once, right after sending its message, so a later
        /// change here does not reach Title.
        /// </summary>
        public string PageTitle
        {
            get
            {
                return _pageTitle;
            }

            set
            {
                if (String.Equals(_pageTitle, value, StringComparison.Ordinal))
                    return;
                _pageTitle = value;
                OnPropertyChanged(nameof(PageTitle));
            }
        }

        string _EmptyViewErrorText;

        /// <summary>
        /// Message for an empty list: Init sets the sync prompt, and a search with no hits replaces
        /// it with the no-results text, which stays until Init runs again.
        /// </summary>
        public string EmptyViewErrorText
        {
            get
            {
                return _EmptyViewErrorText;
            }

            set
            {
                if (String.Equals(_EmptyViewErrorText, value, StringComparison.Ordinal))
                    return;
                _EmptyViewErrorText = value;
                OnPropertyChanged(nameof(EmptyViewErrorText));
            }
        }

        List<JobFormViewModel> _jobFormsData;
        /// <summary>
        /// Full sorted list for the job, and the source every search filters. Equals here compares
        /// list references, so assigning a new list with the same items still raises the change.
        /// </summary>
        public List<JobFormViewModel> JobFormsData
        {
            get
            {
                return _jobFormsData;
            }
            set
            {
                if (Equals(JobFormsData, value))
                    return;

                _jobFormsData = value;
                OnPropertyChanged(nameof(JobFormsData));
            }
        }

        List<JobFormViewModel> _jobFilteredFormsData;
        /// <summary>
        /// The list the view shows. It is either a filtered copy or, when SearchText is empty, the
        /// very same instance as JobFormsData.
        /// </summary>
        public List<JobFormViewModel> JobFilteredFormsData
        {
            get
            {
                return _jobFilteredFormsData;
            }
            set
            {
                if (Equals(JobFilteredFormsData, value))
                    return;

                _jobFilteredFormsData = value;
                OnPropertyChanged(nameof(JobFilteredFormsData));
            }
        }

        IJobFormService _jobFormService;
        ISettingService _settingService;
        IInsightsService _insightsService;
        /// <summary>
        /// Read by SetLastSubmittedDate for all submitted form records.
        /// </summary>
        private readonly ISubmittedFormsRepository _submittedFormsRepository;
        /// <summary>
        /// Holds the sync status record read when a form is selected; if there is no record,
        /// opening the form is not blocked.
        /// </summary>
        private readonly ISyncDataInfoRepository _syncDataInfoRepository;

        JobFormViewModel _selectedForm;

        /// <summary>
        /// Acts as a tap handler rather than stored state: a non-null value starts the open-form
        /// flow and is then cleared.
        /// </summary>
        public JobFormViewModel SelectedForm
        {
            get { return _selectedForm; }
            set
            {
                if (Equals(_selectedForm, value))
                    return;
                _selectedForm = value;

                OnPropertyChanged(nameof(SelectedForm));

                if (value != null)
                {
                    // The work runs on a worker thread so the repository read does not block the
                    // setter; every UI call inside goes back through BeginInvokeOnMainThread.
                    Task.Run(async () =>
                    {
                        try
                        {
                            // A sync running now blocks opening, and so does a stored sync record
                            // with SyncCompleted false; with no record at all, the form opens.
                            if (App.IsSyncInProgress)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    Dialogs.Alert(AppResources.UnableToOpenCategory, AppResources.Alert, AppResources.OK);
                                });
                            }
                            else
                            {
                                var syncDataInfo = await _syncDataInfoRepository.FirstOrDefaultAsync();
                                if (syncDataInfo != null && !syncDataInfo.SyncCompleted)
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        Dialogs.Alert(AppResources.SyncIncompleteMessage, AppResources.Alert, AppResources.OK);
                                    });
                                }
                                else
                                {
                                    Device.BeginInvokeOnMainThread(async () =>
                                    {
                                        // IsBusy prevents a second modal push while one is in
                                        // progress, such as from a quick double tap, since each
                                        // tap starts its own task.
                                        if (IsBusy)
                                            return;

                                        IsBusy = true;

                                        // Registers for the message a NewFormViewModel sends, so
                                        // that its JobName receives this page's Title.
                                        MessagingCenter.Subscribe<NewFormViewModel>(this, "Set JobCategory Name", (obj) =>
                                        {
                                            obj.JobName = Title;
                                        });

                                        // Uses the captured value rather than _selectedForm,
                                        // because the setter clears the field right after starting
                                        // the task.
                                        var initialPage = new BaseNavigationPage(Navigation.ResolvePageFor<CategoryViewModel>(value));

                                        await Navigation.CurrentPage.Navigation.PushModalAsync(initialPage);

                                        // Once the modal is shown, the navigation service is
                                        // pointed at the modal's own stack so later pushes land
                                        // inside it.
                                        if (Navigation != null)
                                            Navigation.SetNavigation(initialPage.Navigation);

                                        IsBusy = false;
                                    });
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            DebugLog.WriteLine(ex.Message);
                            _insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
                        }
                    });
                    // Clearing the field and raising the change again resets the bound selection.
                    // It also lets the same form be chosen again, since the Equals check at the
                    // top would otherwise skip it.
                    _selectedForm = null;
                    OnPropertyChanged(nameof(SelectedForm));
                }
            }
        }

        string _searchText;
        public string SearchText
        {
            get => _searchText;

            set
            {
                if (String.Equals(_searchText, value, StringComparison.Ordinal))
                    return;
                _searchText = value;
                OnPropertyChanged(nameof(SearchText));
                OnSearchTextChanged();
            }
        }

        public JobFormsViewModel(IApp app, IDialogsService dialogsService, INavigationService navigationService, IJobFormService jobFormService, ISettingService settingService, IInsightsService insightsService,
                                 ISubmittedFormsRepository submittedFormsRepository, ISyncDataInfoRepository syncDataInfoRepository) : base(app, dialogsService, navigationService, insightsService)
        {
            _jobFormService = jobFormService;
            _settingService = settingService;
            _insightsService = insightsService;
            _submittedFormsRepository = submittedFormsRepository;
            _syncDataInfoRepository = syncDataInfoRepository;
        }

        /// <summary>
        /// Matching is a case-insensitive substring test on Form.Name through ToLower; for example,
        /// "pump" matches "Water Pump Check". Any exception, such as a null Form.Name or a
        /// JobFormsData still null before Init, is logged and reported, and the lists stay as they
        /// were.
        /// </summary>
        private void OnSearchTextChanged()
        {
            try
            {
                if (!string.IsNullOrEmpty(SearchText))
                {
                    JobFilteredFormsData =
                        new List<JobFormViewModel>(JobFormsData.Where((i) => i.Form.Name.ToLower().Contains(SearchText.ToLower())));
                    // The same test runs again to decide on the no-results message, which is set
                    // only when the filtered list came out empty.
                    if (!JobFormsData.Any((i) => i.Form.Name.ToLower().Contains(SearchText.ToLower())))
                    {
                        EmptyViewErrorText = "No job forms available for searched term!";
                    }
                }
                else
                {
                    // Empty or null text shows the full list by sharing its instance instead of
                    // copying it.
                    JobFilteredFormsData = JobFormsData;
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                _insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }

        /// <summary>
        /// args must be a boxed int job id; anything else makes the cast throw, which is logged and
        /// reported, leaving the page with no job loaded.
        /// </summary>
        public override void Init(object args)
        {
            base.Init(args);
            try
            {
                JobId = (int)args;
                // MessagingCenter runs subscribers synchronously inside Send, so a PageTitle set
                // by a subscriber is ready for the next line.
                MessagingCenter.Send(this, "Set Job Name");

                Title = PageTitle;
                // LoadJobForms is async void and is not awaited; it sets the last submitted dates
                // once the forms are loaded, before the list is shown.
                LoadJobForms();
                // This runs as soon as LoadJobForms reaches its first await, so the sync prompt is
                // in place while loading.
                EmptyViewErrorText = "No job forms available. Please sync the data again!";
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                _insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }

        /// <summary>
        /// Starts both lists as empty instances so bindings never see null, and replaces them only
        /// when the service returns at least one form. A null or empty result leaves the empty
        /// lists and the sync prompt.
        /// </summary>
        async void LoadJobForms()
        {
            try
            {
                if (JobFormsData == null)
                    JobFormsData = new List<JobFormViewModel>();

                if (JobFilteredFormsData == null)
                    JobFilteredFormsData = new List<JobFormViewModel>();

                var allJobForms = await _jobFormService.GetJobForms(JobId);

                if (allJobForms != null && allJobForms.Count > 0)
                {
                    // Entries whose Form is null are dropped before sorting, since the sort key
                    // and the search both read Form.Name.
                    var sortedForms = allJobForms.Where((x) => x.Form != null).OrderBy((a) => a.Form.Name);
                    JobFormsData = sortedForms.ToList();
                    // Dates are stamped onto the items before the filtered copy is made; the copy
                    // holds the same item objects, so both lists show the dates.
                    await SetLastSubmittedDate();
                    JobFilteredFormsData = new List<JobFormViewModel>(JobFormsData);
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                _insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }

        /// <summary>
        /// Either early return leaves every LastSubmittedDate untouched. Otherwise each form takes
        /// the date of the first matching record, in the order AllAsync returns them, and forms
        /// with no match keep their current value.
        /// </summary>
        async Task SetLastSubmittedDate()
        {
            try
            {
                var allForms = await _submittedFormsRepository.AllAsync();

                if (allForms == null || allForms.Count == 0)
                {
                    return;
                }

                if (JobFormsData == null || JobFormsData.Count == 0)
                {
                    return;
                }

                foreach (var form in JobFormsData)
                {
                    // A submission counts only if its FormId equals the form's ServerId, it is a
                    // JobForm type, and it was made by the current user; only the first such
                    // record is used.
                    var foundForm = allForms.FirstOrDefault((a) =>
                    {
                        if (a.FormId == form.JobForm.ServerId)
                        {
                            if (a.FormTypes.Equals(FormTypes.JobForm.ToString()))
                            {
                                // The username preference is read again for each record that
                                // passes the first two checks.
                                var currentUserName = _settingService.GetPreferences(AppPreferences.Username);
                                return a.UserName == currentUserName;
                            }
                        }
                        return false;
                    });

                    if (foundForm != null)
                    {
                        form.LastSubmittedDate = foundForm.LastSubmittedDate;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                _insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }
    }
}
