/*
 * IBaseRepository for InvMobile_UserProfile, declaring no members of its own.
 */
using BelraRo.Core.Models;

namespace BelraRo.Core.Interfaces.Repository
{
    public interface IInvMobileUserProfileRepository : IBaseRepository<InvMobile_UserProfile>
    {
    }
}
