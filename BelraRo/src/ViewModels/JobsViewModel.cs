/*
 * Loads the active jobs that have job forms, tidies their text and labels each with its form
 * count, then shows them as lettered groups for a list page. Init stores a default sort preference
 * when none is saved, awaits InitJobs to fill Jobs, and then GetSortedJobs builds JobsGroup from
 * that list according to the stored preference. OnAppearing rebuilds the groups each time the page
 * shows. Typing into searchText regroups through OnTextChanged, which filters Jobs by name or job
 * number and ignores the sort preference. Tapping a job opens its forms page, keyed by the job's
 * server id.
 */
using BelraRo.Base;
using BelraRo.Core;
using BelraRo.Core.Enums;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Models;
using BelraRo.Enums;
using BelraRo.Helpers;
using BelraRo.Interfaces;
using BelraRo.Resources;
using BelraRo.Views;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.Forms;
using ListViewItemSwipeDirection = Syncfusion.ListView.XForms.ListViewItemSwipeDirection;
using BelraRo.Core.Utilities;
using Acr.UserDialogs;

namespace BelraRo.ViewModels
{
    public class JobsViewModel : BaseViewModel
    {
        #region Private Members

        /// <summary>
        /// Stays false until JobsGroup is first assigned, so that first assignment leaves
        /// EmptyStateViewIsVisible untouched and only later assignments drive it.
        /// </summary>
        private bool _firstTimeLoadedEmptyStateView = false;
        private bool _emptyStateViewIsVisible;
        /// <summary>
        /// Starts true, and GetSortedJobs resets it to whether any group exists, so the icon hides
        /// when there are no jobs to show.
        /// </summary>
        private bool _submitIconIsVisible = true;
        private string _emptyViewErrorText;
        private List<Job> _jobs;
        private readonly IJobService _jobService;
        private readonly INavigationService _navigationService;
        private readonly ISettingService _settingService;
        private readonly IJobFormService _jobFormService;
        private readonly IInsightsService _insightsService;
        private string _sortOption;
        private List<Grouping<String, Job>> _jobsGroup;
        private string _searchText;

        #endregion Private Members
        #region Public properties
        public bool EmptyStateViewIsVisible { get => _emptyStateViewIsVisible; set { if (_emptyStateViewIsVisible == value) return; _emptyStateViewIsVisible = value; OnPropertyChanged(nameof(EmptyStateViewIsVisible)); } }
        public bool SubmitIconIsVisible { get => _submitIconIsVisible; set { if (_submitIconIsVisible == value) return; _submitIconIsVisible = value; OnPropertyChanged(nameof(SubmitIconIsVisible)); } }
        public string EmptyViewErrorText { get => _emptyViewErrorText; set { if (string.Equals(_emptyViewErrorText, value, StringComparison.Ordinal)) { return; } _emptyViewErrorText = value; OnPropertyChanged(nameof(EmptyViewErrorText)); } }
        public JobsViewModel(
            IApp app,
            IDialogsService dialogsService,
            INavigationService navigationService,
            IInsightsService insightsService,
            IJobService jobService,
            IJobFormService jobFormService,
            ISettingService settingService) : base(app, dialogsService, navigationService, insightsService)
        {
            Title = AppResources.Jobs;
            _navigationService = navigationService;
            _insightsService = insightsService;
            _settingService = settingService;
            _jobService = jobService;
            _jobFormService = jobFormService;


        }
        public List<Job> Jobs
        {
            get { return _jobs; }
            set
            {
                if (Equals(_jobs, value))
                    return;
                _jobs = value;
                OnPropertyChanged(nameof(Jobs));
            }
        }
        public List<Grouping<string, Job>> JobsGroup
        {
            get
            {
                return _jobsGroup;
            }
            set
            {
                if (Equals(_jobsGroup, value))
                    return;

                _jobsGroup = value;
                // The first grouped list, on initial load, never shows the empty-state view even
                // when it has no groups. From the second assignment on, an empty list, such as a
                // search with no matches, shows it.
                if (!_firstTimeLoadedEmptyStateView)
                {
                    _firstTimeLoadedEmptyStateView = true;
                }
                else
                {
                    EmptyStateViewIsVisible = value.Count == 0;
                }

                OnPropertyChanged(nameof(JobsGroup));
            }
        }
        public string searchText
        {
            get
            {
                return _searchText;
            }
            set
            {
                if (string.Equals(_searchText, value, StringComparison.Ordinal))
                {
                    return;
                }
                else
                {
                    _searchText = value;
                    OnPropertyChanged(nameof(searchText));
                    // Each distinct change of the search text rebuilds JobsGroup at once. Setting
                    // the same text again does nothing.
                    OnTextChanged();
                }
            }
        }

        /// <summary>
        /// Each read creates a new command. Running it opens the sorting page without waiting for
        /// the navigation to finish.
        /// </summary>
        public ICommand SortOptionsCommand
        {
            get
            {
                return new Command(() =>
                {
                    _navigationService.NavigateToAsync<JobSortingViewModel>();
                });
            }
        }

        public ICommand JobsTappedCommand
        {
            get
            {
                return new Command<ItemTappedEventArgs>(async (e) =>
                {
                    Job SelectedJob = (Job)e.Item;
                    // The subscription is made before navigating, so when a JobFormsViewModel
                    // sends "Set Job Name", its PageTitle is set to the name of the job captured
                    // here.
                    MessagingCenter.Subscribe<JobFormsViewModel>(this, "Set Job Name", (obj) =>
                    {
                        obj.PageTitle = SelectedJob.Name;
                    });

                    // The forms page receives the job's ServerId as its argument, not the Job
                    // object.
                    await _navigationService.NavigateToAsync<JobFormsViewModel>(SelectedJob.ServerId);

                });
            }
        }


        public override async void Init(object args)
        {
            base.Init(args);
            try
            {
                EmptyViewErrorText = AppResources.JobsEmptyViewText;
                // A default is saved only when nothing is stored. _sortOption is not updated here
                // because GetSortedJobs reads the preference again itself.
                _sortOption = _settingService.GetPreferences(AppPreferences.SortOption);
                if (string.IsNullOrEmpty(_sortOption))
                {
                    _settingService.SavePreferences(AppPreferences.SortOption.ToString(), SortBy.JobNumberLatestFirst.ToString());
                }
                await InitJobs();
                GetSortedJobs();
            }
            catch (Exception e)
            {
                DebugLog.WriteLine(e.Message);
                _insightsService.ReportException(e, DebugLog.ReturnData(e.Message));
            }

        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            // Re-reads the sort preference and regroups the current Jobs each time the page shows,
            // so a preference changed while the page was hidden applies on return without
            // reloading from the service.
            GetSortedJobs();
        }

        /// <summary>
        /// Returns the number of forms the service gives for the job, or 0 if that call throws, so
        /// one failing job does not stop the loop in InitJobs.
        /// </summary>
        private async Task<int> SetJobFormsCounts(int JobId)
        {
            try
            {
                var jobForms = await _jobFormService.GetJobForms(JobId);
                return jobForms.Count;
            }
            catch (Exception e)
            {
                DebugLog.WriteLine(e.Message);
            }
            return 0;
        }

        private void OnTextChanged()
        {
            try
            {
                List<Job> jobs = new List<Job>();
                // Blank or whitespace-only text shows every job. Otherwise a job stays when its
                // name or job number contains the text, ignoring case.
                if (string.IsNullOrWhiteSpace(searchText))
                {
                    jobs = Jobs;
                }
                else
                {

                    jobs = Jobs
                   .Where(i => i.Name.ToLower().Contains(searchText.ToLower()) || i.JobNumber.ToLower().Contains(searchText.ToLower()))
                   .ToList();
                }

                // Groups are keyed by the name's first character as typed, without upper-casing.
                // With a search of "ab", the names "Abbey" and "abbot" land in separate groups "A"
                // and "a". The sort preference is not applied here.
                var JobsGrp = jobs.OrderBy(Job => Job.Name).GroupBy(Job => !string.IsNullOrEmpty(Job.Name) ? Job.Name[0].ToString() : "")
                        .Select(JobsGroup => new Grouping<String, Job>(JobsGroup.Key, JobsGroup));
                JobsGroup = new List<Grouping<string, Job>>(JobsGrp);

            }
            catch (Exception e)
            {
                DebugLog.WriteLine(e.Message);
                _insightsService.ReportException(e, DebugLog.ReturnData(e.Message));
            }
        }

        private async Task InitJobs()
        {
            try
            {
                if (Jobs is null)
                {
                    Jobs = new List<Job>();
                }
                // Replaces the empty list set above with the service result. If the call throws,
                // the catch below leaves Jobs as it was, which on first load is the empty list.
                Jobs = (await _jobService.GetAllActiveJobWhichHasJobForms()).ToList();
                foreach (Job job in Jobs)
                {
                    // Because of this trimming, grouping keys and search matches ignore leading
                    // spaces, so " Crane" groups under "C".
                    job.Name = job.Name?.Trim();
                    job.JobNumber = job.JobNumber?.Trim();
                    // The count is fetched twice, once for the number and once for the suffix. A
                    // count of 3 gives "3 Forms", 1 gives "1 Form", and 0, including a failed
                    // fetch, gives "0 Form".
                    job.JobFormCount = await SetJobFormsCounts(job.ServerId) + (await SetJobFormsCounts(job.ServerId) > 1 ? " Forms" : " Form");

                }
            }
            catch (Exception e)
            {
                DebugLog.WriteLine(e.Message);
                _insightsService.ReportException(e, DebugLog.ReturnData(e.Message));
            }
        }

        /// <summary>
        /// With JobNumberLatestFirst or ByName stored, groups by the upper-cased first letter of the name.
        /// Any other value, or none, groups by the first character of the job number, with keys in
        /// ascending order. Jobs with an empty key fall into a group keyed "".
        /// </summary>
        private void GetSortedJobs()
        {
            try
            {
                _sortOption = _settingService.GetPreferences(AppPreferences.SortOption);
                if (!string.IsNullOrEmpty(_sortOption))
                {
                    if (_sortOption.Equals(SortBy.JobNumberLatestFirst.ToString()) || _sortOption.Equals(SortBy.ByName.ToString()))
                    {
                        // Names are upper-cased both for ordering and for the key, so "alpha" and
                        // "Apex" share group "A", with "alpha" first because "ALPHA" sorts before
                        // "APEX".
                        var JobsGrp = Jobs.OrderBy(Job => Job.Name.ToUpper()).GroupBy(Job => !string.IsNullOrEmpty(Job.Name) ? Job.Name[0].ToString().ToUpper() : "")
                            .Select(JobsGroup => new Grouping<String, Job>(JobsGroup.Key, JobsGroup));
                        JobsGroup = new List<Grouping<string, Job>>(JobsGrp);
                        // Hides the icon when no group was built, that is, when Jobs is empty.
                        SubmitIconIsVisible = JobsGroup.Count > 0;
                        return;
                    }

                }
                // Jobs keep name order inside each group. The groups are keyed by the job number's
                // first character and then sorted by key on the lines below, so job numbers
                // "2041", "1187" and an empty one give groups "", "1", "2" in that order.
                var JobsJobNumberGrp = Jobs.OrderBy(Job => Job.Name).GroupBy(Job => !string.IsNullOrEmpty(Job.JobNumber) ? Job.JobNumber[0].ToString() : "")
                           .Select(JobsGroup => new Grouping<String, Job>(JobsGroup.Key, JobsGroup));
                JobsGroup = new List<Grouping<string, Job>>(JobsJobNumberGrp);
                JobsGroup = JobsGroup.OrderBy(x => x.Key).ToList();
                SubmitIconIsVisible = JobsGroup.Count > 0;
            }
            catch (Exception e)
            {
                DebugLog.WriteLine(e.Message);
                _insightsService.ReportException(e, DebugLog.ReturnData(e.Message));
            }
        }


        #endregion
    }
}
