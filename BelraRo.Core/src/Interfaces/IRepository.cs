/*
 * Declares a synchronous generic repository. Reads by id, deletes and updates require
 * IIdentifiable types, while inserts, table drops and the NotIdentifiable methods need only a
 * class with a parameterless constructor.
 */
using BelraRo.Core.Models;
using System.Collections.Generic;

namespace BelraRo.Core.Interfaces
{
    public interface IRepository
    {
        List<T> Select<T>() where T : class, IIdentifiable, new();

        T SelectById<T>(int id) where T : class, IIdentifiable, new();

        void Insert<T>(T model) where T : class, new();

        void InsertOrReplace<T>(T model) where T : class, new();

        void Delete<T>(T model) where T : class, IIdentifiable, new();

        void Update<T>(T model) where T : class, IIdentifiable, new();

        void InsertAllNotIdentifiable<T>(IEnumerable<T> models) where T : class, new();

        List<T> SelectNotIdentifiable<T>() where T : class, new();

        /// <summary>
        /// Maps raw SQL results to TObject, with the arguments passed as params.
        /// </summary>
        List<TObject> ExecuteSql<TObject>(string sql, params object[] args) where TObject : class, new();

        void DropTable<T>() where T : class, new();

        void InsertAll<T>(IEnumerable<T> models) where T : class, IIdentifiable, new();

        void ExecuteSql(string query);

        /// <summary>
        /// Returns SqlQueryResult rows for a table name, a set of property names, a job number and
        /// a user id; T carries only the class and new() constraints.
        /// </summary>
        List<SqlQueryResult> ExecuteLookupSql<T>(string table, string[] properties, string jobNumber, string userId) where T : class, new() ;
    }
}
