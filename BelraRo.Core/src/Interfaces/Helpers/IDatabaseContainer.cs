/*
 * Declares deleting a database and resolving its path, both keyed by database name.
 */
namespace BelraRo.Core.Interfaces.Helpers
{
    public interface IDatabaseContainer
    {
        void DeleteDatabase(string dbName);
        string GetDatabasePath(string dbName);
    }
}
