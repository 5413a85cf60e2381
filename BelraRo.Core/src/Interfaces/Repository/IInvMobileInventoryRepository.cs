/*
 * IBaseRepository for InvMobile_Inventory, declaring no members of its own.
 */
using BelraRo.Core.Models;

namespace BelraRo.Core.Interfaces.Repository
{
    public interface IInvMobileInventoryRepository : IBaseRepository<InvMobile_Inventory>
    {
    }
}
