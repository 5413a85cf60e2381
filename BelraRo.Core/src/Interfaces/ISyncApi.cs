/*
 * Declares one remote call that returns TableDataMaxRowVersion entries for a query string.
 */
using BelraRo.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces
{
    public interface ISyncApi
    {
        Task<List<TableDataMaxRowVersion>> GetAllTablesMaxRowVersions(string query);
    }
}
