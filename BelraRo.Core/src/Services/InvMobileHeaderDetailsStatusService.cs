/*
 * Pulls InvMobile_HeaderDetailsStatus rows from the server as JSON and upserts them into the local
 * repository, paging through the table by a row-version cursor. When differential sync is
 * supported, the cursor starts from the version saved in the row-versions repository, or else from
 * the lowest version the server reports for the table. After the rows are written, the version of
 * the last recorded row is saved back as the new cursor. A response of more than one row sets
 * repeatCall, and the method then calls itself to fetch from the saved cursor until a pass brings
 * nothing new. A cursor of 0 clears the local table first. DeleteAllInActiveRecords is separate
 * and removes local rows whose IsActive is false.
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
    public class InvMobileHeaderDetailsStatusService : IInvMobileHeaderDetailsStatusService
    {
        #region Field Declaration
        private readonly IInsightsService insightsService;

        private readonly IInvMobileApi invMobileApi;

        private readonly IInvMobileHeaderDetailsStatusRepository invMobileHeaderDetailsStatusRepository;

        private readonly IRowVersionsRepository rowVersionsRepository;

        /// <summary>
        /// Instance field, so its value carries from one call to the next: set when a response
        /// holds more than one row, cleared when a single row matches the cursor or when a pass
        /// leaves the cursor where it was.
        /// </summary>
        private bool repeatCall = false;

        /// <summary>
        /// Cursor sent with the table request; also instance state, so when differential sync is
        /// off it keeps whatever value it already held, which is 0 on a new instance.
        /// </summary>
        private long _rowVersion = 0;
        #endregion


        #region Constructors and Destructor


        public InvMobileHeaderDetailsStatusService(IInvMobileApi invMobileApi, IInsightsService insightsService
                                        , IRowVersionsRepository rowVersionsRepository, IInvMobileHeaderDetailsStatusRepository invMobileHeaderDetailsStatusRepository)
        {
            this.invMobileApi = invMobileApi;
            this.insightsService = insightsService;
            this.rowVersionsRepository = rowVersionsRepository;
            this.invMobileHeaderDetailsStatusRepository = invMobileHeaderDetailsStatusRepository;
        }

        #endregion

        public async Task SyncInvMobileHeaderDetailsStatusData()
        {
            try
            {
                // When this returns false no cursor is read or saved, the repeatCall checks are
                // skipped and the method never recurses.
                var isSupportDifferentialSync = VersionHelper.CanSupportDifferentialSync();
                if (isSupportDifferentialSync)
                {
                    //Check row version exists locally
                    RowVersions rowVersions = await rowVersionsRepository.FirstOrDefaultAsync(x => x.TableName.Equals("InvMobile_HeaderDetailsStatus"));
                    if (rowVersions != null)
                    {
                        //Get last row version stored locally
                        _rowVersion = rowVersions.LastRwVersion;
                    }
                    else
                    {
                        //Get the lowest row version available from our database
                        var lowestRowVersionBytes = await invMobileApi.GetLowestRowVersion("InvMobile_HeaderDetailsStatus");
                        // A null reply leaves the cursor unchanged, so the request below uses the
                        // value the field already held.
                        if (lowestRowVersionBytes!=null)
                        {
                            // BitConverter reads the first eight bytes in the platform's byte
                            // order; a shorter array throws into the outer catch.
                            _rowVersion = BitConverter.ToInt64(lowestRowVersionBytes, 0);
                        }
                    }
                    DebugLog.WriteLine($"{_rowVersion} | ROW VERSION | FOR API CALL | ");
                }
                var apiResponse = await invMobileApi.GetInvMobileTableDataAsync("InvMobile_HeaderDetailsStatus", _rowVersion);
                // Malformed JSON throws here and ends in the outer catch without touching local
                // data.
                var tableData = JsonConvert.DeserializeObject<List<InvMobile_HeaderDetailsStatus>>(apiResponse);

                if (isSupportDifferentialSync)
                {
                    // A lone row carrying the cursor's own version clears repeatCall; that row
                    // still passes through the loop below, where equal versions mean no update.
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
                    // Runs before the empty-result check, so with a cursor of 0 the local table is
                    // emptied even when the server returns no rows.
                    await invMobileHeaderDetailsStatusRepository.DeleteAllAsync();
                }
                // Returning here skips saving the cursor and any recursion.
                if (tableData == null || (tableData != null && !tableData.Any()))
                {
                    //Last known row version same as from API, it means no data available for the subsequent rows, so proceed to next table
                    DebugLog.WriteLine($"{"InvMobile_HeaderDetailsStatus"} | NO RECORDS... SO GO FOR NEXT API CALL...");
                    return;
                }
                DebugLog.WriteLine($"{tableData.Count} | TOTAL COUNT | ");
                List<long> rwVersions = new List<long>();
                // Local rows are loaded once; rows inserted during the loop are not added to this
                // list, so a second row with the same InvMobileHeaderDetailsStatusId in one
                // response also goes to InsertAsync.
                List<InvMobile_HeaderDetailsStatus> tableDataList = await invMobileHeaderDetailsStatusRepository.AllAsync();

                bool rowFailed = false;
                foreach (var row in tableData)
                {
                    // A failed row is logged and no later version is recorded, so the cursor
                    // stays before it and the next sync fetches it again.
                    try
                    {
                        InvMobile_HeaderDetailsStatus model = new InvMobile_HeaderDetailsStatus()
                        {
                            Id = row.Id,
                            InvMobileHeaderDetailsStatusId = row.InvMobileHeaderDetailsStatusId,
                            InvMobileHeaderTypeId = row.InvMobileHeaderTypeId,
                            Name = row.Name,
                            ActionEnumeration = row.ActionEnumeration,
                            StatusProcessOrder = row.StatusProcessOrder,
                            SignatureRequiredInd = row.SignatureRequiredInd,
                            RwVersion = row.RwVersion,
                            AuditDate = row.AuditDate,
                            AuditPersonnelKey = row.AuditPersonnelKey,
                            CreateOnMobileInd = row.CreateOnMobileInd,
                            IsActive = row.IsActive,
                        };

                        InvMobile_HeaderDetailsStatus tableDataItem = tableDataList.FirstOrDefault(x => x.InvMobileHeaderDetailsStatusId == model.InvMobileHeaderDetailsStatusId);

                        if (tableDataItem != null)
                        {
                            // A null version on either side leaves the existing local row
                            // untouched; otherwise the row is replaced only when the versions
                            // differ.
                            if (tableDataItem.RwVersion != null && model.RwVersion != null)
                            {
                                var apiResult = BitConverter.ToInt64(model.RwVersion, 0);
                                var localResult = BitConverter.ToInt64(tableDataItem.RwVersion, 0);

                                if (apiResult != localResult)
                                {
                                    await invMobileHeaderDetailsStatusRepository.UpdateAsync(model);
                                }
                            }
                        }
                        else
                        {
                            await invMobileHeaderDetailsStatusRepository.InsertAsync(model);
                        }

                        // Rows with a null version contribute nothing to the cursor.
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
                        // The saved cursor is the version of the last recorded row in response
                        // order, not the largest: versions 5, 9, 7 save 7, and versions 5, 9
                        // followed by a failed row save 9.
                        lastRwVersion = rwVersions.Last();
                        DebugLog.WriteLine($"{lastRwVersion} | Last Row Version | ");
                    }

                    //Only update if this is not empty
                    if (lastRwVersion != 0)
                    {
                        // A version of 0, including the case where no row was recorded, leaves the
                        // stored cursor as it was.
                        await rowVersionsRepository.AddOrUpdateRowVersion("InvMobile_HeaderDetailsStatus", lastRwVersion);
                    }

                    rwVersions.Clear();
                    rwVersions = null;
                    // Each recursive pass starts from the cursor just saved. The recursion ends
                    // when a pass returns a single row equal to the cursor, no rows, or does not
                    // move the cursor.
                    if (repeatCall && (lastRwVersion == 0 || lastRwVersion == _rowVersion))
                    {
                        // Clears the flag so a later call on this instance does not begin with it
                        // set.
                        repeatCall = false;
                    }
                    // Example: a cursor of 100 with rows versioned 100, 101 and 102 saves 102 and
                    // recurses; the next pass starts at 102, and if it gets back only row 102,
                    // repeatCall is cleared and the chain stops.
                    if (repeatCall)
                    {
                        //There are more records for this same table entity so fetch again the next one
                        await SyncInvMobileHeaderDetailsStatusData();
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and reported through insightsService but not rethrown; a
                // failure inside a recursive pass is handled by that pass, so the outer passes
                // still complete normally.
                DebugLog.WriteLine(ex.Message);
                DebugLog.WriteLine(ex.InnerException?.Message);
                insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }
        public async Task DeleteAllInActiveRecords()
        {
            try
            {
                // Deletes local rows with IsActive false one at a time; an exception stops the
                // remaining deletes and is only logged, not reported.
                IList<InvMobile_HeaderDetailsStatus> _invMobile_HeaderDetailsStatus = await invMobileHeaderDetailsStatusRepository.FindAsync(x => x.IsActive == false);
                if (_invMobile_HeaderDetailsStatus != null && _invMobile_HeaderDetailsStatus.Count>0)
                {
                    foreach (var item in _invMobile_HeaderDetailsStatus)
                    {
                        await invMobileHeaderDetailsStatusRepository.DeleteAsync(item);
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
