/*
 * Declares progress messages, a full sync, and an inventory sync that takes an optional max row
 * version list, null by default, and an inventory-only flag.
 */
using BelraRo.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces
{
    public interface ISyncDataService
    {
        Task UpdateProgress(string message);
        Task Sync();
        Task SyncInventoryData(List<TableDataMaxRowVersion> tableDataRowVersionResponse = null, bool onlyInventoryDataSync = false);
    }
};
