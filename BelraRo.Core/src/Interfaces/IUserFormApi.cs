/*
 * Declares remote user form reads, either from a row version that defaults to 0 or for one
 * username, plus the lowest row version.
 */
using BelraRo.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces
{
    public interface IUserFormApi
    {
        Task<byte[]> GetLowestRowVersion();
        Task<IEnumerable<UserForm>> GetUserFormsByRowVersions(long rowVersion = 0);
        Task<IEnumerable<UserForm>> GetUserForms(string userName);
    }
}
