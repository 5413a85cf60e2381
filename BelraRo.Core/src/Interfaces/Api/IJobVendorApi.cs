/*
 * Declares remote job vendor reads, either from a row version that defaults to 0 or for one job
 * id, plus the lowest row version.
 */
using BelraRo.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Api
{
    public interface IJobVendorApi
    {
        Task<byte[]> GetLowestRowVersion();
        Task<List<JobVendor>> GetJobVendorsByRowVersion(long rowVersion = 0);
        Task<List<JobVendor>> GetJobVendorsByJobId(int jobId);
    }
}
