/*
 * Declares asynchronous sync of InvMobile location areas and inactive record removal.
 */
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Services
{
    public interface IInvMobileLocationAreaService
    {
        Task SyncInvMobileLocationAreaData();

        Task DeleteAllInActiveRecords();
    }
}
