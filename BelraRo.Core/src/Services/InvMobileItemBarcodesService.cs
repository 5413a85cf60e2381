/*
 * Syncs InvMobile_ItemBarcodes from the mobile API into the local barcode repository, matching
 * rows by INVItemBarcodesId. When differential sync is supported, the request starts from the
 * version stored for this table or, without one, from the lowest version the API reports. The
 * newest collected version is saved after the batch, and the method calls itself again while
 * responses keep returning several records. repeatCall and _rowVersion are fields, so their values
 * carry over between those recursive calls and between calls on one instance.
 * DeleteAllInActiveRecords removes barcodes whose IsActive is false in a separate pass.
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
    /// This InvMobileItemBarcodesService class performs:	
    /// 1. Making an API request to InvMobileItemBarcodes to sync data     	
    /// 2. Save the reponse to the database   
    /// </summary>
    public class InvMobileItemBarcodesService : IInvMobileItemBarcodesService
    {
        private readonly IInsightsService insightsService;
        private readonly IInvMobileApi invMobileApi;   
        private readonly IInvMobileItemBarcodesRepository invMobileItemBarcodesRepository;
        private readonly IRowVersionsRepository rowVersionsRepository;

        /// <summary>
        /// Dependencies are kept as passed in without null checks; a missing one only surfaces when
        /// a method first uses it.
        /// </summary>
        public InvMobileItemBarcodesService(IInvMobileApi invMobileApi,
                                         IInsightsService insightsService,
                                         IRowVersionsRepository rowVersionsRepository,
                                         IInvMobileItemBarcodesRepository invMobileItemBarcodesRepository) 
        {
            this.invMobileApi = invMobileApi;
            this.insightsService = insightsService;
            this.rowVersionsRepository = rowVersionsRepository;
            this.invMobileItemBarcodesRepository = invMobileItemBarcodesRepository;
        }

        /// <summary>
        /// Becomes true on a response with more than one record, and false only on a response with
        /// exactly one record whose version matches _rowVersion. Empty, null or other single-record
        /// responses keep the earlier value.
        /// </summary>
        bool repeatCall = false;
        /// <summary>
        /// Version passed to the API. It is reassigned only in the differential branch, so without
        /// differential sync it stays at its initial 0 on a fresh instance, and every such pass
        /// clears the table first.
        /// </summary>
        long _rowVersion = 0;

        /// <summary>	
        /// Syncs the Item Barcodes data from the API to database     	
        /// </summary>	
        /// <returns></returns>	
        public async Task SyncInvMobileItemBarcodesData() 
        {
            try
            {
                // Evaluated once; the same flag gates version lookup, repeat detection, version
                // collection and the final write.
                var isSupportDifferentialSync = VersionHelper.CanSupportDifferentialSync();

                if (isSupportDifferentialSync)
                {
                    // An existing entry for InvMobile_ItemBarcodes is used as is; only when none
                    // exists is the API asked for a starting version.
                    var rowVersions = await rowVersionsRepository.FirstOrDefaultAsync(x => x.TableName.Equals("InvMobile_ItemBarcodes"));
                    if (rowVersions != null)
                    {
                        _rowVersion = rowVersions.LastRwVersion;
                    }
                    else
                    {
                        // A null result leaves _rowVersion at whatever value it already held.
                        var lowestRowVersion = await invMobileApi.GetLowestRowVersion("InvMobile_ItemBarcodes");

                        if (lowestRowVersion != null)
                        {
                            // Reads 8 bytes in machine byte order; fewer than 8 bytes throws and
                            // ends the pass through the outer catch.
                            _rowVersion = BitConverter.ToInt64(lowestRowVersion, 0);
                        }
                    }
                    DebugLog.WriteLine($"{_rowVersion} | ROW VERSION | FOR API CALL | ");
                }

                //InvMobileItemBarcodes data sync API call
                var response = await invMobileApi.GetInvMobileTableDataAsync("InvMobile_ItemBarcodes", _rowVersion);
                var tableData = JsonConvert.DeserializeObject<List<InvMobile_ItemBarcodes>>(response);

                if (isSupportDifferentialSync)
                {
                    //if response has only 1 record, and that record row version is same as previous call then stop calling api again and again.
                    #region |  Repeat Api | 
                    if (tableData != null && tableData.Count == 1)
                    {
                        var respRowVersion = tableData.FirstOrDefault().RwVersion;
                        // Example: _rowVersion 42 and one returned barcode at version 42 means the
                        // server had nothing newer, so repeatCall is cleared.
                        if (respRowVersion != null && BitConverter.ToInt64(respRowVersion, 0) == _rowVersion)
                        {
                            repeatCall = false;
                        }
                    }
                    else if (tableData != null && tableData.Count > 1)
                    {
                        // Several records imply more may follow, so the final recursive step
                        // becomes possible.
                        repeatCall = true;
                    }
                    #endregion
                }

                #region | Delete all data in table |
                // Version 0 is treated as a full reload: every local barcode is deleted before the
                // response is applied. Because this precedes the empty check, an empty full reload
                // leaves no barcodes locally.
                if (_rowVersion == 0)
                {
                    await invMobileItemBarcodesRepository.DeleteAllAsync();
                }
                #endregion

                // Leaving here skips saving a version and skips the repeat call.
                if (tableData == null || tableData != null && !tableData.Any())
                {
                    DebugLog.WriteLine($"{"InvMobile_ItemBarcodes"} | NO RECORDS... SO GO FOR NEXT API CALL...");
                    return;
                }

                DebugLog.WriteLine($"{tableData.Count} | TOTAL COUNT | ");
                #region |	save to local | 
                var rwVersions = new List<long>();
                // The whole local table is read once; the lookup below uses this list, so
                // duplicates within one response are each inserted as new rows.
                var tableDataList = await invMobileItemBarcodesRepository.AllAsync();
                // Once set, versions of the remaining barcodes are no longer gathered, though
                // those barcodes are still saved.
                bool rowFailed = false;
                foreach (var model in tableData)
                {
                    try
                    {
                        var newModel = new InvMobile_ItemBarcodes()
                        {
                            Id = model.Id,
                            INVItemBarcodesId = model.INVItemBarcodesId,
                            INVItemId = model.INVItemId,
                            INVVendorId = model.INVVendorId,
                            INVItemUomId = model.INVItemUomId,
                            BarCode = model.BarCode,
                            ManufacturerName = model.ManufacturerName,
                            IsActive = model.IsActive,
                            RwVersion = model.RwVersion,
                            AuditDate = model.AuditDate,
                            AuditPersonnelKey = model.AuditPersonnelKey,
                        };

                        var existingData = tableDataList.FirstOrDefault(x => x.INVItemBarcodesId == newModel.INVItemBarcodesId);

                        if (existingData != null)
                        {
                            // An existing barcode with a missing version on either side is skipped
                            // entirely.
                            if (existingData.RwVersion != null && newModel.RwVersion != null)
                            {
                                var newRowVersion = BitConverter.ToInt64(newModel.RwVersion, 0);
                                var existingRowVersion = BitConverter.ToInt64(existingData.RwVersion, 0);

                                // Example: stored 310 and incoming 310 means no write; incoming
                                // 312 triggers UpdateAsync with the new values.
                                if (newRowVersion != existingRowVersion)
                                {
                                    await invMobileItemBarcodesRepository.UpdateAsync(newModel);
                                }
                            }

                        }
                        else
                        {
                            await invMobileItemBarcodesRepository.InsertAsync(newModel);
                        }

                        //collect the row versions in case the api allows for load by row versions
                        if (isSupportDifferentialSync && newModel.RwVersion != null && !rowFailed)
                        {
                            // This is reached only when the save above did not throw, so a failing
                            // barcode contributes no version.
                            var valRwVersion = BitConverter.ToInt64(newModel.RwVersion, 0);
                            rwVersions.Add(valRwVersion);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors on a single barcode are logged and the rest of the batch
                        // continues, recording no later version, so the stored version stays
                        // before the failing record.
                        DebugLog.WriteLine(ex.Message);
                        DebugLog.WriteLine(ex.InnerException?.Message);
                        rowFailed = true;
                    }
                }

                if(isSupportDifferentialSync)
                {
                    // Remains 0 if nothing was collected; then no version is saved and no repeat
                    // is made.
                    long lastRowVersion = 0;
                    if (rwVersions.Count > 0)
                    {
                        // Takes the last element in response order rather than the maximum.
                        // Example: 20, 25, 22 gives 22.
                        lastRowVersion = rwVersions.Last();
                        DebugLog.WriteLine($"{lastRowVersion} | Last Row Version | ");
                    }

                    if (lastRowVersion != 0)
                    {
                        //add or update the stored row version
                        await rowVersionsRepository.AddOrUpdateRowVersion("InvMobile_ItemBarcodes", lastRowVersion);
                    }

                    // The repeat starts again by reading the stored entry for this table. Example:
                    // stored 10 and a response at 11 to 14 sets repeatCall and records 14; 14
                    // differs from 10, so the sync runs again.
                    rwVersions.Clear();
                    rwVersions = null;
                    //if more records remain, call the api again until 1 record is there or no records are there.
                    if (repeatCall && lastRowVersion != 0 && lastRowVersion != _rowVersion)
                        await SyncInvMobileItemBarcodesData();
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Failures outside the per-barcode handler stop the pass; they are logged and
                // passed to insightsService instead of being rethrown.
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
                IList<InvMobile_ItemBarcodes> datas = await invMobileItemBarcodesRepository.FindAsync(x => x.IsActive == false);

                if (datas != null && datas.Count > 0)
                {
                    foreach (var data in datas)
                    {
                        // Deletes one barcode at a time inside a single try, so the first failure
                        // stops the loop. Later inactive barcodes remain, and the error is only
                        // written to the debug log.
                        await invMobileItemBarcodesRepository.DeleteAsync(data);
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
