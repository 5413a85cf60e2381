/*
 * Pulls the server's InvMobile_Location table into the local repository, in batches keyed by a row
 * version when VersionHelper allows differential sync. SyncInvMobileLocationData reads the stored
 * version, or the server's lowest one if none is stored, and fetches rows from that version. It
 * then inserts or updates each row by INVLocationId, saves the version of the last row it handled,
 * and may call itself again for the next batch. The repeatCall and _rowVersion fields carry state
 * between these recursive rounds and between separate calls on the same instance.
 * DeleteAllInActiveRecords is a separate pass that removes local rows whose IsActive is false.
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
    public class InvMobileLocationService : IInvMobileLocationService
    {
        private readonly IInsightsService insightsService;
        private readonly IInvMobileApi invMobileApi;
        private readonly IInvMobileLocationRepository invMobileLocationRepository;
        private readonly IRowVersionsRepository rowVersionsRepository;
        /// <summary>
        /// Set from the size of each reply and cleared by the checks after the row loop. Because it
        /// is an instance field, a value left by one run, for example through the early return on
        /// an empty reply, is still there when the next run starts.
        /// </summary>
        private bool repeatCall;
        /// <summary>
        /// Version sent to the server. It starts at 0 and is reassigned only when a stored or
        /// lowest version is found. With differential sync off it stays 0, and if both lookups find
        /// nothing it keeps the previous run's value.
        /// </summary>
        private long _rowVersion = 0;

        public InvMobileLocationService(IInvMobileApi invMobileApi,
                                          IInsightsService insightsService,
                                          IRowVersionsRepository rowVersionsRepository,
                                          IInvMobileLocationRepository invMobileLocationRepository)
        {
            this.invMobileApi = invMobileApi;
            this.insightsService = insightsService;
            this.rowVersionsRepository = rowVersionsRepository;
            this.invMobileLocationRepository = invMobileLocationRepository;

        }


        /// <summary>
        /// Any exception outside the per-row handler ends the run and is logged and reported
        /// through insightsService. It is not rethrown, so callers always see a completed task.
        /// </summary>
        public async Task SyncInvMobileLocationData()
        {
            try
            {
                bool isSupportDifferentialSync = VersionHelper.CanSupportDifferentialSync();

                if (isSupportDifferentialSync)
                {
                    // A stored version for this table takes precedence; the server is asked for
                    // its lowest version only when none is stored.
                    var rowVersionData = await rowVersionsRepository.FirstOrDefaultAsync(x => x.TableName.Equals("InvMobile_Location"));

                    if (rowVersionData != null)
                    {
                        _rowVersion = rowVersionData.LastRwVersion;
                    }
                    else
                    {
                        var lowestRowVersionData = await invMobileApi.GetLowestRowVersion("InvMobile_Location");
                        if (lowestRowVersionData != null)
                        {
                            // Reads the first 8 bytes in machine byte order, so on a little-endian
                            // device the bytes 05 00 00 00 00 00 00 00 give 5. An array of fewer
                            // than 8 bytes throws and lands in the outer catch.
                            _rowVersion = BitConverter.ToInt64(lowestRowVersionData, 0);
                        }
                    }

                    DebugLog.WriteLine($"{_rowVersion} | ROW VERSION | FOR API CALL | ");
                }

                var serverData = await invMobileApi.GetInvMobileTableDataAsync("InvMobile_Location", _rowVersion);

                var tableData = JsonConvert.DeserializeObject<List<InvMobile_Location>>(serverData);

                if (isSupportDifferentialSync)
                {
                    // A single row whose version equals the one just sent is taken as nothing new
                    // and stops repetition. A single row with any other version leaves repeatCall
                    // as it was.
                    if (tableData != null && tableData.Count == 1)
                    {
                        var rwVersion = tableData.FirstOrDefault().RwVersion;
                        if (rwVersion != null)
                        {
                            if (BitConverter.ToInt64(rwVersion, 0) == _rowVersion)
                            {
                                repeatCall = false;
                            }
                        }
                    }
                    else if (tableData != null && tableData.Count() > 1)
                    {
                        // More than one row plans another round; the checks after the loop can
                        // still cancel it.
                        repeatCall = true;
                    }
                }

                // Version 0 means a full load: the local table is emptied first, so the AllAsync
                // read below returns nothing and every server row is inserted. With differential
                // sync off, this happens on every call.
                if (_rowVersion == 0)
                {
                    await invMobileLocationRepository.DeleteAllAsync();
                }


                // Returns before the version bookkeeping, so no version is saved and repeatCall
                // keeps whatever value it already had.
                if (tableData == null || tableData != null && !tableData.Any())
                {
                    DebugLog.WriteLine($"{"InvMobile_Location"} | NO RECORDS... SO GO FOR NEXT API CALL...");
                    return;
                }

                DebugLog.WriteLine($"{tableData.Count} | TOTAL COUNT | ");

                var rwVersions = new List<long>();
                // Local rows are read once, before the loop, so rows inserted during the loop are
                // not seen by the lookups. Two server rows with the same INVLocationId would
                // therefore both be inserted.
                var tableDataList = await invMobileLocationRepository.AllAsync();

                // Once a row throws under differential sync, no later row's version is collected.
                // The saved version then stays at the last row handled before the failure, and the
                // next sync starts from there.
                bool rowFailed = false;
                foreach (var tableItem in tableData)
                {
                    try
                    {
                        var model = new InvMobile_Location
                        {
                            Id = tableItem.Id,
                            INVLocationId = tableItem.INVLocationId,
                            Name = tableItem.Name,
                            Address1 = tableItem.Address1,
                            Address2 = tableItem.Address2,
                            City = tableItem.City,
                            ZipCode = tableItem.ZipCode,
                            WorksheetSaveEmail = tableItem.WorksheetSaveEmail,
                            Email = tableItem.Email,
                            Attention = tableItem.Attention,
                            Phone1 = tableItem.Phone1,
                            Phone2 = tableItem.Phone2,
                            Extension = tableItem.Extension,
                            ActiveInd = tableItem.ActiveInd,
                            PurchaseInd = tableItem.PurchaseInd,
                            StateId = tableItem.StateId,
                            ParentINVLocationId = tableItem.ParentINVLocationId,
                            DamagedInventoryInd = tableItem.DamagedInventoryInd,
                            WarrantyInd = tableItem.WarrantyInd,
                            DefaultGLCode = tableItem.DefaultGLCode,
                            TaxGroup = tableItem.TaxGroup,
                            CreateNewItemInd = tableItem.CreateNewItemInd,
                            EquipBillInd = tableItem.EquipBillInd,
                            JOBEXTRAKEY = tableItem.JOBEXTRAKEY,
                            JOBKEY = tableItem.JOBKEY,
                            JOBNUMBER = tableItem.JOBNUMBER,
                            COAddress = tableItem.COAddress,
                            IsActive = tableItem.IsActive,
                            RwVersion = tableItem.RwVersion,
                            AuditPersonnelKey = tableItem.AuditPersonnelKey,
                            AuditDate = tableItem.AuditDate,

                            //-- WAREHOUSE
                            IsServiceLocation = tableItem.IsServiceLocation,
                            IsStockingLocation = tableItem.IsStockingLocation
                        };
                        // Matching uses INVLocationId, not Id.
                        var localData = tableDataList.FirstOrDefault(x => x.INVLocationId == model.INVLocationId);

                        if (localData != null)
                        {
                            // An existing row is rewritten only when both versions are present and
                            // differ. If either version is null, or the two are equal, the local
                            // row is left untouched.
                            if (localData.RwVersion != null && model.RwVersion != null)
                            {
                                var serverByteValue = BitConverter.ToInt64(model.RwVersion, 0);
                                var localByteValue = BitConverter.ToInt64(localData.RwVersion, 0);

                                if (serverByteValue != localByteValue)
                                {
                                    await invMobileLocationRepository.UpdateAsync(model);
                                }
                            }
                        }
                        else
                        {
                            await invMobileLocationRepository.InsertAsync(model);
                        }

                        // Versions are gathered in reply order, including those of rows that
                        // needed no write.
                        if (isSupportDifferentialSync && model.RwVersion != null && !rowFailed)
                        {
                            var _rwVersion = BitConverter.ToInt64(model.RwVersion, 0);
                            rwVersions.Add(_rwVersion);
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugLog.WriteLine(ex.Message);
                        DebugLog.WriteLine(ex.InnerException?.Message);
                        if (isSupportDifferentialSync)
                        {
                            rowFailed = true;
                        }
                    }
                }

                if (isSupportDifferentialSync)
                {
                    long lastRwVersion = 0;
                    if (rwVersions.Count > 0)
                    {
                        // Takes the version of the last collected row in reply order, which is not
                        // necessarily the largest: versions 100, 105, 103 store 103.
                        lastRwVersion = rwVersions.Last();
                        DebugLog.WriteLine($"{lastRwVersion} | Last Row Version | ");
                    }

                    if (lastRwVersion != 0)
                    {
                        // Saved before any recursive call, so the next round reads it back as its
                        // starting version.
                        await rowVersionsRepository.AddOrUpdateRowVersion("InvMobile_Location", lastRwVersion);
                    }

                    // Stops repetition when nothing was collected, or when the batch ended on the
                    // version it started from. For example, if _rowVersion is 100 and the last
                    // collected row carries 100, no further round runs.
                    if (lastRwVersion == 0 || lastRwVersion == _rowVersion)
                    {
                        repeatCall = false;
                    }

                    // ** clear the data
                    rwVersions.Clear();
                    rwVersions = null;

                    if (repeatCall)
                    {
                        // Recursion has no depth limit; it ends when a reply holds at most one row
                        // or the stored version does not advance.
                        await SyncInvMobileLocationData();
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

        public async Task DeleteAllInActiveRecords()
        {
            try
            {
                // Deletes records one at a time. An exception stops the loop, keeps the deletions
                // already made, and is only logged, not reported through insightsService.
                var inActiveRecords = await invMobileLocationRepository.FindAsync(x => x.IsActive == false);
                if (inActiveRecords != null && inActiveRecords.Count > 0)
                {
                    foreach (var record in inActiveRecords)
                    {
                        await invMobileLocationRepository.DeleteAsync(record);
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
