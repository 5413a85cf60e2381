/*
 * Declares asynchronous sync of InvMobile item barcodes and inactive record removal.
 */
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Services
{
    public interface IInvMobileItemBarcodesService
    {
        Task SyncInvMobileItemBarcodesData();

        Task DeleteAllInActiveRecords();
    }
}
