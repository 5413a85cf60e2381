/*
 * Declares remote reads of form categories, either from a row version that defaults to 0 or as an
 * id array for one form service id.
 */
using BelraRo.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Api
{
    public interface IFormCategoryApi
    {
        Task<byte[]> GetLowestRowVersion();
        Task<ICollection<FormCategory>> GetFormCategories(long rowVersion = 0);
        Task<int[]> GetFormCategoryIdsByFormServiceId(int id);
    }
}
