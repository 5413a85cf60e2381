/*
 * Declares asynchronous sync, addition and inactive-record removal for table entries.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BelraRo.Core.Models;

namespace BelraRo.Core.Interfaces.Services
{
    public interface ITableEntryService
    {
        Task SyncAllTableEntryItems();

        /// <summary>
        /// Both parameters are optional: rowVersion defaults to 0 and response to null.
        /// </summary>
        Task SyncAllTableEntriesByRowVersion(long rowVersion = 0, List<TableDataMaxRowVersion> response = null);

        Task AddTableEntries(TableList table);

        /// <summary>
        /// The only synchronous member; it returns SqlQueryResult rows directly for a job number
        /// and user id rather than a task.
        /// </summary>
        List<SqlQueryResult> GetTableItemsFromQuestionTableListEntity(QuestionTableList questionTableListEntity, string jobNumber, string userId);

        Task DeleteAllInActiveRecords();
    }
}
