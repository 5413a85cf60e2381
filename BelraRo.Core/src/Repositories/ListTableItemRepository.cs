/*
 * Repository for ListTableItem rows; all behaviour is inherited from BaseRepository.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;

namespace BelraRo.Core.Repositories
{
    public class ListTableItemRepository : BaseRepository<ListTableItem>, IListTableItemRepository
    {
        public ListTableItemRepository(IAppDatabase context) : base(context)
        {
        }
    }
}
