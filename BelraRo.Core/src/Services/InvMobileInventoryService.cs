/*
 * Pulls InvMobile_Inventory rows from the mobile API and merges them into the local repository,
 * matching rows by INVInventoryId. With differential sync, the starting row version comes from
 * this table's stored row-version entry or, if there is none, from the API's lowest version. After
 * saving, the last collected version is written back, and the method calls itself while more pages
 * seem to remain. The fields repeatCall and _rowVersion are instance state shared by those
 * recursive calls and by later calls on the same instance. DeleteAllInActiveRecords is a separate
 * pass that removes rows whose IsActive is false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Interfaces.Services;
using BelraRo.Core.Models;
using BelraRo.Interfaces;
using Newtonsoft.Json;

namespace BelraRo.Core.Services
{
    /// <summary>
    /// This InvMobileInventoryService class performs:	
    /// 1. Making an API request to InvMobileInventory to sync data     	
    /// 2. Save the reponse to the database   
    /// </summary>
    public class InvMobileInventoryService : IInvMobileInventoryService
    {
        private readonly IInsightsService insightsService;
        private readonly IInvMobileApi invMobileApi;   
        private readonly IInvMobileInventoryRepository invMobileInventoryRepository;
        private readonly IRowVersionsRepository rowVersionsRepository;

        /// <summary>
        /// The four dependencies are stored as given and none is checked here, so a null one fails
        /// only when a method first uses it.
        /// </summary>
        public InvMobileInventoryService(IInvMobileApi invMobileApi,
                                         IInsightsService insightsService,
                                         IRowVersionsRepository rowVersionsRepository,
                                         IInvMobileInventoryRepository invMobileInventoryRepository) 
        {
            this.invMobileApi = invMobileApi;
            this.insightsService = insightsService;
            this.rowVersionsRepository = rowVersionsRepository;
            this.invMobileInventoryRepository = invMobileInventoryRepository;
        }

        /// <summary>
        /// Set to true when a response holds more than one record, and cleared only when a response
        /// holds exactly one record whose version equals _rowVersion. Any other response leaves it
        /// as it was, including between separate calls on this instance.
        /// </summary>
        bool repeatCall = false;
        /// <summary>
        /// Version sent to the API. It starts at 0 and is reassigned only inside the differential
        /// branch, so an instance that never takes that branch requests from 0, which also triggers
        /// the full table delete below.
        /// </summary>
        long _rowVersion = 0;

        /// <summary>	
        /// Syncs the Inventory data from the API to database     	
        /// </summary>	
        /// <returns></returns>	
        public async Task SyncInvMobileInventoryData() 
        {
            try
            {
                // Read once per call and reused by every differential step below, so a pass either
                // tracks versions throughout or ignores them.
                var isSupportDifferentialSync = VersionHelper.CanSupportDifferentialSync();

                if (isSupportDifferentialSync)
                {
                    // A stored entry for this table takes priority; the API is asked for its
                    // lowest version only when no entry exists yet.
                    var rowVersions = await rowVersionsRepository.FirstOrDefaultAsync(x => x.TableName.Equals("InvMobile_Inventory"));
                    if (rowVersions != null)
                    {
                        _rowVersion = rowVersions.LastRwVersion;
                    }
                    else
                    {
                        // If this returns null, _rowVersion keeps its previous value, which is 0
                        // on a new instance.
                        var lowestRowVersion = await invMobileApi.GetLowestRowVersion("InvMobile_Inventory");

                        if (lowestRowVersion != null)
                        {
                            // The first 8 bytes are read in the machine's byte order; an array
                            // shorter than 8 bytes throws, and the outer catch ends the sync.
                            _rowVersion = BitConverter.ToInt64(lowestRowVersion, 0);
                        }
                    }
                    DebugLog.WriteLine($"{_rowVersion} | ROW VERSION | FOR API CALL | ");
                }

                //InvMobileInventory data sync API call
                var response = await invMobileApi.GetInvMobileTableDataAsync("InvMobile_Inventory", _rowVersion);
                var tableData = JsonConvert.DeserializeObject<List<InvMobile_Inventory>>(response);

                if (isSupportDifferentialSync)
                {
                    //if response has only 1 record, and that record row version is same as previous call then stop calling api again and again.
                    #region |  Repeat Api | 
                    if (tableData != null && tableData.Count == 1)
                    {
                        var respRowVersion = tableData.FirstOrDefault().RwVersion;
                        // Example: with _rowVersion 900 and a single returned record at version
                        // 900, nothing newer came back, so repeating is switched off.
                        if (respRowVersion != null && BitConverter.ToInt64(respRowVersion, 0) == _rowVersion)
                        {
                            repeatCall = false;
                        }
                    }
                    else if (tableData != null && tableData.Count > 1)
                    {
                        // More than one record is taken as a sign of further pages, so the
                        // recursive call at the end is armed.
                        repeatCall = true;
                    }
                    #endregion
                }

                #region | Delete all data in table |
                // A zero version means a full load, so the local table is emptied first. This runs
                // before the empty-response check, so a full load that returns nothing still
                // leaves the table empty.
                if (_rowVersion == 0)
                {
                    await invMobileInventoryRepository.DeleteAllAsync();
                }
                #endregion

                // Returning here skips both the row-version write and the recursive call, so the
                // stored version is unchanged.
                if (tableData == null || tableData != null && !tableData.Any())
                {
                    DebugLog.WriteLine($"{"InvMobile_Inventory"} | NO RECORDS... SO GO FOR NEXT API CALL...");
                    return;
                }

                DebugLog.WriteLine($"{tableData.Count} | TOTAL COUNT | ");
                #region |	save to local | 
                var rwVersions = new List<long>();
                // Local rows are loaded once before the loop, and the lookup below searches only
                // this list, so a record inserted earlier from the same response is not found by
                // it.
                var tableDataList = await invMobileInventoryRepository.AllAsync();
                // After any row throws, versions of the later rows in this response are no longer
                // collected, though those rows are still written.
                bool rowFailed = false;
                foreach (var model in tableData)
                {
                    try
                    {
                        var newModel = new InvMobile_Inventory()
                        {
                            Id = model.Id,
                            INVInventoryId = model.INVInventoryId,
                            INVItemId = model.INVItemId,
                            ItemDescription = model.ItemDescription,
                            INVLocationId = model.INVLocationId,
                            MinQty = model.MinQty,
                            MaxQty = model.MaxQty,
                            QtyOnHand = model.QtyOnHand,
                            QtyOnOrder = model.QtyOnOrder,
                            QtyAllocated = model.QtyAllocated,
                            YTDAllocated = model.YTDAllocated,
                            INVLocationAreaId = model.INVLocationAreaId,
                            QtyReserve = model.QtyReserve,
                            InventoryInd = model.InventoryInd,
                            LastCountComments = model.LastCountComments,
                            LastCountDate = model.LastCountDate,
                            AccountingDate = model.AccountingDate,
                            AuditDate = model.AuditDate,
                            AuditPersonnelKey = model.AuditPersonnelKey,
                            RwVersion = model.RwVersion,
                            IsActive = model.IsActive,
                        };

                        var existingData = tableDataList.FirstOrDefault(x => x.INVInventoryId == newModel.INVInventoryId);

                        if (existingData != null)
                        {
                            // If either side lacks a version, the existing row is left as it is;
                            // it is neither updated nor inserted again.
                            if (existingData.RwVersion != null && newModel.RwVersion != null)
                            {
                                var newRowVersion = BitConverter.ToInt64(newModel.RwVersion, 0);
                                var existingRowVersion = BitConverter.ToInt64(existingData.RwVersion, 0);

                                // Only a changed version causes a write. Example: local 700 and
                                // incoming 700 skips the update, while incoming 705 replaces the
                                // row with newModel.
                                if (newRowVersion != existingRowVersion)
                                {
                                    await invMobileInventoryRepository.UpdateAsync(newModel);
                                }
                            }

                        }
                        else
                        {
                            await invMobileInventoryRepository.InsertAsync(newModel);
                        }

                        //collect the row versions in case the api allows for load by row versions
                        if (isSupportDifferentialSync && newModel.RwVersion != null && !rowFailed)
                        {
                            // A version is recorded only after the insert or update above returns,
                            // so a row whose save throws never adds one.
                            var valRwVersion = BitConverter.ToInt64(newModel.RwVersion, 0);
                            rwVersions.Add(valRwVersion);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure on one record is logged and no later version is recorded,
                        // so the stored version stays before it.
                        DebugLog.WriteLine(ex.Message);
                        DebugLog.WriteLine(ex.InnerException?.Message);
                        rowFailed = true;
                    }
                }

                if(isSupportDifferentialSync)
                {
                    // Stays 0 when no version was collected, which means the stored version is not
                    // touched and no repeat happens.
                    long lastRowVersion = 0;
                    if (rwVersions.Count > 0)
                    {
                        // This is the last version in response order, not the largest. Example:
                        // collected 501, 505, 503 stores 503.
                        lastRowVersion = rwVersions.Last();
                        DebugLog.WriteLine($"{lastRowVersion} | Last Row Version | ");
                    }

                    if (lastRowVersion != 0)
                    {
                        //add or update the stored row version
                        await rowVersionsRepository.AddOrUpdateRowVersion("InvMobile_Inventory", lastRowVersion);
                    }

                    // When repeating, the method starts again by reading this table's stored
                    // entry. Example: stored 500 and a response at 501 to 503 sets repeatCall and
                    // records 503; 503 differs from 500, so another call follows.
                    rwVersions.Clear();
                    rwVersions = null;
                    //if more records remain, call the api again until 1 record is there or no records are there.
                    if (repeatCall && lastRowVersion != 0 && lastRowVersion != _rowVersion)
                        await SyncInvMobileInventoryData();
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Errors outside the per-row handler end this pass; they are logged and reported
                // rather than rethrown, so the returned task completes normally.
                DebugLog.WriteLine(ex.Message);
                DebugLog.WriteLine(ex.InnerException?.Message);
                this.insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }

        /// <summary>
        /// Deletes all the In-Active records from the table	
        /// </summary>
        /// <returns></returns>
        public async Task DeleteAllInActiveRecords() 
        {
            try 
            {
                IList<InvMobile_Inventory> datas = await invMobileInventoryRepository.FindAsync(x => x.IsActive == false);

                if (datas != null && datas.Count > 0)
                {
                    foreach (var data in datas)
                    {
                        // The try wraps the whole loop, so the first failing delete stops the pass
                        // and leaves later inactive rows in place. The error is only logged, not
                        // sent to insightsService.
                        await invMobileInventoryRepository.DeleteAsync(data);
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
