/*
 * Serves and syncs per-question auto-increment codes. GetNextSequence finds the locally stored
 * code for a question and asks the auto-increment API for the next number, returning it as an
 * integer string or null. SyncAutoIncrementData downloads QuestionAutoIncrement rows and replaces
 * the table on a full download. When VersionHelper reports differential sync, it resumes from the
 * stored row version, inserts or updates rows by QuestionId, stores the last collected version,
 * and recurses for further pages. repeatCall and _rowVersion hold paging state across those
 * recursive calls.
 */
using BelraRo.Core.Enums;
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Api;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Interfaces.Services;
using BelraRo.Core.Models;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace BelraRo.Core.Services
{
    public class QuestionAutoIncrementService : ServiceBase, IQuestionAutoIncrementService
    {
        private readonly IAutoIncrementApi _autoIncrementApi;
        private readonly ISettingService _settingService;
        private readonly IRowVersionsRepository _rowVersionsRepository;
        private readonly IQuestionAutoIncrementRepository _questionAutoIncrementRepository;
        /// <summary>
        /// Paging flag kept across recursive calls: a multi-row page sets it, and a single-row page
        /// clears it only when that row's version equals the requested one.
        /// </summary>
        private bool repeatCall = false;
        /// <summary>
        /// Only the differential branch assigns this, so with differential sync off the request
        /// uses the value already held, which is 0 on a fresh instance.
        /// </summary>
        private long _rowVersion = 0;

        public QuestionAutoIncrementService(IAppRepositoryManager appRepositoryManager,
               IRowVersionsRepository rowVersionsRepository,
               IQuestionAutoIncrementRepository questionAutoIncrementRepository,
               IAutoIncrementApi autoIncrementApi,
               ISettingService settingService) : base(appRepositoryManager)
        {
            _rowVersionsRepository = rowVersionsRepository;
            _questionAutoIncrementRepository = questionAutoIncrementRepository;
            _autoIncrementApi = autoIncrementApi;
            _settingService = settingService;
        }


        /// <summary>
        /// Returns null when no code is stored for the question, when the API result is empty or
        /// not an integer after double quotes are removed, or when any step throws. Example: a
        /// quoted JSON response "0042" is stripped to 0042, parsed as 42 and returned as "42".
        /// </summary>
        public async Task<string> GetNextSequence(int originalQuestionId, string formToken)
        {
            try
            {
                var autoIncrement = await _questionAutoIncrementRepository.FirstOrDefaultAsync(a => a.QuestionId == originalQuestionId);
                if (autoIncrement is null)
                {
                    return null;
                }
                // The request sends the stored username and the caller's form token along with the
                // question's code.
                var username = _settingService.GetPreferences(AppPreferences.Username);
                string result = await _autoIncrementApi.GetNextSequence(originalQuestionId, autoIncrement.Code, username, formToken);
                int nextSequence = 0;
                if (!string.IsNullOrEmpty(result) && int.TryParse(result.Replace("\"", ""), out nextSequence))
                {
                    return int.Parse(result.Replace("\"", "")).ToString();
                }
            }catch(Exception ex)
            {
                //for catch block break point
                DebugLog.WriteLine(ex.Message);
            }
           return null;
        }

        /// <summary>
        /// A nonzero rowVersion only means resume from the stored QuestionAutoIncrement version; 0
        /// forces a download from version 0.
        /// </summary>
        public async Task SyncAutoIncrementData(long rowVersion = 0)
        {
            try
            {

                var isSupportDifferentialSync = VersionHelper.CanSupportDifferentialSync();
                if (isSupportDifferentialSync)
                {                    
                    // Loads every stored row version and filters them in memory for this table's
                    // entry.
                    var tableResult = (await _rowVersionsRepository.AllAsync()).Find(x => x.TableName.Equals("QuestionAutoIncrement"));
                    if (tableResult != null && rowVersion != 0)
                    {
                        _rowVersion = tableResult.LastRwVersion;
                    }
                    else
                    {
                        _rowVersion = 0;
                    }


                    DebugLog.WriteLine("QuestionAutoIncrement | ROW VERSION | FOR API CALL | " + _rowVersion);
                }

                var questionAutoIncrementItems = await _autoIncrementApi.GetAutoIncrementsData(_rowVersion);

                if (isSupportDifferentialSync)
                {
                    // Example: requesting from 500 and receiving a single row with version 500
                    // means nothing newer came back, so paging stops. A single row with another
                    // version leaves repeatCall as the previous page set it.
                    if (questionAutoIncrementItems != null && questionAutoIncrementItems.Count() == 1)
                    {
                        var lastRwVersion = questionAutoIncrementItems.FirstOrDefault().RwVersion;
                        if (lastRwVersion != null)
                        {
                            if (BitConverter.ToInt64(lastRwVersion, 0) == _rowVersion)
                            {
                                repeatCall = false;
                            }
                        }
                    }
                    else if (questionAutoIncrementItems != null && questionAutoIncrementItems.Count() > 1)
                    {
                        repeatCall = true;
                    }
                }

                // With differential sync off and _rowVersion at 0, each non-empty download empties
                // the table, and the loop's else branch then inserts every row.
                if (_rowVersion == 0 && questionAutoIncrementItems != null && questionAutoIncrementItems.Count > 0)
                {
                    await _questionAutoIncrementRepository.DeleteAllAsync();
                }
               
                // Returns before any local write, so the stored row version stays unchanged.
                if ((questionAutoIncrementItems == null) || (questionAutoIncrementItems != null && !questionAutoIncrementItems.Any()))
                {
                    DebugLog.WriteLine("QuestionAutoIncrement | NO RECORDS... SO GO FOR NEXT API CALL...");
                    return;
                }

                DebugLog.WriteLine("QuestionAutoIncrement | TOTAL COUNT | " + questionAutoIncrementItems.Count);
                var questionAutoIncrementList = await _questionAutoIncrementRepository.AllAsync();
                var rwVersions = new System.Collections.Generic.List<long>();
                bool rowFailed = false;
                foreach (var item in questionAutoIncrementItems)
                {
                    try
                    {
                        var questionAutoIncrementModel = new QuestionAutoIncrement()
                        {
                            ServerId = item.Id,
                            QuestionId = item.QuestionId,
                            Code = item.Code,
                            RwVersion = item.RwVersion
                        };

                        if (isSupportDifferentialSync)
                        {                            
                            // Rows match by QuestionId. A matched row is updated only when both
                            // versions are present and differ, and is left alone otherwise,
                            // including when either version is null.
                            var oldQuestionAutoIncrement = questionAutoIncrementList.Find(x => x.QuestionId == questionAutoIncrementModel.QuestionId); //check already exist
                            if (oldQuestionAutoIncrement != null)
                            {
                                if (oldQuestionAutoIncrement.RwVersion != null && questionAutoIncrementModel.RwVersion != null)
                                {
                                    var newRwVersion = BitConverter.ToInt64(questionAutoIncrementModel.RwVersion, 0);
                                    var oldRwVersion = BitConverter.ToInt64(oldQuestionAutoIncrement.RwVersion, 0);
                                    if (newRwVersion != oldRwVersion)
                                    {
                                        await _questionAutoIncrementRepository.UpdateAsync(questionAutoIncrementModel); //update question record
                                    }
                                }
                            }
                            else
                            {
                                await _questionAutoIncrementRepository.InsertAsync(questionAutoIncrementModel); //insert question record
                            }

                            // Versions are collected whether the row was inserted, updated or left
                            // unchanged, but not after a row has failed, so the stored version
                            // stops before the first failure.
                            if (questionAutoIncrementModel.RwVersion != null && !rowFailed)
                            {
                                var intRwVersion = BitConverter.ToInt64(questionAutoIncrementModel.RwVersion, 0);
                                rwVersions.Add(intRwVersion);
                            }
                        }
                        else
                        {
                            await _questionAutoIncrementRepository.InsertAsync(questionAutoIncrementModel); //insert question record
                        }
                    }
                    catch (Exception ex)
                    {
                        //for catch block break point
                        DebugLog.WriteLine(ex.Message);
                        // A failure does not clear repeatCall here; it only stops version
                        // collection for the rest of the page.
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
                        // The last collected version in page order becomes the resume point.
                        lastRwVersion = rwVersions.Last();
                        DebugLog.WriteLine("QuestionAutoIncrement | Last Row Version | : " + lastRwVersion);
                    }

                    if (lastRwVersion != 0)
                    {
                        await _rowVersionsRepository.AddOrUpdateRowVersion("QuestionAutoIncrement", lastRwVersion);
                    }

                    rwVersions.Clear();
                    rwVersions = null;


                    // Comparing with _rowVersion stops recursion when the page ends at the version
                    // it started from. Example: starting at 500, a page ending at 520 stores 520
                    // and recurses, while a page ending at 500 stops.
                    if (repeatCall && lastRwVersion != 0 && lastRwVersion != _rowVersion)
                    {
                        await SyncAutoIncrementData(lastRwVersion);
                    }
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
