/*
 * Lists form submissions for resending or deleting and keeps other screens informed. LoadForms
 * builds one row per submission, from the pending or the history list depending on _isHistory,
 * newest first; every row shares one resend command. SyncForms sends the chosen rows one at a
 * time, then alerts, reloads and posts UpdateTilesWithCount so tile counts elsewhere refresh.
 * ShowOption deletes a single submission after confirmation. The UpdateUnsyncedDataIfNeeded
 * subscription is made in the constructor and dropped in OnClosing, so it lasts for the page's
 * lifetime rather than each appearance.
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
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Interfaces;
using BelraRo.Models;
using BelraRo.Resources;
using Xamarin.Forms;

namespace BelraRo.ViewModels
{
    /// <summary>
    /// Submitted forms not yet accepted by the server, which can be sent again one by one or all
    /// together; the history toggle lists the forms already sent instead.
    /// </summary>
    public class UnsyncedFormsViewModel : BaseViewModel
    {
        private readonly IFormSubmissionService _formSubmissionService;
        private readonly IFormRepository _formRepository;
        private ObservableCollection<UnsyncedFormsModel> _unsyncedForms;
        private string _emptyViewErrorText;
        private bool _isHistory;
        private readonly ICommand _syncCommand;

        public ObservableCollection<UnsyncedFormsModel> UnsyncedForms
        {
            get => _unsyncedForms;
            set
            {
                if (Equals(_unsyncedForms, value))
                    return;
                _unsyncedForms = value;
                OnPropertyChanged(nameof(UnsyncedForms));
            }
        }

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

        public ICommand SyncAllCommand { get; }
        public ICommand TogglePublishCommand { get; }
        public ICommand ShowOptionCommand { get; }

        public UnsyncedFormsViewModel(IApp app, IDialogsService dialogsService, INavigationService navigationService, IInsightsService insightsService,
            IFormSubmissionService formSubmissionService, IFormRepository formRepository) : base(app, dialogsService, navigationService, insightsService)
        {
            Title = AppResources.UnsyncedForms;
            _formSubmissionService = formSubmissionService;
            _formRepository = formRepository;
            // One command instance is handed to every row. It wraps the tapped row in a one-item
            // array.
            _syncCommand = new Command<UnsyncedFormsModel>(async row => await SyncForms(new[] { row }));
            // Resend all covers only the rows whose IsSyncVisible is true.
            SyncAllCommand = new Command(async () => await SyncForms(UnsyncedForms?.Where(x => x.IsSyncVisible).ToList()));
            TogglePublishCommand = new Command(async () =>
            {
                // Switches between the pending and history lists and rebuilds the rows.
                _isHistory = !_isHistory;
                await LoadForms();
            });
            ShowOptionCommand = new Command<UnsyncedFormsModel>(async row => await ShowOption(row));
            // Any sender can ask for a reload through this message.
            MessagingCenter.Subscribe<object>(this, "UpdateUnsyncedDataIfNeeded", async obj => await LoadForms());
        }

        public override async void Init(object args)
        {
            base.Init(args);
            await LoadForms();
        }

        public override void OnClosing()
        {
            base.OnClosing();
            MessagingCenter.Unsubscribe<object>(this, "UpdateUnsyncedDataIfNeeded");
        }

        private async Task LoadForms()
        {
            try
            {
                // History and pending forms come from two separate service calls, and both are
                // sorted newest first below.
                var forms = _isHistory ? await _formSubmissionService.GetActiveToggeledUnSyncedForms() : await _formSubmissionService.GetActiveUnSyncedForms();
                var rows = new List<UnsyncedFormsModel>();
                foreach (var form in forms.OrderByDescending(x => x.LastUpdatedDate))
                {
                    // Each row costs a lookup of the form by Token, for the description, plus a
                    // name lookup. A missing form leaves Detail null.
                    var currentForm = await _formRepository.FirstOrDefaultAsync(x => x.Token == form.Token);
                    // SyncText is empty in history. Otherwise it reads Syncing while the status is
                    // SubmissionInProgress and Resync in every other case.
                    rows.Add(new UnsyncedFormsModel
                    {
                        FormSubmissionId = form.Id,
                        Title = (await _formSubmissionService.GetFormNameFromFormSubmission(form))?.Trim(),
                        Detail = currentForm?.Description?.Trim(),
                        LastUpdated = string.Format(AppResources.LastUpdatedDateData, form.LastUpdatedDate.ToString()),
                        FormType = form.EntityType == "JobForm" ? AppResources.JobForm : AppResources.UserForm,
                        FormReference = string.Format(AppResources.FormReferenceData, form.FormReference),
                        IsFormReferenceVisible = !string.IsNullOrEmpty(form.FormReference),
                        SyncText = _isHistory ? string.Empty
                            : form.Status == FormSubmissionStatus.SubmissionInProgress.ToString() ? AppResources.Syncing : AppResources.Resync,
                        SyncCommand = _syncCommand
                    });
                }
                // The old list stays on screen until every row is built. On failure it remains,
                // and EmptyViewErrorText is not updated.
                UnsyncedForms = new ObservableCollection<UnsyncedFormsModel>(rows);
                EmptyViewErrorText = AppResources.NoFormsEmptyViewText;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                Insights.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }

        /// <summary>
        /// Sends the given submissions again, one after another. A rejected login ends the session
        /// as a failed submission does elsewhere.
        /// </summary>
        private async Task SyncForms(IList<UnsyncedFormsModel> rows)
        {
            // A null or empty selection, running background work or no network ends the call
            // before any flag is set.
            if (rows == null || rows.Count == 0 || HasAnyActiveBackgroundProcess() || !IsNetworkConnectionAvailable())
                return;

            var allSent = true;
            App.IsSubmissionInProgress = true;
            try
            {
                foreach (var row in rows)
                {
                    // The &= still awaits every resend, so one failure does not skip later rows:
                    // results true, false, true leave allSent false.
                    allSent &= await _formSubmissionService.ResyncSubmittedFormToServer(row.FormSubmissionId, string.Empty);
                }
            }
            catch (UnauthorizedException)
            {
                // A rejected login drops the database connection, resets the stored preferences
                // and returns to the login page. It skips the alert and reload below.
                App.IsSubmissionInProgress = false;
                App.Container.Resolve<IAppDatabase>().RemoveSQLiteConnection();
                AuthHelper.SaveAndResetPrefeences();
                Device.BeginInvokeOnMainThread(() =>
                {
                    Navigation.SetMainViewModel<LoginViewModel>();
                    Dialogs.Alert(AppResources.UnauthorizedErrorMessage, AppResources.Unauthorized, AppResources.OK);
                });
                return;
            }
            catch (Exception ex)
            {
                // Any other error stops at that row, so later rows are not sent and the batch
                // counts as failed.
                allSent = false;
                DebugLog.WriteLine(ex.Message);
                Insights.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
            finally
            {
                // Runs on every path, including the early return after an unauthorized error.
                App.IsSubmissionInProgress = false;
            }

            // One alert sums up the whole batch, then the list and the dashboard tile counts
            // refresh.
            Dialogs.Alert(allSent ? AppResources.FormSubmissionSuccessMessage : AppResources.FormSubmissionFailedMessage, AppResources.Alert, AppResources.OK);
            await LoadForms();
            MessagingCenter.Send<object>(this, "UpdateTilesWithCount");
        }

        private async Task ShowOption(UnsyncedFormsModel row)
        {
            if (row == null)
                return;

            // The menu offers only Delete. Cancelling, or declining the confirmation, returns
            // without any change.
            var result = await Dialogs.ActionMenu(AppResources.SelectOptionTagLine, AppResources.Cancel, null, new[] { AppResources.DeleteForm });
            if (result != AppResources.DeleteForm
                || !await Dialogs.QuestionAsync(AppResources.DeleteFormConfirmationMessage, AppResources.DeleteConfirmPopupTitle, AppResources.Yes, AppResources.No))
                return;

            await _formSubmissionService.DeleteFormSubmission(row.FormSubmissionId);
            // The row is removed locally instead of reloading the list.
            UnsyncedForms.Remove(row);
            MessagingCenter.Send<object>(this, "UpdateTilesWithCount");
        }
    }
}
