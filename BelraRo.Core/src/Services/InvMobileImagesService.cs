/*
 * Pulls rows of the InvMobile_Images table, including image data and thumbnails, from the mobile
 * API and merges them into the local repository. It also deletes rows marked inactive.
 * SyncInvMobileImagesData finds a start version from the row-version repository or the server's
 * lowest version, and empties the local table when that is zero. It inserts new rows and updates
 * rows whose version changed, then saves the last recorded version. While batches keep returning
 * several rows and advancing the version, the method calls itself again.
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
    public class InvMobileImagesService : IInvMobileImagesService
    {
        private readonly IInsightsService insightsService;
        private readonly IInvMobileApi invMobileApi;
        private readonly IInvMobileImagesRepository invMobileImagesRepository;
        private readonly IRowVersionsRepository rowVersionsRepository;
        /// <summary>
        /// Kept across calls on the same instance. It is set by a multi-row batch and cleared only
        /// by a single-row batch at the requested version.
        /// </summary>
        bool repeatCall = false;
        long _rowVersion;

        public InvMobileImagesService(IInvMobileApi invMobileApi, IInsightsService insightsService, IRowVersionsRepository rowVersionsRepository, IInvMobileImagesRepository invMobileImagesRepository)
        {
            this.invMobileApi = invMobileApi;
            this.insightsService = insightsService;
            this.rowVersionsRepository = rowVersionsRepository;
            this.invMobileImagesRepository = invMobileImagesRepository;
        }

        public async Task SyncInvMobileImagesData()
        {
            try
            {
                bool isSupportDifferentialSync = VersionHelper.CanSupportDifferentialSync();

                if (isSupportDifferentialSync)
                {
                    RowVersions rowVersions = await rowVersionsRepository.FirstOrDefaultAsync(x => x.TableName.Equals("InvMobile_Images"));
                    if (rowVersions != null)
                    {
                        _rowVersion = rowVersions.LastRwVersion;
                    }
                    else
                    {
                        // No stored version exists, so the server's lowest version is used, with
                        // its first eight bytes read as a long; a null reply keeps the current
                        // _rowVersion.
                        byte[] MiRowVesrion = await invMobileApi.GetLowestRowVersion("InvMobile_Images");
                        if (MiRowVesrion != null)
                            _rowVersion = BitConverter.ToInt64(MiRowVesrion, 0);
                    }
                    DebugLog.WriteLine($"{_rowVersion} | ROW VERSION | FOR API CALL | ");
                }

                var response = await invMobileApi.GetInvMobileTableDataAsync("InvMobile_Images", _rowVersion);
                List<InvMobile_Images> tableData = JsonConvert.DeserializeObject<List<InvMobile_Images>>(response);

                if (isSupportDifferentialSync)
                {
                    // A single row whose version equals the one requested clears repeatCall.
                    // Example: asking for 700 and getting one row at 700 ends the chain of passes.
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

                // Zero means no version is known, so the whole local table is cleared before
                // merging, even when the response is empty.
                if (_rowVersion == 0)
                {
                    await invMobileImagesRepository.DeleteAllAsync();
                }

                if (tableData == null || (tableData != null && !tableData.Any()))
                {
                    DebugLog.WriteLine($"{nameof(InvMobile_Images)} | NO RECORDS... SO GO FOR NEXT API CALL...");
                    return;
                }

                DebugLog.WriteLine($"{tableData.Count} | TOTAL COUNT | ");
                List<long> rwVersions = new List<long>();
                bool rowFailed = false;

                // Loaded after any full delete, so a full reload inserts every row.
                List<InvMobile_Images> tableDataList = await invMobileImagesRepository.AllAsync();

                foreach (var id in tableData)
                {
                    try
                    {
                        // Only the listed properties are copied into a new model before saving.
                        InvMobile_Images model = new InvMobile_Images
                        {
                            Id = id.Id,
                            InvMobileImagesId = id.InvMobileImagesId,
                            INVItemId = id.INVItemId,
                            InvMobileHeaderId = id.InvMobileHeaderId,
                            InvMobileHeaderDetailsId = id.InvMobileHeaderDetailsId,
                            Name = id.Name,
                            ImageFileName = id.ImageFileName,
                            ImageData = id.ImageData,
                            ImageDataThumbNail = id.ImageDataThumbNail,
                            IsSiganture = id.IsSiganture,
                            IsActive = id.IsActive,
                            RwVersion = id.RwVersion,
                            AuditDate = id.AuditDate,
                            AuditPersonnelKey = id.AuditPersonnelKey,
                        };

                        // Matching uses InvMobileImagesId rather than Id.
                        var data = tableDataList.FirstOrDefault(x => x.InvMobileImagesId == model.InvMobileImagesId);
                        if (data != null)
                        {
                            // An update happens only when both versions exist and differ. A null
                            // on either side leaves the stored row unchanged.
                            if (data.RwVersion != null && model.RwVersion != null)
                            {
                                var new_ = BitConverter.ToInt64(model.RwVersion, 0);
                                var old_ = BitConverter.ToInt64(data.RwVersion, 0);
                                if (new_ != old_)
                                    await invMobileImagesRepository.UpdateAsync(model);
                            }
                        }
                        else
                        {
                            await invMobileImagesRepository.InsertAsync(model);
                        }
                        // A version is recorded only for rows that saved without an exception,
                        // and only while no earlier row in this pass has failed.
                        if (isSupportDifferentialSync && model.RwVersion != null && !rowFailed)
                        {
                            long rw = BitConverter.ToInt64(model.RwVersion, 0);
                            rwVersions.Add(rw);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Example: rows at 401, 402 and 403 with 402 throwing record only 401.
                        rowFailed = true;
                        DebugLog.WriteLine(ex.Message);
                        DebugLog.WriteLine(ex.InnerException?.Message);
                    }
                }

                if (isSupportDifferentialSync)
                {
                    long rowVersion = 0;
                    if (rwVersions.Count > 0)
                    {
                        // The version of the last recorded row in response order is stored, not
                        // the largest; 600, 620 and 610 store 610.
                        rowVersion = rwVersions.Last();
                        DebugLog.WriteLine($"{rowVersion} | Last Row Version | ");
                    }
                    if (rowVersion != 0)
                    {
                        await rowVersionsRepository.AddOrUpdateRowVersion("InvMobile_Images", rowVersion);
                    }
                    rwVersions.Clear();
                    rwVersions = null;

                    // Recursion follows only a multi-row batch that produced a new non-zero
                    // version. Each pass reads the version saved above, so an unchanged or
                    // unrecorded version ends the chain.
                    if (repeatCall && rowVersion != 0 && rowVersion != _rowVersion)
                        await SyncInvMobileImagesData();
                }

            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                DebugLog.WriteLine(ex.InnerException?.Message);
                // Errors outside the per-row handler stop the sync, are reported to the insights
                // service, and do not reach the caller.
                insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }

        public async Task DeleteAllInActiveRecords()
        {
            try
            {
                // Deletes each inactive row one at a time; an exception is logged and stops the
                // remaining deletes.
                var result = await invMobileImagesRepository.FindAsync(x => x.IsActive == false);
                if (result != null && result.Count > 0)
                {
                    foreach (var item in result)
                    {
                        await invMobileImagesRepository.DeleteAsync(item);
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
