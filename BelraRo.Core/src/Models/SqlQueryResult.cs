/*
 * Small holders for query results. Each of the first four exposes one Result value of type string,
 * long or int. TableSchema holds the cid, name and type columns, like SQLite's table_info output.
 */
using Newtonsoft.Json;
using SQLite;

namespace BelraRo.Core.Models
{
    public class SqlQueryResult
    {
        public string Result { get; set; }
    }

    public class LongSqlQueryResult
    {
        public long Result { get; set; }
    }

    public class CountResult
    {
        public int Result { get; set; }
    }

    public class RowVersionResult
    {
        public long Result { get; set; }
    }

    public class TableSchema
    {
        public int cid { get; set; }
        public string name { get; set; }
        public string type { get; set; }
    }
}
