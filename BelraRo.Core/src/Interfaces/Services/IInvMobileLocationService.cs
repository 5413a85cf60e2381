/*
 * Declares asynchronous sync of InvMobile locations and inactive record removal.
 */
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Services
{
    public interface IInvMobileLocationService
    {
        Task SyncInvMobileLocationData();

        Task DeleteAllInActiveRecords();
    }
}
