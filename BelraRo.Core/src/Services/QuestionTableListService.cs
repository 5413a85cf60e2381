/*
 * Pulls question table list entries from the server and mirrors them into the local repository,
 * matching on question id. When differential sync is supported, it starts from the stored row
 * version for this table, records the row version of the last entry it handled, and calls itself
 * again while the server keeps returning more than one entry. A start version of 0 means a full
 * fetch, which first clears the local table once the server returns anything. The fields
 * _rowVersion and repeatCall carry state across these passes and across calls on the same
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Api;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Interfaces.Services;
using BelraRo.Core.Models;

namespace BelraRo.Core.Services
{
    public class QuestionTableListService : ServiceBase, IQuestionTableListService
    {
        private readonly IQuestionTableListApi _questionTableListApi;
        private readonly IRowVersionsRepository _rowVersionsRepository;
        private readonly IQuestionTableListRepository _questionTableListRepository;
        /// <summary>
        /// Set true when a pass returns more than one entry, and set false only when a pass returns
        /// exactly one entry whose version equals the start version; any other outcome leaves it
        /// unchanged.
        /// </summary>
        private bool repeatCall = false;
        /// <summary>
        /// Start version for the current pass; it is reassigned only when differential sync is
        /// supported, otherwise it keeps its last value, which is 0 on a fresh instance.
        /// </summary>
        private long _rowVersion;
        public QuestionTableListService(
            IAppRepositoryManager appRepositoryManager,
            IRowVersionsRepository rowVersionsRepository,
            IQuestionTableListRepository questionTableListRepository,
            IQuestionTableListApi questionTableListApi) : base(appRepositoryManager)
        {
            _rowVersionsRepository = rowVersionsRepository;
            _questionTableListRepository = questionTableListRepository;
            _questionTableListApi = questionTableListApi;
        }

        public async Task<QuestionTableList> SelectByQuestionId(int questionId)
        {
            return await _questionTableListRepository.FirstOrDefaultAsync(a => a.QuestionId == questionId);
        }

        public async Task SyncQuestionTableListByRowVersion(long rowVersion = 0)
        {
            var isSupportDifferentialSync = VersionHelper.CanSupportDifferentialSync();
            if (isSupportDifferentialSync)
            {
                var lastRowVersion = (await _rowVersionsRepository.AllAsync()).Find(x => x.TableName.Equals(nameof(QuestionTableList)));

                // The argument is only tested against zero: any non-zero value resumes from the
                // stored version for this table, while 0 or a missing stored record forces a full
                // fetch. For example, a call with 0 when version 900 is stored still fetches
                // everything.
                if (lastRowVersion != null && rowVersion != 0)
                {
                    _rowVersion = lastRowVersion.LastRwVersion;
                }
                else
                {
                    _rowVersion = 0;
                }

                DebugLog.WriteLine("QuestionTableList | ROW VERSION | FOR API CALL | " + _rowVersion);
            }

            var questionTableListItems = await _questionTableListApi.GetAllQuestionTableListEntries(_rowVersion);

            if (isSupportDifferentialSync)
            {
                if (questionTableListItems != null && questionTableListItems.Count() == 1)
                {
                    var rowVersionStr = questionTableListItems.FirstOrDefault().RwVersion;
                    // ToInt64 reads the first eight bytes in the platform's byte order and throws
                    // if fewer are present; nothing in this method catches that here. A lone entry
                    // carrying the start version ends the chain of passes.
                    if (rowVersionStr != null && BitConverter.ToInt64(rowVersionStr, 0) == _rowVersion)
                    {
                        repeatCall = false;
                    }
                }
                else if (questionTableListItems != null && questionTableListItems.Count() > 1)
                {
                    repeatCall = true;
                }
            }

            // A null or empty reply returns before any deletion, so a failed API call, which
            // yields an empty list, leaves local data as it was.
            if (questionTableListItems == null || (questionTableListItems != null && !questionTableListItems.Any()))
            {
                DebugLog.WriteLine("QuestionTableList | NO RECORDS... SO GO FOR NEXT API CALL...");
                return;
            }

            // On a full fetch the local rows are deleted before the loop, so every entry in the
            // reply is then inserted rather than updated.
            if (_rowVersion == 0)
            {
                if (questionTableListItems != null && questionTableListItems.Any())
                {
                    await _questionTableListRepository.DeleteAllAsync();
                }
            }

            DebugLog.WriteLine("QuestionTableList | TOTAL COUNT | " + questionTableListItems.Count);

            List<long> rwVersions = new List<long>();
            // Loaded once, after any deletion; entries inserted during the loop are not added to
            // this snapshot, so two entries with the same question id in one reply are both
            // inserted.
            var questionTableListData = await _questionTableListRepository.AllAsync();

            foreach (var item in questionTableListItems)
            {
                try
                {
                    var questionTableListModel = new QuestionTableList()
                    {
                        ServerId = item.Id,
                        QuestionId = item.QuestionId,
                        Fields = item.Fields,
                        Name = item.Name,
                        RwVersion = item.RwVersion
                    };

                    // Matching is by question id, not server id; on a version change the local Id
                    // is copied so the update replaces the existing row. Example: stored version
                    // 500, incoming 520 gives an update; incoming 500 is skipped; a null version
                    // on either side leaves the row as it is.
                    var data = questionTableListData.Find(x => x.QuestionId == questionTableListModel.QuestionId);
                    if (data != null)
                    {
                        if (data.RwVersion != null && questionTableListModel.RwVersion != null)
                        {
                            var validatedRwVersion = BitConverter.ToInt64(questionTableListModel.RwVersion, 0);
                            var existingRwVersion = BitConverter.ToInt64(data.RwVersion, 0);
                            if (validatedRwVersion != existingRwVersion)
                            {
                                questionTableListModel.Id = data.Id;
                                await _questionTableListRepository.UpdateAsync(questionTableListModel);
                            }
                        }
                    }
                    else
                    {
                        await _questionTableListRepository.InsertAsync(questionTableListModel);
                    }

                    // Versions are collected even for entries skipped as unchanged.
                    if (isSupportDifferentialSync && questionTableListModel.RwVersion != null)
                    {
                        var rwVersion = BitConverter.ToInt64(questionTableListModel.RwVersion, 0);
                        rwVersions.Add(rwVersion);
                    }
                }
                catch (Exception ex)
                {
                    // A failing entry is skipped and its version is not recorded, so it cannot
                    // move the saved version forward.
                    DebugLog.WriteLine(ex.Message);
                }

            }

            if (isSupportDifferentialSync)
            {
                long lastRwVersion = 0;
                if (rwVersions.Count > 0)
                {
                    // Takes the version of the last entry in reply order, not the largest one; the
                    // stored version is written only when it is non-zero.
                    lastRwVersion = rwVersions.Last();
                    DebugLog.WriteLine("QuestionTableList | Last Row Version | : " + lastRwVersion);
                }
                if (lastRwVersion != 0)
                {
                    await _rowVersionsRepository.AddOrUpdateRowVersion(nameof(QuestionTableList), lastRwVersion);
                }

                rwVersions.Clear();

                // The recursive pass gets a non-zero argument, so it resumes from the version just
                // saved above.
                if (repeatCall && lastRwVersion != 0)
                {
                    await SyncQuestionTableListByRowVersion(lastRwVersion);
                }
            }
        }
    }
}
