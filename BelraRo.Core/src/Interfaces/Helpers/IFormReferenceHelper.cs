/*
 * Declares refreshing form references and generating a reference string from a form submission and
 * a list of question tokens.
 */
using BelraRo.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Helpers
{
    public interface IFormReferenceHelper
    {
        Task UpdateFormReference();

        Task<string> GenerateFormReference(FormSubmission formSubmissionData, List<string> questionTokens);

    }
}
