/*
 * IBaseRepository for InvMobile_HeaderHistory, declaring no members of its own.
 */
using BelraRo.Core.Models;

namespace BelraRo.Core.Interfaces.Repository
{
    public interface IInvMobileHeaderHistoryRepository : IBaseRepository<InvMobile_HeaderHistory>
    {
    }
}
