/*
 * Repository for InvMobile_HeaderHistory rows, adding nothing to BaseRepository over the given
 * IAppDatabase.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;

namespace BelraRo.Core.Repositories
{
    public class InvMobileHeaderHistoryRepository : BaseRepository<InvMobile_HeaderHistory>, IInvMobileHeaderHistoryRepository
    {
        public InvMobileHeaderHistoryRepository(IAppDatabase context) : base(context)
        {
        }
    }
}
