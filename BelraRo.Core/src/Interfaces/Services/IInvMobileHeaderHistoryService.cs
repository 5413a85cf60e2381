/*
 * Declares asynchronous sync of InvMobile header history and inactive record removal.
 */
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Services
{
    public interface IInvMobileHeaderHistoryService
    {
        Task SyncInvMobileHeaderHistoryData();

        Task DeleteAllInActiveRecords();
    }
}
