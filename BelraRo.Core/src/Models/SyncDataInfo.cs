/*
 * Stores sync progress as a SQLite row: the last table and URL synced, the progress text, the
 * client name, a completion flag and a count.
 */
using BelraRo.Core.Interfaces;
using SQLite;

namespace BelraRo.Core.Models
{
    public class SyncDataInfo : IIdentifiable
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string LastSyncedTable { get; set; }
        public string LastSyncedURL { get; set; }
        public string LastProgressCompleted { get; set; }
        public string ClientName { get; set; }
        public bool SyncCompleted { get; set; }
        public int SyncCount { get; set; }

    }
}
