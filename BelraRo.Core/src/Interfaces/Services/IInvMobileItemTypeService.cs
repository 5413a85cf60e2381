/*
 * Declares asynchronous sync of InvMobile item types and inactive record removal.
 */
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Services
{
    public interface IInvMobileItemTypeService
    {
        Task SyncInvMobileItemTypeData();

        Task DeleteAllInActiveRecords();
    }
}
