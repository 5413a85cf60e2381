/*
 * Declares two asynchronous syncs of job form categories, the second suffixed _V2.
 */
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Services
{
    public interface IJobFormCategoryService
    {
        Task SyncJobFormCategories();

        Task SyncJobFormCategories_V2();
    }
}
