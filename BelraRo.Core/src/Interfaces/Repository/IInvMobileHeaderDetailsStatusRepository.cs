/*
 * IBaseRepository for InvMobile_HeaderDetailsStatus, declaring no members of its own.
 */
using BelraRo.Core.Models;

namespace BelraRo.Core.Interfaces.Repository
{
    public interface IInvMobileHeaderDetailsStatusRepository : IBaseRepository<InvMobile_HeaderDetailsStatus>
    {
    }
}
