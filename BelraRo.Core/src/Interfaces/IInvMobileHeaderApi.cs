/*
 * Declares reading inventory headers for a device id and user id pair, and reporting completion
 * for that same pair.
 */
using BelraRo.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces
{
    public interface IInvMobileHeaderApi
    {
        Task<ICollection<InvMobile_Header>> GetAllInvMobileHeaderAsync(string deviceId, string userId);
        Task<bool> ProcessCompleteAsync(string deviceId, string userId);
    }
}
