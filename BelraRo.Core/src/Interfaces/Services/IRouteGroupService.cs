/*
 * Declares a single asynchronous sync of route groups by row version.
 */
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Services
{
    public interface IRouteGroupService
    {
        Task SyncRouteGroupByRowVersion(long rowVersion = 0);
    }
}
