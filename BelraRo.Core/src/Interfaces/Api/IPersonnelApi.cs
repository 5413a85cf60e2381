/*
 * Declares remote personnel reads: a lowest row version as bytes and personnel rows from a row
 * version.
 */
using BelraRo.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Api
{
    public interface IPersonnelApi
    {
        Task<byte[]> GetLowestRowVersion();
        Task<ICollection<M_Personnel>> GetAllPersonnelByRowVersion(long rowVersion = 0);
    }
}
