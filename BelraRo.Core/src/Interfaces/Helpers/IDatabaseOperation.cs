/*
 * Declares helpers that parse query strings into token, replacement and substring models, and that
 * format queries against a form submission and one of its categories.
 */
using BelraRo.Core.Models;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Helpers
{
    public interface IDatabaseOperation
    {
        FormTokenModel GetTokenModel(string query);

        ReplacementModel GetReplacmentModel(string rpString, string replacementString);

        SubStringModel GetSubStringModel(string query);

        /// <summary>
        /// Only the executable form is asynchronous; sortOrder defaults to 0 when omitted.
        /// </summary>
        Task<string> GetFormattedExecutableQuery(FormSubmission formSubmission, FormSubmissionCategory formCategory, string query, int sortOrder = 0);

        string GetFormattedGridQuestionQuery(FormSubmission formSubmission, FormSubmissionCategory formCategory, string query);
    }
}
