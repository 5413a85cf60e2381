/*
 * Declares remote job reads: a lowest row version as bytes and jobs from a row version.
 */
using BelraRo.Core.Models;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Api
{
    public interface IJobApi
    {
        Task<byte[]> GetLowestRowVersion();
        Task<System.Collections.Generic.ICollection<Job>> GetJobs(long rowVersion = 0);
    }
}
