/*
 * IBaseRepository for M_Personnel, declaring no members of its own.
 */
using BelraRo.Core.Models;

namespace BelraRo.Core.Interfaces.Repository
{
    public interface IPersonnelRepository : IBaseRepository<M_Personnel>
    {
    }
}
