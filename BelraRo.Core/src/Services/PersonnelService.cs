/*
 * Keeps the local M_Personnel table in step with the server in two ways. SyncMPersonnelData
 * replaces the whole table with the rows returned by a raw SQL query sent through the
 * form-category query API. SyncMPersonnelDataByRowVersion pages through the personnel API by row
 * version. It reads the stored version for M_Personnel, upserts each returned row by
 * Personnel_Key, stores the last version it collected, and calls itself again while pages keep
 * returning more than one row. The repeatCall and _rowVersion fields carry paging state between
 * those recursive calls on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BelraRo.Core.Enums;
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Api;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Interfaces.Services;
using BelraRo.Core.Models;

namespace BelraRo.Core.Services
{
    public class PersonnelService : ServiceBase, IPersonnelService
    {
        private readonly IPersonnelApi _personnelApi;
        private readonly IFormCategoryQuestionsQueryApi _formCategoryQuestionsQueryApi;
        private readonly ISettingService _settingService;
        private readonly IPersonnelRepository _personnelRepository;
        private readonly IRowVersionsRepository _rowVersionsRepository;
        /// <summary>
        /// Paging flag shared across recursive calls: a page of more than one row sets it, and a
        /// single-row page or a row that fails before it is written clears it. A page with no rows
        /// returns before it is read.
        /// </summary>
        private bool repeatCall;
        /// <summary>
        /// Version sent to the API on the current call, reassigned at the start of every call.
        /// </summary>
        private long _rowVersion;
        /// <summary>
        /// Personnel_Key of the last row of the latest multi-row page, also written to preferences.
        /// </summary>
        private Guid lastRecordPersonnelKey;

        public PersonnelService(IAppRepositoryManager appRepositoryManager,
              IRowVersionsRepository rowVersionsRepository,
              IPersonnelRepository personnelRepository,
              ISettingService settingService,
              IFormCategoryQuestionsQueryApi formCategoryQuestionsQueryApi,
              IPersonnelApi personnelApi) : base(appRepositoryManager)
        {
            _rowVersionsRepository = rowVersionsRepository;
            _personnelRepository = personnelRepository;
            _settingService = settingService;
            _personnelApi = personnelApi;
            _formCategoryQuestionsQueryApi = formCategoryQuestionsQueryApi;
        }

        public async Task SyncMPersonnelData()
        {
            try
            {
                string query = @"SELECT [PERSONNEL_KEY], [PERSONNEL_ID],[FIRST_NAME],[MIDDLE_NAME],[LAST_NAME],[PERSONNEL_STATUS_IND],[EMAIL],[NAME],[DATE_OF_HIRE],[UNION_ID],[UNION_LOCAL],[UNION_CLASS],[CERTIFIED_CLASS],[DEFAULT_JOB],[UNION_IND] FROM[M_PERSONNEL]";
               // The fetch runs before the delete. A failed fetch returns an empty list, so the
               // table is cleared only when rows came back.
                 var personnelItems =await _formCategoryQuestionsQueryApi.GetPersonnelTableDataAsync(query);
               // A null result throws here; the outer catch only logs it and the table is left as
               // it was.
               if (personnelItems.Count == 0)
               {
                   return;
               }
               await _personnelRepository.DeleteAllAsync();
               
                foreach (var item in personnelItems)
                {
                    // Each row has its own try, so a failed insert is logged and skipped while the
                    // remaining rows still load.
                    try
                    {
                        var personnelModel = new M_Personnel()
                        {
                            Personnel_Key = item.Personnel_Key,
                            Personnel_Id = item.Personnel_Id,
                            First_Name = item.First_Name,
                            Middle_Name = item.Middle_Name,
                            Last_Name = item.Last_Name,
                            Personnel_Status_Ind = item.Personnel_Status_Ind,
                            Email = item.Email,
                            Name = item.Name,
                            Date_Of_Hire = item.Date_Of_Hire,
                            Union_Id = item.Union_Id,
                            Union_Class = item.Union_Class,
                            Union_Local = item.Union_Local,
                            Certified_Class = item.Certified_Class,
                            Default_Job = item.Default_Job,
                            Union_Ind = item.Union_Ind
                        };
                            await _personnelRepository.InsertAsync(personnelModel);
                    }
                    catch (Exception ex)
                    {
                        //for catch block break point
                        DebugLog.WriteLine(ex.Message);
                    }
                }
            
            }
            catch (Exception ex)
            {
                //for catch block break point
                DebugLog.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Exposes the personnel API's rows for the given row version as an IQueryable over the
        /// returned collection.
        /// </summary>
        public async Task<IEnumerable<M_Personnel>> GetAllPersonnel(long rowVersion = 0)
        {
            return (await _personnelApi.GetAllPersonnelByRowVersion(rowVersion)).AsQueryable();
        }

        /// <summary>
        /// The rowVersion argument works only as a switch: 0 forces a download from version 0, and
        /// any other value makes the method resume from the version stored for M_Personnel.
        /// </summary>
        public async Task SyncMPersonnelDataByRowVersion(long rowVersion = 0)
        {
            try
            {
                var tableResult = await _rowVersionsRepository.FirstOrDefaultAsync(x => x.TableName.Equals("M_Personnel"));
                // Example: a first call with 0 sends 0 even if a stored version of 900 exists,
                // while the recursive call with 950 sends the stored value that the previous pass
                // has just set.
                if (tableResult != null && rowVersion != 0)
                {
                    _rowVersion = tableResult.LastRwVersion;
                }
                else
                {
                    _rowVersion = 0;
                }


                DebugLog.WriteLine("M_Personnel | ROW VERSION | FOR API CALL | " + _rowVersion);

                var personnels = await GetAllPersonnel(_rowVersion);
                // A page with exactly one row means the server has nothing newer, so paging stops
                // after this page, whether or not it matches the last key saved from a multi-row
                // page.
                if (personnels != null && personnels.Count() == 1)
                {
                    repeatCall = false;
                }
                else if (personnels != null && personnels.Count() > 1)
                {
                    repeatCall = true;
                }
                var rwVersions = new List<long>();

                // On a full download the local table is emptied only after the server has returned
                // rows, so a null or empty response leaves the old data. The delete runs before
                // the snapshot read below, so every row is then inserted.
                if (_rowVersion == 0 && personnels != null && personnels.Any())
                {
                    await _personnelRepository.DeleteAllAsync();
                }

                if (personnels == null || (personnels != null && !personnels.Any()))
                {
                    DebugLog.WriteLine("M_Personnel | NO RECORDS... SO GO FOR NEXT API CALL...");
                    return;
                }

                DebugLog.WriteLine("M_Personnel | TOTAL COUNT | " + personnels.Count());
                // Snapshot of the local rows, read once per page after any full-download delete,
                // used to match incoming rows by Personnel_Key.
                var personnelsData = await _personnelRepository.AllAsync();

                bool rowFailed = false;
                foreach (var item in personnels)
                {
                    // Separates a failure during the insert or update from a later failure while
                    // reading the row version.
                    var written = false;
                    try
                    {
                        var personnelModel = new M_Personnel()
                        {
                            Personnel_Key = item.Personnel_Key,
                            Personnel_Id = item.Personnel_Id,
                            First_Name = item.First_Name,
                            Middle_Name = item.Middle_Name,
                            Last_Name = item.Last_Name,
                            Personnel_Status_Ind = item.Personnel_Status_Ind,
                            Email = item.Email,
                            Name = item.Name,
                            Date_Of_Hire = item.Date_Of_Hire,
                            Union_Id = item.Union_Id,
                            Union_Class = item.Union_Class,
                            Union_Local = item.Union_Local,
                            Certified_Class = item.Certified_Class,
                            Default_Job = item.Default_Job,
                            Union_Ind = item.Union_Ind,
                            RwVersion = item.RwVersion,
                        };

                        // Copying the local Id makes UpdateAsync target the existing row for this
                        // Personnel_Key.
                        var personnelExist = personnelsData.Find(x => x.Personnel_Key == personnelModel.Personnel_Key);
                        if (personnelExist != null)
                        {
                            personnelModel.Id = personnelExist.Id;
                            await _personnelRepository.UpdateAsync(personnelModel);
                        }
                        else
                        {
                            await _personnelRepository.InsertAsync(personnelModel);
                        }
                        written = true;

                        // BitConverter.ToInt64 reads the first eight bytes in the machine's byte
                        // order, and a shorter array throws after the row is written. Once a row
                        // has failed, later versions are skipped. Example: for versions 10, 11 and
                        // 12, if row 11 fails to write, rwVersions holds only 10 and 10 is stored.
                        if (personnelModel.RwVersion != null && !rowFailed)
                        {
                            var intRwVersion = BitConverter.ToInt64(personnelModel.RwVersion, 0);
                            rwVersions.Add(intRwVersion);
                        }
                    }
                    catch (Exception ex)
                    {
                        //for catch block break point
                        DebugLog.WriteLine(ex.Message);
                        // Only a failed write stops paging and version collection; a failure after
                        // the write leaves both flags unchanged.
                        if (!written)
                        {
                            repeatCall = false;
                            rowFailed = true;
                        }
                    }
                }

                // The resume point is the last collected version in the order the API returned the
                // rows, not the largest one.
                long lastRwVersion = 0;
                if (rwVersions.Count > 0)
                {
                    lastRwVersion = rwVersions.Last();
                    DebugLog.WriteLine("M_Personnel | Last Row Version | : " + lastRwVersion);
                }

                // The key is saved only for pages of more than one row, and the null-conditional
                // call skips saving when no setting service was supplied.
                if (personnels.Count() > 1)
                {
                    lastRecordPersonnelKey = personnels.LastOrDefault().Personnel_Key;
                    _settingService?.SavePreferences(AppPreferences.LastPersonnelKeyPersonnel.ToString(), lastRecordPersonnelKey.ToString());
                    DebugLog.WriteLine("M_Personnel | Last Key | : " + lastRecordPersonnelKey);
                }

                // A page with no readable versions leaves the stored version unchanged.
                if(lastRwVersion != 0)
                {
                    await _rowVersionsRepository.AddOrUpdateRowVersion("M_Personnel", lastRwVersion);
                }

                rwVersions.Clear();
                rwVersions = null;


                // Recurses only when this page had more than one row, no row failed to write, and
                // a version was collected. Each level awaits the next, so call depth grows by one
                // per page.
                if (repeatCall && lastRwVersion != 0)
                {
                    // Passing lastRwVersion only signals that paging should resume from the stored
                    // version. If no page version was readable it is 0, and paging stops.
                    await SyncMPersonnelDataByRowVersion(lastRwVersion);
                }
            }
            catch (Exception ex)
            {
                //for catch block break point
                DebugLog.WriteLine(ex.Message);
            }
        }
    }
}
