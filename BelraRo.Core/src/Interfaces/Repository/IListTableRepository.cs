/*
 * IBaseRepository for ListTable, declaring no members of its own.
 */
using BelraRo.Core.Models;

namespace BelraRo.Core.Interfaces.Repository
{
    public interface IListTableRepository : IBaseRepository<ListTable>
    {
    }
}
