using SQLite;
using System.Collections.Generic;
using System.Threading.Tasks;
using BelraRo.Core.Models;

namespace BelraRo.Core.Interfaces
{
    /// <summary>
    /// One SQLite connection is shared by the whole app; after RemoveSQLiteConnection,
    /// GetOrCreateConnection opens a new one.
    /// </summary>
    public interface IAppDatabase
    {
        /// <summary>
        /// Gets the or create connection.
        /// </summary>
        /// <returns>The or create connection.</returns>
        SQLiteAsyncConnection GetOrCreateConnection();

        /// <summary>
        /// Initializes the Database
        /// </summary>
        /// <returns>The sqlite async.</returns>
        /// <param name="path">Path.</param>
        Task InitializeSQLiteAsync(string path);

        /// <summary>
        /// Runs a lookup on the named table, returning the listed columns scoped by job number and
        /// user id.
        /// </summary>
        List<SqlQueryResult> ExecuteLookupSql(string table, string[] properties, string jobNumber, string userId);

        void ExecuteSql(string query);

        /// <summary>
        /// Synchronous overloads block the calling thread, so keep them off the UI thread for large
        /// queries.
        /// </summary>
        List<TObject> ExecuteSql<TObject>(string sql, params object[] args) where TObject : class, new();

        Task ExecuteSqlQueryAsync(string query);

        Task<List<TObject>> ExecuteSqlQueryAsync<TObject>(string sql, params object[] args) where TObject : class, new();

        void RemoveSQLiteConnection();

        /// <summary>
        /// Deletes all sync table data asynchronous.
        /// </summary>
        Task DeleteAllSyncTableDataAsync();


        /// <summary>
        /// Clears the synced tables except the names given; a null list means no tables are kept.
        /// </summary>
        Task DeleteAllSyncTableDataAsyncExceptSomeTables(List<string> dbTables = null);

        /// <summary>
        /// Together with GetDatabaseVersion, this tracks the stored schema version, which
        /// UpgradeDatabaseIfNecessary compares before migrating.
        /// </summary>
        Task SetDatabaseToVersion(int version);

        Task<int> GetDatabaseVersion();

        Task UpgradeDatabaseIfNecessary();
    }
}
