/*
 * Declares job reads, a filtered job read, a job count, syncing from a row version that defaults
 * to 0, and deleting inactive records.
 */
using BelraRo.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces
{
    public interface IJobService
    {
        Task<IEnumerable<Job>> GetJobs();
        Task<IEnumerable<Job>> GetAllActiveJobWhichHasJobForms();
        Task<int> GetJobCount();
        Task SyncJobsByRowVersions(long rowVersion = 0);
        Task DeleteAllInActiveRecords();
    }
}
