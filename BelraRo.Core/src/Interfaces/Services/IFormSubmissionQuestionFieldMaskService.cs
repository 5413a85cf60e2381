/*
 * Declares asynchronous saving of a question field mask and lookup of one by the original
 * question's server id.
 */
using BelraRo.Core.Models;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Services
{
    public interface IFormSubmissionQuestionFieldMaskService
    {
        Task Save(FormSubmissionQuestionFieldMask mask);

        Task<FormSubmissionQuestionFieldMask> GetMask(int originalFormCategoryQuestionServerId);
    }
}
