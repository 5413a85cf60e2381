/*
 * Builds server URLs by appending a UrlEndPoint endpoint to the client URL stored in preferences,
 * then adding name/value query pairs. Public getters either call Url directly or first pass a
 * plain and a sync endpoint through Pick. Pick asks VersionHelper whether the stored server
 * version reaches 5.0.0. Some table-specific getters instead put the table name or row version
 * into the endpoint path with string.Format. Nothing is cached: each call reads the client URL and
 * the version again, so a changed preference takes effect on the next call.
 */
using System;
using System.Globalization;
using BelraRo.Core.Enums;
using Xamarin.Essentials;

namespace BelraRo.Core.Helpers
{
    /// <summary>
    /// Joins the stored client URL (ending with a slash) with an endpoint; arguments go in as query values.
    /// Where a table has a plain and a Sync/V2 endpoint, servers with differential sync get the Sync/V2 one.
    /// </summary>
    public static class URLHelper
    {
        /// <summary>
        /// Query holds alternating names and values, so callers pass an even count; names go in as
        /// given and only values are escaped. Example: Url(e, "tableName", "A B", "rowVersion", 7L)
        /// yields client URL + e + "?tableName=A%20B&amp;rowVersion=7".
        /// </summary>
        private static string Url(string endPoint, params object[] query)
        {
            // With no stored client URL the default empty string leaves only the endpoint text.
            var url = Preferences.Get(AppPreferences.ClientURL.ToString(), "") + endPoint;
            // Steps by two to handle one name/value pair per pass; an empty query array skips the
            // loop and adds no '?'.
            for (var i = 0; i < query.Length; i += 2)
            {
                // The first pair opens with '?' and later ones with '&'. InvariantCulture keeps
                // numbers such as row versions culture-independent, and a null value becomes an
                // empty string.
                url += (i == 0 ? "?" : "&") + query[i] + "=" + Uri.EscapeDataString(Convert.ToString(query[i + 1], CultureInfo.InvariantCulture) ?? "");
            }
            return url;
        }

        /// <summary>
        /// Chooses the sync endpoint when VersionHelper reports a server version of 5.0.0 or later,
        /// else the plain one; a missing or unparsable stored version picks the plain endpoint.
        /// </summary>
        private static string Pick(string endPoint, string syncEndPoint)
        {
            return VersionHelper.CanSupportDifferentialSync() ? syncEndPoint : endPoint;
        }

        /// <summary>
        /// Escapes a value placed into the endpoint path by string.Format; null becomes an empty
        /// segment.
        /// </summary>
        private static string Escape(string value)
        {
            return Uri.EscapeDataString(value ?? "");
        }

        /// <summary>
        /// Fixed endpoints with no query and no version switch.
        /// </summary>
        public static string GetAccountStatusUrl() => Url(UrlEndPoint.AccountStatus);
        public static string GetPingUrl() => Url(UrlEndPoint.Ping);
        public static string GetVersioningUrl() => Url(UrlEndPoint.Versioning);

        /// <summary>
        /// rowVersion goes in as a query value on whichever endpoint Pick chose; e.g. GetJobUrl(0)
        /// on a server at 5.0.0 or later gives client URL + JobSync + "?rowVersion=0".
        /// </summary>
        public static string GetJobUrl(long rowVersion) => Url(Pick(UrlEndPoint.Job, UrlEndPoint.JobSync), "rowVersion", rowVersion);
        /// <summary>
        /// Lowest-version getters take no arguments and skip Pick, so they use the same endpoint
        /// whatever the server version.
        /// </summary>
        public static string GetJobSyncLowestVersionUrl() => Url(UrlEndPoint.JobSyncLowestVersion);
        public static string GetFormUrl(long rowVersion) => Url(Pick(UrlEndPoint.Form, UrlEndPoint.FormSync), "rowVersion", rowVersion);
        public static string GetFormLowestRowVersionUrl() => Url(UrlEndPoint.FormSyncLowestVersion);
        public static string GetFormAnswerValueTypeUrl(long rowVersion) => Url(Pick(UrlEndPoint.FormAnswerValueType, UrlEndPoint.FormAnswerValueTypeSync), "rowVersion", rowVersion);
        public static string GetFormAnswerValueTypeSyncLowestVersionUrl() => Url(UrlEndPoint.FormAnswerValueTypeSyncLowestVersion);
        public static string GetFormCategoryUrl(long rowVersion) => Url(Pick(UrlEndPoint.FormCategory, UrlEndPoint.FormCategorySync), "rowVersion", rowVersion);
        public static string GetFormCategorySyncLowestVersionUrl() => Url(UrlEndPoint.FormCategorySyncLowestVersion);
        /// <summary>
        /// Id lookups use the plain endpoint with an "id" query value, whatever the server version.
        /// </summary>
        public static string GetFormFormCategoryByFormIdUrl(int id) => Url(UrlEndPoint.FormFormCategory, "id", id);
        public static string GetSystemUserUrl(long rowVersion) => Url(Pick(UrlEndPoint.SystemUser, UrlEndPoint.SystemUserSync), "rowVersion", rowVersion);
        public static string GetSystemUserSyncLowestVersionUrl() => Url(UrlEndPoint.SystemUserSyncLowestVersion);
        /// <summary>
        /// User forms have no Pick: lookup by user name always uses UserForm, and lookup by row
        /// version always uses UserFormSync.
        /// </summary>
        public static string GetUserFormsByUsernameUrl(string userName) => Url(UrlEndPoint.UserForm, "userName", userName);
        public static string GetUserFormsByRowVersionUrl(long rowVersion) => Url(UrlEndPoint.UserFormSync, "rowVersion", rowVersion);
        public static string GetUserFormSyncLowestVersionUrl() => Url(UrlEndPoint.UserFormSyncLowestVersion);
        public static string GetJobFormUrl(long rowVersion) => Url(Pick(UrlEndPoint.JobForm, UrlEndPoint.JobFormSync), "rowVersion", rowVersion);
        public static string GetJobFormSyncLowestVersionUrl() => Url(UrlEndPoint.JobFormSyncLowestVersion);
        public static string GetFormCategoryQuestionUrl(long rowVersion) => Url(Pick(UrlEndPoint.FormCategoryQuestion, UrlEndPoint.FormCategoryQuestionSync), "rowVersion", rowVersion);
        public static string GetFormCategoryQuestionSyncLowestVersionUrl() => Url(UrlEndPoint.FormCategoryQuestionSyncLowestVersion);

        /// <summary>
        /// ListTable and QuestionListTable switch by version; list items, like user forms, split
        /// into an id lookup and a row-version lookup that always uses the sync endpoint.
        /// </summary>
        public static string GetListTableUrl(long rowVersion) => Url(Pick(UrlEndPoint.ListTable, UrlEndPoint.ListTableSync), "rowVersion", rowVersion);
        public static string GetListTableSyncLowestVersionUrl() => Url(UrlEndPoint.ListTableSyncLowestVersion);
        public static string GetListTableItemsByIdUrl(int id) => Url(UrlEndPoint.ListTableItem, "id", id);
        public static string GetListTableItemsByRowVersionUrl(long rowVersion) => Url(UrlEndPoint.ListTableItemSync, "rowVersion", rowVersion);
        public static string GetListTableItemSyncLowestVersionUrl() => Url(UrlEndPoint.ListTableItemSyncLowestVersion);
        public static string GetQuestionListTableUrl(long rowVersion) => Url(Pick(UrlEndPoint.QuestionListTable, UrlEndPoint.QuestionListTableSync), "rowVersion", rowVersion);
        public static string GetQuestionListTableSyncLowestVersionUrl() => Url(UrlEndPoint.QuestionListTableSyncLowestVersion);

        /// <summary>
        /// Question queries never switch by version; the category id goes in as the "id" query
        /// value.
        /// </summary>
        public static string GetFormCategoryQuestionsQueryByCategoryIdUrl(int id) => Url(UrlEndPoint.FormCategoryQuestionQuery, "id", id);
        public static string GetFormCategoryQuestionsQueryByRowVersionUrl(long rowVersion) => Url(UrlEndPoint.FormCategoryQuestionQuerySync, "rowVersion", rowVersion);
        public static string GetFormCategoryQuestionQuerySyncLowestVersionUrl() => Url(UrlEndPoint.FormCategoryQuestionQuerySyncLowestVersion);
        /// <summary>
        /// The query text is escaped as a value, so spaces, '&amp;' or '=' inside it stay within
        /// the single query value.
        /// </summary>
        public static string GetFormCategoryQuestionQueryResultUrl(string query) => Url(UrlEndPoint.FormCategoryQuestionQueryResult, "query", query);
        /// <summary>
        /// Builds the same URL as GetFormCategoryQuestionQueryResultUrl for the same argument.
        /// </summary>
        public static string GetFormReferenceUrl(string query) => Url(UrlEndPoint.FormCategoryQuestionQueryResult, "query", query);

        /// <summary>
        /// Personnel has only a sync endpoint, used for every server version.
        /// </summary>
        public static string GetPersonnelUrl(long rowVersion) => Url(UrlEndPoint.PersonnelSync, "rowVersion", rowVersion);
        public static string GetPersonnelSyncLowestVersionUrl() => Url(UrlEndPoint.PersonnelSyncLowestVersion);

        public static string GetTableListUrl(long rowVersion) => Url(Pick(UrlEndPoint.TableList, UrlEndPoint.TableListSync), "rowVersion", rowVersion);
        public static string GetTableListSyncLowestVersionUrl() => Url(UrlEndPoint.TableListSyncLowestVersion);
        public static string GetQuestionTableListUrl(long rowVersion) => Url(Pick(UrlEndPoint.QuestionTableList, UrlEndPoint.QuestionTableListSync), "rowVersion", rowVersion);
        public static string GetQuestionTableListSyncLowestVersionUrl() => Url(UrlEndPoint.QuestionTableListSyncLowestVersion);
        /// <summary>
        /// The table name is sent as an escaped query value, not in the path.
        /// </summary>
        public static string GetTableEntriesByTableNameUrl(string tableName) => Url(UrlEndPoint.TableEntry, "tableName", tableName);
        /// <summary>
        /// Two pairs in order; e.g. ("T", 5) ends in "?tableName=T&amp;rowVersion=5".
        /// </summary>
        public static string GetTableEntriesByRowVersionUrl(string tableName, long rowVersion) => Url(UrlEndPoint.TableEntrySync, "tableName", tableName, "rowVersion", rowVersion);
        /// <summary>
        /// Only the table name is sent when asking for the lowest row version.
        /// </summary>
        public static string GetTableEntryLowestRowVersionUrl(string tableName) => Url(UrlEndPoint.TableEntrySyncLowestVersion, "tableName", tableName);

        public static string GetVendorUrl(long rowVersion) => Url(Pick(UrlEndPoint.Vendor, UrlEndPoint.VendorSync), "rowVersion", rowVersion);
        public static string GetVendorSyncLowestVersionUrl() => Url(UrlEndPoint.VendorSyncLowestVersion);
        /// <summary>
        /// The job id goes in under the query name "id", like the other id lookups.
        /// </summary>
        public static string GetJobVendorByJobIdUrl(int jobId) => Url(UrlEndPoint.JobVendor, "id", jobId);
        public static string GetJobVendorByRowVersionUrl(long rowVersion) => Url(UrlEndPoint.JobVendorSync, "rowVersion", rowVersion);
        public static string GetJobVendorSyncLowestVersionUrl() => Url(UrlEndPoint.JobVendorSyncLowestVersion);

        public static string GetUserFormCategoryByUserFormIdUrl(int id) => Url(UrlEndPoint.UserFormCategory, "id", id);
        /// <summary>
        /// The "All" getters use the sync endpoint and send no id or row version.
        /// </summary>
        public static string GetAllUserFormCategoryUrl() => Url(UrlEndPoint.UserFormCategorySync);
        public static string GetJobFormCategoryByJobFormIdUrl(int id) => Url(UrlEndPoint.JobFormCategory, "id", id);
        public static string GetAllJobFormCategoryUrl() => Url(UrlEndPoint.JobFormCategorySync);
        public static string GetSystemFeatureUrl() => Url(UrlEndPoint.SystemFeature);

        /// <summary>
        /// Question auto-increment settings switch by version like the other row-version getters.
        /// </summary>
        public static string GetQuestionAutoIncrementUrl(long rowVersion) => Url(Pick(UrlEndPoint.QuestionAutoIncrement, UrlEndPoint.QuestionAutoIncrementSync), "rowVersion", rowVersion);
        public static string GetQuestionAutoIncrementSyncLowestVersionUrl() => Url(UrlEndPoint.QuestionAutoIncrementSyncLowestVersion);
        /// <summary>
        /// The request URL has no query and no version switch.
        /// </summary>
        public static string GetAutoIncrementRequestUrl() => Url(UrlEndPoint.AutoIncrementRequest);

        public static string GetFormSubmissionUrl() => Url(UrlEndPoint.FormSubmission);
        /// <summary>
        /// These three "Updated" getters switch to their _V2 endpoints on servers at 5.0.0 or
        /// later; the plain FormSubmission URL above never switches.
        /// </summary>
        public static string GetUpdatedFormSubmissionUrl() => Url(Pick(UrlEndPoint.UpdatedFormSubmission, UrlEndPoint.UpdatedFormSubmission_V2));
        public static string GetUpdatedFormSubmissionImageUrl() => Url(Pick(UrlEndPoint.UpdatedFormSubmissionImage, UrlEndPoint.UpdatedFormSubmissionImage_V2));
        public static string GetUpdatedFinalizeFormSubmissionUrl() => Url(Pick(UrlEndPoint.UpdatedFinalizeFormSubmission, UrlEndPoint.UpdatedFinalizeFormSubmission_V2));
        public static string GetDashboardTileUrl() => Url(UrlEndPoint.DashboardTile);

        /// <summary>
        /// InvMobile table URLs fill the escaped table name, and for data also the row version,
        /// into the endpoint through string.Format, so they rely on its {0} and {1} placeholders
        /// rather than a query string.
        /// </summary>
        public static string GetInvMobileLowestVersionUrl(string tableName) => Url(string.Format(UrlEndPoint.InvMobileLowestVersion, Escape(tableName)));
        /// <summary>
        /// Example: table name "A B" becomes "A%20B" inside the path before the client URL is
        /// prepended.
        /// </summary>
        public static string GetInvMobileDataUrl(string tableName, long rowVersion) => Url(string.Format(UrlEndPoint.InvMobileTableDataAsync, Escape(tableName), rowVersion));
        /// <summary>
        /// Device and user ids go in as escaped query values, deviceId first.
        /// </summary>
        public static string GetInvMobileHeaderUrl(string deviceId, string userId) => Url(UrlEndPoint.InvMobileHeaderSync, "deviceId", deviceId, "userId", userId);
        public static string GetInvMobileHeaderProcessCompleteUrl(string deviceId, string userId) => Url(UrlEndPoint.InvMobileHeaderProcessCompleteSync, "deviceId", deviceId, "userId", userId);
        /// <summary>
        /// Push-complete getters put headerId as the first query pair, ahead of deviceId and
        /// userId.
        /// </summary>
        public static string GetInvMobileHeaderProcessPushCompleteUrl(string headerId, string deviceId, string userId) => Url(UrlEndPoint.InvMobileHeaderProcessPushComplete, "headerId", headerId, "deviceId", deviceId, "userId", userId);
        public static string GetInvMobileHeaderInsertOrUpdateUrl(string deviceId, string userId) => Url(UrlEndPoint.InvMobileHeaderInsertOrUpdate, "deviceId", deviceId, "userId", userId);
        public static string GetInvMobileHeaderDetailsUrl(string deviceId, string userId) => Url(UrlEndPoint.InvMobileHeaderDetailsSync, "deviceId", deviceId, "userId", userId);
        public static string GetInvMobileHeaderDetailsProcessCompleteUrl(string deviceId, string userId) => Url(UrlEndPoint.InvMobileHeaderDetailsProcessCompleteSync, "deviceId", deviceId, "userId", userId);
        public static string GetInvMobileHeaderDetailsProcessPushCompleteUrl(string headerId, string deviceId, string userId) => Url(UrlEndPoint.InvMobileHeaderDetailsProcessPushComplete, "headerId", headerId, "deviceId", deviceId, "userId", userId);
        public static string GetInvMobileHeaderDetailsInsertOrUpdateUrl(string deviceId, string userId) => Url(UrlEndPoint.InvMobileHeaderDetailsInsertOrUpdate, "deviceId", deviceId, "userId", userId);
        /// <summary>
        /// The image upload URL carries no query values.
        /// </summary>
        public static string GetInvMobileHeaderImageInsertOrUpdateUrl() => Url(UrlEndPoint.InvMobileImagesInsertOrUpdate);

        /// <summary>
        /// Route groups place rowVersion into the endpoint path through string.Format instead of a
        /// query value, and never switch by version.
        /// </summary>
        public static string GetRouteGroupUrl(long rowVersion) => Url(string.Format(UrlEndPoint.RouteGroupSync, rowVersion));
        public static string GetRouteGroupLowestVersionUrl() => Url(UrlEndPoint.RouteGroupSyncLowestVersion);
        /// <summary>
        /// Same pattern for user route groups: row version in the path, and a lowest-version URL
        /// with no arguments.
        /// </summary>
        public static string GetUserRouteGroupUrl(long rowVersion) => Url(string.Format(UrlEndPoint.UserRouteGroupSync, rowVersion));
        public static string GetUserRouteGroupLowestVersionUrl() => Url(UrlEndPoint.UserRouteGroupSyncLowestVersion);
    }
}
