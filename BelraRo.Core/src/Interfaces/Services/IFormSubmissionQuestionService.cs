/*
 * Declares asynchronous save, insert-or-replace, delete and existence lookup for one form
 * submission question; Save and InsertOrReplace are separate members.
 */
using System.Threading.Tasks;
using BelraRo.Core.Models;

namespace BelraRo.Core.Interfaces.Services
{
    public interface IFormSubmissionQuestionService
    {
        Task Save(FormSubmissionQuestion question);

        Task InsertOrReplace(FormSubmissionQuestion question);

        Task Delete(FormSubmissionQuestion question);

        Task<FormSubmissionQuestion> RecordExist(FormSubmissionQuestion question);
    }
}
