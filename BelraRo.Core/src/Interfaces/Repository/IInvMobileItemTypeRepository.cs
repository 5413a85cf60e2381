/*
 * IBaseRepository for InvMobile_ItemType, declaring no members of its own.
 */
using BelraRo.Core.Models;

namespace BelraRo.Core.Interfaces.Repository
{
    public interface IInvMobileItemTypeRepository : IBaseRepository<InvMobile_ItemType>
    {
    }
}
