/*
 * Declares remote job form reads from a row version, plus the lowest row version as bytes.
 */
using BelraRo.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces
{
    public interface IJobFormApi
    {
        Task<byte[]> GetLowestRowVersion();
        Task<ICollection<JobForm>> GetJobFormsFromServer(long rowVersion = 0);
    }
}
