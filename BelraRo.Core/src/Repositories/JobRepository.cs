/*
 * Repository for Job rows, adding nothing to BaseRepository's operations.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;

namespace BelraRo.Core.Repositories
{
    public class JobRepository : BaseRepository<Job>, IJobRepository
    {
        public JobRepository(IAppDatabase context) : base(context)
        {
        }
    }
}
