/*
 * Mirrors a server-side catalogue of dynamic tables into the local database. Each TableList record
 * carries a table name and a comma-separated column definition, and the service both stores the
 * record through the repository and issues raw CREATE/DROP TABLE SQL for it. SyncTableLists
 * rebuilds everything from row version 0. SyncTableListByRowVersion pages forward from the last
 * stored row version: it updates changed records, creates each table and its "_temp" twin, saves
 * the highest row version seen and calls itself for the next page. Errors on individual SQL
 * statements are logged and skipped, so one bad table does not stop the rest.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Api;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Interfaces.Services;
using BelraRo.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BelraRo.Core.Services
{
    public class TableListService : ServiceBase, ITableListService
    {
        IAppDatabase _appDatabase;
        private readonly ITableListApi _tableListApi;
        private readonly IRowVersionsRepository _rowVersionsRepository;
        private readonly ITableListRepository _tableListRepository;
        /// <summary>
        /// Instance state shared between calls and across the recursive paging in
        /// SyncTableListByRowVersion; repeatCall keeps its previous value when a page matches
        /// neither of the cases that set it.
        /// </summary>
        private bool repeatCall;
        /// <summary>
        /// Start row version of the current page; it keeps its previous value when no stored entry
        /// exists and the API returns null.
        /// </summary>
        private long _rowVersion;
        public TableListService(IAppRepositoryManager appRepositoryManager, IAppDatabase appDatabase, IRowVersionsRepository rowVersionsRepository,
            ITableListRepository tableListRepository, ITableListApi tableListApi) : base(appRepositoryManager)
        {
            _tableListApi = tableListApi;
            _rowVersionsRepository = rowVersionsRepository;
            _tableListRepository = tableListRepository;
            _appDatabase = appDatabase;
        }

        public async Task SyncTableLists()
        {
            try
            {
                // Row version 0 asks for every entity, so this is a full snapshot used to rebuild
                // from scratch.
                IList<TableList> serverTableLists = await _tableListApi.GetAllTableListEntities(0);

                var existingTableLists = await _tableListRepository.AllAsync();
                foreach (TableList existingTableList in existingTableLists)
                {
                    // Drop failures, for example for a table that does not exist, are logged so
                    // the remaining tables are still dropped.
                    string dropTable = $"DROP TABLE {QuoteIdentifier(existingTableList.Name)}";
                    try
                    {
                        _appDatabase.ExecuteSql(dropTable);
                    }
                    catch (Exception e)
                    {
                        DebugLog.WriteLine(e.Message);
                    }
                }

                // The server list was fetched first, so a failed fetch aborts through the outer
                // catch before any local record or table is removed.
                await _tableListRepository.DeleteAllAsync();

                // ServerId keeps the server's Id; unlike the row-version sync, no Id column is
                // prefixed to Properties here.
                var existingEntities = serverTableLists.Select(tableList =>
                    new TableList { Name = tableList.Name, Properties = tableList.Properties, ServerId = tableList.Id });
                await _tableListRepository.InsertAllAsync(existingEntities);

                foreach (var item in serverTableLists)
                {
                    string createTable = $"CREATE TABLE {QuoteIdentifier(item.Name)} ( ";
                    string[] property = item.Properties.Split(',');

                    for (int i = 0; i < property.Length; i++)
                    {
                        // Joins the columns with ", " and no trailing comma, so Properties "A
                        // int,B text" builds CREATE TABLE "T" ( A int, B text).
                        if (i == property.Count() - 1)
                            createTable += property[i];
                        else
                            createTable += property[i] + ", ";
                    }

                    createTable += ")";


                    try
                    {
                        _appDatabase.ExecuteSql(createTable);
                    }
                    catch (Exception e)
                    {
                        DebugLog.WriteLine(e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                DebugLog.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Returns with nothing changed when the page is empty; exceptions from the row-version
        /// lookup or the API fetch are not caught here and reach the caller.
        /// </summary>
        public async Task SyncTableListByRowVersion(long rowVersion = 0)
        {
            // Fetch All RowVersions List
            List<RowVersions> rowVersionsList = await _rowVersionsRepository.AllAsync();

            // The entry named "TableList" holds the last page end for this catalogue; entries
            // named after individual tables are handled further down.
            RowVersions tableListRowVersion = rowVersionsList.Find(
                x => x.TableName.Equals("TableList")
            );

            //Set Last Row Version
            if (tableListRowVersion != null)
            {
                _rowVersion = tableListRowVersion.LastRwVersion;
            }
            else
            {
                //Get Lowest Row Version from the API
                byte[] rv = await _tableListApi.GetLowestRowVersion();
                if (rv != null)
                {
                    // BitConverter reads the first 8 bytes in machine byte order and throws if the
                    // array is shorter.
                    _rowVersion = BitConverter.ToInt64(rv, 0);
                }
            }

            DebugLog.WriteLine("TableList | ROW VERSION | FOR API CALL | " + _rowVersion.ToString());

            IList<TableList> tableListsItems = await _tableListApi.GetAllTableListEntities(_rowVersion);
            var existingTables = await _tableListRepository.AllAsync();
            //When API returns only one record, check if this record has same RowVersion as RowVersion passes to API
            if (tableListsItems != null && tableListsItems.Count() == 1)
            {
                // A single record whose row version equals the start version means the previous
                // page end came back again, so paging stops after this call.
                byte[] rwVersion = tableListsItems.FirstOrDefault().RwVersion;
                if (rwVersion != null)
                {
                    long rowVer = BitConverter.ToInt64(rwVersion, 0);
                    if (rowVer == _rowVersion)
                    {
                        repeatCall = false;
                    }
                }
            }
            else if (tableListsItems != null && tableListsItems.Count() > 1)
            {
                // More than one record means further pages may exist, so another call follows once
                // this page is saved.
                repeatCall = true;
            }

            List<long> rwVersions = new List<long>();

            //If there are no records, then there's nothing to save in database
            if (tableListsItems == null || tableListsItems != null && !tableListsItems.Any())
            {
                DebugLog.WriteLine("TableList | NO RECORDS... SO GO FOR NEXT API CALL...");
                return;
            }

            //Delete all records when sync process starts first time
            if (_rowVersion == 0)
            {
                // Row version 0 means there is neither a stored page end nor a lowest version from
                // the API, so the catalogue is rebuilt from scratch.
                await _tableListRepository.DeleteAllAsync();
            }

            DebugLog.WriteLine("TableList | TOTAL COUNT | " + tableListsItems.Count.ToString());

            if (_rowVersion == 0)
            {
                foreach (TableList item in existingTables)
                {
                    string dropTable = $"DROP TABLE {QuoteIdentifier(item.Name)}";
                    try
                    {
                        _appDatabase.ExecuteSql(dropTable);
                    }
                    catch (Exception e)
                    {
                        DebugLog.WriteLine(e.Message);
                    }
                }
                // Emptying the in-memory list sends every incoming item to InsertAsync below,
                // because the lookup by ServerId then finds nothing.
                existingTables.Clear();
            }

            foreach (TableList item in tableListsItems)
            {
                try
                {
                    // Every dynamic table gets a leading Id column, and the stored Properties
                    // include it.
                    var existingProperties = "Id nvarchar(500), " + item.Properties;
                    // Populate Database Entities
                    TableList tableListModel = new TableList
                    {
                        Name = item.Name,
                        ServerId = item.Id,
                        IsActive = item.IsActive,
                        Properties = existingProperties,
                        RwVersion = item.RwVersion
                    };

                    // Records are matched by ServerId, not by table name.
                    var existingTableListModel = existingTables.Find(x => x.ServerId == tableListModel.ServerId);

                    // On every fetch, it checks if existing entity is already present or not.
                    // If already exist then it won't save to database instead update
                    if (existingTableListModel != null)
                    {
                        // Check whether RowVersion from DB is same as received from server.
                        // Update if it's not same
                        if (tableListModel.RwVersion != null && existingTableListModel.RwVersion != null)
                        {
                            var rowversionFromServer = BitConverter.ToInt64(tableListModel.RwVersion, 0);
                            var rowversionFromDb = BitConverter.ToInt64(existingTableListModel.RwVersion, 0);
                            // An unchanged row version leaves both the record and its table
                            // untouched; the CREATE TABLE further down then fails on the existing
                            // table and is logged.
                            if (rowversionFromServer != rowversionFromDb)
                            {
                                // Keeps the local primary key so UpdateAsync overwrites the stored
                                // row instead of adding a new one.
                                tableListModel.Id = existingTableListModel.Id;
                                await _tableListRepository.UpdateAsync(tableListModel);

                                #region Delete TableList
                                try
                                {
                                    // The table and its temp twin are dropped so the CREATE TABLE
                                    // statements below rebuild them with the new columns; their
                                    // existing rows are discarded.
                                    var deleteQuery = $"DROP TABLE {QuoteIdentifier(item.Name)}";
                                    _appDatabase.ExecuteSql(deleteQuery);
                                    _appDatabase.ExecuteSql($"DROP TABLE IF EXISTS {QuoteIdentifier(item.Name + "_temp")}");
                                    var rowVersionItem = rowVersionsList.Find(
                                                            x => x.TableName.Equals(item.Name)
                                                        );

                                    if (rowVersionItem != null)
                                    {
                                        // The in-memory entry is reset as well as the stored one,
                                        // so any later lookup of it in this run sees 0.
                                        rowVersionItem.LastRwVersion = 0;
                                        await _rowVersionsRepository.AddOrUpdateRowVersion(item.Name, 0);
                                    }
                                }
                                catch (Exception e)
                                {
                                    DebugLog.WriteLine(e.Message);
                                }
                                #endregion
                            }
                        }
                    }
                    else
                        await _tableListRepository.InsertAsync(tableListModel);

                    // Items without a row version are saved but do not count toward the page end.
                    if (tableListModel.RwVersion != null)
                    {
                        var rv = BitConverter.ToInt64(tableListModel.RwVersion, 0);
                        rwVersions.Add(rv);
                    }
                }
                catch (Exception e)
                {
                    // A failing item is logged and skipped; if the failure happens before the add,
                    // its row version is not recorded.
                    DebugLog.WriteLine(e.Message);
                }
            }

            foreach (TableList item in tableListsItems)
            {
                #region Create Child DB which reflects new fields from cloud

                string createTable = $"CREATE TABLE {QuoteIdentifier(item.Name)} ( ";
                // Uses the same column list as the stored Properties, e.g. Properties "A int,B
                // text" builds CREATE TABLE "T" ( Id nvarchar(500),  A int, B text).
                string[] property = ("Id nvarchar(500), " + item.Properties).Split(',');

                for (int i = 0; i < property.Length; i++)
                {
                    if (i == property.Count() - 1)
                        createTable += property[i];
                    else
                        createTable += property[i] + ", ";
                }

                createTable += ")";

                try
                {
                    // Fails and is logged for tables that already exist and were not dropped
                    // above.
                    _appDatabase.ExecuteSql(createTable);
                }
                catch (Exception e)
                {
                    DebugLog.WriteLine(e.Message);
                }

                #endregion
            }

            foreach (TableList item in tableListsItems)
            {
                #region Create temp TableList

                // Each item also gets a twin table with the same columns, named after the table
                // plus "_temp"; it is dropped together with the main table when the row version
                // changes.
                var tempTableName = $"{item.Name}_temp";
                var properties = "Id nvarchar(500), " + item.Properties;
                string tempTable = $"CREATE TABLE {QuoteIdentifier(tempTableName)} ( ";
                string[] tempTableProperty = properties.Split(',');

                for (int i = 0; i < tempTableProperty.Length; i++)
                {
                    if (i == tempTableProperty.Count() - 1)
                        tempTable += tempTableProperty[i];
                    else
                        tempTable += tempTableProperty[i] + ", ";
                }

                tempTable += ")";

                try
                {
                    _appDatabase.ExecuteSql(tempTable);
                }
                catch (Exception e)
                {
                    DebugLog.WriteLine(e.Message);
                }

                #endregion
            }

            long lastRwVersion = 0; // This value will be last max rw version synced

            //Last Row Version Count should be present to verify 
            if (rwVersions.Count > 0)
            {
                // As the latest API has been called order by Row Version Ascending
                // We can safely set last value in a list
                lastRwVersion = rwVersions.Last();
                DebugLog.WriteLine("TableList | Last Row Version | : " + lastRwVersion.ToString());
            }

            // Sync RowVersion
            if (lastRwVersion != 0)
                await _rowVersionsRepository.AddOrUpdateRowVersion("TableList", lastRwVersion);

            rwVersions.Clear();

            // repeated call has to check if more pages are present
            if (repeatCall && lastRwVersion != 0 && lastRwVersion != _rowVersion)
            {
                await SyncTableListByRowVersion(lastRwVersion);
            }

        }

        /// <summary>
        /// Removes inactive TableList records one at a time without dropping their database tables;
        /// the first failure is logged and ends the loop.
        /// </summary>
        public async Task DeleteAllInActiveRecords()
        {
            try
            {
                IList<TableList> tableLists = await _tableListRepository.FindAsync(x => x.IsActive == false);
                if (tableLists != null && tableLists.Count > 0)
                {
                    foreach (var item in tableLists)
                    {
                        await _tableListRepository.DeleteAsync(item);
                    }
                }
            }
            catch (Exception e)
            {
                DebugLog.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Wraps the name in double quotes and doubles any embedded quote, so a"b becomes "a""b";
        /// null gives an empty quoted identifier.
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "\"" + (name ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }
    }
}
