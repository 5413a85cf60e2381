/*
 * Declares remote route group reads: the lowest row version as bytes and groups from a row
 * version.
 */
using BelraRo.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces
{
    public interface IRouteGroupApi
    {
        Task<byte[]> GetLowestRowVersion();
        Task<ICollection<RouteGroup>> GetAllRouteGroupAsync(long rowVersion = 0);
    }
}
