/*
 * Pulls rows of the InvMobile_HeaderType table from the mobile API and merges them into the local
 * repository. It also removes rows marked inactive. SyncInvMobileHeaderTypeData picks a start
 * version: the stored one, else the server's lowest, else zero. It requests the table for that
 * version, inserts unknown rows, updates changed ones and stores the last recorded row version for
 * the next call. A batch of several rows makes the method call itself again. The fields repeatCall
 * and _rowVersion carry over between calls on the same instance.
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
    public class InvMobileHeaderTypeService : IInvMobileHeaderTypeService
    {
        private readonly IInsightsService insightsService;
        private readonly IInvMobileApi invMobileApi;
        private readonly IInvMobileHeaderTypeRepository invMobileHeaderTypeRepository;
        private readonly IRowVersionsRepository rowVersionsRepository;
        /// <summary>
        /// Set true when a batch returns more than one row. It is cleared only when a single
        /// returned row carries the version just requested; any other outcome keeps the value from
        /// the previous call.
        /// </summary>
        bool repeatCall = false;
        long _rowVersion;

        public InvMobileHeaderTypeService(IInvMobileApi invMobileApi, IInsightsService insightsService, IRowVersionsRepository rowVersionsRepository, IInvMobileHeaderTypeRepository invMobileHeaderTypeRepository)
        {
            this.invMobileApi = invMobileApi;
            this.insightsService = insightsService;
            this.rowVersionsRepository = rowVersionsRepository;
            this.invMobileHeaderTypeRepository = invMobileHeaderTypeRepository;
        }

        public async Task SyncInvMobileHeaderTypeData()
        {
            try
            {
                bool isSupportDifferentialSync = VersionHelper.CanSupportDifferentialSync();

                if (isSupportDifferentialSync)
                {
                    RowVersions rowVersions = await rowVersionsRepository.FirstOrDefaultAsync(x => x.TableName.Equals("InvMobile_HeaderType"));
                    if (rowVersions != null)
                    {
                        _rowVersion = rowVersions.LastRwVersion;
                    }
                    else
                    {
                        // With no stored version for this table, the server's lowest version is
                        // used, its first eight bytes read as a long in the platform's byte order;
                        // a null reply leaves _rowVersion unchanged.
                        byte[] MiRowVesrion = await invMobileApi.GetLowestRowVersion("InvMobile_HeaderType");
                        if (MiRowVesrion != null)
                            _rowVersion = BitConverter.ToInt64(MiRowVesrion, 0);
                    }
                    DebugLog.WriteLine($"{_rowVersion} | ROW VERSION | FOR API CALL | ");
                }

                var response = await invMobileApi.GetInvMobileTableDataAsync("InvMobile_HeaderType", _rowVersion);
                List<InvMobile_HeaderType> tableData = JsonConvert.DeserializeObject<List<InvMobile_HeaderType>>(response);

                if (isSupportDifferentialSync)
                {
                    // One row at the requested version clears repeatCall, and two or more rows set
                    // it. Example: requesting 500 and getting back one row at 500 stops further
                    // passes.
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

                // A zero version means a full reload, so every local row is removed before
                // merging; this runs even when the response turns out empty below.
                if (_rowVersion == 0)
                {
                    await invMobileHeaderTypeRepository.DeleteAllAsync();
                }

                if (tableData == null || (tableData != null && !tableData.Any()))
                {
                    DebugLog.WriteLine($"{nameof(InvMobile_HeaderType)} | NO RECORDS... SO GO FOR NEXT API CALL...");
                    return;
                }

                DebugLog.WriteLine($"{tableData.Count} | TOTAL COUNT | ");
                List<long> rwVersions = new List<long>();

                List<InvMobile_HeaderType> tableDataList = await invMobileHeaderTypeRepository.AllAsync();

                // After any row throws, no later row's version is recorded, so the saved version
                // never passes the first failed row. Example: rows 101, 102 and 103 with 102
                // failing leave the list as [101].
                bool rowFailed = false;
                foreach (var id in tableData)
                {
                    try
                    {
                        InvMobile_HeaderType model = new InvMobile_HeaderType
                        {
                            Id = id.Id,
                            InvMobileHeaderTypeId = id.InvMobileHeaderTypeId,
                            Name = id.Name,
                            ActionEnumeration = id.ActionEnumeration,
                            IsActive = id.IsActive,
                            RwVersion = id.RwVersion,
                            AuditDate = id.AuditDate,
                            AuditPersonnelKey = id.AuditPersonnelKey,
                            CreateOnMobileInd = id.CreateOnMobileInd,
                        };

                        var data = tableDataList.FirstOrDefault(x => x.InvMobileHeaderTypeId == model.InvMobileHeaderTypeId);
                        if (data != null)
                        {
                            // An existing row is updated only when both versions are present and
                            // differ. If either is null the stored row is left as it is, though
                            // the incoming version can still be recorded below.
                            if (data.RwVersion != null && model.RwVersion != null)
                            {
                                var new_ = BitConverter.ToInt64(model.RwVersion, 0);
                                var old_ = BitConverter.ToInt64(data.RwVersion, 0);
                                if (new_ != old_)
                                    await invMobileHeaderTypeRepository.UpdateAsync(model);
                            }
                        }
                        else
                        {
                            await invMobileHeaderTypeRepository.InsertAsync(model);
                        }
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
                        // The last recorded row in response order sets the version, not the
                        // largest value: with versions 100, 105 and 103 the saved value is 103.
                        rowVersion = rwVersions.Last();
                        DebugLog.WriteLine($"{rowVersion} | Last Row Version | ");
                    }
                    if (rowVersion != 0)
                    {
                        await rowVersionsRepository.AddOrUpdateRowVersion("InvMobile_HeaderType", rowVersion);
                    }
                    rwVersions.Clear();
                    rwVersions = null;

                    // Another pass runs only after a multi-row batch that produced a new non-zero
                    // version. That pass reads the version saved just above, so recursion ends
                    // when repeatCall is cleared, nothing is recorded, or the batch ends on the
                    // requested version.
                    if (repeatCall && rowVersion != 0 && rowVersion != _rowVersion)
                        await SyncInvMobileHeaderTypeData();
                }

            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                DebugLog.WriteLine(ex.InnerException?.Message);
                insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }

        public async Task DeleteAllInActiveRecords()
        {
            try
            {
                // Inactive rows are deleted one at a time; an exception is only logged and ends
                // the loop, so rows after the failing one remain.
                var result = await invMobileHeaderTypeRepository.FindAsync(x => x.IsActive == false);
                if (result != null && result.Count > 0)
                {
                    foreach (var item in result)
                    {
                        await invMobileHeaderTypeRepository.DeleteAsync(item);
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
