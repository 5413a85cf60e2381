/*
 * Repository for RouteGroup rows, adding nothing to BaseRepository's operations.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;

namespace BelraRo.Core.Repositories
{
    public class RouteGroupRepository : BaseRepository<RouteGroup>, IRouteGroupRepository
    {
        public RouteGroupRepository(IAppDatabase context) : base(context)
        {
        }
    }
}
