/*
 * Downloads InvMobile_Item records from the mobile API and applies them to the local item
 * repository, matching by INVItemId. Under differential sync, the starting version is the one
 * stored for InvMobile_Item or, when none is stored, the lowest version the API reports. After the
 * batch, the final collected version is persisted, and the method repeats itself while responses
 * still contain several records. The fields repeatCall and _rowVersion keep their values across
 * those repeats and across calls on the same instance. DeleteAllInActiveRecords is an independent
 * cleanup that deletes items whose IsActive is false.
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
    /// This InvMobileItemService class performs:	
    /// 1. Making an API request to InvMobileItem to sync data     	
    /// 2. Save the reponse to the database   
    /// </summary>
    public class InvMobileItemService : IInvMobileItemService
    {
        private readonly IInsightsService insightsService;
        private readonly IInvMobileApi invMobileApi;   
        private readonly IInvMobileItemRepository invMobileItemRepository;
        private readonly IRowVersionsRepository rowVersionsRepository;

        /// <summary>
        /// Each dependency is assigned unchecked; a null one fails only on first use inside a
        /// method.
        /// </summary>
        public InvMobileItemService(IInvMobileApi invMobileApi,
                                         IInsightsService insightsService,
                                         IRowVersionsRepository rowVersionsRepository,
                                         IInvMobileItemRepository invMobileItemRepository) 
        {
            this.invMobileApi = invMobileApi;
            this.insightsService = insightsService;
            this.rowVersionsRepository = rowVersionsRepository;
            this.invMobileItemRepository = invMobileItemRepository;
        }

        /// <summary>
        /// True after any response with more than one item, and false only after a single-item
        /// response whose version equals _rowVersion. Every other response, including an empty one,
        /// keeps the previous value.
        /// </summary>
        bool repeatCall = false;
        /// <summary>
        /// Starting version for the API request. It changes only inside the differential branch, so
        /// a fresh instance without differential sync requests from 0, and each such pass empties
        /// the item table before writing.
        /// </summary>
        long _rowVersion = 0;

        /// <summary>	
        /// Syncs the Item data from the API to database     	
        /// </summary>	
        /// <returns></returns>	
        public async Task SyncInvMobileItemData() 
        {
            try
            {
                // One check per call decides whether any version handling happens in this pass.
                var isSupportDifferentialSync = VersionHelper.CanSupportDifferentialSync();

                if (isSupportDifferentialSync)
                {
                    // The saved version for InvMobile_Item is preferred; the API lowest-version
                    // lookup happens only when no entry exists.
                    var rowVersions = await rowVersionsRepository.FirstOrDefaultAsync(x => x.TableName.Equals("InvMobile_Item"));
                    if (rowVersions != null)
                    {
                        _rowVersion = rowVersions.LastRwVersion;
                    }
                    else
                    {
                        // When null comes back, _rowVersion is left unchanged, which is 0 for a
                        // new instance.
                        var lowestRowVersion = await invMobileApi.GetLowestRowVersion("InvMobile_Item");

                        if (lowestRowVersion != null)
                        {
                            // Converts the first 8 bytes using machine byte order; a shorter array
                            // throws and the outer catch ends the pass.
                            _rowVersion = BitConverter.ToInt64(lowestRowVersion, 0);
                        }
                    }
                    DebugLog.WriteLine($"{_rowVersion} | ROW VERSION | FOR API CALL | ");
                }

                //InvMobileItem data sync API call
                var response = await invMobileApi.GetInvMobileTableDataAsync("InvMobile_Item", _rowVersion);
                // A JSON null body gives a null list, which the empty check below treats as no
                // records.
                var tableData = JsonConvert.DeserializeObject<List<InvMobile_Item>>(response);

                if (isSupportDifferentialSync)
                {
                    //if response has only 1 record, and that record row version is same as previous call then stop calling api again and again.
                    #region |  Repeat Api | 
                    if (tableData != null && tableData.Count == 1)
                    {
                        var respRowVersion = tableData.FirstOrDefault().RwVersion;
                        // Example: _rowVersion 1500 and one returned item at 1500 means nothing
                        // newer exists, so repeatCall is turned off.
                        if (respRowVersion != null && BitConverter.ToInt64(respRowVersion, 0) == _rowVersion)
                        {
                            repeatCall = false;
                        }
                    }
                    else if (tableData != null && tableData.Count > 1)
                    {
                        // More than one item means another page may exist, which enables the
                        // recursive call at the end.
                        repeatCall = true;
                    }
                    #endregion
                }

                #region | Delete all data in table |
                // A zero version means a complete reload, so all local items are deleted first.
                // This happens before the empty check, so a complete reload with no data leaves
                // the table empty.
                if (_rowVersion == 0)
                {
                    await invMobileItemRepository.DeleteAllAsync();
                }
                #endregion

                // Exiting here means no version is saved and no repeat is attempted.
                if (tableData == null || tableData != null && !tableData.Any())
                {
                    DebugLog.WriteLine($"{"InvMobile_Item"} | NO RECORDS... SO GO FOR NEXT API CALL...");
                    return;
                }

                DebugLog.WriteLine($"{tableData.Count} | TOTAL COUNT | ");
                #region |	save to local | 
                var rwVersions = new List<long>();
                // The local items are loaded once; the lookup below checks only this list, so an
                // item inserted earlier from the same response is not matched.
                var tableDataList = await invMobileItemRepository.AllAsync();
                // After one item fails, versions of the later items are not gathered, although
                // those items are still inserted or updated.
                bool rowFailed = false;
                foreach (var model in tableData)
                {
                    try
                    {
                        var newModel = new InvMobile_Item()
                        {
                            Id = model.Id,
                            INVItemId = model.INVItemId,
                            Name = model.Name,
                            INVItemTypeId = model.INVItemTypeId,
                            ItemNumber = model.ItemNumber,
                            UnitCost = model.UnitCost,
                            DefaultINVVendorId = model.DefaultINVVendorId,
                            GLCode = model.GLCode,
                            DefaultCostCode = model.DefaultCostCode,
                            DefaultCostCodeCategory = model.DefaultCostCodeCategory,
                            TaxInd = model.TaxInd,
                            InventoryINVItemUomId = model.InventoryINVItemUomId,
                            LastPurchasedUnitCost = model.LastPurchasedUnitCost,
                            NonInventoryInd = model.NonInventoryInd,
                            AvgCost = model.AvgCost,
                            ItemDescription = model.ItemDescription,
                            StandardCost = model.StandardCost,
                            LandedCost = model.LandedCost,
                            HistoryRecalcNeeded = model.HistoryRecalcNeeded,
                            Manufacture = model.Manufacture,
                            IsActive = model.IsActive,
                            RwVersion = model.RwVersion,
                            AuditDate = model.AuditDate,
                            AuditPersonnelKey = model.AuditPersonnelKey,
                        };

                        var existingData = tableDataList.FirstOrDefault(x => x.INVItemId == newModel.INVItemId);

                        if (existingData != null)
                        {
                            // If the stored or incoming item lacks a version, nothing is written
                            // for it.
                            if (existingData.RwVersion != null && newModel.RwVersion != null)
                            {
                                var newRowVersion = BitConverter.ToInt64(newModel.RwVersion, 0);
                                var existingRowVersion = BitConverter.ToInt64(existingData.RwVersion, 0);

                                // Example: local version 88 and incoming 88 means no write;
                                // incoming 90 overwrites the row with newModel.
                                if (newRowVersion != existingRowVersion)
                                {
                                    await invMobileItemRepository.UpdateAsync(newModel);
                                }
                            }

                        }
                        else
                        {
                            await invMobileItemRepository.InsertAsync(newModel);
                        }

                        //collect the row versions in case the api allows for load by row versions
                        if (isSupportDifferentialSync && newModel.RwVersion != null && !rowFailed)
                        {
                            // Reached only after the save succeeded, so an item whose save throws
                            // adds no version.
                            var valRwVersion = BitConverter.ToInt64(newModel.RwVersion, 0);
                            rwVersions.Add(valRwVersion);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A single failed item is logged and no later version is recorded, so
                        // the stored version stays before it.
                        DebugLog.WriteLine(ex.Message);
                        DebugLog.WriteLine(ex.InnerException?.Message);
                        rowFailed = true;
                    }
                }

                if(isSupportDifferentialSync)
                {
                    // Stays 0 when nothing was gathered, which skips both the version save and the
                    // repeat.
                    long lastRowVersion = 0;
                    if (rwVersions.Count > 0)
                    {
                        // Last in response order, not the highest. Example: gathered 300, 310, 305
                        // saves 305.
                        lastRowVersion = rwVersions.Last();
                        DebugLog.WriteLine($"{lastRowVersion} | Last Row Version | ");
                    }

                    if (lastRowVersion != 0)
                    {
                        //add or update the stored row version
                        await rowVersionsRepository.AddOrUpdateRowVersion("InvMobile_Item", lastRowVersion);
                    }

                    // The repeat starts again by reading the saved entry for this table. Example:
                    // stored 200 and a response at 201 to 204 sets repeatCall and records 204; 204
                    // differs from 200, so another pass follows.
                    rwVersions.Clear();
                    rwVersions = null;
                    //if more records remain, call the api again until 1 record is there or no records are there.
                    if (repeatCall && lastRowVersion != 0 && lastRowVersion != _rowVersion)
                        await SyncInvMobileItemData();
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Errors that escape the per-item handler end the pass; they are logged and
                // reported to insightsService, not rethrown.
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
                IList<InvMobile_Item> datas = await invMobileItemRepository.FindAsync(x => x.IsActive == false);

                if (datas != null && datas.Count > 0)
                {
                    foreach (var data in datas)
                    {
                        // Items are deleted one by one within a single try, so the first failed
                        // delete halts the loop. Remaining inactive items stay, and the failure is
                        // only logged.
                        await invMobileItemRepository.DeleteAsync(data);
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
