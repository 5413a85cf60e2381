/*
 * Declares remote reads of job form categories, either filtered by one server id or unfiltered
 * through the parameterless _V2 call.
 */
using BelraRo.Core.Models;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Api
{
    public interface IJobFormCategoryApi
    {
        Task<System.Collections.Generic.IList<JobFormCategory>> GetJobFormCategoriesByServerId(int serverId);

        Task<System.Collections.Generic.IList<JobFormCategory>> GetJobFormCategories_V2();

    }

}
