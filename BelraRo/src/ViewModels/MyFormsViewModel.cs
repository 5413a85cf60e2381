/*
 * Lists the current user's forms with a name search and opens the chosen one. Init loads the
 * user's forms, drops those without a Form, and sorts them by name. It stamps each with the last
 * date this user submitted it, then fills both the full and the filtered list. SearchText filters
 * from FormsData. Picking a row through SelectedForm hands it to OpenForm, which checks sync state
 * and IsBusy before pushing the form as a modal page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    /// <summary>
    /// The current user's forms. Choosing one opens a new submission of it in a modal category
    /// page, unless a sync is running or the last sync did not complete.
    /// </summary>
    public class MyFormsViewModel : BaseViewModel
    {
        private readonly IUserFormService _userFormService;
        private readonly ISettingService _settingService;
        private readonly ISubmittedFormsRepository _submittedFormsRepository;
        private readonly ISyncDataInfoRepository _syncDataInfoRepository;
        private string _emptyViewErrorText;
        private string _searchText;
        private List<UserFormViewModel> _formsData;
        private List<UserFormViewModel> _filteredFormsData;
        private UserFormViewModel _selectedForm;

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

        public List<UserFormViewModel> FormsData
        {
            get => _formsData;
            set
            {
                if (Equals(_formsData, value))
                    return;
                _formsData = value;
                OnPropertyChanged(nameof(FormsData));
            }
        }

        public List<UserFormViewModel> FilteredFormsData
        {
            get => _filteredFormsData;
            set
            {
                if (Equals(_filteredFormsData, value))
                    return;
                _filteredFormsData = value;
                OnPropertyChanged(nameof(FilteredFormsData));
            }
        }

        public string SearchText
        {
            get => _searchText;
            set
            {
                if (string.Equals(_searchText, value, StringComparison.Ordinal))
                    return;
                _searchText = value;
                OnPropertyChanged(nameof(SearchText));
                // The filter is a case-insensitive substring match on the form name, so "insp"
                // matches "Site Inspection". An empty search shows FormsData itself, and a null
                // FormsData leaves the filtered list null.
                FilteredFormsData = string.IsNullOrEmpty(value) ? FormsData
                    : FormsData?.Where(x => x.Form.Name.ToLower().Contains(value.ToLower())).ToList();
            }
        }

        public UserFormViewModel SelectedForm
        {
            get => _selectedForm;
            set
            {
                if (Equals(_selectedForm, value))
                    return;
                _selectedForm = value;
                OnPropertyChanged(nameof(SelectedForm));
                if (value != null)
                {
                    // OpenForm is async void and not awaited, so the selection below is reset
                    // before its checks finish.
                    OpenForm(value);
                    // Cleared at once so the same form can be chosen again.
                    _selectedForm = null;
                    OnPropertyChanged(nameof(SelectedForm));
                }
            }
        }

        public MyFormsViewModel(IApp app, IDialogsService dialogsService, INavigationService navigationService, IInsightsService insightsService,
            IUserFormService userFormService, ISettingService settingService, ISubmittedFormsRepository submittedFormsRepository,
            ISyncDataInfoRepository syncDataInfoRepository) : base(app, dialogsService, navigationService, insightsService)
        {
            Title = AppResources.MyForms;
            _userFormService = userFormService;
            _settingService = settingService;
            _submittedFormsRepository = submittedFormsRepository;
            _syncDataInfoRepository = syncDataInfoRepository;
        }

        public override async void Init(object args)
        {
            base.Init(args);
            try
            {
                // Forms whose Form is null are dropped here, so neither the name sort nor the
                // search ever meets a null Form.
                var forms = (await _userFormService.GetUserForms()).Where(x => x.Form != null).OrderBy(x => x.Form.Name).ToList();
                var userName = _settingService.GetPreferences(AppPreferences.Username);
                var formType = FormTypes.UserForm.ToString();
                // Only submissions of user-form type made under the stored user name count toward
                // LastSubmittedDate.
                var submitted = await _submittedFormsRepository.FindAllAsync(x => x.FormTypes == formType && x.UserName == userName);
                foreach (var form in forms)
                {
                    // Matches on the form's ServerId and takes the first hit. A form never
                    // submitted keeps a null date.
                    form.LastSubmittedDate = submitted.FirstOrDefault(x => x.FormId == form.UserForm.ServerId)?.LastSubmittedDate;
                }
                FormsData = forms;
                // A copy, so the filtered list starts full without being the same object as
                // FormsData.
                FilteredFormsData = new List<UserFormViewModel>(forms);
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                Insights.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
            // Set after the try, so the message is ready even when loading failed and the list
            // stays empty.
            EmptyViewErrorText = "No forms available. Please sync the data again!";
        }

        private async void OpenForm(UserFormViewModel form)
        {
            try
            {
                // The checks run in order: a running sync, then an incomplete last sync, then
                // IsBusy. A missing sync record does not block opening.
                if (App.IsSyncInProgress)
                {
                    Dialogs.Alert(AppResources.UnableToOpenCategory, AppResources.Alert, AppResources.OK);
                    return;
                }
                var syncDataInfo = await _syncDataInfoRepository.FirstOrDefaultAsync();
                if (syncDataInfo != null && !syncDataInfo.SyncCompleted)
                {
                    Dialogs.Alert(AppResources.SyncIncompleteMessage, AppResources.Alert, AppResources.OK);
                    return;
                }
                // IsBusy stops a second tap from pushing the form twice while the first push is
                // pending.
                if (IsBusy)
                    return;
                IsBusy = true;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // The page resolved for CategoryViewModel receives the chosen form and is
                    // wrapped in its own navigation page.
                    var modalPage = new BaseNavigationPage(Navigation.ResolvePageFor<CategoryViewModel>(form));
                    await Navigation.CurrentPage.Navigation.PushModalAsync(modalPage);
                    // Later navigation happens inside the opened form.
                    Navigation.SetNavigation(modalPage.Navigation);
                    // IsBusy is released only after the push completes, inside the main-thread
                    // callback.
                    IsBusy = false;
                });
            }
            catch (Exception ex)
            {
                // Errors raised before the main-thread callback is queued release IsBusy here, so
                // later taps are not blocked.
                IsBusy = false;
                DebugLog.WriteLine(ex.Message);
                Insights.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }
    }
}
