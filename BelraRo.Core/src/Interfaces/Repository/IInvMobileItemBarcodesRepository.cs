/*
 * IBaseRepository for InvMobile_ItemBarcodes, declaring no members of its own.
 */
using BelraRo.Core.Models;

namespace BelraRo.Core.Interfaces.Repository
{
    public interface IInvMobileItemBarcodesRepository : IBaseRepository<InvMobile_ItemBarcodes>
    {
    }
}
