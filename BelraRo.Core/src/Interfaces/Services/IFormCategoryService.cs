/*
 * Declares asynchronous reading of form categories and form-to-category links, their sync, and
 * removal of inactive records.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BelraRo.Core.Models;

namespace BelraRo.Core.Interfaces.Services
{
    public interface IFormCategoryService
    {
        Task<ICollection<FormCategory>> GetAllCategories();

        Task SyncFormFormCategory();

        Task<ICollection<FormFormCategory>> GetAllFormFormCategoriesByFormId(int id);

        /// <summary>
        /// Omitting rowVersion passes 0, as it does on SyncFormCategoryByRowVersions below.
        /// </summary>
        Task<ICollection<FormCategory>> GetFormCategories(long rowVersion = 0);

        Task SyncFormCategoryByRowVersions(long rowVersion = 0);

        Task DeleteAllInActiveRecords();
    }
}
