using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Helpers;
using BelraRo.Core.Models;
using BelraRo.Core.Utilities;
using Xamarin.Essentials;


namespace BelraRo.Core
{
    public class AppDatabase : IAppDatabase
    {
        #region Private Members

        /// <summary>
        /// Set only by InitializeSQLiteAsync. GetOrCreateConnection and CreateSqliteAsyncConnection
        /// open the file at this path, so before initialization it is null.
        /// </summary>
        string DbPath { get; set; }
        /// <summary>
        /// Target schema version. UpgradeDatabaseIfNecessary runs steps up to and including this
        /// number, and fresh installs are stamped with it. Raising it needs a matching case in the
        /// upgrade switch.
        /// </summary>
        public const int CURRENT_DATABASE_VERSION = 5;

        /// <summary>
        /// Shared by every method. It is created lazily and cleared by RemoveSQLiteConnection so
        /// that the next use opens a new one.
        /// </summary>
        SQLiteAsyncConnection _connection;

        /// <summary>
        /// Model types whose tables CreateTablesAsync creates at startup. Both delete methods walk
        /// this list and use each type's Name as the table name in their SQL.
        /// </summary>
        public Type[] DatabaseTables = new Type[] 
        {                       
            typeof(Form),
            typeof(FormAnswerType),
            typeof(FormAnswerImage),
            typeof(FormCategory),
            typeof(FormCategoryQuestion),
            typeof(FormCategoryQuestionFieldMask),
            typeof(FormFormCategory),
            typeof(FormSubmission),
            typeof(FormSubmissionAnswer),
            typeof(FormSubmissionCategory),
            typeof(FormSubmissionQuestion),
            typeof(FormSubmissionQuestionFieldMask),
            typeof(Job) ,
            typeof(JobForm),
            typeof(JobFormCategory),
            typeof(JobVendor),
            typeof(ListTable),
            typeof(ListTableItem),
            typeof(QuestionAutoIncrement),
            typeof(QuestionListTable),
            typeof(QuestionTableList),
            typeof(Settings),
            typeof(SystemFeature),
            typeof(SystemUser),
            typeof(TableList),
            typeof(UserForm),
            typeof(UserFormCategory),
            typeof(Vendor),
            typeof(FormSubmission),
            typeof(FormCategoryQuestionsQuery),
            typeof(M_Personnel),
            typeof(RowVersions),
            typeof(SubmittedForms),
            typeof(SyncSettings),
            typeof(SyncDataInfo),
            typeof(FormReference),
            typeof(UserRouteGroup),
            typeof(RouteGroup),   
            typeof(InvMobile_Header),
            typeof(InvMobile_HeaderDetails),
            typeof(InvMobile_HeaderDetailsStatus),
            typeof(InvMobile_HeaderHistory),
            typeof(InvMobile_HeaderType),
            typeof(InvMobile_HeaderTypeStatus),
            typeof(InvMobile_Images),
            typeof(InvMobile_Inventory),
            typeof(InvMobile_Item),
            typeof(InvMobile_ItemBarcodes),
            typeof(InvMobile_ItemType),
            typeof(InvMobile_CustomUom),
            typeof(InvMobile_ItemUom),
            typeof(InvMobile_Location),
            typeof(InvMobile_LocationArea),
            typeof(InvMobile_UserProfile),
        };

        /// <summary>
        /// DeleteAllSyncTableDataAsync skips these tables, matched by type name, so form submission
        /// data entered on the device survives a sync reset.
        /// </summary>
        readonly Type[] FormSubmissionDataTables = new Type[]
        {
            typeof(FormAnswerImage),
            typeof(FormSubmission),
            typeof(FormSubmissionAnswer),
            typeof(FormSubmissionCategory),
            typeof(FormSubmissionQuestion),
            typeof(FormSubmissionQuestionFieldMask)
        };
        #endregion
        /// <summary>
        /// Runs the data rewrites that go with the schema steps. Each migration calls it after or
        /// alongside its ALTER statements.
        /// </summary>
        private readonly IDatabaseUpgradeHelper _databaseUpgradeHelper;

        public AppDatabase(IDatabaseUpgradeHelper databaseUpgradeHelper)
        {
            _databaseUpgradeHelper = databaseUpgradeHelper;
        }

        public SQLiteAsyncConnection GetOrCreateConnection()
        {
            // Opens the connection on first use and returns the same instance on every later call
            // until it is removed.
            _connection = _connection ?? CreateSqliteAsyncConnection(DbPath);
            return _connection;
        }

        public async Task InitializeSQLiteAsync(string path)
        {
            try
            {
                DebugLog.WriteLine("");

                DbPath = path;
                if (_connection == null)
                {
                    _connection = new SQLiteAsyncConnection(DbPath);
                }
                // Creates any listed table that does not exist yet, so a fresh database gets every
                // table before the version is set.
                await _connection.CreateTablesAsync(CreateFlags.None, DatabaseTables);
                // VersionTracking.PreviousVersion is empty only on the first launch after install.
                // An existing install gets its stored version upgraded; a new one is stamped
                // straight to the current version because its tables were just created from the
                // current models.
                if (!string.IsNullOrEmpty(VersionTracking.PreviousVersion))
                {
                    await UpgradeDatabaseIfNecessary();
                }
                else
                {
                    //LATEST VERSION IF APP WAS NEWLY INSTALLED AND THE DATABASE DOES NOT EXIST
                    //Database will be created from scratch
                    await SetDatabaseToVersion(AppDatabase.CURRENT_DATABASE_VERSION);
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, so a failed initialization leaves the app running with
                // whatever tables were created.
                DebugLog.WriteLine("Error while Creating tables : " + ex.Message);
                DebugLog.WriteLine("Error while Creating tables : " + ex.InnerException?.Message);
            }
        }

        public SQLiteAsyncConnection CreateSqliteAsyncConnection(string path)
        {
            if (_connection == null)
            {
                _connection = new SQLiteAsyncConnection(DbPath);
            }
            return _connection;
        }

        public async Task SetDatabaseToVersion(int version)
        {
            try
            {
                DebugLog.WriteLine("Database version set to : " + version.ToString());
                // user_version is an integer that SQLite keeps in the database file header, so the
                // recorded version persists with the data.
                await _connection.ExecuteAsync("PRAGMA user_version = " + version.ToString());
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        public async Task<int> GetDatabaseVersion()
        {
            // A database that was never stamped reads back 0, which makes the upgrade run every
            // step from 1.
            int dbVersion = await _connection.ExecuteScalarAsync<int>("PRAGMA user_version");
            DebugLog.WriteLine("DATABASE VERSION | " + dbVersion);
            return dbVersion;
        }

        /// <summary>
        /// Upgrade DB from version to version.
        /// Also, currently this executes every upgrade step, so if you need to stop doing that do something about it.
        /// </summary>
        public async Task UpgradeDatabaseIfNecessary()
        {
            try
            {
                int dbVersion = await GetDatabaseVersion();
                DebugLog.WriteLine("Get database version : " + dbVersion);
                if (dbVersion < AppDatabase.CURRENT_DATABASE_VERSION)
                {
                    // The loop starts one step after the stored version. A database at version 2
                    // runs cases 3, 4 and 5 in order, recording each version right after its
                    // schema change. A database already at CURRENT_DATABASE_VERSION skips the
                    // loop.
                    dbVersion = dbVersion + 1;
                    for (int i = dbVersion; i <= CURRENT_DATABASE_VERSION; i++)
                    {
                        // An exception that reaches this loop ends it, leaving user_version at the
                        // last step recorded, so the next upgrade resumes from there.
                        switch (i)
                        {
                            case 1:
                                await UpgradeFrom0To1();
                                await SetDatabaseToVersion(i);
                                break;
                            case 2:
                                await UpgradeFrom1To2();
                                await SetDatabaseToVersion(i);
                                break;
                            case 3:
                                await UpgradeFrom2To3();
                                await SetDatabaseToVersion(i);
                                await _databaseUpgradeHelper.UpdateSyncSettingsDataFrom2to3();
                                break;
                            case 4:
                                await UpgradeFrom3To4();
                                await SetDatabaseToVersion(i);
                                await _databaseUpgradeHelper.UpdateFormSubmissionAnswerDataFrom3to4();
                                break;
                            case 5:
                                await UpgradeFrom4To5();
                                await SetDatabaseToVersion(i);
                                await _databaseUpgradeHelper.UpdateFormSubmissionAnswerDataFrom4to5();
                                break;
                            case 0:
                                break;
                            default:
                                DebugLog.WriteLine("something went really wrong");
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Drops RouteGroup and UserRouteGroup when RouteGroup exists, then creates both from the
        /// current model definitions, discarding their rows.
        /// </summary>
        async Task UpgradeFrom4To5()
        {
            var routeGroupExists = await IsTableExists("RouteGroup");
            var userRouteGroupExists = await IsTableExists("UserRouteGroup");

            if (routeGroupExists)
                await _connection.DropTableAsync<RouteGroup>();

            if (routeGroupExists)
                await _connection.DropTableAsync<UserRouteGroup>();

            await _connection.CreateTableAsync<RouteGroup>();
            await _connection.CreateTableAsync<UserRouteGroup>();
        }

        public async Task<bool> IsTableExists(string tableName)
        {
            try
            {
                // GetTableInfoAsync lists the table's columns, and the list is empty for a missing
                // table. Any error is also reported as false.
                var tableInfo = await _connection.GetTableInfoAsync(tableName);
                if (tableInfo.Count > 0)
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        async Task UpgradeFrom0To1()
        {
            DebugLog.WriteLine("");

            try
            {
                // If the column is already present, the ALTER throws. The error is only logged and
                // the data helper below still runs.
                await _connection.ExecuteAsync("ALTER TABLE FormSubmission ADD COLUMN Status Text");

            }
            catch (Exception ex)
            {

                DebugLog.WriteLine(ex.Message);
            }

            await _databaseUpgradeHelper.UpdateFormSubmissionDataFrom0to1();
        }

        async Task UpgradeFrom1To2()
        {
            DebugLog.WriteLine("");
            try
            {
                // Same pattern as the previous step: a failed ALTER is logged, and the data update
                // still runs.
                await _connection.ExecuteAsync("ALTER TABLE FormSubmission ADD COLUMN FormReference Text");

            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            await _databaseUpgradeHelper.UpdateFormSubmissionDataFrom1to2();

        }
        async Task UpgradeFrom2To3()
        {
            DebugLog.WriteLine("");
            try
            {
                // Reading the column list first means the ALTER statements run only for columns
                // that are still missing, so the step can repeat without errors.
                List<SQLiteConnection.ColumnInfo> item = await _connection.GetTableInfoAsync("SyncSettings");
                bool column1Exists = item.Any(dto => dto.Name.Equals("AutosyncConfirmation"));
                bool column2Exists = item.Any(dto => dto.Name.Equals("SyncDisplayTime"));

                if (!column1Exists)
                {
                    // Existing rows get False for the new column through its DEFAULT clause.
                    await _connection.ExecuteAsync("ALTER TABLE SyncSettings ADD COLUMN AutosyncConfirmation BOOLEAN DEFAULT False");
                }

                if (!column2Exists)
                {
                    await _connection.ExecuteAsync("ALTER TABLE SyncSettings ADD COLUMN SyncDisplayTime Text");
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }

        }

        async Task UpgradeFrom3To4()
        {
            DebugLog.WriteLine("");
            try
            {
                // Column check as in the previous step, so that the step can repeat without
                // errors.
                List<SQLiteConnection.ColumnInfo> item = await _connection.GetTableInfoAsync("FormSubmissionAnswer");
                bool columnExists = item.Any(dto => dto.Name.Equals("TabName"));
                if (!columnExists)
                {
                    // Existing rows receive the default value 1 in the new TabName column.
                    await _connection.ExecuteAsync("ALTER TABLE FormSubmissionAnswer ADD COLUMN TabName Text DEFAULT 1");
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }

        }

        public async Task DeleteAllSyncTableDataAsync()
        {
            try
            {
                // Must run before the loop. The loop also empties TableList, and TableList holds
                // the names of the tables this call clears.
                await ResetAllTableListTables();
                foreach (Type item in DatabaseTables)
                {
                    // Tables are compared by type name. A match means form submission data, which
                    // is kept.
                    Type formSubmissionTable = FormSubmissionDataTables.FirstOrDefault(x => x.Name.Equals(item.Name));
                    if (formSubmissionTable == null)
                    {
                        DebugLog.WriteLine("DB Table | " + item.Name);
                        // SyncSettings is kept too, so sync preferences survive the reset.
                        if (!item.Name.Equals("SyncSettings"))
                        {
                            await _connection.ExecuteAsync($"DELETE FROM {item.Name}");
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine("Exception : " + ex.Message);
            }
        }

        public async Task DeleteAllSyncTableDataAsyncExceptSomeTables(List<string> dbTables = null)
        {
            try
            {
                await ResetAllTableListTables();
                foreach (Type item in DatabaseTables)
                {
                    // Only the tables named in dbTables that also appear in DatabaseTables are
                    // emptied. A null or empty list empties none of them, but the TableList tables
                    // above are cleared either way.
                    if (dbTables != null && dbTables.Count > 0 && dbTables.FindIndex(x => x.Equals(item.Name)) != -1) { await _connection.ExecuteAsync($"DELETE FROM {item.Name}"); }
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine("Exception : " + ex.Message);
            }
        }

        public List<SqlQueryResult> ExecuteLookupSql(string table, string[] properties, string jobNumber, string userId)
        {
            // CompanyId and UserId are never shown in the result, though UserId can still be used
            // in the filter below.
            List<string> fields = properties.ToList();
            fields.Remove("CompanyId");
            fields.Remove("UserId");
            string s;
            if (!string.IsNullOrEmpty(jobNumber))
            {
                var settings = ExecuteSql<Settings>("Select * from Settings");
                if (settings != null)
                {
                    // The FormStripJob setting is matched by key, ignoring case. Its value names a
                    // column that is dropped from the output when a job number is given. For
                    // example, a value of "jobid" removes "JobId".
                    Settings formStripJob = settings.FirstOrDefault(x => x.Key.ToLower().Equals("FormStripJob".ToLower()));
                    if (formStripJob != null)
                    {

                        if (!string.IsNullOrEmpty(formStripJob.Value))
                        {
                            int index = fields.FindIndex(dto => dto.ToLower().Equals(formStripJob.Value.ToLower()));
                            if (index != -1)
                            {
                                fields.RemoveAt(index);
                            }
                        }
                    }
                }
            }

            s = "SELECT (";
            // Joins the columns into one string. Fields Code and Name give SELECT (Code || ' | '
            // || Name) AS 'Result' FROM table, so each row's Result reads "A1 | Widget".
            for (int i = 0; i < fields.Count; i++)
            {
                if (i != fields.Count - 1)
                    s = s + fields[i] + " || ' | ' || ";
                else
                    s = s + fields[i];
            }

            s = s + ") AS 'Result' FROM " + (table);

            bool containsJobId = false;
            bool containsUserId = false;
            // A filter is added only when the table has the column and the matching argument is
            // non-empty. Missing arguments do not filter the query.
            if (properties.Contains("JobId"))
            {

                if (!string.IsNullOrEmpty(jobNumber))
                {
                    containsJobId = true;
                }
            }
            if (properties.Contains("UserId"))
            {

                if (!string.IsNullOrEmpty(userId))
                {
                    containsUserId = true;
                }
            }

            List<object> args = new List<object>();

            // The values are passed as bound parameters in the same order as the ? placeholders.
            if (containsJobId && containsUserId)
            {
                s = s + " WHERE JobId = ? and UserId = ?";
                args.Add(jobNumber);
                args.Add(userId);
            }
            else if (containsJobId && !containsUserId)
            {
                s = s + " WHERE JobId = ?";
                args.Add(jobNumber);
            }
            else if (!containsJobId && containsUserId)
            {
                s = s + " WHERE UserId = ?";
                args.Add(userId);
            }
            DebugLog.WriteLine("EXEQUTE SQL QUERY : " + s);
            // Blocks on .Result, so the caller's thread waits for the query. Errors surface
            // wrapped in an AggregateException.
            return GetOrCreateConnection().QueryAsync<SqlQueryResult>(s, args.ToArray()).Result;
        }

        public void ExecuteSql(string query)
        {
            try
            {
                GetOrCreateConnection().ExecuteAsync(query);

            }
            catch (Exception ex)
            {
                // log exception
                DebugLog.WriteLine(ex.Message);
            }
        }

        public List<TObject> ExecuteSql<TObject>(string sql, params object[] args) where TObject : class, new()
        {
            try
            {
                // Blocking on .Result wraps a failure in an AggregateException, so the inner
                // message is logged. An empty list is returned on error, so callers cannot tell a
                // failure from no rows.
                var result = GetOrCreateConnection().QueryAsync<TObject>(sql, args).Result;
                return result;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.InnerException?.Message);
                return new List<TObject>();
            }
        }

        public async Task ExecuteSqlQueryAsync(string query)
        {
            try
            {
                await GetOrCreateConnection().ExecuteAsync(query);
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        public async Task<List<TObject>> ExecuteSqlQueryAsync<TObject>(string sql, params object[] args)
            where TObject : class, new()
        {
            try
            {
                return await GetOrCreateConnection().QueryAsync<TObject>(sql, args);
            }
            catch (Exception ex)
            {
                // As with the synchronous version, errors return an empty list instead of
                // propagating.
                DebugLog.WriteLine(ex.Message);
                return new List<TObject>();
            }
        }

        /// <summary>
        /// Delete the sql connection
        /// </summary>
        public void RemoveSQLiteConnection()
        {
            GetOrCreateConnection().CloseAsync();
            // ResetPool discards the connections pooled by sqlite-net. Clearing the field makes
            // the next GetOrCreateConnection open a new connection at DbPath.
            SQLite.SQLiteAsyncConnection.ResetPool();
            _connection = null;
        }

        async Task ResetAllTableListTables()
        {
            // Each TableList row names a data table that has a matching "_temp" table. Both are
            // emptied, with the name placed directly into the SQL.
            var tableLists = await _connection.QueryAsync<TableList>("SELECT * from TableList");
            foreach (var item in tableLists)
            {
                DebugLog.WriteLine("TableList Table | " + item.Name);
                DebugLog.WriteLine("TableList Table | " + item.Name + "_temp");
                await _connection.ExecuteAsync($"DELETE FROM {item.Name}");
                await _connection.ExecuteAsync($"DELETE FROM {item.Name}_temp");
            }
        }
    }
}
