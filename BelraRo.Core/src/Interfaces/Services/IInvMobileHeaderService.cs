/*
 * Declares a single asynchronous sync of all InvMobile header data.
 */
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Services
{
    public interface IInvMobileHeaderService
    {
        Task SyncAllInvMobileHeaderData();
    }
}
