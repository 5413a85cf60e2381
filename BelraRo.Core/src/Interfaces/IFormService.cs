/*
 * Declares form access: reading forms and categories, and fetching forms from the server or
 * syncing them from a row version. Forms can be linked to categories one at a time or as a list,
 * and inactive records can be deleted.
 */
using BelraRo.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces
{
    public interface IFormService
    {
        // local
        Task<IEnumerable<Form>> GetForms();

        Task<IEnumerable<FormCategory>> GetFormCategories();

        Task<IEnumerable<Form>> GetFormsFromServer(long rowVersion = 0);

        Task SyncFormsByRowVersions(long rowVersion = 0);

        Task InsertOrUpdateFormFormCategories(Form form, List<FormCategory> categories);

        Task InsertOrUpdateFormCategory(Form form, List<FormCategory> categories);

        Task InsertOrUpdateFormFormCategory(Form form, FormCategory category);

        Task DeleteAllInActiveRecords();
    }
}
