/*
 * Declares reading form references, either all or by form id, and syncing them with a query
 * string.
 */
using BelraRo.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces
{
    public interface IFormReferenceService
    {
        Task<IEnumerable<FormReference>> GetFormReferences();
        Task<List<FormReference>> GetFormReferencesByFormId(int formId);
        Task SyncFormReferences(string query);
    }
}
