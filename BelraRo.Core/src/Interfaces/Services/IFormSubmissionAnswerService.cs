/*
 * Declares asynchronous save, delete and existence lookup for a single form submission answer.
 */
using System.Threading.Tasks;
using BelraRo.Core.Models;

namespace BelraRo.Core.Interfaces.Services
{
    public interface IFormSubmissionAnswerService
    {
        Task Save(FormSubmissionAnswer formSubmissionAnswer);

        Task Delete(FormSubmissionAnswer formSubmissionAnswer);

        /// <summary>
        /// The lookup yields a FormSubmissionAnswer rather than a bool.
        /// </summary>
        Task<FormSubmissionAnswer> RecordExist(FormSubmissionAnswer formSubmissionAnswer);
    }
}
