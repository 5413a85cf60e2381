/*
 * Declares the asynchronous contract for syncing form category question queries, settings, user
 * route group and route group data, and for resolving query text, cascade values and default
 * values for one question inside a form submission and one of its categories.
 */
using BelraRo.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Services
{
    public interface IFormCategoryQuestionsQueryService
    {
        Task SyncFormCategoryQuestionsQueryByRowVersion(long rowVersion = 0);

        Task SyncData();

        Task<string> GetQueryForResultData(int QuestionId);

        /// <summary>
        /// Both sortOrder parameters here and on GetDefaultValue fall back to 0 when a caller omits
        /// them.
        /// </summary>
        Task<List<SqlQueryResult>> GetCascadeValues(FormSubmission form, FormSubmissionCategory submissionCategory, int questionId, int sortOrder = 0);

        Task<string> GetDefaultValue(FormSubmission form, FormSubmissionCategory submissionCategory, int questionId, int sortOrder = 0);

        Task<string> GetFormCategoryQuestionsQuery(FormSubmission form, FormSubmissionCategory formCategory, int questionId);

        Task SyncSettingsData();

        Task SyncUserRouteGroupData();

        Task SyncRouteGroupData();
    }
}
