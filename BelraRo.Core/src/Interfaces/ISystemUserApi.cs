/*
 * Declares remote system user reads from a row version, plus the lowest row version as bytes.
 */
using BelraRo.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces
{
    public interface ISystemUserApi
    {
        Task<byte[]> GetLowestRowVersion();
        Task<IList<SystemUser>> GetAllSystemUsers(long rowVersion = 0);
    }
}
