/*
 * Repository for FormCategory rows, with one extra lookup by server id.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;
using System.Threading.Tasks;

namespace BelraRo.Core.Repositories
{
    public class FormCategoryRepository : BaseRepository<FormCategory>, IFormCategoryRepository
    {
        public FormCategoryRepository(IAppDatabase context) : base(context)
        {
        }

        /// <summary>
        /// Passes the base task through without awaiting it; the task completes with null if no
        /// category matches or the query fails.
        /// </summary>
        public Task<FormCategory> SelectByServerId(int serverId)
        {
            return FirstOrDefaultAsync(a => a.ServerId == serverId);
        }
    }
}
