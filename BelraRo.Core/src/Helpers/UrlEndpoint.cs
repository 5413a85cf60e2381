/*
 * Holds the relative web API paths as compile-time string constants, grouped into shared lookup
 * and sync paths, form submission paths and inventory paths. Most tables come as a trio, such as
 * Job, JobSyncLowestVersion and JobSync: a full fetch, a GetLowestVersion path and a sync fetch.
 * No path carries a scheme or host, and a few hold {0} or {1} placeholders that string.Format must
 * fill first. Because the members are const, their values are copied into each assembly compiled
 * against them, so changing one means rebuilding those assemblies.
 */
namespace BelraRo.Core.Helpers
{
    public static class UrlEndPoint
    {
        #region Shared

        /// <summary>
        /// Account status, ping and versioning are single paths with no lowest-version or sync
        /// counterparts.
        /// </summary>
        public const string AccountStatus = "Account/GetStatus";
        public const string Ping = "Ping";
        public const string Versioning = "Versioning";

        public const string Job = "Job/GetJobs";
        public const string JobSyncLowestVersion = "JobSync/GetLowestVersion";

        public const string JobSync = "JobSync/GetJobs";
        public const string Form = "Form/GetForms";
        public const string FormSyncLowestVersion = "FormSync/GetLowestVersion";
        public const string FormSync = "FormSync/GetForms";
        public const string FormAnswerValueType = "FormAnswerValueType/GetFormAnswerValueTypes";
        public const string FormAnswerValueTypeSyncLowestVersion = "FormAnswerValueTypeSync/GetLowestVersion";
        public const string FormAnswerValueTypeSync = "FormAnswerValueTypeSync/GetFormAnswerValueTypes";
        public const string FormCategory = "FormCategory/GetFormCategories";
        public const string FormCategorySyncLowestVersion = "FormCategorySync/GetLowestVersion";
        public const string FormCategorySync = "FormCategorySync/GetFormCategories";

        public const string SystemUser = "SystemUser/GetAllUsers";
        public const string SystemUserSyncLowestVersion = "SystemUserSync/GetLowestVersion";
        public const string SystemUserSync = "SystemUserSync/GetAllUsers";

        public const string UserForm = "UserForm/GetUserForms";
        public const string UserFormSyncLowestVersion = "UserFormSync/GetLowestVersion";

        /// <summary>
        /// Most sync paths reuse the full fetch's action name, but this one switches to
        /// GetUserFormsByRowVersion, so it can't be built from UserForm by swapping the controller.
        /// </summary>
        public const string UserFormSync = "UserFormSync/GetUserFormsByRowVersion";
        public const string JobForm = "JobForm/GetJobForms";
        public const string JobFormSyncLowestVersion = "JobFormSync/GetLowestVersion";
        public const string JobFormSync = "JobFormSync/GetJobForms";
        /// <summary>
        /// The full fetch goes to the FormCategoryQuestionV2 controller, while both sync paths stay
        /// on FormCategoryQuestionSync with no version suffix.
        /// </summary>
        public const string FormCategoryQuestion = "FormCategoryQuestionV2/GetQuestions";
        public const string FormCategoryQuestionSyncLowestVersion = "FormCategoryQuestionSync/GetLowestVersion";
        public const string FormCategoryQuestionSync = "FormCategoryQuestionSync/GetQuestions";
        /// <summary>
        /// FormFormCategory stands alone, with no lowest-version or sync path.
        /// </summary>
        public const string FormFormCategory = "FormFormCategory/GetCategoryIds";

        public const string ListTable = "ListTable/GetListTables";
        public const string ListTableSyncLowestVersion = "ListTableSync/GetLowestVersion";
        public const string ListTableSync = "ListTableSync/GetListTables";

        public const string ListTableItem = "ListTableItem/GetListTableItems";
        /// <summary>
        /// Both list-item fetches call GetListTableItems and differ only in the controller segment,
        /// ListTableItem versus ListTableItemV2.
        /// </summary>
        public const string ListTableItemV2 = "ListTableItemV2/GetListTableItems";
        public const string ListTableItemSyncLowestVersion = "ListTableItemSync/GetLowestVersion";
        public const string ListTableItemSync = "ListTableItemSync/GetListTableItems";
        public const string QuestionListTable = "QuestionListTable/GetQuestionListTables";
        public const string QuestionListTableSyncLowestVersion = "QuestionListTableSync/GetLowestVersion";
        public const string QuestionListTableSync = "QuestionListTableSync/GetQuestionListTables";
        public const string FormCategoryQuestionQuery = "FormCategoryQuestionQuery/GetFormCategoryQuestionsQuery";
        public const string FormCategoryQuestionQueryResult = "FormCategoryQuestionQueryResult/GetFormCategoryQuestionsQueryResultData";
        public const string FormCategoryQuestionQuerySyncLowestVersion = "FormCategoryQuestionQuerySync/GetLowestVersion";
        /// <summary>
        /// The query's sync action adds ByRowVersion to its name, and the separate query-result
        /// path has no lowest-version or sync pair.
        /// </summary>
        public const string FormCategoryQuestionQuerySync = "FormCategoryQuestionQuerySync/GetFormCategoryQuestionsQueryByRowVersion";
        //Personnel
        public const string PersonnelSyncLowestVersion = "PersonnelSync/GetLowestVersion";
        /// <summary>
        /// Personnel has only the lowest-version and sync paths, with no separate full-fetch
        /// constant.
        /// </summary>
        public const string PersonnelSync = "PersonnelSync/GetAllPersonnel";
        public const string TableList = "TableList/GetTableLists";
        public const string TableListSyncLowestVersion = "TableListSync/GetLowestVersion";
        public const string TableListSync = "TableListSync/GetTableLists";
        public const string QuestionTableList = "QuestionTableList/GetQuestionTableListEntries";
        public const string QuestionTableListSyncLowestVersion = "QuestionTableListSync/GetLowestVersion";
        public const string QuestionTableListSync = "QuestionTableListSync/GetQuestionTableListEntries";
        public const string TableEntry = "TableEntry/GetTableEntry";
        public const string TableEntrySyncLowestVersion = "TableEntrySync/GetLowestVersion";
        public const string TableEntrySync = "TableEntrySync/GetTableEntry";

        public const string Vendor = "Vendor/GetVendors";
        public const string VendorSyncLowestVersion = "VendorSync/GetLowestVersion";
        public const string VendorSync = "VendorSync/GetVendors";
        public const string JobVendor = "JobVendor/GetJobVendors";
        public const string JobVendorSyncLowestVersion = "JobVendorSync/GetLowestVersion";
        public const string JobVendorSync = "JobVendorSync/GetJobVendors";

        public const string UserFormCategory = "UserFormCategory/GetUserFormCategory";
        /// <summary>
        /// These two sync paths stay on the UserFormCategory and JobFormCategory controllers and
        /// select an _V2 action rather than a Sync controller; neither has a lowest-version path.
        /// </summary>
        public const string UserFormCategorySync = "UserFormCategory/GetUserFormCategory_V2";
        public const string JobFormCategory = "JobFormCategory/GetJobFormCategories";
        public const string JobFormCategorySync = "JobFormCategory/GetJobFormCategories_V2";
        public const string SystemFeature = "SystemFeature/GetFeatureInfo";

        public const string QuestionAutoIncrement = "QuestionAutoIncrement/GetQuestionListTables";
        public const string QuestionAutoIncrementSyncLowestVersion = "QuestionAutoIncrementSync/GetLowestVersion";
        public const string QuestionAutoIncrementSync = "QuestionAutoIncrementSync/GetQuestionListTables";

        /// <summary>
        /// This is the only path in the shared region that ends in a Post action; the others are
        /// Get actions or the bare Ping and Versioning paths.
        /// </summary>
        public const string AutoIncrementRequest = "AutoIncrementRequest/Post";

        #endregion Shared

        #region Form Submission

        public const string FormSubmission = "FormSubmission/Post";

        public const string UpdatedFormSubmission = "UpdatedFormSubmission/Post";
        /// <summary>
        /// The _V2 paths differ in shape: this one and the finalize path add a leading V2/ segment,
        /// while the image path appends V2 to the controller name.
        /// </summary>
        public const string UpdatedFormSubmission_V2 = "V2/UpdatedFormSubmission/Post";

        public const string UpdatedFormSubmissionImage = "UpdatedFormSubmissionImage/Post";
        public const string UpdatedFormSubmissionImage_V2 = "UpdatedFormSubmissionImageV2/Post";

        public const string UpdatedFinalizeFormSubmission = "UpdatedFinalizeFormSubmission/Post";
        public const string UpdatedFinalizeFormSubmission_V2 = "V2/UpdatedFinalizeFormSubmission/Post";

        /// <summary>
        /// This path sits under form submission, yet it ends in a Get action.
        /// </summary>
        public const string DashboardTile = "DashboardTilesSync/Get";

        #endregion Form Submission

        #region PickTicket/Inventery

        /// <summary>
        /// string.Format fills {0} with the table name, so "Items" gives
        /// InventorySync/GetLowestRowVersion?tableName=Items; no URL escaping is applied, so the
        /// caller must escape a name that contains spaces or &amp;.
        /// </summary>
        public const string InvMobileLowestVersion = "InventorySync/GetLowestRowVersion?tableName={0}";//Table Name mandatory
        /// <summary>
        /// Placeholders are positional, table name first and row version second, so
        /// string.Format(InvMobileTableDataAsync, "Items", 42) yields
        /// InventorySync/GetTableData?tableName=Items&amp;rowversion=42.
        /// </summary>
        public const string InvMobileTableDataAsync = "InventorySync/GetTableData?tableName={0}&rowversion={1}";//Table Name & RowVersion mandatory
        /// <summary>
        /// The header and header-details paths run in parallel, each with GetAll, ProcessComplete,
        /// ProcessPushComplete and InsertOrUpdate actions.
        /// </summary>
        public const string InvMobileHeaderSync = "InvMobileHeader/GetAll";


        public const string InvMobileHeaderProcessCompleteSync = "InvMobileHeader/ProcessComplete";
        public const string InvMobileHeaderProcessPushComplete = "InvMobileHeader/ProcessPushComplete";

        public const string InvMobileHeaderInsertOrUpdate = "InvMobileHeader/InsertOrUpdate";

        public const string InvMobileHeaderDetailsSync = "InvMobileHeaderDetails/GetAll";
        public const string InvMobileHeaderDetailsProcessCompleteSync = "InvMobileHeaderDetails/ProcessComplete";
        public const string InvMobileHeaderDetailsProcessPushComplete = "InvMobileHeaderDetails/ProcessPushComplete";
        
        public const string InvMobileHeaderDetailsInsertOrUpdate = "InvMobileHeaderDetails/InsertOrUpdate";

        /// <summary>
        /// Route-group fetches take the row version as {0}, while their lowest-version paths take
        /// no argument; a {0} left unformatted stays in the path as literal text.
        /// </summary>
        public const string RouteGroupSync = "RouteGroup/GetAll?rowVersion={0}";
        public const string RouteGroupSyncLowestVersion = "RouteGroup/GetLowestVersion";
        public const string UserRouteGroupSync = "UserRouteGroup/GetAll?rowVersion={0}";
        public const string UserRouteGroupSyncLowestVersion = "UserRouteGroup/GetLowestVersion";

        /// <summary>
        /// The constant's name says InsertOrUpdate, but the path's action segment is Insert.
        /// </summary>
        public const string InvMobileImagesInsertOrUpdate = "InvMobileImages/Insert";

        #endregion PickTicket/Inventery
    }
}
