/*
 * IBaseRepository for InvMobile_Location, declaring no members of its own.
 */
using BelraRo.Core.Models;

namespace BelraRo.Core.Interfaces.Repository
{
    public interface IInvMobileLocationRepository : IBaseRepository<InvMobile_Location>
    {
    }
}
