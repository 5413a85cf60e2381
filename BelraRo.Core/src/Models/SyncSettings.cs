/*
 * Stores sync preferences as a SQLite row. The times and the auto-sync interval are kept as
 * strings, not as parsed values.
 */
using BelraRo.Core.Interfaces;
using SQLite;

namespace BelraRo.Core.Models
{
    public class SyncSettings : IIdentifiable
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public string LastSyncedTime { get; set; }

        public string SyncDisplayTime { get; set; }

        public string AutoSyncInterval { get; set; }

        public bool AutosyncConfirmation { get; set; }

    }
}
