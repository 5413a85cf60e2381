/*
 * Local record of the last row version synced for each table name. AppSyncHelper compares it, as a
 * long, with the server's value.
 */
using BelraRo.Core.Interfaces;
using SQLite;

namespace BelraRo.Core.Models
{
    public class RowVersions : IIdentifiable
    {
        public RowVersions()
        {
        }

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public string TableName { get; set; }

        public long LastRwVersion { get; set; }
    }
}
