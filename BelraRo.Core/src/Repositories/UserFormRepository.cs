/*
 * Repository for UserForm rows, adding nothing to BaseRepository's operations.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;

namespace BelraRo.Core.Repositories
{
    public class UserFormRepository : BaseRepository<UserForm>, IUserFormRepository
    {
        public UserFormRepository(IAppDatabase context) : base(context)
        {
        }
    }
}
