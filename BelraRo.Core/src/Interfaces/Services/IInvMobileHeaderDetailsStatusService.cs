/*
 * Declares asynchronous sync of InvMobile header details status data and removal of inactive
 * records.
 */
using BelraRo.Core.Models;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Services
{
    public interface IInvMobileHeaderDetailsStatusService
    {
        Task SyncInvMobileHeaderDetailsStatusData();

        Task DeleteAllInActiveRecords();
    }
}
