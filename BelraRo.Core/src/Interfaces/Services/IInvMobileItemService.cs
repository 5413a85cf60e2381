/*
 * Declares asynchronous sync of InvMobile item data and removal of inactive records.
 */
using BelraRo.Core.Models;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Services
{
    public interface IInvMobileItemService
    {
        Task SyncInvMobileItemData();

        Task DeleteAllInActiveRecords();
    }
}
