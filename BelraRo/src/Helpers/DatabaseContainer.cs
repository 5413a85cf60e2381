/*
 * Deletes a named database file and its "-wal" and "-shm" side files from the current user's
 * Documents folder, and returns the database path by asking the injected IDatabaseHelper. Deletion
 * builds its three paths itself, so they must keep the same folder and ".db" naming as the helper.
 */
using BelraRo.Core;
using BelraRo.Core.Interfaces.Helpers;
using BelraRo.Interfaces;
using System;
using System.IO;

namespace BelraRo.Helpers
{
    public class DatabaseContainer : IDatabaseContainer
    {
        private readonly IDatabaseHelper _databaseHelper;

        public DatabaseContainer(IDatabaseHelper databaseHelper)
        {
            _databaseHelper = databaseHelper;
        }

        public void DeleteDatabase(string dbName)
        {
            string dbFileName = string.Format("{0}.db", dbName);
            string walFileName = string.Format("{0}.db-wal", dbName);
            string shmFileName = string.Format("{0}.db-shm", dbName);

            // For dbName "orders" the three paths are Documents/orders.db, orders.db-wal and
            // orders.db-shm.
            string DatabasePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments),dbFileName);
            string WalFilePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments),walFileName);
            string ShmFilePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments),shmFileName);

            DebugLog.WriteLine("Database PATH | : | " + DatabasePath);

            // Each file is checked and removed on its own, so a side file that does not exist is
            // skipped and the others are still deleted.
            if (File.Exists(DatabasePath))
            {
                File.Delete(DatabasePath);
            }

            if (File.Exists(WalFilePath))
            {
                File.Delete(WalFilePath);
            }

            if (File.Exists(ShmFilePath))
            {
                File.Delete(ShmFilePath);
            }
        }
        /// <summary>
        /// Unlike DeleteDatabase, this path comes from the helper.
        /// </summary>
        public string GetDatabasePath(string dbName)
        {
            return _databaseHelper.DBPath(dbName);
        }
    }
}
