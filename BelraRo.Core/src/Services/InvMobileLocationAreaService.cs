/*
 * Pulls InvMobile_LocationArea rows from the mobile API and merges them into the local
 * location-area repository, and can also delete inactive rows. Under differential sync the request
 * starts from a stored row version, or the server's lowest one on a first run. Each batch's last
 * applied version is saved, and the method recurses while that version moves. Row failures are
 * logged and the loop continues; other failures are logged and reported to the insights service.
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
    public class InvMobileLocationAreaService : IInvMobileLocationAreaService
    {
        private readonly IInsightsService insightsService;
        private readonly IInvMobileApi invMobileApi;
        private readonly IInvMobileLocationAreaRepository invMobileLocationAreaRepository;
        private readonly IRowVersionsRepository rowVersionsRepository;
        /// <summary>
        /// Set true by a multi-row response and false by a single row at exactly the requested
        /// version; otherwise kept from the previous call, since it is a field.
        /// </summary>
        private bool repeatCall;
        /// <summary>
        /// Version sent to the API and compared with the saved version to stop recursion; it
        /// persists between calls.
        /// </summary>
        private long _rowVersion;
        
        public InvMobileLocationAreaService(IInvMobileApi invMobileApi, IInsightsService insightsService,
            IRowVersionsRepository rowVersionsRepository,
            IInvMobileLocationAreaRepository invMobileLocationAreaRepository)
        {
            this.invMobileApi = invMobileApi;
            this.insightsService = insightsService;
            this.rowVersionsRepository = rowVersionsRepository;
            this.invMobileLocationAreaRepository = invMobileLocationAreaRepository;
        }

        public async Task SyncInvMobileLocationAreaData()
        {
            try
            {
                var isSupportDifferentialSync = VersionHelper.CanSupportDifferentialSync();
                if (isSupportDifferentialSync)
                {
                    var lastRowVersion = await rowVersionsRepository
                        .FirstOrDefaultAsync(x => x.TableName.Equals("InvMobile_LocationArea"));

                    // A stored version takes precedence, so a device that synced before resumes
                    // from its own progress.
                    if (lastRowVersion != null)
                    {
                        _rowVersion = lastRowVersion.LastRwVersion;
                    }
                    else
                    {
                        var latestLowestRowVersion = await invMobileApi.GetLowestRowVersion("InvMobile_LocationArea");
                        if (latestLowestRowVersion != null)
                        {
                            // BitConverter takes the first eight bytes in platform byte order;
                            // fewer than eight throws, caught by the outer catch. A null reply
                            // leaves _rowVersion as it was.
                            _rowVersion = BitConverter.ToInt64(latestLowestRowVersion, 0);
                        }
                    }
                    
                    DebugLog.WriteLine($"{_rowVersion} | ROW VERSION | FOR API CALL | ");
                }
                
                var data = await invMobileApi.GetInvMobileTableDataAsync("InvMobile_LocationArea", _rowVersion);
                var tableData = JsonConvert.DeserializeObject<List<InvMobile_LocationArea>>(data);
                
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

                // With version 0 all local rows are removed first, before the empty check, so an
                // empty full response leaves the table empty.
                if (_rowVersion == 0)
                {
                    await invMobileLocationAreaRepository.DeleteAllAsync();
                }

                if ((tableData == null) || !tableData.Any())
                {
                    DebugLog.WriteLine($"{nameof(TableName.InvMobile_LocationArea)} | NO RECORDS... SO GO FOR NEXT API CALL...");
                    return;
                }
                
                DebugLog.WriteLine($"{tableData.Count} | TOTAL COUNT | ");
                List<long> rwVersions = new List<long>();
                // Loaded once before the loop; rows inserted during the loop are not seen by later
                // lookups in the same batch.
                var tableDataList =  await invMobileLocationAreaRepository.AllAsync();
                bool rowFailed = false;
                foreach (var model in tableData)
                {
                    try
                    {
                        var modelToSete = new InvMobile_LocationArea
                        {
                            Id = model.Id,
                            INVLocationAreaId = model.INVLocationAreaId,
                            INVLocationId = model.INVLocationId,
                            Name = model.Name,
                            IsActive = model.IsActive,
                            RwVersion = model.RwVersion,
                            AuditDate = model.AuditDate,
                            AuditPersonnelKey = model.AuditPersonnelKey,
                        };
                        // Rows are matched on INVLocationAreaId, not Id.
                        var itemType = tableDataList.FirstOrDefault(x => x.INVLocationAreaId == modelToSete.INVLocationAreaId);
                        if (itemType != null)
                        {
                            // If either version is null, the matched row is left unchanged and is
                            // not inserted again; with both present, equal versions such as 7 and
                            // 7 skip the update.
                            if (itemType.RwVersion != null && modelToSete.RwVersion != null)
                            {
                                var model_RwVersion = BitConverter.ToInt64(modelToSete.RwVersion, 0);
                                var itemType_RwVersion = BitConverter.ToInt64(itemType.RwVersion, 0);
                                
                                if (model_RwVersion != itemType_RwVersion)
                                {
                                    await invMobileLocationAreaRepository.UpdateAsync(modelToSete);
                                }
                            }
                        }
                        else
                        {
                            await invMobileLocationAreaRepository.InsertAsync(modelToSete);
                        }

                        if (isSupportDifferentialSync)
                        {
                            // Collection stops after the first failed row, so the saved version is
                            // the last success before it. Example: rows at 20, 21 and 22, where 21
                            // throws, save 20, and later rows are still written now.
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
                        // The loop goes on after a failure; only version collection stops.
                        rowFailed = true;
                    }
                }
                
                if (isSupportDifferentialSync)
                {
                    long lRwVersion = 0;
                    if (rwVersions.Count > 0)
                    {
                        // Last() means response order, not the largest value: 5, 9 and 7 save 7.
                        lRwVersion = rwVersions.Last();
                        DebugLog.WriteLine($"{lRwVersion} | Last Row Version | ");
                    }
                    if (lRwVersion != 0)
                    {
                        await rowVersionsRepository.AddOrUpdateRowVersion("InvMobile_LocationArea", lRwVersion);
                    }
                    rwVersions.Clear();
                    rwVersions = null;
                    
                    // Example: 100 is requested, the batch saves 150 and repeatCall is true, so
                    // the next call starts from 150; a saved value of 100 would stop it.
                    if (repeatCall && lRwVersion != 0 && lRwVersion != _rowVersion)
                    {
                        // The recursion resumes from the saved version, and only when that version
                        // advanced.
                        await SyncInvMobileLocationAreaData(); // Recursive Function For Next Batch Of Insertion
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                DebugLog.WriteLine(ex.InnerException?.Message);
                // Reported with DebugLog.ReturnData of the message and not rethrown, so the
                // awaiting caller completes normally.
                insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }

        /// <summary>
        /// Removes each inactive local row one DeleteAsync at a time. An exception stops the
        /// remaining deletes and is only written to the debug log.
        /// </summary>
        public async Task DeleteAllInActiveRecords()
        {
            try
            {
                var invMobileLocationAreaData = await invMobileLocationAreaRepository.FindAsync(x => x.IsActive == false);
                if (invMobileLocationAreaData != null && invMobileLocationAreaData.Count > 0)
                {
                    foreach (var invMobileLocationArea in invMobileLocationAreaData)
                    {
                        await invMobileLocationAreaRepository.DeleteAsync(invMobileLocationArea);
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
