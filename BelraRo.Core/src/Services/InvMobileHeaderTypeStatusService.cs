/*
 * Pulls rows of the InvMobile_HeaderTypeStatus table from the mobile API and merges them into the
 * local repository, and removes rows marked inactive. SyncInvMobileHeaderTypeStatusData chooses a
 * start version from the row-version repository, or else from the server's lowest version. It
 * fetches and deserializes the table for that version, then inserts or updates each row. It stores
 * the last recorded version so the next sync continues from it. A zero start version empties the
 * local table first, and a multi-row batch triggers another pass through recursion.
 */
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Interfaces.Services;
using BelraRo.Core.Models;
using BelraRo.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BelraRo.Core.Services
{
    public class InvMobileHeaderTypeStatusService : IInvMobileHeaderTypeStatusService
    {
        private readonly IInsightsService insightsService;
        private readonly IInvMobileApi invMobileApi;
        private readonly IInvMobileHeaderTypeStatusRepository invMobileHeaderTypeStatusRepository;
        private readonly IRowVersionsRepository rowVersionsRepository;
        bool repeatCall = false;
        /// <summary>
        /// The version sent with the request. As an instance field it starts at zero and keeps
        /// whatever an earlier call left, which is what gets sent whenever differential sync is
        /// off.
        /// </summary>
        long _rowVersion;

        public InvMobileHeaderTypeStatusService(IInvMobileApi invMobileApi, IInsightsService insightsService, IRowVersionsRepository rowVersionsRepository, IInvMobileHeaderTypeStatusRepository invMobileHeaderTypeStatusRepository)
        {
            this.invMobileApi = invMobileApi;
            this.insightsService = insightsService;
            this.rowVersionsRepository = rowVersionsRepository;
            this.invMobileHeaderTypeStatusRepository = invMobileHeaderTypeStatusRepository;
        }

        public async Task SyncInvMobileHeaderTypeStatusData()
        {
            try
            {
                // Read once so the version lookup, the repeat decision and the version save all
                // follow the same answer within a call.
                bool isSupportDifferentialSync = VersionHelper.CanSupportDifferentialSync();

                if (isSupportDifferentialSync)
                {
                    RowVersions rowVersions = await rowVersionsRepository.FirstOrDefaultAsync(x => x.TableName.Equals("InvMobile_HeaderTypeStatus"));
                    if (rowVersions != null)
                    {
                        _rowVersion = rowVersions.LastRwVersion;
                    }
                    else
                    {
                        byte[] MiRowVesrion = await invMobileApi.GetLowestRowVersion("InvMobile_HeaderTypeStatus");
                        if (MiRowVesrion != null)
                            _rowVersion = BitConverter.ToInt64(MiRowVesrion, 0);
                    }
                    DebugLog.WriteLine($"{_rowVersion} | ROW VERSION | FOR API CALL | ");
                }

                var response = await invMobileApi.GetInvMobileTableDataAsync("InvMobile_HeaderTypeStatus", _rowVersion);
                List<InvMobile_HeaderTypeStatus> tableData = JsonConvert.DeserializeObject<List<InvMobile_HeaderTypeStatus>>(response);

                if (isSupportDifferentialSync)
                {
                    if (tableData != null && tableData.Count == 1)
                    {
                        var rwVersion = tableData.FirstOrDefault().RwVersion;
                        if (rwVersion != null)
                        {
                            long tempVersion = BitConverter.ToInt64(rwVersion, 0);
                            if (tempVersion == _rowVersion)
                                repeatCall = false;
                        }
                    }
                    else if (tableData != null && tableData.Count() > 1)
                        repeatCall = true;
                }

                // With no known version the local table is emptied before merging, so the batch
                // replaces it; this happens even if the response is empty.
                if (_rowVersion == 0)
                {
                    await invMobileHeaderTypeStatusRepository.DeleteAllAsync();
                }

                // An empty or null batch returns before the version save and the repeat pass,
                // leaving the stored version unchanged.
                if (tableData == null || (tableData != null && !tableData.Any()))
                {
                    DebugLog.WriteLine($"{nameof(InvMobile_HeaderTypeStatus)} | NO RECORDS... SO GO FOR NEXT API CALL...");
                    return;
                }

                DebugLog.WriteLine($"{tableData.Count} | TOTAL COUNT | ");
                List<long> rwVersions = new List<long>();

                // Read after any full delete, so during a full reload the lookup finds nothing and
                // every row is inserted.
                List<InvMobile_HeaderTypeStatus> tableDataList = await invMobileHeaderTypeStatusRepository.AllAsync();

                bool rowFailed = false;
                foreach (var id in tableData)
                {
                    try
                    {
                        InvMobile_HeaderTypeStatus model = new InvMobile_HeaderTypeStatus
                        {
                            Id = id.Id,
                            InvMobileHeaderTypeStatusId = id.InvMobileHeaderTypeStatusId,
                            InvMobileHeaderTypeId = id.InvMobileHeaderTypeId,
                            Name = id.Name,
                            ActionEnumeration = id.ActionEnumeration,
                            IsActive = id.IsActive,
                            RwVersion = id.RwVersion,
                            AuditDate = id.AuditDate,
                            AuditPersonnelKey = id.AuditPersonnelKey,
                            CreateOnMobileInd = id.CreateOnMobileInd,
                            StatusProcessOrder = id.StatusProcessOrder,
                            SignatureRequiredInd = id.SignatureRequiredInd,
                        };

                        // Rows are matched on InvMobileHeaderTypeStatusId, not Id, taking the
                        // first local match.
                        var data = tableDataList.FirstOrDefault(x => x.InvMobileHeaderTypeStatusId == model.InvMobileHeaderTypeStatusId);
                        if (data != null)
                        {
                            // Only a version change triggers an update. A null version on either
                            // side leaves the stored row as it is.
                            if (data.RwVersion != null && model.RwVersion != null)
                            {
                                var new_ = BitConverter.ToInt64(model.RwVersion, 0);
                                var old_ = BitConverter.ToInt64(data.RwVersion, 0);
                                if (new_ != old_)
                                    await invMobileHeaderTypeStatusRepository.UpdateAsync(model);
                            }
                        }
                        else
                        {
                            await invMobileHeaderTypeStatusRepository.InsertAsync(model);
                        }
                        // The rowFailed check stops recording versions once any earlier row has
                        // thrown. Example: rows at 201, 202 and 203 with 202 failing record only
                        // 201, so 202 and 203 are requested again next time.
                        if (isSupportDifferentialSync && model.RwVersion != null && !rowFailed)
                        {
                            long rw = BitConverter.ToInt64(model.RwVersion, 0);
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
                    long rowVersion = 0;
                    if (rwVersions.Count > 0)
                    {
                        // Uses the last recorded version in the order the server returned rows,
                        // not the maximum; versions 300, 310 and 305 store 305.
                        rowVersion = rwVersions.Last();
                        DebugLog.WriteLine($"{rowVersion} | Last Row Version | ");
                    }
                    // A zero result, as when no version was recorded, leaves the stored version
                    // untouched.
                    if (rowVersion != 0)
                    {
                        await rowVersionsRepository.AddOrUpdateRowVersion("InvMobile_HeaderTypeStatus", rowVersion);
                    }
                    rwVersions.Clear();
                    rwVersions = null;

                    // Recurses only after a multi-row batch that moved the version forward. The
                    // next pass reads the version just saved and stops once a batch leaves
                    // repeatCall cleared, records nothing, or ends on the requested version.
                    if (repeatCall && rowVersion != 0 && rowVersion != _rowVersion)
                        await SyncInvMobileHeaderTypeStatusData();
                }

            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                DebugLog.WriteLine(ex.InnerException?.Message);
                // Failures outside the per-row handler end the sync; they are logged and reported
                // to the insights service, not rethrown.
                insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }

        public async Task DeleteAllInActiveRecords()
        {
            try
            {
                var result = await invMobileHeaderTypeStatusRepository.FindAsync(x => x.IsActive == false);
                if (result != null && result.Count > 0)
                {
                    foreach (var item in result)
                    {
                        await invMobileHeaderTypeStatusRepository.DeleteAsync(item);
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
