/*
 * Repository for UserFormCategory rows; all behaviour is inherited from BaseRepository.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;

namespace BelraRo.Core.Repositories
{
    public class UserFormCategoryRepository : BaseRepository<UserFormCategory>, IUserFormCategoryRepository
    {
        public UserFormCategoryRepository(IAppDatabase context) : base(context)
        {
        }
    }
}
