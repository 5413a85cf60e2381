/*
 * Declares asynchronous sync of InvMobile item Uom data and removal of inactive records.
 */
using BelraRo.Core.Models;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Services
{
    public interface IInvMobileItemUomService
    {
        Task SyncInvMobileItemUomData();

        Task DeleteAllInActiveRecords();
    }
}
