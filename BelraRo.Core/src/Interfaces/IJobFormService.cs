/*
 * Declares reading job forms as view models for one job id, syncing them from a row version or in
 * full, and deleting inactive records.
 */
using BelraRo.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces
{
    public interface IJobFormService
    {
        Task<IList<JobFormViewModel>> GetJobForms(int jobId);

        Task SyncJobFormsByRowVersion(long rowVersion = 0);
        Task SyncAllJobForms();
        Task DeleteAllInActiveRecords();
    }
}
