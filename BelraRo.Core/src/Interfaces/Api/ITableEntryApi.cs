/*
 * Declares remote reads of generic table entries keyed by table name. Results come back as a raw
 * string, as a typed model from a row version, or as max row versions for a query.
 */
using BelraRo.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Api
{
    public interface ITableEntryApi
    {
        Task<byte[]> GetLowestRowVersion(string tableName);

        Task<string> GetTableEntriesByTableName(string tableName);

        Task<TableEntryModel> GetTableEntriesByRowVersion(string tableName, long rowVersion = 0);

        Task<List<TableDataMaxRowVersion>> GetTableEntryMaxRowVersions(string query);
    }
}
