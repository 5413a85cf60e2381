/*
 * IBaseRepository for InvMobile_LocationArea, declaring no members of its own.
 */
using BelraRo.Core.Models;

namespace BelraRo.Core.Interfaces.Repository
{
    public interface IInvMobileLocationAreaRepository : IBaseRepository<InvMobile_LocationArea>
    {
    }
}
