/*
 * Declares a single asynchronous sync of user route groups by row version.
 */
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Services
{
    public interface IUserRouteGroupService
    {
        Task SyncUserRouteGroupByRowVersion(long rowVersion = 0);
    }
}
