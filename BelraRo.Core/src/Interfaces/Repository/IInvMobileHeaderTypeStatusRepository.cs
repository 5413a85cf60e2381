/*
 * IBaseRepository for InvMobile_HeaderTypeStatus, declaring no members of its own.
 */
using BelraRo.Core.Models;

namespace BelraRo.Core.Interfaces.Repository
{
    public interface IInvMobileHeaderTypeStatusRepository : IBaseRepository<InvMobile_HeaderTypeStatus>
    {
    }
}
