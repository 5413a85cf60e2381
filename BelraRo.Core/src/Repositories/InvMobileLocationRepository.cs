/*
 * Repository for InvMobile_Location rows, adding nothing to BaseRepository over the given
 * IAppDatabase.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;

namespace BelraRo.Core.Repositories
{
    public class InvMobileLocationRepository : BaseRepository<InvMobile_Location>, IInvMobileLocationRepository
    {
        public InvMobileLocationRepository(IAppDatabase context) : base(context)
        {
        }
    }
}
