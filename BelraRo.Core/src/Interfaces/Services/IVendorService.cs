/*
 * Declares asynchronous lookup of vendor strings for an entity type and id, and sync by row
 * version.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Services
{
    public interface IVendorService
    {
        Task<List<string>> GetVendors(string entityType, int entityId);

        Task SyncVendorsByRowVersion(long rowVersion = 0);
    }
}
