/*
 * Repository for FormAnswerType rows that adds a blocking lookup from a server id to the local id.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;
namespace BelraRo.Core.Repositories
{
    public class FormAnswerTypeRepository : BaseRepository<FormAnswerType>, IFormAnswerTypeRepository
    {
        public FormAnswerTypeRepository(IAppDatabase context) : base(context)
        {
        }

        /// <summary>
        /// Waits on the async lookup. Yields 0 when no row matches or when the lookup failed,
        /// because the base method returns null in both cases.
        /// </summary>
        public int GetLocalIdByServerId(int serverId)
        {
            var result = this.FirstOrDefaultAsync(a => a.ServerId == serverId).Result;
            if (result != null)
                return result.Id;
            return 0;
        }
    }
}
