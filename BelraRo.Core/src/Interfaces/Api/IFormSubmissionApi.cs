/*
 * Declares remote submission calls. Every form argument is typed object, so the interface itself
 * puts no type check on the payload.
 */
using BelraRo.Core.Models;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Api
{
    public interface IFormSubmissionApi
    {
        Task<int> Post(object form);
        Task<FormSubmissionAssociationModel> RePost(object form);
        Task<string> PostImageQuestion(object formSubmissionQuestion);

        Task<string> FinalizeForm(object formSubmission);
    }
}
