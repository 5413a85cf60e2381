/*
 * Declares reading inventory header details for a device id and user id pair, and reporting
 * completion for that same pair.
 */
using BelraRo.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces
{
    public interface IInvMobileHeaderDetailsApi
    {
        Task<ICollection<InvMobile_HeaderDetails>> GetAllInvMobileHeaderDetailsAsync(string deviceId, string userId);
        Task<bool> ProcessCompleteAsync(string deviceId, string userId);
    }
}
