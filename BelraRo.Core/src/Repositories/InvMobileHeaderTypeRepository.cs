/*
 * Repository for InvMobile_HeaderType rows, adding nothing to BaseRepository over the given
 * IAppDatabase.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;

namespace BelraRo.Core.Repositories
{
    public class InvMobileHeaderTypeRepository : BaseRepository<InvMobile_HeaderType>, IInvMobileHeaderTypeRepository
    {
        public InvMobileHeaderTypeRepository(IAppDatabase context) : base(context)
        {
        }
    }
}
