/*
 * Repository for JobForm rows, adding nothing to BaseRepository's operations.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;

namespace BelraRo.Core.Repositories
{
    public class JobFormRepository : BaseRepository<JobForm>, IJobFormRepository
    {
        public JobFormRepository(IAppDatabase context) : base(context)
        {
        }
    }
}
