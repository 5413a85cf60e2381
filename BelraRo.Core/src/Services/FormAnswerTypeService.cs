/*
 * Syncs form answer types from the server into the local repository, using row versions for a
 * differential sync when VersionHelper allows it. It reads the stored row version for
 * "FormAnswerType", or asks the API for the lowest one, then fetches the records after that
 * version. It inserts new records, updates those whose version changed and stores the last version
 * seen. While pages hold more than one record it calls itself again. _rowVersion and repeatCall
 * live on the instance, so their values carry over between calls.
 */
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Api;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Interfaces.Services;
using BelraRo.Core.Models;
using BelraRo.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BelraRo.Core.Services
{
    public class FormAnswerTypeService : ServiceBase, IFormAnswerTypeService
    {
        private readonly IFormAnswerTypeApi _formAnswerTypeApi;
        private readonly IInsightsService _insightsService;
        private readonly IRowVersionsRepository _rowVersionsRepository;
        private readonly IFormAnswerTypeRepository _formAnswerTypeRepository;
        /// <summary>
        /// Set true when a page holds more than one record and set false only when a single record
        /// at the current version comes back; otherwise it keeps its earlier value.
        /// </summary>
        private bool repeatCall = false;
        /// <summary>
        /// Version sent to the API; it is not reset between calls, so when differential sync is off
        /// the last value set is sent again (0 on a new instance).
        /// </summary>
        private long _rowVersion = 0;

        public FormAnswerTypeService(IAppRepositoryManager appRepositoryManager,
            IRowVersionsRepository rowVersionsRepository, IFormAnswerTypeRepository formAnswerTypeRepository,
            IFormAnswerTypeApi formAnswerTypeApi,
            IInsightsService insightsService) : base(appRepositoryManager)
        {
            _formAnswerTypeApi = formAnswerTypeApi;
            _insightsService = insightsService;
            _rowVersionsRepository = rowVersionsRepository;
            _formAnswerTypeRepository = formAnswerTypeRepository;
        }

        /// <summary>
        /// Goes straight to the API with row version 0 and does not touch local storage.
        /// </summary>
        public async Task<ICollection<FormAnswerType>> GetFormAnswerTypes()
        {
            return await _formAnswerTypeApi.GetFormAnswerTypes();
        }

        public async Task<string> GetAnswerTypeById(int id)
        {
            var formAnswerType = await _formAnswerTypeRepository.FirstOrDefaultAsync(a => a.Id == id);
            // Returns an empty string when no local row has this id.
            return formAnswerType?.ValueType ?? string.Empty;
        }

        public async Task SyncFormAnswerTypeByRowVersions(long rowVersion = 0)
        {
            try
            {
                bool isSupportDifferentialSync = VersionHelper.CanSupportDifferentialSync();
                if (isSupportDifferentialSync)
                {
                    // A stored version for the table takes precedence; the server's lowest version
                    // is fetched only when no such row exists.
                    var rowVersionObj = await _rowVersionsRepository.FirstOrDefaultAsync(x => x.TableName.Equals("FormAnswerType"));
                    if (rowVersionObj != null)
                    {
                        _rowVersion = rowVersionObj.LastRwVersion;
                    }
                    else
                    {
                        var rowV = await _formAnswerTypeApi.GetLowestRowVersion();
                        if (rowV != null)
                        {
                            // Reads the first 8 bytes in the machine's byte order; an array
                            // shorter than 8 bytes throws ArgumentException, which the outer catch
                            // reports.
                            _rowVersion = BitConverter.ToInt64(rowV, 0);
                        }
                    }

                    DebugLog.WriteLine("FormAnswerType | ROW VERSION | FOR API CALL | " + _rowVersion.ToString());
                }

                var formAnswerTypes = await _formAnswerTypeApi.GetFormAnswerTypes(_rowVersion);

                if (isSupportDifferentialSync)
                {
                    // A single record whose RwVersion equals _rowVersion means nothing newer than
                    // the last page, so repeatCall turns false and the recursion stops; a single
                    // record at a different version leaves repeatCall unchanged.
                    if (formAnswerTypes != null && formAnswerTypes.Count() == 1)
                    {
                        var formAnswerTypeItem = formAnswerTypes.FirstOrDefault();
                        var version = formAnswerTypeItem.RwVersion;
                        if (version != null)
                        {
                            long rvv = BitConverter.ToInt64(version, 0);
                            if (rvv == _rowVersion)
                            {
                                repeatCall = false;
                            }
                        }
                    }
                    else if (formAnswerTypes != null && formAnswerTypes.Count() > 1)
                    {
                        repeatCall = true;
                    }
                }
                // With version 0 the response is taken as the full set, so the local table is
                // cleared before it is filled again; this happens only for a non-empty response,
                // so an empty or failed fetch keeps local data.
                if (_rowVersion == 0 && formAnswerTypes != null && formAnswerTypes.Any())
                {
                    await _formAnswerTypeRepository.DeleteAllAsync();
                }

                // The API also returns an empty list on failure, so this return leaves the stored
                // version unchanged.
                if (formAnswerTypes == null || formAnswerTypes != null && !formAnswerTypes.Any())
                {
                    DebugLog.WriteLine("FormAnswerType | NO RECORDS... SO GO FOR NEXT API CALL...");
                    return;
                }

                DebugLog.WriteLine("FormAnswerType | TOTAL COUNT | " + formAnswerTypes.Count.ToString());

                List<long> rwVersions = new List<long>();

                // Local rows are loaded once before the loop; rows inserted during the loop are
                // not in this list.
                var formAnswerTypeList = await _formAnswerTypeRepository.AllAsync();

                foreach (var ans in formAnswerTypes)
                {
                    try
                    {
                        // Id and ServerId both take the server's Id, so local rows are keyed by
                        // the server id.
                        var formAnswerTypeModel = new FormAnswerType
                        {
                            Id = ans.Id,
                            ServerId = ans.Id,
                            Name = ans.Name,
                            ValueType = ans.ValueType,
                            IsActive = ans.IsActive,
                            RwVersion = ans.RwVersion
                        };

                        var answer = formAnswerTypeList.Find(x => x.Id == formAnswerTypeModel.Id);
                        // An existing row is updated only when both versions are present and
                        // differ, e.g. stored 10 and incoming 12; a null version on either side
                        // leaves the row as it is.
                        if (answer == null) { await _formAnswerTypeRepository.InsertAsync(formAnswerTypeModel); }
                        else if (answer != null && answer.RwVersion != null && formAnswerTypeModel.RwVersion != null)
                        {
                            var incoming = BitConverter.ToInt64(formAnswerTypeModel.RwVersion, 0);
                            var presentDb = BitConverter.ToInt64(answer.RwVersion, 0);
                            if (incoming != presentDb) { await _formAnswerTypeRepository.UpdateAsync(formAnswerTypeModel); }
                        }

                        if (isSupportDifferentialSync && formAnswerTypeModel.RwVersion != null)
                        {
                            // Versions are collected in response order, so Last() below is the
                            // final record's version, not the largest one.
                            var rwVersion = BitConverter.ToInt64(formAnswerTypeModel.RwVersion, 0);
                            rwVersions.Add(rwVersion);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failing record is logged and skipped, the loop goes on, and its
                        // version is not collected.
                        DebugLog.WriteLine(ex.Message);
                        DebugLog.WriteLine(ex.InnerException?.Message);
                    }
                }

                if (isSupportDifferentialSync)
                {
                    long lastRwVersion = 0;
                    if (rwVersions.Count > 0)
                    {
                        lastRwVersion = rwVersions.Last();
                        DebugLog.WriteLine("FormAnswerType | Last Row Version | : " + lastRwVersion.ToString());
                    }

                    // Zero means no versions were collected, so the stored row is left alone.
                    if (lastRwVersion != 0) { await _rowVersionsRepository.AddOrUpdateRowVersion("FormAnswerType", lastRwVersion); }

                    rwVersions.Clear();
                    rwVersions = null;

                    // The recursive call reloads the version from the repository row just written,
                    // so lastRwVersion only matters for that stored value. Recursion continues
                    // until a page returns exactly the single record at the current version, or
                    // the stored version does not advance.
                    if (repeatCall && lastRwVersion != 0 && lastRwVersion != _rowVersion)
                    {
                        await SyncFormAnswerTypeByRowVersions(lastRwVersion);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                DebugLog.WriteLine(ex.InnerException?.Message);
                // Failures outside the per-record catch, such as repository or BitConverter
                // errors, end the sync and are reported.
                _insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }

        /// <summary>
        /// Deletes local rows with IsActive false one at a time; an exception stops the loop and is
        /// only logged.
        /// </summary>
        public async Task DeleteAllInActiveRecords()
        {
            try
            {
                var items = await _formAnswerTypeRepository.FindAsync(x => x.IsActive == false);
                if (items != null && items.Count > 0)
                {
                    foreach (var item in items)
                    {
                        await _formAnswerTypeRepository.DeleteAsync(item);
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
