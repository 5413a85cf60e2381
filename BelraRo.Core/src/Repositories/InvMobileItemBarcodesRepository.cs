/*
 * Repository for InvMobile_ItemBarcodes rows, adding nothing to BaseRepository over the given
 * IAppDatabase.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;

namespace BelraRo.Core.Repositories
{
    public class InvMobileItemBarcodesRepository : BaseRepository<InvMobile_ItemBarcodes>, IInvMobileItemBarcodesRepository
    {
        public InvMobileItemBarcodesRepository(IAppDatabase context) : base(context)
        {
        }
    }
}
