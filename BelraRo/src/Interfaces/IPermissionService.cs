/*
 * Requests a Plugin.Permissions permission and yields a boolean result asynchronously.
 */
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace BelraRo.Interfaces
{
    public interface IPermissionService
    {
        public Task<bool> GetPermission(Permission permission);
    }
}
