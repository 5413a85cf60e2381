/*
 * Copies InvMobile_HeaderHistory rows from the server into the local repository in pages marked by
 * a row-version cursor. With differential sync supported, the cursor comes from the saved
 * row-versions entry for the table or, when none exists, from the lowest version the server
 * reports. The JSON reply is parsed, each row is inserted or updated by InvMobileHeaderHistoryId,
 * and the last recorded version is stored as the new cursor. A reply with several rows marks the
 * table for another pass, and the method calls itself as long as that pass moved the cursor.
 * DeleteAllInActiveRecords separately removes local rows flagged inactive.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Interfaces.Services;
using BelraRo.Core.Models;
using BelraRo.Interfaces;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net.Http;

namespace BelraRo.Core.Services
{
    public class InvMobileHeaderHistoryService : IInvMobileHeaderHistoryService
    {
        #region Field Declaration
        private readonly IInsightsService insightsService;

        private readonly IInvMobileApi invMobileApi;

        private readonly IInvMobileHeaderHistoryRepository invMobileHeaderHistoryRepository;

        private readonly IRowVersionsRepository rowVersionsRepository;

        /// <summary>
        /// Kept on the instance between calls: a multi-row reply sets it and a single row equal to
        /// the cursor clears it; no other path in this class resets it.
        /// </summary>
        private bool repeatCall = false;

        /// <summary>
        /// Version passed to the table request. It is only assigned inside the differential branch,
        /// so otherwise the request sends the value left from earlier calls, starting at 0.
        /// </summary>
        private long _rowVersion = 0;
        #endregion


        #region Constructors and Destructor


        public InvMobileHeaderHistoryService(IInvMobileApi invMobileApi, IInsightsService insightsService
                                        , IRowVersionsRepository rowVersionsRepository, IInvMobileHeaderHistoryRepository invMobileHeaderHistoryRepository)
        {
            this.invMobileApi = invMobileApi;
            this.insightsService = insightsService;
            this.rowVersionsRepository = rowVersionsRepository;
            this.invMobileHeaderHistoryRepository = invMobileHeaderHistoryRepository;
        }

        #endregion

        public async Task SyncInvMobileHeaderHistoryData()
        {
            try
            {
                // A false result skips the cursor lookup, the cursor save and every recursion.
                var isSupportDifferentialSync = VersionHelper.CanSupportDifferentialSync();
                if (isSupportDifferentialSync)
                {
                    //Check row version exists locally
                    RowVersions rowVersions = await rowVersionsRepository.FirstOrDefaultAsync(x => x.TableName.Equals("InvMobile_HeaderHistory"));
                    if (rowVersions != null)
                    {
                        //Get last row version stored locally
                        _rowVersion = rowVersions.LastRwVersion;
                    }
                    else
                    {
                        //Get the lowest row version available from our database
                        var lowestRowVersionBytes = await invMobileApi.GetLowestRowVersion("InvMobile_HeaderHistory");
                        // Without a server reply the cursor keeps its current value.
                        if (lowestRowVersionBytes!=null)
                        {
                            // Converts the first eight bytes using the platform's byte order;
                            // fewer than eight bytes throw, which the outer catch logs and
                            // reports.
                            _rowVersion = BitConverter.ToInt64(lowestRowVersionBytes, 0);
                        }
                    }
                    DebugLog.WriteLine($"{_rowVersion} | ROW VERSION | FOR API CALL | ");
                }
                var apiResponse = await invMobileApi.GetInvMobileTableDataAsync("InvMobile_HeaderHistory", _rowVersion);
                // A parse failure throws before any local change, including the clear below.
                var tableData = JsonConvert.DeserializeObject<List<InvMobile_HeaderHistory>>(apiResponse);

                if (isSupportDifferentialSync)
                {
                    // When exactly one row comes back and its version equals the cursor,
                    // repeatCall is cleared; that row is still compared in the loop and left as is
                    // when unchanged.
                    if (tableData != null && tableData.Count == 1)
                    {
                        var firstItem = tableData.FirstOrDefault();
                        //Then check so that the first row is the same as the last saved row version locally
                        if (firstItem.RwVersion != null)
                        {
                            var rw = BitConverter.ToInt64(firstItem.RwVersion, 0);
                            if (rw == _rowVersion)
                            {
                                //This record already exists locally so we don't need to save it again
                                repeatCall = false;
                            }
                        }
                    }
                    else if (tableData != null && tableData.Count() > 1)
                    {
                        //More than 1 record, need to make the API call again to get the next record for comparison.
                        repeatCall = true;
                    }
                }
                

                //DELETE ALL RECORDS FROM LOCAL DATABASE BEFORE SAVING FIRST DATA RECORD
                if (_rowVersion == 0)
                {
                    // This precedes the empty-reply return, so a zero cursor wipes the local
                    // history even when the server sends nothing.
                    await invMobileHeaderHistoryRepository.DeleteAllAsync();
                }
                // Leaving here saves no cursor and starts no further pass.
                if (tableData == null || (tableData != null && !tableData.Any()))
                {
                    //Last known row version same as from API, it means no data available for the subsequent rows, so proceed to next table
                    DebugLog.WriteLine($"{"InvMobile_HeaderHistory"} | NO RECORDS... SO GO FOR NEXT API CALL...");
                    return;
                }
                DebugLog.WriteLine($"{tableData.Count} | TOTAL COUNT | ");
                List<long> rwVersions = new List<long>();
                // All local rows are read once and searched linearly for each incoming row; rows
                // inserted by this loop are not in the list, so repeated ids in one reply each
                // reach InsertAsync.
                List<InvMobile_HeaderHistory> tableDataList = await invMobileHeaderHistoryRepository.AllAsync();

                bool rowFailed = false;
                foreach (var row in tableData)
                {
                    // Each row is handled in its own try, so a failing row is logged and the loop
                    // moves on; from then on rowFailed stops later versions being recorded, which
                    // keeps the saved cursor before the failed row so the next sync fetches it
                    // again.
                    try
                    {
                        InvMobile_HeaderHistory model = new InvMobile_HeaderHistory()
                        {
                            Id = row.Id,
                            InvMobileHeaderHistoryId = row.InvMobileHeaderHistoryId,
                            Name = row.Name,
                            ActionEnumeration = row.ActionEnumeration,
                            UserId = row.UserId,
                            InvMobileHeaderTypeStatusId = row.InvMobileHeaderTypeStatusId,
                            InvMobileHeaderId = row.InvMobileHeaderId,
                            RwVersion = row.RwVersion,
                            AuditDate = row.AuditDate,
                            AuditPersonnelKey = row.AuditPersonnelKey,
                            CreateOnMobileInd = row.CreateOnMobileInd,
                            IsActive = row.IsActive,
                        };

                        InvMobile_HeaderHistory tableDataItem = tableDataList.FirstOrDefault(x => x.InvMobileHeaderHistoryId == model.InvMobileHeaderHistoryId);

                        if (tableDataItem != null)
                        {
                            // If either side lacks a version the local row is kept; with both
                            // present it is overwritten only when the two versions differ.
                            if (tableDataItem.RwVersion != null && model.RwVersion != null)
                            {
                                var apiResult = BitConverter.ToInt64(model.RwVersion, 0);
                                var localResult = BitConverter.ToInt64(tableDataItem.RwVersion, 0);

                                if (apiResult != localResult)
                                {
                                    await invMobileHeaderHistoryRepository.UpdateAsync(model);
                                }
                            }
                        }
                        else
                        {
                            await invMobileHeaderHistoryRepository.InsertAsync(model);
                        }

                        // Only rows with a version count toward the new cursor.
                        if (isSupportDifferentialSync && model.RwVersion != null && !rowFailed)
                        {
                            var rw = BitConverter.ToInt64(model.RwVersion, 0);
                            rwVersions.Add(rw);
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugLog.WriteLine(ex.Message);
                        DebugLog.WriteLine(ex.InnerException?.Message);
                        rowFailed = true;
                    }
                }

                if (isSupportDifferentialSync)
                {
                    long lastRwVersion = 0;

                    if (rwVersions.Count > 0)
                    {
                        // This is the last version recorded in reply order, not the highest:
                        // replies versioned 5, 9, 7 save 7.
                        lastRwVersion = rwVersions.Last();
                        DebugLog.WriteLine($"{lastRwVersion} | Last Row Version | ");
                    }

                    //Only update if this is not empty
                    if (lastRwVersion != 0)
                    {
                        // A zero, which also covers the case where nothing was recorded, leaves
                        // the stored cursor unchanged.
                        await rowVersionsRepository.AddOrUpdateRowVersion("InvMobile_HeaderHistory", lastRwVersion);
                    }

                    // The recursion below needs repeatCall plus a nonzero saved version that
                    // differs from the starting cursor: a cursor of 100 with rows 100, 101 and 102
                    // saves 102 and recurses, while a reply whose rows all fail leaves 0 and
                    // stops.
                    rwVersions.Clear();
                    rwVersions = null;
                    // Each recursive pass starts from the cursor just saved. The recursion ends
                    // when a pass returns a single row equal to the cursor, no rows, or does not
                    // move the cursor.
                    if (repeatCall && lastRwVersion != 0 && lastRwVersion != _rowVersion)
                    {
                        //There are more records for this same table entity so fetch again the next one
                        await SyncInvMobileHeaderHistoryData();
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and sent to insightsService, then swallowed; a failing
                // recursive pass is caught within itself, so the calling pass ends normally.
                DebugLog.WriteLine(ex.Message);
                DebugLog.WriteLine(ex.InnerException?.Message);
                insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }
        public async Task DeleteAllInActiveRecords()
        {
            try
            {
                // Inactive rows are removed one by one; the first exception ends the deletion with
                // only a log entry.
                IList<InvMobile_HeaderHistory> _invMobile_HeaderHistory = await invMobileHeaderHistoryRepository.FindAsync(x => x.IsActive == false);
                if (_invMobile_HeaderHistory != null && _invMobile_HeaderHistory.Count>0)
                {
                    foreach (var item in _invMobile_HeaderHistory)
                    {
                        await invMobileHeaderHistoryRepository.DeleteAsync(item);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }
    }
}
