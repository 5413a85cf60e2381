/*
 * Declares asynchronous sync of job vendors, either all of them or by row version.
 */
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Services
{
    public interface IJobVendorService
    {
        Task SyncAllJobVendors();

        Task SyncJobVendorsByRowVersion(long rowVersion = 0);
    }
}
