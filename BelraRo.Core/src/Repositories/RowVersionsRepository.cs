/*
 * Keeps a stored row version per table name: AddOrUpdateRowVersion overwrites LastRwVersion on an
 * existing entry for that name, or inserts a new entry when there is none.
 */
using System;
using System.Threading.Tasks;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;

namespace BelraRo.Core.Repositories
{
    public class RowVersionsRepository : BaseRepository<RowVersions>, IRowVersionsRepository
    {
        public RowVersionsRepository(IAppDatabase context) : base(context)
        {
        }

        public async Task AddOrUpdateRowVersion(string tableName, long lastRowVersion)
        {
            // Loads every row and matches TableName with exact, case-sensitive Equals in memory;
            // if names repeat, only the first one found is updated.
            var rowVersions = (await AllAsync()).Find(x => x.TableName.Equals(tableName));
            if (rowVersions != null)
            {
                rowVersions.LastRwVersion = lastRowVersion;
                DebugLog.WriteLine("UPDATE RECORD");
                await UpdateAsync(rowVersions);
            }
            else
            {
                // No entry for this table yet, so one is created with the given version.
                var newItem = new RowVersions
                {
                    TableName = tableName,
                    LastRwVersion = lastRowVersion
                };
                DebugLog.WriteLine("INSERT RECORD");
                await InsertAsync(newItem);
            }
        }
    }
}
