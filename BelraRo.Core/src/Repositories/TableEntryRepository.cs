/*
 * Repository for TableEntryModel rows, adding nothing to BaseRepository's operations.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;

namespace BelraRo.Core.Repositories
{
    public class TableEntryRepository : BaseRepository<TableEntryModel>, ITableEntryRepository
    {
        public TableEntryRepository(IAppDatabase context) : base(context)
        {
        }
    }
}
