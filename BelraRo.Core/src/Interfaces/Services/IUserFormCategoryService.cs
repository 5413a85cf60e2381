/*
 * Declares two asynchronous syncs of user form categories, the second suffixed _V2.
 */
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Services
{
    public interface IUserFormCategoryService
    {
        Task SyncUserFormCategories();

        Task SyncUserFormCategories_V2();
    }
}
