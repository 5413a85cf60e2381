/*
 * Builds a database path as "<name>.db" inside the current user's Documents folder, logs it and
 * returns it, keeping no state between calls.
 */
using System;
using System.IO;
using BelraRo.Core;
using BelraRo.Interfaces;
namespace BelraRo.Helpers
{
    public class DatabaseHelper : IDatabaseHelper
    {
        public DatabaseHelper()
        {
        }

        public string DBPath(string dbName)
        {
            string dbFileName = string.Format("{0}.db", dbName);
            string databasePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), dbFileName);
            DebugLog.WriteLine("Database PATH | : | " + databasePath);
            return databasePath;
        }
    }
}
