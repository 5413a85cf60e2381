/*
 * Pulls InvMobile_ItemType rows from the mobile API and merges them into the local item-type
 * repository, and can also purge inactive rows. When VersionHelper allows differential sync, the
 * requested row version comes from the row-versions repository or, on a first sync, from the
 * server's lowest version. After the rows are applied, the version of the last row applied is
 * saved so the next call resumes from there. The fields repeatCall and _rowVersion keep state
 * between calls and into the recursive call that fetches the next batch. Errors are logged, and
 * the outer ones are reported to the insights service; none are rethrown.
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
    public class InvMobileItemTypeService : IInvMobileItemTypeService
    {
        private readonly IInsightsService insightsService;
        private readonly IInvMobileApi invMobileApi;
        private readonly IInvMobileItemTypeRepository invMobileItemTypeRepository;
        private readonly IRowVersionsRepository rowVersionsRepository;
        /// <summary>
        /// Decides whether another batch follows. A response with more than one row sets it true. A
        /// single row whose version equals the requested one sets it false. An empty response, or a
        /// single row with a different version, keeps the value left by the previous call.
        /// </summary>
        private bool repeatCall;
        /// <summary>
        /// The row version sent with the data request; it persists across calls and recursion. With
        /// differential sync off nothing here assigns it, so it stays 0 unless an earlier call set
        /// it, and the full clear below then runs on every call.
        /// </summary>
        private long _rowVersion;
        
        public InvMobileItemTypeService(IInvMobileApi invMobileApi, IInsightsService insightsService,
            IRowVersionsRepository rowVersionsRepository,
            IInvMobileItemTypeRepository invMobileItemTypeRepository)
        {
            this.invMobileApi = invMobileApi;
            this.insightsService = insightsService;
            this.rowVersionsRepository = rowVersionsRepository;
            this.invMobileItemTypeRepository = invMobileItemTypeRepository;
        }

        public async Task SyncInvMobileItemTypeData()
        {
            try
            {
                var isSupportDifferentialSync = VersionHelper.CanSupportDifferentialSync();
                if (isSupportDifferentialSync)
                {
                    var lastRowVersion = await rowVersionsRepository
                        .FirstOrDefaultAsync(x => x.TableName.Equals("InvMobile_ItemType"));

                    if (lastRowVersion != null)
                    {
                        _rowVersion = lastRowVersion.LastRwVersion;
                    }
                    else
                    {
                        var latestLowestRowVersion = await invMobileApi.GetLowestRowVersion("InvMobile_ItemType");
                        if (latestLowestRowVersion != null)
                        {
                            // BitConverter reads the first eight bytes in the platform's byte
                            // order; an array shorter than eight bytes throws, which ends the
                            // whole sync in the outer catch. If the server returns null,
                            // _rowVersion keeps its earlier value.
                            _rowVersion = BitConverter.ToInt64(latestLowestRowVersion, 0);
                        }
                    }
                    
                    DebugLog.WriteLine($"{_rowVersion} | ROW VERSION | FOR API CALL | ");
                }
                
                var data = await invMobileApi.GetInvMobileTableDataAsync("InvMobile_ItemType", _rowVersion);
                var tableData = JsonConvert.DeserializeObject<List<InvMobile_ItemType>>(data);
                
                if (isSupportDifferentialSync)
                {
                    // Example: version 500 is requested and the only row returned carries 500, so
                    // repeatCall becomes false; if rows at 500 and 501 come back, the next branch
                    // sets it true.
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

                // At version 0 the local table is emptied before any row is applied. This runs
                // ahead of the empty-response check, so a full sync that returns no rows leaves
                // the table empty.
                if (_rowVersion == 0)
                {
                    await invMobileItemTypeRepository.DeleteAllAsync();
                }

                if ((tableData == null) || !tableData.Any())
                {
                    DebugLog.WriteLine($"{nameof(TableName.InvMobile_ItemType)} | NO RECORDS... SO GO FOR NEXT API CALL...");
                    return;
                }
                
                DebugLog.WriteLine($"{tableData.Count} | TOTAL COUNT | ");
                List<long> rwVersions = new List<long>();
                bool rowFailed = false;
                var tableDataList =  await invMobileItemTypeRepository.AllAsync();
                foreach (var model in tableData)
                {
                    try
                    {
                        var modelToSete = new InvMobile_ItemType
                        {
                            Id = model.Id,
                            INVItemTypeId = model.INVItemTypeId,
                            ItemType = model.ItemType,
                            DefaultGLCode = model.DefaultGLCode,
                            DefaultWIPCode = model.DefaultWIPCode,
                            DefaultCGSoldCode = model.DefaultCGSoldCode,
                            FreightInd = model.FreightInd,
                            IsKit = model.IsKit,
                            Reference1 = model.Reference1,
                            Reference2 = model.Reference2,
                            IsActive = model.IsActive,
                            RwVersion = model.RwVersion,
                            AuditDate = model.AuditDate,
                            AuditPersonnelKey = model.AuditPersonnelKey,
                        };
                        var itemType = tableDataList.FirstOrDefault(x => x.INVItemTypeId == modelToSete.INVItemTypeId);
                        if (itemType != null)
                        {
                            // If either side has no version, the stored row is left as it is: it
                            // is neither updated nor inserted again. Otherwise it is written only
                            // when the versions differ; stored 40 against incoming 40 skips the
                            // write.
                            if (itemType.RwVersion != null && modelToSete.RwVersion != null)
                            {
                                var model_RwVersion = BitConverter.ToInt64(modelToSete.RwVersion, 0);
                                var itemType_RwVersion = BitConverter.ToInt64(itemType.RwVersion, 0);
                                
                                if (model_RwVersion != itemType_RwVersion)
                                {
                                    await invMobileItemTypeRepository.UpdateAsync(modelToSete);
                                }
                            }
                        }
                        else
                        {
                            await invMobileItemTypeRepository.InsertAsync(modelToSete);
                        }

                        // Versions are collected only while no earlier row has failed, so the
                        // saved version is the last one before the first failure. Example: rows at
                        // 3, 4 and 5, where row 4 throws, collect only 3, and the next sync
                        // restarts from 3 while rows 4 and 5 are still attempted now.
                        if (isSupportDifferentialSync && !rowFailed)
                        {
                            if (modelToSete.RwVersion != null)
                            {
                                var rwVersion = BitConverter.ToInt64(modelToSete.RwVersion, 0);
                                rwVersions.Add(rwVersion);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        rowFailed = true;
                        DebugLog.WriteLine(ex.Message);
                        DebugLog.WriteLine(ex.InnerException?.Message);
                    }
                }
                
                if (isSupportDifferentialSync)
                {
                    long lRwVersion = 0;
                    if (rwVersions.Count > 0)
                    {
                        // Last() takes the last collected version in response order, not the
                        // largest; rows at 5, 9 and 7 save 7.
                        lRwVersion = rwVersions.Last();
                        DebugLog.WriteLine($"{lRwVersion} | Last Row Version | ");
                    }
                    if (lRwVersion != 0)
                    {
                        await rowVersionsRepository.AddOrUpdateRowVersion("InvMobile_ItemType", lRwVersion);
                    }
                    rwVersions.Clear();
                    rwVersions = null;
                    
                    if (repeatCall && lRwVersion != 0 && lRwVersion != _rowVersion)
                    {
                        // Each recursion starts again from the version just saved. If that version
                        // did not move, the recursion stops.
                        await SyncInvMobileItemTypeData(); // Recursive Function For Next Batch Of Insertion
                    }
                }
            }
            catch (Exception ex)
            {
                // Everything not caught per row ends here. It is logged and then reported with
                // DebugLog.ReturnData of the message, and the awaiting caller completes normally.
                DebugLog.WriteLine(ex.Message);
                DebugLog.WriteLine(ex.InnerException?.Message);
                insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }

        public async Task DeleteAllInActiveRecords()
        {
            try
            {
                var invMobileItemTypeData = await invMobileItemTypeRepository.FindAsync(x => x.IsActive == false);
                if (invMobileItemTypeData != null && invMobileItemTypeData.Count > 0)
                {
                    foreach (var invMobileItemType in invMobileItemTypeData)
                    {
                        await invMobileItemTypeRepository.DeleteAsync(invMobileItemType);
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
