/*
 * Declares asynchronous sync of InvMobile user profiles and inactive record removal.
 */
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Services
{
    public interface IInvMobileUserProfileService
    {
        Task SyncInvMobileUserProfileData();

        Task DeleteAllInActiveRecords();
    }
}
