/*
 * Runs the app's full download of server data into local storage, plus a separate inventory-only
 * refresh, and reports percentage text through the sync helper as it goes. Sync checks
 * authorization, marks a sync as active and fetches a list of per-table maximum row versions. It
 * then walks a fixed sequence of table steps. Each step is guarded by an Internet check, and some
 * also by the app sync helper's verdict on that list. Each step has its own try/catch, so a
 * failing step is logged and the next one still runs. After a step, UpdateSyncDataInfo records the
 * table, URL and percent for the current client; the final online call marks completion and bumps
 * the stored sync count. Inventory tables go through SyncInvMobileTablesData, reached from Sync
 * when inventory settings allow it or from SyncInventoryData on its own, and a last pass deletes
 * unfinished form submissions whose user form, job form or job no longer exists locally.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BelraRo.Core.Models;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Services;
using BelraRo.Core.Interfaces.Helpers;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Enums;
using BelraRo.Core.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Newtonsoft.Json;
using System.Linq;
using System.Net.Http;
using System.Net;

namespace BelraRo.Core.Services
{
    /// <summary>
    /// ServiceBase receives the repository manager; every other collaborator is injected and kept
    /// in a read-only field for the lifetime of the service.
    /// </summary>
    public sealed class SyncDataService : ServiceBase, ISyncDataService
    {
        /// <summary>
        /// Per-table services for jobs, forms, lists, vendors and users. Sync calls them in a fixed
        /// order, and several expose both a row-version method and a full-download method, chosen
        /// by the differential-sync check.
        /// </summary>
        private readonly IAccountService _accountService;
        private readonly IJobService _jobService;
        private readonly IFormService _formService;
        private readonly IJobFormService _jobFormService;
        private readonly IFormCategoryService _formCategoryService;
        private readonly IUserFormService _userFormService;
        private readonly IFormCategoryQuestionService _formCategoryQuestionService;
        private readonly IFormAnswerTypeService _formAnswerTypeService;
        private readonly IListTableService _listTableService;
        private readonly IListTableItemService _listTableItemService;
        private readonly IQuestionListTableService _questionListTableService;
        private readonly ITableListService _tableListService;
        private readonly ITableEntryService _tableEntryService;
        private readonly IQuestionTableListService _questionTableListService;
        private readonly IVendorService _vendorService;
        private readonly IJobVendorService _jobVendorService;
        private readonly IJobFormCategoryService _jobFormCategoryService;
        private readonly IUserFormCategoryService _userFormCategoryService;
        private readonly IFormSubmissionService _formSubmissionService;
        private readonly ISystemUserService _systemUserService;
        private readonly ISystemUserFormService _systemUserFormService;
        private readonly ISystemFeatureService _systemFeatureService;
        private readonly IQuestionAutoIncrementService _questionAutoIncrementService;
        private readonly IFormCategoryQuestionsQueryService _formCategoryQuestionsQueryService;
        private readonly IPersonnelService _personnelService;
        private readonly ISettingService _settingService;

        private readonly IBaseApi _baseApi;
        /// <summary>
        /// Used only to fetch the per-table maximum row versions that gate several steps; both Sync
        /// and SyncInventoryData call it with the same stored-procedure text.
        /// </summary>
        private readonly ISyncApi _syncApi;
        /// <summary>
        /// Receives every progress string through UpdateProgress, so all percentage messages in
        /// this class reach the display through this one helper.
        /// </summary>
        private readonly ISyncHelper _syncHelper;
        /// <summary>
        /// Decides, from the row-version list and a table name, whether that table should be
        /// downloaded. Steps it rejects are skipped without logging, progress text or a sync-info
        /// record.
        /// </summary>
        private readonly IAppSyncHelper _appSyncHelper;
        /// <summary>
        /// Syncs form references from a select statement that is passed through unchanged.
        /// </summary>
        private readonly IFormReferenceService _formReferenceService;
        //  InvMobile
        private readonly IInvMobileService _invMobileService;
        //  v4.22
        private readonly IRouteGroupService _routeGroupService;
        /// <summary>
        /// Route-group services, used only when VersionHelper.VersionCompare_5_0_14 returns zero or
        /// more.
        /// </summary>
        private readonly IUserRouteGroupService _userRouteGroupService;
        /// <summary>
        /// Inventory table services, one per InvMobile table. SyncInvMobileTablesData calls each of
        /// them only when differential sync is supported.
        /// </summary>
        private readonly IInvMobileHeaderService _invMobileHeaderService;
        private readonly IInvMobileHeaderDetailsService _invMobileHeaderDetailsService;
        private readonly IInvMobileHeaderDetailsStatusService _invMobileHeaderDetailsStatusService;
        private readonly IInvMobileHeaderHistoryService _invMobileHeaderHistoryService;
        private readonly IInvMobileHeaderTypeService _invMobileHeaderTypeService;
        private readonly IInvMobileHeaderTypeStatusService _invMobileHeaderTypeStatusService;
        private readonly IInvMobileImagesService _invMobileImagesService;
        private readonly IInvMobileInventoryService _invMobileInventoryService;
        private readonly IInvMobileItemService _invMobileItemService;
        private readonly IInvMobileItemBarcodesService _invMobileItemBarcodesService;
        private readonly IInvMobileItemTypeService _invMobileItemTypeService;
        private readonly IInvMobileItemUomService _invMobileItemUomService;
        private readonly IInvMobileCustomUomService _invMobileCustomUomService;
        private readonly IInvMobileLocationService _invMobileLocationService;
        private readonly IInvMobileLocationAreaService _invMobileLocationAreaService;
        private readonly IInvMobileUserProfileService _invMobileUserProfileService;

        private readonly ILoadingOverlayContainer _loadingOverlayContainer;
        /// <summary>
        /// Local repositories read by DeleteUnfinishedFormsForDeletedForms to find out which user
        /// forms, job forms and jobs still exist after the run.
        /// </summary>
        private readonly IUserFormRepository _userFormRepository;
        private readonly IJobFormRepository _jobFormRepository;
        private readonly IJobRepository _jobRepository;
        /// <summary>
        /// Queried before the vendor step to see whether any active question displays vendors.
        /// </summary>
        private readonly IFormCategoryQuestionRepository _formCategoryQuestionRepository;
        /// <summary>
        /// Holds the SyncDataInfo progress record looked up by client name and written by
        /// UpdateSyncDataInfo.
        /// </summary>
        private readonly ISyncDataInfoRepository _syncDataInfoRepository;
        /// <summary>
        /// Local settings store, read in Sync for the two inventory permission keys.
        /// </summary>
        private readonly ISettingsRepository _settingsRepository;


        /// <summary>
        /// Stores each dependency as given and passes the repository manager to ServiceBase.
        /// Nothing is called during construction, so all network and storage work waits until Sync
        /// or SyncInventoryData runs.
        /// </summary>
        public SyncDataService(IAppRepositoryManager appRepositoryManager,
            IAccountService accountService,
            IJobService jobService,
            IFormService formService,
            IJobFormService jobFormService,
            IFormCategoryService formCategoryService,
            IUserFormService userFormService,
            IFormCategoryQuestionService formCategoryQuestionService,
            IFormAnswerTypeService formAnswerTypeService,
            IListTableService listTableService,
            IListTableItemService listTableItemService,
            IQuestionListTableService questionListTableService,
            ITableListService tableListService,
            ITableEntryService tableEntryService,
            IQuestionTableListService questionTableListService,
            IVendorService vendorService,
            IJobVendorService jobVendorService,
            IJobFormCategoryService jobFormCategoryService,
            IUserFormCategoryService userFormCategoryService,
            IFormSubmissionService formSubmissionService,
            ISystemUserService systemUserService,
            ISystemUserFormService systemUserFormService,
            ISystemFeatureService systemFeatureService,
            IQuestionAutoIncrementService questionAutoIncrementService,
            IFormCategoryQuestionsQueryService formCategoryQuestionsQueryService,
            IPersonnelService personnelService,
            ISettingService settingService,
            // InvMobile
            IInvMobileService invMobileService,
            IInvMobileHeaderService invMobileHeaderService,
            IInvMobileHeaderDetailsService invMobileHeaderDetailsService,
            IInvMobileHeaderDetailsStatusService invMobileHeaderDetailsStatusService,
            IInvMobileHeaderHistoryService invMobileHeaderHistoryService,
            IInvMobileHeaderTypeService invMobileHeaderTypeService,
            IInvMobileHeaderTypeStatusService invMobileHeaderTypeStatusService,
            IInvMobileImagesService invMobileImagesService,
            IInvMobileInventoryService invMobileInventoryService,
            IInvMobileItemService invMobileItemService,
            IInvMobileItemBarcodesService invMobileItemBarcodesService,
            IInvMobileItemTypeService invMobileItemTypeService,
            IInvMobileItemUomService invMobileItemUomService,
            IInvMobileCustomUomService invMobileCustomUomService,
            IInvMobileLocationService invMobileLocationService,
            IInvMobileLocationAreaService invMobileLocationAreaService,
            IInvMobileUserProfileService invMobileUserProfileService,
            // Repositories
            IUserFormRepository userFormRepository,
            IJobFormRepository jobFormRepository,
            IJobRepository jobRepository,
            ISyncDataInfoRepository syncDataInfoRepository,
            IFormCategoryQuestionRepository formCategoryQuestionRepository,
            ISettingsRepository settingsRepository,
                           // Services
                           IBaseApi baseApi,
            ISyncHelper syncHelper,
            ILoadingOverlayContainer loadingOverlayContainer,
            IAppSyncHelper appSyncHelper,
            ISyncApi syncApi,
            IFormReferenceService formReferenceService,
            IRouteGroupService routeGroupService,
            IUserRouteGroupService userRouteGroupService) : base(appRepositoryManager)
        {
            _formReferenceService = formReferenceService;

            _accountService = accountService;
            _jobService = jobService;
            _formService = formService;
            _jobFormService = jobFormService;
            _formCategoryService = formCategoryService;
            _userFormService = userFormService;
            _formCategoryQuestionService = formCategoryQuestionService;
            _formAnswerTypeService = formAnswerTypeService;
            _listTableService = listTableService;
            _listTableItemService = listTableItemService;
            _questionListTableService = questionListTableService;
            _tableListService = tableListService;
            _tableEntryService = tableEntryService;
            _questionTableListService = questionTableListService;
            _vendorService = vendorService;
            _jobVendorService = jobVendorService;
            _jobFormCategoryService = jobFormCategoryService;
            _userFormCategoryService = userFormCategoryService;
            _formSubmissionService = formSubmissionService;
            _systemUserService = systemUserService;
            _systemUserFormService = systemUserFormService;
            _systemFeatureService = systemFeatureService;
            _questionAutoIncrementService = questionAutoIncrementService;
            _formCategoryQuestionsQueryService = formCategoryQuestionsQueryService;
            _personnelService = personnelService;
            _settingService = settingService;

            // InvMobile
            _invMobileService = invMobileService;
            _invMobileHeaderService = invMobileHeaderService;
            _invMobileHeaderDetailsService = invMobileHeaderDetailsService;
            _invMobileHeaderDetailsStatusService = invMobileHeaderDetailsStatusService;
            _invMobileHeaderHistoryService = invMobileHeaderHistoryService;
            _invMobileHeaderTypeService = invMobileHeaderTypeService;
            _invMobileHeaderTypeStatusService = invMobileHeaderTypeStatusService;
            _invMobileImagesService = invMobileImagesService;
            _invMobileInventoryService = invMobileInventoryService;
            _invMobileItemService = invMobileItemService;
            _invMobileItemBarcodesService = invMobileItemBarcodesService;
            _invMobileItemTypeService = invMobileItemTypeService;
            _invMobileItemUomService = invMobileItemUomService;
            _invMobileCustomUomService = invMobileCustomUomService;
            _invMobileLocationService = invMobileLocationService;
            _invMobileLocationAreaService = invMobileLocationAreaService;
            _invMobileUserProfileService = invMobileUserProfileService;

            // Repositories
            _userFormRepository = userFormRepository;
            _jobFormRepository = jobFormRepository;
            _syncDataInfoRepository = syncDataInfoRepository;
            _jobRepository = jobRepository;
            _formCategoryQuestionRepository = formCategoryQuestionRepository;
            _settingsRepository = settingsRepository;

            _baseApi = baseApi;
            _syncApi = syncApi;
            _syncHelper = syncHelper;
            _loadingOverlayContainer = loadingOverlayContainer;
            _appSyncHelper = appSyncHelper;
            _routeGroupService = routeGroupService;
            _userRouteGroupService = userRouteGroupService;
        }

        /// <summary>
        /// Public so other callers can push their own status text. Every step in this class reports
        /// through here, so the display sees a single ordered stream of messages.
        /// </summary>
        public async Task UpdateProgress(string message)
        {
            await _syncHelper.UpdateSyncProgress(message);
        }

        //  Execute full data sync
        public async Task Sync()
        {
            // Read before anything else. Convert.ToInt32 turns a null preference into 0, which
            // keeps the 33100 gate further down closed. Text that is not a number throws here,
            // before the try block and before any progress is shown.
            var clientAppVersion = Convert.ToInt32(_settingService?.GetPreferences(AppPreferences.ClientAppVersion));
            // First progress message; the authorization check below may still stop the run.
            await UpdateProgress("Sync Starting...");

            // Checked before IsSyncActive is set and outside the try, so an Unauthorized result
            // throws UnauthorizedException straight to the caller. The finally block does not run,
            // and neither the keep-screen-on flag nor the sync-active preference is touched. Any
            // other status code lets the sync continue.
            var checkAuthorization = await _accountService.CheckUserAuthorization("", "");
            if (checkAuthorization == HttpStatusCode.Unauthorized)
            {
                // The display is moved to 100% before throwing, so the indicator does not stay on
                // the starting message.
                await UpdateProgress("100% Syncing...");
                throw new UnauthorizedException();
            }
            // Client details go to the debug log only; nothing here affects which tables are
            // synced.
            DebugLog.WriteLine("------- CLIENT DETAILS -------");
            DebugLog.WriteLine(
                $" NAME        | {_settingService.GetPreferences(AppPreferences.ClientName)}");
            DebugLog.WriteLine(
                $" URL         | {_settingService.GetPreferences(AppPreferences.ClientURL)}");
            DebugLog.WriteLine(
                $" APP VERSION | {_settingService.GetPreferences(AppPreferences.ClientAppVersion)}");
            DebugLog.WriteLine(
                $" DB          | {_settingService.GetPreferences(AppPreferences.ClientDBName)}");
            DebugLog.WriteLine(
                $" USER NAME   | {_settingService.GetPreferences(AppPreferences.Username)}");
            DebugLog.WriteLine("-------------------------------");
            // Set to "true" here and reset to "false" only in the final online block. A run that
            // loses Internet before the end, or whose main body throws into the outer catch,
            // leaves the preference at "true".
            _settingService?.SavePreferences(AppPreferences.IsSyncActive.ToString(), "true");
            // The outer try catches anything the per-step handlers let through, logging both the
            // message and the inner message. Its finally restores the screen setting and the
            // progress display.
            try
            {
                DebugLog.WriteLine($"Starting sync..");
                DebugLog.WriteLine($"Client URL : {_settingService?.GetPreferences(AppPreferences.ClientURL)}");

                // Evaluated once and reused by every step that has both a row-version method and a
                // full-download method, so all such tables use the same mode within one run.
                var canSupportDiffSync = VersionHelper.CanSupportDifferentialSync();
                // Stays null if the fetch below fails. The steps that consult
                // _appSyncHelper.SyncTable, the inventory sync and the table-entry sync still
                // receive it, null or not.
                List<TableDataMaxRowVersion> tableDataRowVersionResponse = null;

                try
                {
                    // The stored-procedure text is passed as-is to the sync API.
                    tableDataRowVersionResponse =
                        await _syncApi.GetAllTablesMaxRowVersions("EXEC [GetQuestionTableListMaxRwVersion]");

                    // The list is serialized to the debug log so the row versions seen in a given
                    // run can be inspected afterwards.
                    if (tableDataRowVersionResponse != null)
                    {
                        DebugLog.WriteLine(JsonConvert.SerializeObject(tableDataRowVersionResponse));
                    }
                }
                catch (Exception exception)
                {
                    // A failure here is only logged, so the sync goes on with a null list rather
                    // than aborting.
                    DebugLog.WriteLine(exception.Message);
                }

                // Screen keep-awake is a UI property, so it is set through the main-thread
                // dispatcher; the finally block turns it off the same way.
                Device.BeginInvokeOnMainThread(() => { DeviceDisplay.KeepScreenOn = true; });

                //  v4.1 - Moved JOBS up
                try
                {
                    // Every step re-reads Connectivity.NetworkAccess. If the connection drops
                    // mid-run, the remaining Internet-gated steps are skipped without throwing,
                    // and their sync info is not recorded.
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        // Jobs come first. The cleanup at the end looks jobs up by ServerId in the
                        // local job repository, so job data is in place well before then.
                        await _jobService.SyncJobsByRowVersions(0);
                        // After the download, inactive rows are removed locally. The same
                        // sync-then-prune pair is used for forms, answer types, categories, user
                        // forms, job forms and category questions.
                        await _jobService.DeleteAllInActiveRecords();

                        //  Record downloaded 'Jobs'.
                        await UpdateSyncDataInfo("Job", URLHelper.GetJobUrl(0), "0");
                    }
                }
                catch (Exception exception)
                {
                    DebugLog.WriteLine(exception.Message);
                }

                #region v2.4 - Forms
                // Jobs and form references do not go through SyncTable; forms, answer types,
                // categories and table lists in this method do.
                try
                {
                    // Besides Internet access, this step needs _appSyncHelper.SyncTable to approve
                    // the "Form" table for the current row-version list. When it returns false,
                    // the download, its 5% message and its sync info are all skipped.
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet &&
                        await _appSyncHelper.SyncTable(tableDataRowVersionResponse, "Form"))
                    {
                        await UpdateProgress("5% Syncing...");
                        await _formService.SyncFormsByRowVersions(0);
                        await _formService.DeleteAllInActiveRecords();
                        await UpdateSyncDataInfo("Form", URLHelper.GetFormUrl(0), "5");
                    }
                }
                catch (Exception exception)
                {
                    DebugLog.WriteLine(exception.Message);
                }
                #endregion

                #region v2.8 - Form References
                try
                {
                    // Form references have no progress message of their own and reuse the 5%
                    // figure in their sync info.
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        // The same select text is used for the download and, turned into a URL,
                        // for the sync-info record.
                        await _formReferenceService.SyncFormReferences("Select * from FormReference");
                        await UpdateSyncDataInfo("FormReference", URLHelper.GetFormReferenceUrl("Select * from FormReference"), "5");
                    }
                }
                catch (Exception exception)
                {
                    DebugLog.WriteLine(exception.Message);
                }
                #endregion

                #region v2.4 - Form Answer Type
                try
                {
                    // Gated like forms: Internet access plus SyncTable approval for
                    // "FormAnswerType".
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet &&
                        await _appSyncHelper.SyncTable(tableDataRowVersionResponse, "FormAnswerType"))
                    {
                        await UpdateProgress("10% Syncing...");
                        await _formAnswerTypeService.SyncFormAnswerTypeByRowVersions(0);
                        await _formAnswerTypeService.DeleteAllInActiveRecords();
                        await UpdateSyncDataInfo("FormAnswerType", URLHelper.GetFormAnswerValueTypeUrl(0), "10");
                    }
                }
                catch (Exception exception)
                {
                    DebugLog.WriteLine(exception.Message);
                }

                #endregion

                #region v2.4 - Form-Category
                try
                {
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet &&
                        await _appSyncHelper.SyncTable(tableDataRowVersionResponse, "FormCategory"))
                    {
                        await UpdateProgress("15% Syncing...");
                        await _formCategoryService.SyncFormCategoryByRowVersions(0);
                        await _formCategoryService.DeleteAllInActiveRecords();

                        // Unlike its neighbours, this step records the lowest-version category URL
                        // rather than a row-version URL.
                        await UpdateSyncDataInfo("FormCategory", URLHelper.GetFormCategorySyncLowestVersionUrl(), "15");
                    }
                }
                catch (Exception exception)
                {
                    DebugLog.WriteLine(exception.Message);
                }

                #endregion

                #region v2.6 - System Users
                try
                {
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        await UpdateProgress("20% Syncing...");
                        // System users are downloaded in full whatever canSupportDiffSync says,
                        // and no inactive-row pruning follows.
                        await _systemUserService.SyncAllSystemUsers();

                        await UpdateSyncDataInfo("SystemUser", URLHelper.GetSystemUserUrl(0), "20");
                    }
                }
                catch (Exception exception)
                {
                    DebugLog.WriteLine(exception.Message);
                }
                #endregion

                #region v2.3 - User Forms

                try
                {
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        await UpdateProgress("25% Syncing...");
                        // With differential sync the row-version download is used; otherwise every
                        // user form is fetched. Pruning runs after either path.
                        if (canSupportDiffSync)
                        {
                            await _userFormService.SyncUserFormsByRowVersions(0);
                        }
                        else
                        {
                            await _userFormService.SyncAllUserForms();
                        }

                        await _userFormService.DeleteAllInActiveRecords();
                        // From here on, every step records an empty URL, so only the table name
                        // and percent are stored.
                        await UpdateSyncDataInfo("UserForm", "", "25");
                    }
                }
                catch (Exception exception)
                {
                    DebugLog.WriteLine(exception.Message);
                }
                #endregion

                #region v2.7 - Job-Forms
                // Job forms reuse the 25% figure and show no progress message of their own, so the
                // display stays at the user-form value while they download.
                try
                {
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        if (canSupportDiffSync)
                        {
                            await _jobFormService.SyncJobFormsByRowVersion(0);
                        }
                        else
                        {
                            await _jobFormService.SyncAllJobForms();
                        }

                        // Pruning runs after either download path, as for user forms.
                        await _jobFormService.DeleteAllInActiveRecords();

                        await UpdateSyncDataInfo("JobForm", "", "25");
                    }
                }
                catch (Exception exception)
                {
                    DebugLog.WriteLine(exception.Message);
                }
                #endregion

                #region v2.4 - FormCategoryQuestion
                try
                {
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        // Category questions always use the _V2 method, whatever
                        // canSupportDiffSync says.
                        await UpdateProgress("30% Syncing...");

                        //  Rows will be added or updated.
                        await _formCategoryQuestionService.SyncFormCategoryQuestions_V2(0);

                        // Inactive questions are pruned here, before the vendor step reads the
                        // question repository for an active vendor question.
                        await _formCategoryQuestionService.DeleteAllInActiveRecords();
                        await UpdateSyncDataInfo("FormCategoryQuestion", "", "30");
                    }
                }
                catch (Exception exception)
                {
                    DebugLog.WriteLine(exception.Message);
                }

                #endregion

                #region v2.4 - FormFormCategory
                try
                {
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        await UpdateProgress("35% Syncing...");
                        // The form-to-category link table is fetched only when differential sync
                        // is unavailable, yet its sync info is recorded in both cases.
                        if (!canSupportDiffSync)
                        {
                            await _formCategoryService.SyncFormFormCategory();
                        }

                        await UpdateSyncDataInfo("FormFormCategory", "", "35");
                    }
                }
                catch (Exception exception)
                {
                    DebugLog.WriteLine(exception.Message);
                }
                #endregion

                #region v2.5 - ListTable
                try
                {
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        await UpdateProgress("40% Syncing...");
                        // List tables always use the row-version method regardless of
                        // canSupportDiffSync, and no pruning follows.
                        await _listTableService.SyncListTablesByRowVersion(0);
                        await UpdateSyncDataInfo("ListTable", "", "40");
                    }
                }
                catch (Exception exception)
                {
                    DebugLog.WriteLine(exception.Message);
                }

                #endregion

                #region v2.4 - ListTableItem
                try
                {
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        await UpdateProgress("45% Syncing...");

                        // List table items choose between row-version and full download, with no
                        // pruning afterwards.
                        if (canSupportDiffSync)
                        {
                            await _listTableItemService.SyncTableListItemsByRowVersion(0);
                        }
                        else
                        {
                            await _listTableItemService.SyncListTableItems();
                        }

                        await UpdateSyncDataInfo("ListTableItem", "", "45");
                    }
                }
                catch (Exception exception)
                {
                    DebugLog.WriteLine(exception.Message);
                }

                #endregion

                #region v2.6 - Question-List-Table
                try
                {
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        await UpdateProgress("50% Syncing...");

                        // Question list tables always use the row-version method.
                        await _questionListTableService.SyncQuestionListTableByRowVersions(0);

                        await UpdateSyncDataInfo("QuestionListTable", "", "50");
                    }
                }
                catch (Exception exception)
                {
                    DebugLog.WriteLine(exception.Message);
                }

                #endregion

                #region v3.3.1 - Question list table query and Settings table

                // Runs only when the stored client app version number is at least 33100. A missing
                // preference, parsed to 0, leaves this whole block out.
                if (clientAppVersion >= 33100)
                {
                    try
                    {
                        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                        {
                            // Only the query download depends on Internet access.
                            if (canSupportDiffSync)
                            {
                                await _formCategoryQuestionsQueryService.SyncFormCategoryQuestionsQueryByRowVersion(0);
                            }
                            else
                            {
                                await _formCategoryQuestionsQueryService.SyncData();
                            }
                        }

                        // SyncSettingsData and SyncMPersonnelData run, and the sync info is
                        // recorded, even when the device is offline. Any failure is caught by this
                        // block's handler.
                        await _formCategoryQuestionsQueryService.SyncSettingsData();
                        await _personnelService.SyncMPersonnelData();

                        await UpdateSyncDataInfo("FormCategoryQuestionsQuery", "", "50");
                    }
                    catch (Exception exception)
                    {
                        DebugLog.WriteLine(exception.Message);
                    }
                }

                #endregion

                // Route groups sync only when VersionHelper.VersionCompare_5_0_14 returns zero or
                // more. User route groups go first, and each has its own try, so one failing does
                // not block the other.
                if (VersionHelper.VersionCompare_5_0_14() >= 0)
                {
                    try
                    {
                        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                        {
                            await _userRouteGroupService.SyncUserRouteGroupByRowVersion(0);
                        }

                        // Recorded whether or not the download ran, so an offline run still logs
                        // UserRouteGroup at 50%.
                        await UpdateSyncDataInfo("UserRouteGroup", "", "50");
                    }
                    catch (Exception exception)
                    {
                        DebugLog.WriteLine(exception.Message);
                    }
                    try
                    {
                        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                        {
                            await _routeGroupService.SyncRouteGroupByRowVersion(0);
                        }

                        // Same as above: the RouteGroup sync info is written even when the
                        // download was skipped for lack of Internet.
                        await UpdateSyncDataInfo("RouteGroup", "", "50");
                    }
                    catch (Exception exception)
                    {
                        DebugLog.WriteLine(exception.Message);
                    }

                }

                //   Manage Inventory
                try
                {
                    // Reads the two permission keys from the local settings repository; a missing
                    // row counts as not allowed.
                    var supportInventory_AllowCounts = await _settingsRepository.FirstOrDefaultAsync(dto => dto.Key.Equals("InvMobileAllowCounts"));
                    var supportInventory_AllowPickTickets = await _settingsRepository.FirstOrDefaultAsync(dto => dto.Key.Equals("InvMobileAllowPickTickets"));

                    // Either key set to "y", in any letter case, is enough. This runs between the
                    // 50% and 55% steps, which is why SyncInvMobileTablesData reports 51 to 59
                    // when called without the inventory-only flag.
                    if ((supportInventory_AllowCounts != null && supportInventory_AllowCounts.Value.ToLower().Equals("y")) ||
                        (supportInventory_AllowPickTickets != null && supportInventory_AllowPickTickets.Value.ToLower().Equals("y")))
                    {
                        // Passed the list fetched at the start, even if null. No second fetch
                        // happens on this path, unlike SyncInventoryData.
                        await SyncInvMobileTablesData(tableDataRowVersionResponse);
                    }
                }
                catch (Exception exception)
                {
                    DebugLog.WriteLine(exception.Message);
                }

                #region v2.5 - Table-List
                try
                {
                    // Gated like forms: Internet access plus SyncTable approval for "TableList".
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet &&
                        await _appSyncHelper.SyncTable(tableDataRowVersionResponse, "TableList"))
                    {
                        await UpdateProgress("55% Syncing...");
                        // On the differential path, inactive rows are pruned; the full-download
                        // path does no pruning.
                        if (canSupportDiffSync)
                        {
                            await _tableListService.SyncTableListByRowVersion(0);
                            await _tableListService.DeleteAllInActiveRecords();
                        }
                        else
                        {
                            await _tableListService.SyncTableLists();
                        }

                        await UpdateSyncDataInfo("TableList", "", "55");
                    }
                }
                catch (Exception exception)
                {
                    DebugLog.WriteLine(exception.Message);
                }

                #endregion

                #region v2.5 - Question-Table-List
                try
                {
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        await UpdateProgress("60% Syncing...");

                        await _questionTableListService.SyncQuestionTableListByRowVersion(0);

                        await UpdateSyncDataInfo("QuestionTableList", "", "60");
                    }
                }
                catch (Exception exception)
                {
                    DebugLog.WriteLine(exception.Message);
                }

                #endregion

                #region v2.5 - Table-Entry
                try
                {
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        await UpdateProgress("65% Syncing...");

                        if (canSupportDiffSync)
                        {
                            // This is the only service call in Sync that hands the row-version
                            // list to the service itself. Pruning follows only on this
                            // differential path.
                            await _tableEntryService.SyncAllTableEntriesByRowVersion(0, tableDataRowVersionResponse);
                            await _tableEntryService.DeleteAllInActiveRecords();

                        }
                        else
                        {
                            // Full download of all table entries, with no pruning afterwards.
                            await _tableEntryService.SyncAllTableEntryItems();
                        }

                        await UpdateSyncDataInfo("TableList", "", "65");
                    }
                }
                catch (Exception exception)
                {
                    DebugLog.WriteLine(exception.Message);
                }
                #endregion

                #region v3.0 - Vendors

                try
                {
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        await UpdateProgress("70% Syncing...");
                        //  v3.1 - If there are NO Vendor Questions, Don't Sync Vendor Data.
                        var vendorQuestion = await _formCategoryQuestionRepository.FirstOrDefaultAsync(dto => dto.DisplayVendors && dto.IsActive);

                        // Vendors download only when the local question repository holds an active
                        // question with DisplayVendors set. Without one, neither the download nor
                        // its sync info happens, though the 70% message has already been shown.
                        if (vendorQuestion != null)
                        {
                            await _vendorService.SyncVendorsByRowVersion(0);
                            await UpdateSyncDataInfo("Vendor", "", "70");
                        }
                    }
                }
                catch (Exception exception)
                {
                    DebugLog.WriteLine(exception.Message);
                }
                #endregion

                #region v3.0 - JobVendors

                try
                {
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        await UpdateProgress("75% Syncing...");

                        // Job vendors are fetched whether or not vendors were, choosing between
                        // row-version and full download.
                        if (canSupportDiffSync)
                        {
                            await _jobVendorService.SyncJobVendorsByRowVersion(0);
                        }
                        else
                        {
                            await _jobVendorService.SyncAllJobVendors();
                        }

                        await UpdateSyncDataInfo("JobVendor", "", "75");
                    }
                }
                catch (Exception exception)
                {
                    DebugLog.WriteLine(exception.Message);
                }

                #endregion

                #region v3.1 - User Form Categories
                try
                {
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        await UpdateProgress("80% Syncing...");

                        // The _V2 methods take no row-version argument; the choice between them
                        // and the older methods still follows canSupportDiffSync.
                        if (canSupportDiffSync)
                        {
                            await _userFormCategoryService.SyncUserFormCategories_V2();
                        }
                        else
                        {
                            await _userFormCategoryService.SyncUserFormCategories();
                        }

                        await UpdateSyncDataInfo("UserFormCategory", "", "80");
                    }
                }
                catch (Exception exception)
                {
                    DebugLog.WriteLine(exception.Message);
                }
                #endregion

                #region v3.1 - Job-Form Categories
                try
                {
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        await UpdateProgress("85% Syncing...");

                        // Same choice as for user form categories, with no pruning on either path.
                        if (canSupportDiffSync)
                        {
                            await _jobFormCategoryService.SyncJobFormCategories_V2();
                        }
                        else
                        {
                            await _jobFormCategoryService.SyncJobFormCategories();
                        }

                        await UpdateSyncDataInfo("JobFormCategory", "", "85");
                    }
                }
                catch (Exception exception)
                {
                    DebugLog.WriteLine(exception.Message);
                }
                #endregion

                #region v3.5 - System Feature
                try
                {
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        await UpdateProgress("90% Syncing...");

                        // System features are fetched in full, with no mode choice and no pruning.
                        await _systemFeatureService.SyncSystemFeatures();
                        await UpdateSyncDataInfo("SystemFeatures", "", "90");
                    }
                }
                catch (Exception exception)
                {
                    DebugLog.WriteLine(exception.Message);
                }

                #endregion

                #region v4.1 - AutoIncrement
                try
                {
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        await UpdateProgress("95% Syncing...");

                        // Auto-increment data is the last table step; nothing after it downloads
                        // data.
                        await _questionAutoIncrementService.SyncAutoIncrementData(0);
                        await UpdateSyncDataInfo("AutoIncrement", "", "95");

                    }
                }
                catch (Exception exception)
                {
                    DebugLog.WriteLine(exception.Message);
                }
                #endregion


                // Written whether or not the device is online; the display update depends on
                // connectivity below.
                DebugLog.WriteLine($"100% Syncing...");
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    // Only an online finish clears IsSyncActive and writes the completed sync-info
                    // record, which is what increments the stored sync count.
                    _settingService?.SavePreferences(AppPreferences.IsSyncActive.ToString(), "false");
                    await UpdateProgress("100% Syncing...");
                    // completed set to true makes UpdateSyncDataInfo add one to SyncCount; the
                    // empty table name and URL mark this as the final record.
                    await UpdateSyncDataInfo("", "", "100", true);
                }

                // Runs after every table step and regardless of connectivity. Running after the
                // prune steps lets it see which forms and jobs are gone from local storage by the
                // end of the run.
                await DeleteUnfinishedFormsForDeletedForms();

            }
            catch (Exception exception)
            {
                // InnerException may be null, hence the null-conditional on the second line.
                DebugLog.WriteLine(exception.Message);
                DebugLog.WriteLine(exception.InnerException?.Message);
            }
            finally
            {
                // Online, the display ends at 100%; offline, it is cleared to an empty string.
                if (Connectivity.NetworkAccess ==
                    NetworkAccess.Internet)
                {
                    await UpdateProgress("100% Syncing...");
                }
                else
                {
                    await UpdateProgress("");
                }

                // Undoes the keep-awake set near the start, again through the main thread.
                Device.BeginInvokeOnMainThread(() => { DeviceDisplay.KeepScreenOn = false; });

                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    // An offline finish waits three seconds before control returns to the caller.
                    await Task.Delay(3000);
                }
            }
        }

        //  So we can sync/update Inv-related changes without re-syncing entire app.
        public async Task SyncInventoryData(List<TableDataMaxRowVersion> tableDataRowVersionResponse = null, bool onlyInventoryDataSync = false)
        {
            // Any exception from the fallback fetch, the inventory tables or the table-entry
            // refresh is caught here and only logged, so callers do not get an exception from this
            // method. It neither sets IsSyncActive nor changes the screen setting.
            try
            {
                // Only a standalone inventory run shows the starting message; otherwise nothing is
                // shown until the first inventory step.
                if (onlyInventoryDataSync)
                {
                    await UpdateProgress("Sync Starting...");
                }

                // A list passed in is reused as is. Only a null one triggers a fresh fetch, and if
                // that fetch fails the inventory steps receive null.
                if (tableDataRowVersionResponse == null)
                {
                    try
                    {
                        // Same stored-procedure text as in Sync, so both paths make their table
                        // decisions from the same kind of list.
                        tableDataRowVersionResponse = await _syncApi.GetAllTablesMaxRowVersions("EXEC [GetQuestionTableListMaxRwVersion]");
                        if (tableDataRowVersionResponse != null)
                        {
                            DebugLog.WriteLine(JsonConvert.SerializeObject(tableDataRowVersionResponse));
                        }
                    }
                    catch (Exception exception)
                    {
                        DebugLog.WriteLine(exception.Message);
                    }
                }

                // The flag selects the 10-95 percent scale in SyncInvMobileTablesData instead of
                // the 51-59 scale used inside Sync.
                await SyncInvMobileTablesData(tableDataRowVersionResponse, onlyInventoryDataSync);

                // Table entries are refreshed, then pruned, only for a standalone inventory run,
                // using the same row-version list. The full Sync does this in its own 65% step.
                if (onlyInventoryDataSync)
                {
                    await UpdateProgress("95% syncing...");
                    // This call has no Internet check of its own; an offline failure lands in the
                    // method's catch.
                    await _tableEntryService.SyncAllTableEntriesByRowVersion(0, tableDataRowVersionResponse);
                    await _tableEntryService.DeleteAllInActiveRecords();
                }
            }
            catch (Exception exception)
            {
                DebugLog.WriteLine(exception.Message);
            }
        }

        /// <summary>
        /// Syncs the sixteen inventory tables in a fixed order, each in its own try/catch, so one
        /// failing table does not stop the rest.
        /// </summary>
        private async Task SyncInvMobileTablesData(List<TableDataMaxRowVersion> tableDataRowVersionResponse, bool onlyInventoryDataSync = false)
        {
            // Evaluated here because this method is also reached from SyncInventoryData. When it
            // is false, every step below still shows its progress text but downloads nothing.
            var canSupportDiffSync = VersionHelper.CanSupportDifferentialSync();

            // Holds only the percent for the current step; each step overwrites it from the flag.
            var counterProgress = 0;

            //  v4.28 - InvMobile_Header
            try
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    // Example: a standalone run shows 10% here, while a run inside Sync shows 51%.
                    counterProgress = onlyInventoryDataSync ? 10 : 51;
                    await UpdateProgress($"{counterProgress}% Syncing...");

                    // Header and header details use no SyncTable check and show progress only when
                    // online.
                    if (canSupportDiffSync)
                    {
                        await _invMobileHeaderService.SyncAllInvMobileHeaderData();
                    }
                }
            }
            catch (Exception exception)
            {
                DebugLog.WriteLine(exception.Message);
            }

            //  v4.28 - InvMobile_HeaderDetails
            try
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    counterProgress = onlyInventoryDataSync ? 15 : 52;
                    await UpdateProgress($"{counterProgress}% Syncing...");
                    if (canSupportDiffSync)
                    {
                        await _invMobileHeaderDetailsService.SyncAllInvMobileHeaderDetailsData();
                    }
                }
            }
            catch (Exception exception)
            {
                DebugLog.WriteLine(exception.Message);
            }

            //  v4.28 - InvMobile_HeaderDetailsStatus
            try
            {
                // From here on, each step shows its progress before checking connectivity, then
                // needs both Internet access and SyncTable approval for its table name.
                counterProgress = onlyInventoryDataSync ? 20 : 52;
                await UpdateProgress($"{counterProgress}% Syncing...");

                // With a null row-version list, whether the table is approved is left to
                // _appSyncHelper.SyncTable.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet &&
                    await _appSyncHelper.SyncTable(tableDataRowVersionResponse, "InvMobile_HeaderDetailsStatus"))
                {
                    if (canSupportDiffSync)
                    {
                        await _invMobileHeaderDetailsStatusService.SyncInvMobileHeaderDetailsStatusData();
                    }
                }
            }
            catch (Exception exception)
            {
                DebugLog.WriteLine(exception.Message);
            }

            //  v4.28 - InvMobile_HeaderHistory
            try
            {
                counterProgress = onlyInventoryDataSync ? 25 : 52;
                await UpdateProgress($"{counterProgress}% Syncing...");

                if (Connectivity.NetworkAccess == NetworkAccess.Internet &&
                    await _appSyncHelper.SyncTable(tableDataRowVersionResponse, "InvMobile_HeaderHistory"))
                {
                    if (canSupportDiffSync)
                    {
                        await _invMobileHeaderHistoryService.SyncInvMobileHeaderHistoryData();
                    }
                }
            }
            catch (Exception exception)
            {
                DebugLog.WriteLine(exception.Message);
            }

            //  v4.28 - InvMobile_HeaderType
            try
            {
                counterProgress = onlyInventoryDataSync ? 30 : 53;
                await UpdateProgress($"{counterProgress}% Syncing...");

                if (Connectivity.NetworkAccess == NetworkAccess.Internet &&
                    await _appSyncHelper.SyncTable(tableDataRowVersionResponse, "InvMobile_HeaderType"))
                {
                    if (canSupportDiffSync)
                    {
                        await _invMobileHeaderTypeService.SyncInvMobileHeaderTypeData();
                    }
                }
            }
            catch (Exception exception)
            {
                DebugLog.WriteLine(exception.Message);
            }

            //  v4.28 - InvMobile_HeaderTypeStatus
            try
            {
                counterProgress = onlyInventoryDataSync ? 35 : 53;
                await UpdateProgress($"{counterProgress}% Syncing...");

                if (Connectivity.NetworkAccess == NetworkAccess.Internet &&
                    await _appSyncHelper.SyncTable(tableDataRowVersionResponse, "InvMobile_HeaderTypeStatus"))
                {
                    if (canSupportDiffSync)
                    {
                        await _invMobileHeaderTypeStatusService.SyncInvMobileHeaderTypeStatusData();
                    }
                }
            }
            catch (Exception exception)
            {
                DebugLog.WriteLine(exception.Message);
            }

            //  v4.28 - InvMobile_Images
            try
            {
                counterProgress = onlyInventoryDataSync ? 40 : 54;
                await UpdateProgress($"{counterProgress}% Syncing...");

                if (Connectivity.NetworkAccess == NetworkAccess.Internet &&
                    await _appSyncHelper.SyncTable(tableDataRowVersionResponse, "InvMobile_Images"))
                {
                    if (canSupportDiffSync)
                    {
                        await _invMobileImagesService.SyncInvMobileImagesData();
                    }
                }
            }
            catch (Exception exception)
            {
                DebugLog.WriteLine(exception.Message);
            }

            //  v4.28 - InvMobile_Inventory
            try
            {
                counterProgress = onlyInventoryDataSync ? 45 : 54;
                await UpdateProgress($"{counterProgress}% Syncing...");

                if (Connectivity.NetworkAccess == NetworkAccess.Internet &&
                    await _appSyncHelper.SyncTable(tableDataRowVersionResponse, "InvMobile_Inventory"))
                {
                    if (canSupportDiffSync)
                    {
                        await _invMobileInventoryService.SyncInvMobileInventoryData();
                    }
                }
            }
            catch (Exception exception)
            {
                DebugLog.WriteLine(exception.Message);
            }

            //  v4.28 - InvMobile_Item
            try
            {
                // Example: items show 50% standalone or 55% inside Sync, so inside Sync several
                // tables share the same displayed percent.
                counterProgress = onlyInventoryDataSync ? 50 : 55;
                await UpdateProgress($"{counterProgress}% Syncing...");

                if (Connectivity.NetworkAccess == NetworkAccess.Internet &&
                    await _appSyncHelper.SyncTable(tableDataRowVersionResponse, "InvMobile_Item"))
                {
                    if (canSupportDiffSync)
                    {
                        await _invMobileItemService.SyncInvMobileItemData();
                    }
                }
            }
            catch (Exception exception)
            {
                DebugLog.WriteLine(exception.Message);
            }

            //  v4.28 - InvMobile_ItemBarcodes
            try
            {
                counterProgress = onlyInventoryDataSync ? 55 : 55;
                await UpdateProgress($"{counterProgress}% Syncing...");

                if (Connectivity.NetworkAccess == NetworkAccess.Internet &&
                    await _appSyncHelper.SyncTable(tableDataRowVersionResponse, "InvMobile_ItemBarcodes"))
                {
                    if (canSupportDiffSync)
                    {
                        await _invMobileItemBarcodesService.SyncInvMobileItemBarcodesData();
                    }
                }
            }
            catch (Exception exception)
            {
                DebugLog.WriteLine(exception.Message);
            }

            //  v4.28 - InvMobile_ItemType
            try
            {
                counterProgress = onlyInventoryDataSync ? 60 : 56;
                await UpdateProgress($"{counterProgress}% Syncing...");

                if (Connectivity.NetworkAccess == NetworkAccess.Internet &&
                    await _appSyncHelper.SyncTable(tableDataRowVersionResponse, "InvMobile_ItemType"))
                {
                    if (canSupportDiffSync)
                    {
                        await _invMobileItemTypeService.SyncInvMobileItemTypeData();
                    }
                }
            }
            catch (Exception exception)
            {
                DebugLog.WriteLine(exception.Message);
            }


            //  v4.28 - InvMobile_ItemUom
            try
            {
                counterProgress = onlyInventoryDataSync ? 65 : 56;
                await UpdateProgress($"{counterProgress}% Syncing...");

                if (Connectivity.NetworkAccess == NetworkAccess.Internet &&
                    await _appSyncHelper.SyncTable(tableDataRowVersionResponse, "InvMobile_ItemUom"))
                {
                    if (canSupportDiffSync)
                    {
                        await _invMobileItemUomService.SyncInvMobileItemUomData();
                    }
                }
            }
            catch (Exception exception)
            {
                DebugLog.WriteLine(exception.Message);
            }

            //  v4.28 - InvMobile_CustomUom
            try
            {
                counterProgress = onlyInventoryDataSync ? 70 : 57;
                await UpdateProgress($"{counterProgress}% Syncing...");

                if (Connectivity.NetworkAccess == NetworkAccess.Internet &&
                    await _appSyncHelper.SyncTable(tableDataRowVersionResponse, "InvMobile_CustomUom"))
                {
                    if (canSupportDiffSync)
                    {
                        await _invMobileCustomUomService.SyncInvMobileCustomUomData();
                    }
                }
            }
            catch (Exception exception)
            {
                DebugLog.WriteLine(exception.Message);
            }

            //  v4.28 - InvMobile_Location
            try
            {
                counterProgress = onlyInventoryDataSync ? 80 : 58;
                await UpdateProgress($"{counterProgress}% Syncing...");

                if (Connectivity.NetworkAccess == NetworkAccess.Internet &&
                    await _appSyncHelper.SyncTable(tableDataRowVersionResponse, "InvMobile_Location"))
                {
                    if (canSupportDiffSync)
                    {
                        await _invMobileLocationService.SyncInvMobileLocationData();
                    }
                }
            }
            catch (Exception exception)
            {
                DebugLog.WriteLine(exception.Message);
            }

            //  v4.28 - InvMobile_LocationArea
            try
            {
                counterProgress = onlyInventoryDataSync ? 90 : 58;
                await UpdateProgress($"{counterProgress}% Syncing...");

                if (Connectivity.NetworkAccess == NetworkAccess.Internet &&
                    await _appSyncHelper.SyncTable(tableDataRowVersionResponse, "InvMobile_LocationArea"))
                {
                    if (canSupportDiffSync)
                    {
                        await _invMobileLocationAreaService.SyncInvMobileLocationAreaData();
                    }
                }
            }
            catch (Exception exception)
            {
                DebugLog.WriteLine(exception.Message);
            }

            //  v4.28 - InvMobile_UserProfile
            try
            {
                // Last step: 95% standalone or 59% inside Sync. After it, Sync continues with its
                // 55% TableList step and SyncInventoryData moves on to its table-entry refresh.
                counterProgress = onlyInventoryDataSync ? 95 : 59;
                await UpdateProgress($"{counterProgress}% Syncing...");

                if (Connectivity.NetworkAccess == NetworkAccess.Internet &&
                    await _appSyncHelper.SyncTable(tableDataRowVersionResponse, "InvMobile_UserProfile"))
                {
                    if (canSupportDiffSync)
                    {
                        await _invMobileUserProfileService.SyncInvMobileUserProfileData();
                    }
                }
            }
            catch (Exception exception)
            {
                DebugLog.WriteLine(exception.Message);
            }
        }

        /// <summary>
        /// Deletes unfinished submissions whose target form no longer exists locally, so none is
        /// left pointing at a user form, job form or job the sync removed.
        /// </summary>
        private async Task DeleteUnfinishedFormsForDeletedForms()
        {
            // Each unfinished submission is reloaded with its children only to read its EntityType
            // and EntityId.
            var sub = await _formSubmissionService.GetUnfinishedForms();
            foreach (var item in sub)
            {
                // Deleted UserForms
                var formDetailsFormSubmission =
                    await _formSubmissionService.GetFormSubmissionWithChildren(item.Id);

                // A null result, or any EntityType other than "UserForm" or "JobForm", leaves the
                // submission in place.
                if (formDetailsFormSubmission?.EntityType == "UserForm")
                {
                    // User forms are matched by ServerId against the submission's EntityId; no
                    // match means the user form is gone and the submission is deleted.
                    var userForm = await _userFormRepository.FirstOrDefaultAsync(a =>
                        a.ServerId == formDetailsFormSubmission.EntityId);
                    if (userForm == null)
                    {
                        await _formSubmissionService
                            .DeleteFormSubmission(item.Id);
                    }
                }

                else if (formDetailsFormSubmission?.EntityType == "JobForm")
                {
                    var jobForm = await _jobFormRepository.FirstOrDefaultAsync(a =>
                        a.ServerId == formDetailsFormSubmission.EntityId);
                    // A job form that still exists keeps its submission only while its job exists.
                    // Example: EntityId 42 finds a job form with JobId 7; if no job has ServerId
                    // 7, the submission is deleted.
                    if (jobForm != null)
                    {
                        var job = await _jobRepository.FirstOrDefaultAsync(a =>
                            a.ServerId == jobForm.JobId);
                        if (job == null)
                        {
                            await _formSubmissionService
                                .DeleteFormSubmission(item.Id);
                        }
                    }
                    else
                    {
                        // A missing job form deletes the submission outright, without checking any
                        // job.
                        await _formSubmissionService
                            .DeleteFormSubmission(item.Id);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the progress record for the current client through InsertOrReplaceAsync. Sync
        /// calls it after most table steps and once more with completed set to true at an online
        /// finish.
        /// </summary>
        private async Task UpdateSyncDataInfo(string table, string url, string progress, bool completed = false)
        {
            // The current client name is both the lookup key and the value stored on the new
            // record.
            var clientName = _settingService.GetPreferences(AppPreferences.ClientName);
            var info = await _syncDataInfoRepository.FirstOrDefaultAsync(dto =>
                dto.ClientName.Equals(clientName));

            // Built fresh on each call, so the table, URL and progress from the previous record
            // are overwritten; only SyncCount is carried over.
            var entity = new SyncDataInfo
            {
                LastSyncedTable = table,
                LastSyncedURL = url,
                LastProgressCompleted = progress,
                SyncCompleted = completed,
                ClientName = clientName,
                SyncCount = info != null ? info.SyncCount : 0
            };

            // Example: with an existing count of 4, progress calls write 4 and the completed call
            // writes 5. With no existing row the count is 0 and stays 0 even when completed,
            // because the increment reads the existing row.
            if (completed)
            {
                if (info != null)
                {
                    entity.SyncCount = info.SyncCount + 1;
                }
            }

            // Progress calls and the completed call go through this same write.
            await _syncDataInfoRepository.InsertOrReplaceAsync(entity);
        }
    }
}
