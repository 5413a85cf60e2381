/*
 * Adds recording a table's last row version, stored as a long and keyed by table name.
 */
using BelraRo.Core.Models;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Repository
{
    public interface IRowVersionsRepository : IBaseRepository<RowVersions>
    {
        Task AddOrUpdateRowVersion(string tableName, long lastRowVersion);
    }
}
