/*
 * Declares asynchronous sync of InvMobile inventory and inactive record removal.
 */
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Services
{
    public interface IInvMobileInventoryService
    {
        Task SyncInvMobileInventoryData();

        Task DeleteAllInActiveRecords();
    }
}
