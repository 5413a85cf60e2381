/*
 * Brings the local custom UOM table in line with the server. SyncInvMobileCustomUomData picks a
 * row version: the stored one, else the server's lowest, else zero. It fetches that table's rows
 * through IInvMobileApi with this version, inserts or updates each row locally and saves the last
 * row version it collected. It calls itself again while a reply holds several rows and the saved
 * version has moved. The repeatCall and _rowVersion fields carry state between those passes and
 * between separate calls on the same instance, while DeleteAllInActiveRecords separately removes
 * locally stored inactive rows.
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
    public class InvMobileCustomUomService : IInvMobileCustomUomService
    {
        private readonly IInsightsService insightsService;
        private readonly IInvMobileApi invMobileApi;
        private readonly IInvMobileCustomUomRepository invMobileCustomUomRepository;
        private readonly IRowVersionsRepository rowVersionsRepository;
        /// <summary>
        /// Set to true when a reply holds more than one row, and to false when a single row carries
        /// the version that was asked for. Any other reply leaves the value from the previous pass.
        /// </summary>
        private Boolean repeatCall = false;
        /// <summary>
        /// The version sent with the fetch. It keeps its value between calls on this instance,
        /// because it is reassigned only when differential sync is on.
        /// </summary>
        private Int64 _rowVersion = 0;

        public InvMobileCustomUomService(IInvMobileApi invMobileApi,
                                         IInsightsService insightsService,
                                         IRowVersionsRepository rowVersionsRepository,
                                         IInvMobileCustomUomRepository invMobileCustomUomRepository)
        {
            this.invMobileApi = invMobileApi;
            this.insightsService = insightsService;
            this.rowVersionsRepository = rowVersionsRepository;
            this.invMobileCustomUomRepository = invMobileCustomUomRepository;
        }

        public async Task SyncInvMobileCustomUomData()
        {
            try
            {
                // When differential sync is off, the version lookup is skipped, _rowVersion is not
                // refreshed and no version is saved afterwards.
                var isSupportDifferentialSync = VersionHelper.CanSupportDifferentialSync();
                if(isSupportDifferentialSync)
                {
                    var rowVersionData = await rowVersionsRepository.FirstOrDefaultAsync(x => x.TableName.Equals("InvMobile_CustomUom"));
                    if (rowVersionData != null)
                    {
                        _rowVersion = rowVersionData.LastRwVersion;
                    }
                    else
                    {
                        // With no stored version, the server is asked for its lowest one; on a
                        // null reply _rowVersion keeps whatever it already held.
                        var dataBytes = await invMobileApi.GetLowestRowVersion("InvMobile_CustomUom");
                        if (dataBytes != null)
                        {
                            // Reads the first eight bytes in the platform's byte order. Fewer than
                            // eight bytes throws, and the outer handler catches it.
                            _rowVersion = BitConverter.ToInt64(dataBytes, 0);
                        }
                    }
                    DebugLog.WriteLine(string.Format("{0} | ROW VERSION | FOR API CALL | ", $"{_rowVersion}"));
                }

                var responseData = await invMobileApi.GetInvMobileTableDataAsync("InvMobile_CustomUom", _rowVersion);
                var tableData = JsonConvert.DeserializeObject<List<InvMobile_CustomUom>>(responseData);
                if (isSupportDifferentialSync)
                {
                    // A single row whose version equals the requested one ends the repeat. For
                    // example, asking with 500 and getting back only the row at 500 sets
                    // repeatCall to false.
                    if (tableData != null && tableData.Count == 1)
                    {
                        var dbNew = (byte[])tableData.FirstOrDefault().RwVersion;
                        if (dbNew != null)
                        {
                            if (BitConverter.ToInt64(dbNew, 0) == _rowVersion)
                            {
                                repeatCall = false;
                            }
                        }
                    }
                    else if (tableData != null && tableData.Count() > 1)
                    {
                        repeatCall = true;
                    }
                }

                // A zero version clears the local table before any rows are written, so the reply
                // replaces the table entirely. This runs even when the reply is empty or null,
                // which leaves the table blank.
                if (_rowVersion == 0)
                {
                    await invMobileCustomUomRepository.DeleteAllAsync();
                }

                if (tableData == null || (tableData != null && !tableData.Any()))
                {
                    DebugLog.WriteLine(string.Format("{0} | NO RECORDS... SO GO FOR NEXT API CALL...", "InvMobile_CustomUom"));
                    return;
                }
                DebugLog.WriteLine(string.Format("{0} | TOTAL COUNT | ", $"{tableData.Count}"));

                List<Int64> rwVersions = new List<Int64>();
                bool rowFailed = false;
                // Local rows are loaded once before the loop, so rows inserted in this pass aren't
                // found by later lookups. Two reply rows sharing a new INVCustomUomId would both
                // go to InsertAsync.
                var tableDataList = await invMobileCustomUomRepository.AllAsync();
                foreach (var row in tableData)
                {
                    try
                    {
                        var model = new InvMobile_CustomUom
                        {
                            Id = row.Id,
                            INVCustomUomId = row.INVCustomUomId,

                            UOM = row.UOM,
                            IsActive = row.IsActive,

                            RwVersion = row.RwVersion,
                            AuditDate = row.AuditDate,
                            AuditPersonnelKey = row.AuditPersonnelKey,
                        };

                        var tableObject = tableDataList.FirstOrDefault(x => x.INVCustomUomId == model.INVCustomUomId);
                        if (tableObject != null)
                        {
                            // An existing row is updated only when both versions are present and
                            // differ; if either version is null, the local row is left as it is.
                            if (tableObject.RwVersion != null && model.RwVersion != null)
                            {
                                var newBytesData = BitConverter.ToInt64((byte[])model.RwVersion, 0);
                                var oldBytesData = BitConverter.ToInt64((byte[])tableObject.RwVersion, 0);
                                if (newBytesData != oldBytesData)
                                {
                                    await invMobileCustomUomRepository.UpdateAsync(model);
                                }
                            }
                        }
                        else
                        {
                            await invMobileCustomUomRepository.InsertAsync(model);
                        }

                        // After the first failed row, no further versions are collected, so the
                        // saved version stops before the failure. With rows 101, 102 (fails) and
                        // 103, the list holds only 101, and the next sync starts from 101.
                        if (isSupportDifferentialSync && !rowFailed)
                        {
                            if (model.RwVersion != null)
                            {
                                var mainbytesData = BitConverter.ToInt64((byte[])model.RwVersion, 0);
                                rwVersions.Add(mainbytesData);
                            }
                        }
                    }
                    catch (Exception tblEx)
                    {
                        // A failing row is logged and the loop moves on to the next row rather
                        // than stopping the sync.
                        rowFailed = true;
                        DebugLog.WriteLine(tblEx.Message);
                        DebugLog.WriteLine(tblEx.InnerException?.Message);
                    }
                }

                if (isSupportDifferentialSync)
                {
                    Int64 lastRwVersion = 0;
                    if (rwVersions.Count > 0)
                    {
                        // Takes the version of the last collected row in reply order, rather than
                        // the largest one.
                        lastRwVersion = rwVersions.Last();
                        DebugLog.WriteLine(string.Format("{0} | Last Row Version | ", $"{lastRwVersion}"));

                    }
                    // Zero means no version was collected, so the stored version is left
                    // unchanged.
                    if (lastRwVersion != 0)
                    {
                        await rowVersionsRepository.AddOrUpdateRowVersion("InvMobile_CustomUom", lastRwVersion);
                    }
                    rwVersions.Clear();
                    rwVersions = null;

                    // Recurses while the reply held several rows and the saved version moved. For
                    // example, a request at 100 returns rows 100 to 140 and 140 is saved. The next
                    // pass starts from the stored 140, and the recursion ends once a reply holds
                    // only the row at 140.
                    if (repeatCall && lastRwVersion != 0 && lastRwVersion != _rowVersion)
                    {
                        await SyncInvMobileCustomUomData();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure outside the row loop, such as in the fetch, the deserializing or the
                // version save, is logged and reported to insightsService, and the method then
                // returns normally.
                DebugLog.WriteLine(ex.Message);
                DebugLog.WriteLine(ex.InnerException?.Message);
                insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }

        /// <summary>
        /// Deletes each local row whose IsActive is false, one at a time. Errors are only logged,
        /// and rows deleted before an error stay deleted.
        /// </summary>
        public async Task DeleteAllInActiveRecords()
        {
            try
            {
                var inactiveRecords = await invMobileCustomUomRepository.FindAsync(x => x.IsActive == false);
                if (inactiveRecords != null && inactiveRecords.Count > 0)
                {
                    foreach (var item in inactiveRecords)
                    {
                        await invMobileCustomUomRepository.DeleteAsync(item);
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
