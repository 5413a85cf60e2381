/*
 * Repository for InvMobile_UserProfile rows, adding nothing to BaseRepository over the given
 * IAppDatabase.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;

namespace BelraRo.Core.Repositories
{
    public class InvMobileUserProfileRepository : BaseRepository<InvMobile_UserProfile>, IInvMobileUserProfileRepository
    {
        public InvMobileUserProfileRepository(IAppDatabase context) : base(context)
        {
        }
    }
}
