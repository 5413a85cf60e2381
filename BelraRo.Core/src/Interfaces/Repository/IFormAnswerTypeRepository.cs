/*
 * Adds to the FormAnswerType repository a synchronous lookup from a server id to a local int id.
 */
using BelraRo.Core.Models;

namespace BelraRo.Core.Interfaces.Repository
{
    public interface IFormAnswerTypeRepository : IBaseRepository<FormAnswerType>
    {
        int GetLocalIdByServerId(int serverId);
    }
}
