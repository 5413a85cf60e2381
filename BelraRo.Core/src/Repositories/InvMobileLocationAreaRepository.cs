/*
 * Repository for InvMobile_LocationArea rows, adding nothing to BaseRepository over the given
 * IAppDatabase.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;

namespace BelraRo.Core.Repositories
{
    public class InvMobileLocationAreaRepository : BaseRepository<InvMobile_LocationArea>, IInvMobileLocationAreaRepository
    {
        public InvMobileLocationAreaRepository(IAppDatabase context) : base(context)
        {
        }
    }
}
