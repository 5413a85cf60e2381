/*
 * Repository for ListTable rows, adding nothing to BaseRepository's operations.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;

namespace BelraRo.Core.Repositories
{
    public class ListTableRepository : BaseRepository<ListTable>, IListTableRepository
    {
        public ListTableRepository(IAppDatabase context) : base(context)
        {
        }
    }
}
