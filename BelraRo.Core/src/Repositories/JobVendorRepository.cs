/*
 * Repository for JobVendor rows, adding nothing to BaseRepository's operations.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;

namespace BelraRo.Core.Repositories
{
    public class JobVendorRepository : BaseRepository<JobVendor>, IJobVendorRepository
    {
        public JobVendorRepository(IAppDatabase context) : base(context)
        {
        }
    }
}
