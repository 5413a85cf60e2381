/*
 * Repository for InvMobile_ItemType rows, adding nothing to BaseRepository over the given
 * IAppDatabase.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;

namespace BelraRo.Core.Repositories
{
    public class InvMobileItemTypeRepository : BaseRepository<InvMobile_ItemType>, IInvMobileItemTypeRepository
    {
        public InvMobileItemTypeRepository(IAppDatabase context) : base(context)
        {
        }
    }
}
