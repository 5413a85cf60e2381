/*
 * Downloads list tables from the server in row-version pages into the local ListTable repository,
 * and reads the ordered item values linked to a question. SyncListTablesByRowVersion calls itself
 * until a page brings nothing new. It keeps its progress in the row-versions table under
 * "ListTable", and the repeatCall field carries state between those calls. GetListTableItems reads
 * only local data, so it returns whatever the last sync stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Api;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Interfaces.Services;
using BelraRo.Core.Models;

namespace BelraRo.Core.Services
{
    /// <summary>
    /// Syncs list tables by row version (local Id = server Id) and reads the items linked to a
    /// question.
    /// </summary>
    public class ListTableService : ServiceBase, IListTableService
    {
        private readonly IListTableApi _listTableApi;
        private readonly IListTableRepository _listTableRepository;
        private readonly IListTableItemRepository _listTableItemRepository;
        private readonly IQuestionListTableRepository _questionListTableRepository;
        private readonly IRowVersionsRepository _rowVersionsRepository;
        /// <summary>
        /// Set for each page and read after that page is saved; it keeps the value from the
        /// previous call when a page is neither a single row at the requested version nor longer
        /// than one row.
        /// </summary>
        private bool repeatCall;

        public ListTableService(IAppRepositoryManager appRepositoryManager,
            IRowVersionsRepository rowVersionsRepository,
            IListTableRepository listTableRepository,
            IListTableItemRepository listTableItemRepository,
            IQuestionListTableRepository questionListTableRepository,
            IListTableApi listTableApi) : base(appRepositoryManager)
        {
            _rowVersionsRepository = rowVersionsRepository;
            _listTableRepository = listTableRepository;
            _listTableItemRepository = listTableItemRepository;
            _questionListTableRepository = questionListTableRepository;
            _listTableApi = listTableApi;
        }

        public async Task<List<string>> GetListTableItems(int serverQuestionId)
        {
            // Only the first link found for the question is used; with no link the result is an
            // empty list, not null.
            var questionListTable = await _questionListTableRepository.FirstOrDefaultAsync(x => x.QuestionId == serverQuestionId);
            if (questionListTable == null)
            {
                return new List<string>();
            }
            var items = await _listTableItemRepository.FindAllAsync(x => x.ListTableId == questionListTable.ListTableId);
            // Sorted by SortOrder; only the Value strings are returned.
            return items.OrderBy(x => x.SortOrder).Select(x => x.Value).ToList();
        }

        /// <summary>
        /// Same paging as the other row-version syncs: 0 downloads from version 0, any other value
        /// resumes from the stored "ListTable" version.
        /// </summary>
        public async Task SyncListTablesByRowVersion(long rowVersion = 0)
        {
            try
            {
                var stored = await _rowVersionsRepository.FirstOrDefaultAsync(x => x.TableName.Equals("ListTable"));
                // Example: a call with 0 always starts from 0 and later clears the table. A
                // recursive call with 5000 still reads the stored version, which the previous page
                // has just saved as 5000, so the argument only matters as zero or non-zero.
                long currentRowVersion = stored != null && rowVersion != 0 ? stored.LastRwVersion : 0;
                DebugLog.WriteLine("ListTable | ROW VERSION | FOR API CALL | " + currentRowVersion);

                var listTables = await _listTableApi.GetAllListTablesData(currentRowVersion);
                // A single row whose version equals the requested one means the server has nothing
                // newer, so paging stops. BitConverter reads the first eight bytes in the
                // machine's byte order.
                if (listTables.Count == 1 && listTables[0].RwVersion != null && BitConverter.ToInt64(listTables[0].RwVersion, 0) == currentRowVersion)
                {
                    repeatCall = false;
                }
                else if (listTables.Count > 1)
                {
                    repeatCall = true;
                }

                if (listTables.Count == 0)
                {
                    DebugLog.WriteLine("ListTable | NO RECORDS... SO GO FOR NEXT API CALL...");
                    return;
                }
                // A full download replaces the table, so rows deleted on the server also disappear
                // locally. This runs only after a non-empty page, so an empty page or a failed
                // fetch keeps the old rows.
                if (currentRowVersion == 0)
                {
                    await _listTableRepository.DeleteAllAsync();
                }

                long lastRwVersion = 0;
                bool rowFailed = false;
                foreach (var item in listTables)
                {
                    try
                    {
                        // Id and ServerId both take the server id, so a row that arrives again
                        // replaces the existing one rather than duplicating it.
                        await _listTableRepository.InsertOrReplaceAsync(new ListTable
                        {
                            Id = item.Id,
                            ServerId = item.Id,
                            Name = item.Name,
                            RwVersion = item.RwVersion
                        });
                        // After the first failed row the version stops advancing, so the saved
                        // version points to the last row stored before the failure.
                        if (item.RwVersion != null && !rowFailed)
                        {
                            lastRwVersion = BitConverter.ToInt64(item.RwVersion, 0);
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugLog.WriteLine(ex.Message);
                        rowFailed = true;
                    }
                }

                if (lastRwVersion != 0)
                {
                    await _rowVersionsRepository.AddOrUpdateRowVersion("ListTable", lastRwVersion);
                }
                // Recursion happens only for multi-row pages that moved the version forward; the
                // inequality check stops a page that ends at the requested version from calling
                // itself again forever.
                if (repeatCall && lastRwVersion != 0 && lastRwVersion != currentRowVersion)
                {
                    await SyncListTablesByRowVersion(lastRwVersion);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one inside a recursive page, is logged and swallowed, so
                // the caller never receives an exception.
                DebugLog.WriteLine(ex.Message);
            }
        }
    }
}
