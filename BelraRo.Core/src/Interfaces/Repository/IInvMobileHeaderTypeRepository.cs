/*
 * IBaseRepository for InvMobile_HeaderType, declaring no members of its own.
 */
using BelraRo.Core.Models;

namespace BelraRo.Core.Interfaces.Repository
{
    public interface IInvMobileHeaderTypeRepository : IBaseRepository<InvMobile_HeaderType>
    {
    }
}
