/*
 * Repository for UserRouteGroup rows; all behaviour is inherited from BaseRepository.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;

namespace BelraRo.Core.Repositories
{
    public class UserRouteGroupRepository : BaseRepository<UserRouteGroup>, IUserRouteGroupRepository
    {
        public UserRouteGroupRepository(IAppDatabase context) : base(context)
        {
        }
    }
}
