/*
 * Declares remote user form category reads, either for one user form server id or unfiltered
 * through the parameterless _V2 call.
 */
using BelraRo.Core.Models;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Api
{
    public interface IUserFormCategoryApi
    {
        Task<System.Collections.Generic.IList<UserFormCategory>> GetAllUserFormCategoriesByUserformServerId(int serverId);

        Task<System.Collections.Generic.IList<UserFormCategory>> GetAllUserFormCategory_V2();
    }
}
