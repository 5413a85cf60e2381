/*
 * Declares asynchronous sync of InvMobile header type status data and removal of inactive records.
 */
using BelraRo.Core.Models;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Services
{
    public interface IInvMobileHeaderTypeStatusService
    {
        Task SyncInvMobileHeaderTypeStatusData();

        Task DeleteAllInActiveRecords();
    }
}
