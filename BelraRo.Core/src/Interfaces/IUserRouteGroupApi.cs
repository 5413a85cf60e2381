/*
 * Declares remote user route group reads: the lowest row version as bytes and groups from a row
 * version.
 */
using BelraRo.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces
{
    public interface IUserRouteGroupApi
    {
        Task<byte[]> GetLowestRowVersion();
        Task<ICollection<UserRouteGroup>> GetAllUserRouteGroupAsync(long rowVersion = 0);
    }
}
