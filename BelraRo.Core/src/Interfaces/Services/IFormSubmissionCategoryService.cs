/*
 * Declares one asynchronous operation that saves a form submission category.
 */
using BelraRo.Core.Models;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Services
{
    public interface IFormSubmissionCategoryService
    {
        Task Save(FormSubmissionCategory category);
    }
}
