/*
 * Pulls InvMobile_ItemUom rows from the mobile API and merges them into the local unit-of-measure
 * repository, with a separate method that deletes inactive rows. SyncInvMobileItemUomData picks a
 * starting row version, fetches rows from that version, and inserts rows it does not find locally
 * or updates those whose version changed. It then saves the last applied version and calls itself
 * again while batches keep advancing. The fields repeatCall and _rowVersion carry this state from
 * one call, or one recursion level, to the next.
 */
using System;
using BelraRo.Core.Helpers;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using BelraRo.Core.Models;
using BelraRo.Core.Interfaces;
using Newtonsoft.Json;
using BelraRo.Core.Interfaces.Services;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Interfaces;

namespace BelraRo.Core.Services
{
    public class InvMobileItemUomService : IInvMobileItemUomService
    {
        private readonly IInsightsService insightsService;
        private readonly IInvMobileApi invMobileApi;
        private readonly IInvMobileItemUomRepository invMobileItemUomRepository;
        private readonly IRowVersionsRepository rowVersionsRepository;
        /// <summary>
        /// True after any response of more than one row; reset to false only when a single returned
        /// row has exactly the requested version. Other outcomes keep the earlier value, and that
        /// value decides the recursion below.
        /// </summary>
        private bool repeatCall;
        /// <summary>
        /// Starting version for the request; a field, so a later call without differential sync
        /// reuses whatever an earlier call left here, 0 on a new instance.
        /// </summary>
        private long _rowVersion;
        
        public InvMobileItemUomService(IInvMobileApi invMobileApi, IInsightsService insightsService,
            IRowVersionsRepository rowVersionsRepository,
            IInvMobileItemUomRepository invMobileItemUomRepository)
        {
            this.invMobileApi = invMobileApi;
            this.insightsService = insightsService;
            this.rowVersionsRepository = rowVersionsRepository;
            this.invMobileItemUomRepository = invMobileItemUomRepository;
        }

        public async Task SyncInvMobileItemUomData()
        {
            try
            {
                var isSupportDifferentialSync = VersionHelper.CanSupportDifferentialSync();
                if (isSupportDifferentialSync)
                {
                    var lastRowVersion = await rowVersionsRepository
                        .FirstOrDefaultAsync(x => x.TableName.Equals("InvMobile_ItemUom"));

                    if (lastRowVersion != null)
                    {
                        _rowVersion = lastRowVersion.LastRwVersion;
                    }
                    else
                    {
                        // Reached only when no version is stored for this table yet; a null reply
                        // leaves _rowVersion unchanged.
                        var latestLowestRowVersion = await invMobileApi.GetLowestRowVersion("InvMobile_ItemUom");
                        if (latestLowestRowVersion != null)
                        {
                            _rowVersion = BitConverter.ToInt64(latestLowestRowVersion, 0);
                        }
                    }
                    
                    DebugLog.WriteLine($"{_rowVersion} | ROW VERSION | FOR API CALL | ");
                }
                
                var data = await invMobileApi.GetInvMobileTableDataAsync("InvMobile_ItemUom", _rowVersion);
                var tableData = JsonConvert.DeserializeObject<List<InvMobile_ItemUom>>(data);
                
                if (isSupportDifferentialSync)
                {
                    if (tableData != null && tableData.Count == 1)
                    {
                        var rwVersion = tableData.FirstOrDefault().RwVersion;
                        if (rwVersion != null &&
                            BitConverter.ToInt64(rwVersion, 0) == _rowVersion)
                        {
                            repeatCall = false;
                        }
                    }
                    else if (tableData != null && tableData.Count > 1)
                    {
                        repeatCall = true;
                    }
                }

                // Version 0 empties the local table before merging, and it does so even when the
                // response below turns out empty.
                if (_rowVersion == 0)
                {
                    await invMobileItemUomRepository.DeleteAllAsync();
                }

                // JsonConvert gives null for a JSON null body; null and an empty list both return
                // here, so no version is saved and no recursion happens.
                if ((tableData == null) || !tableData.Any())
                {
                    DebugLog.WriteLine($"{nameof(TableName.InvMobile_ItemUom)} | NO RECORDS... SO GO FOR NEXT API CALL...");
                    return;
                }
                
                DebugLog.WriteLine($"{tableData.Count} | TOTAL COUNT | ");
                List<long> rwVersions = new List<long>();
                // This local snapshot is read once, so rows inserted during the loop are not found
                // by later lookups; two response rows sharing an INVItemUomId would both be
                // inserted.
                var tableDataList =  await invMobileItemUomRepository.AllAsync();
                bool rowFailed = false;
                foreach (var model in tableData)
                {
                    try
                    {
                        var modelToSete = new InvMobile_ItemUom
                        {
                            Id = model.Id,
                            INVItemUomId = model.INVItemUomId,
                            INVItemId = model.INVItemId,
                            UOM = model.UOM,
                            Qty = model.Qty,
                            DefaultPurchaseInd = model.DefaultPurchaseInd,
                            VendorCost = model.VendorCost,
                            DefaultVendorInd = model.DefaultVendorInd,
                            INVCustomUomId = model.INVCustomUomId,
                            IsActive = model.IsActive,
                            RwVersion = model.RwVersion,
                            AuditDate = model.AuditDate,
                            AuditPersonnelKey = model.AuditPersonnelKey,
                        };
                        // Matching is by INVItemUomId rather than Id.
                        var itemType = tableDataList.FirstOrDefault(x => x.INVItemUomId == modelToSete.INVItemUomId);
                        if (itemType != null)
                        {
                            // A row whose stored or incoming version is null is skipped entirely;
                            // a stored row is rewritten only when the two versions differ.
                            if (itemType.RwVersion != null && modelToSete.RwVersion != null)
                            {
                                var model_RwVersion = BitConverter.ToInt64(modelToSete.RwVersion, 0);
                                var itemType_RwVersion = BitConverter.ToInt64(itemType.RwVersion, 0);
                                
                                if (model_RwVersion != itemType_RwVersion)
                                {
                                    await invMobileItemUomRepository.UpdateAsync(modelToSete);
                                }
                            }
                        }
                        else
                        {
                            await invMobileItemUomRepository.InsertAsync(modelToSete);
                        }

                        // Once rowFailed is set, later rows are still written but their versions
                        // are no longer collected. The saved version therefore stops at the last
                        // success before the first failure, e.g. 3 when rows 3, 4 and 5 come back
                        // and row 4 throws.
                        if (isSupportDifferentialSync)
                        {
                            if (modelToSete.RwVersion != null && !rowFailed)
                            {                            
                                var rwVersion = BitConverter.ToInt64(modelToSete.RwVersion, 0);
                                rwVersions.Add(rwVersion);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugLog.WriteLine(ex.Message);
                        DebugLog.WriteLine(ex.InnerException?.Message);
                        if (isSupportDifferentialSync)
                        {
                            // rowFailed is set only under differential sync; without it no
                            // versions are collected, so the flag would have no effect.
                            rowFailed = true;
                        }
                    }
                }
                
                if (isSupportDifferentialSync)
                {
                    long lRwVersion = 0;
                    if (rwVersions.Count > 0)
                    {
                        // This is the last element in response order, not the maximum: versions 8,
                        // 12 and 10 save 10.
                        lRwVersion = rwVersions.Last();
                        DebugLog.WriteLine($"{lRwVersion} | Last Row Version | ");
                    }
                    // When nothing was collected, lRwVersion is 0 and the stored version is left
                    // untouched.
                    if (lRwVersion != 0)
                    {
                        await rowVersionsRepository.AddOrUpdateRowVersion("InvMobile_ItemUom", lRwVersion);
                    }
                    rwVersions.Clear();
                    rwVersions = null;
                    
                    if (repeatCall && lRwVersion != 0 && lRwVersion != _rowVersion)
                    {
                        // Recursion runs only when the saved version advanced past the requested
                        // one.
                        await SyncInvMobileItemUomData(); // Recursive Function For Next Batch Of Insertion
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                DebugLog.WriteLine(ex.InnerException?.Message);
                insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }

        /// <summary>
        /// Deletes each local row with IsActive false, awaiting one DeleteAsync per row. The first
        /// exception stops the remaining deletes and is only written to the debug log, not reported
        /// to the insights service.
        /// </summary>
        public async Task DeleteAllInActiveRecords()
        {
            try
            {
                var invMobileItemUomData = await invMobileItemUomRepository.FindAsync(x => x.IsActive == false);
                if (invMobileItemUomData != null && invMobileItemUomData.Count > 0)
                {
                    foreach (var invMobileItemUom in invMobileItemUomData)
                    {
                        await invMobileItemUomRepository.DeleteAsync(invMobileItemUom);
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
