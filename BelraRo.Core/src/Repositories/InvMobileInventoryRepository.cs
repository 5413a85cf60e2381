/*
 * Repository for InvMobile_Inventory rows, adding nothing to BaseRepository over the given
 * IAppDatabase.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;

namespace BelraRo.Core.Repositories
{
    public class InvMobileInventoryRepository : BaseRepository<InvMobile_Inventory>, IInvMobileInventoryRepository
    {
        public InvMobileInventoryRepository(IAppDatabase context) : base(context)
        {
        }
    }
}
