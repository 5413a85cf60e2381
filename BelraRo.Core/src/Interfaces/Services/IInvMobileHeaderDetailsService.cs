/*
 * Declares a single asynchronous sync of all InvMobile header details data.
 */
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Services
{
    public interface IInvMobileHeaderDetailsService
    {
        Task SyncAllInvMobileHeaderDetailsData();
    }
}
