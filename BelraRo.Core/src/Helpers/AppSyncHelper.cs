/*
 * Decides whether one local table needs syncing by comparing its stored last row version with the
 * server's maximum row version for that table. SyncTable gets the local RowVersions record through
 * the repository, finds the server entry by a case-insensitive name match, and returns true unless
 * both exist and hold equal values. A caught exception also ends in false.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;

namespace BelraRo.Core.Helpers
{
    public class AppSyncHelper : IAppSyncHelper
    {
        private readonly IRowVersionsRepository _rowVersionsRepository;

        public AppSyncHelper(IRowVersionsRepository rowVersionsRepository)
        {
            _rowVersionsRepository = rowVersionsRepository;
        }

        public async Task<bool> SyncTable(List<TableDataMaxRowVersion> tableDataRowVersionResponse, string tableName)
        {
            try
            {
                DebugLog.WriteLine("Table name: " + tableName);

                // When differential sync is not supported, every table counts as needing a sync,
                // and nothing is looked up.
                if (!VersionHelper.CanSupportDifferentialSync())
                {
                    return true;
                }

                if (tableDataRowVersionResponse != null)
                {
                    // find local rowversion
                    var rowVersion = await _rowVersionsRepository.FirstOrDefaultAsync(x => x.TableName.Equals(tableName));

                    // The rename comes after the local lookup, so the local record is still found
                    // under the original name and only the server entry is matched under the new
                    // one.
                    if (tableName.Equals("FormCategoryQuestionsQuery"))
                    {
                        tableName = "FormCategoryQuestionQuery";
                    }

                    // find response from server
                    var tableDataMaxRowVersion = tableDataRowVersionResponse.FirstOrDefault(dto => dto.TableName.ToLower().Equals(tableName.ToLower()));

                    if (rowVersion != null && tableDataMaxRowVersion != null)
                    {
                        // The server bytes are read as a 64-bit integer from offset 0 in the
                        // platform's byte order. Too few bytes or null throw here, and the catch
                        // below then leads to a false result.
                        var serverMaxRowVersionResult = BitConverter.ToInt64(tableDataMaxRowVersion.MaxRwVersion, 0);

                        DebugLog.WriteLine("TableName | Last | Max => " + tableName + ", " + rowVersion.LastRwVersion + ", " + serverMaxRowVersionResult);

                        // Any difference, higher or lower, triggers a sync. Equal values fall
                        // through to the false return at the end.
                        if (rowVersion.LastRwVersion != serverMaxRowVersionResult)
                        {
                            // if rowversion is different then it means the server rowversion updated.
                            DebugLog.WriteLine("Sync Data => " + tableName);
                            return true;
                        }
                    }
                    else
                    {
                        // A missing local record or a missing server entry means this table has no
                        // baseline to compare, so it is synced.
                        DebugLog.WriteLine("Sync Data => " + tableName);
                        return true;
                    }
                }
                else
                {
                    DebugLog.WriteLine("Sync Data => " + tableName);
                    return true;
                }
            }
            catch (Exception ex)
            {
                // The exception is only logged, so control continues to the no-sync return.
                DebugLog.WriteLine(ex.Message);
            }
            DebugLog.WriteLine("No need to sync => " + tableName);
            return false;
        }
    }
}
