/*
 * Declares asynchronous sync of InvMobile header types and inactive record removal.
 */
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Services
{
    public interface IInvMobileHeaderTypeService
    {
        Task SyncInvMobileHeaderTypeData();

        Task DeleteAllInActiveRecords();
    }
}
