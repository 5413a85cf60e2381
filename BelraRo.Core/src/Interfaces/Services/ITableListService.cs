/*
 * Declares asynchronous sync of table lists, full or by row version, and inactive record removal.
 */
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Services
{
    public interface ITableListService
    {
        Task SyncTableLists();

        Task SyncTableListByRowVersion(long rowVersion = 0);

        Task DeleteAllInActiveRecords();
    }
}
