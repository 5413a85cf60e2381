/*
 * Declares asynchronous sync of InvMobile images and inactive record removal.
 */
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Services
{
    public interface IInvMobileImagesService
    {
        Task SyncInvMobileImagesData();

        Task DeleteAllInActiveRecords();
    }
}
