/*
 * Declares user lookups, namely an id from a username and the current user, a user selection for
 * routes, and syncs from a row version or in full.
 */
using BelraRo.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces
{
    public interface ISystemUserService
    {
        Task <string> GetUserId(string userName);
        Task <SystemUser> GetCurrentUser();
        Task SyncSystemUserByRowVersions(long rowVersion = 0);
        Task<IEnumerable<SystemUser>> SelectUsersForRoute();
        Task SyncAllSystemUsers();
    }
}
