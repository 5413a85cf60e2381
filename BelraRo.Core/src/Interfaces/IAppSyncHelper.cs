/*
 * One async contract: sync the named table from row-version data, returning a bool.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BelraRo.Core.Models;

namespace BelraRo.Core.Interfaces
{
    public interface IAppSyncHelper
    {
        Task<bool> SyncTable(List<TableDataMaxRowVersion> tableDataRowVersionResponse, string tableName);

    }
}
