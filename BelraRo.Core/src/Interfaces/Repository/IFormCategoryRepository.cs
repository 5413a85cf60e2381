/*
 * Adds to the base FormCategory repository an async lookup of one category by its server id.
 */
using BelraRo.Core.Models;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Repository
{
    public interface IFormCategoryRepository : IBaseRepository<FormCategory>
    {
        Task<FormCategory> SelectByServerId(int serverId);
    }
}
