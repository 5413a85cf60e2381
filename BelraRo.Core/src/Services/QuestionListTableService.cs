/*
 * Syncs the local QuestionListTable rows that link questions to list tables. It requests rows from
 * the API, starting from the stored row version when VersionHelper allows differential sync. Each
 * row's server list-table id is translated to the local ListTable id, and rows are inserted or
 * updated by QuestionId. Rows whose list table is not stored locally yet are skipped, so list
 * tables need to be synced first. The last collected version is stored, and the method recurses
 * while pages keep returning more than one row.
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
    public class QuestionListTableService : ServiceBase, IQuestionListTableService
    {
        private readonly IQuestionListTableRepository _questionListTableRepository;
        private readonly IListTableRepository _listTableRepository;
        private readonly IRowVersionsRepository _rowVersionsRepository;
        private readonly IQuestionListTableApi _questionListTableApi;
        /// <summary>
        /// Paging flag carried across recursive calls on this instance.
        /// </summary>
        private bool repeatCall = false;
        private long _rowVersion;

        public QuestionListTableService(IAppRepositoryManager appRepositoryManager,
               IRowVersionsRepository rowVersionsRepository,
               IQuestionListTableRepository questionListTableRepository,
               IListTableRepository listTableRepository,
               IQuestionListTableApi questionListTableApi) : base(appRepositoryManager)
        {
            _rowVersionsRepository = rowVersionsRepository;
            _questionListTableRepository = questionListTableRepository;
            _listTableRepository = listTableRepository;
            _questionListTableApi = questionListTableApi;
        }

        /// <summary>
        /// Only the loop body has a try, so a failure while reading row versions or the repository
        /// outside it propagates to the caller. A nonzero rowVersion only means resume from the
        /// stored QuestionListTable version; 0 downloads from version 0.
        /// </summary>
        public async Task SyncQuestionListTableByRowVersions(long rowVersion = 0)
        {
            var isSupportDifferentialSync = VersionHelper.CanSupportDifferentialSync();
            if (isSupportDifferentialSync)
            {
                var tableResult = await _rowVersionsRepository.FirstOrDefaultAsync(x => x.TableName.Equals("QuestionListTable"));
                if (tableResult != null && rowVersion != 0)
                {
                    _rowVersion = tableResult.LastRwVersion;
                }
                else
                {
                    _rowVersion = 0;
                }

                DebugLog.WriteLine("QuestionListTable | ROW VERSION | FOR API CALL | " + _rowVersion);
            }

            // The API wrapper returns an empty list on errors, which ends the sync at the empty
            // check below without touching local data.
            var questionListTables = await _questionListTableApi.GetQuestionListTableData(_rowVersion);

            if (isSupportDifferentialSync)
            {
                // Example: requesting from 500 and receiving one row with version 500 clears
                // repeatCall, while a single row with another version leaves the flag as the
                // previous page set it.
                if (questionListTables != null && questionListTables.Count() == 1)
                {
                    var lastRwVersion = questionListTables.FirstOrDefault().RwVersion;
                    if (lastRwVersion != null)
                    {
                        if (BitConverter.ToInt64(lastRwVersion, 0) == _rowVersion)
                        {
                            repeatCall = false;
                        }
                    }
                }
                else if (questionListTables != null && questionListTables.Count() > 1)
                {
                    repeatCall = true;
                }
            }

            // The full-download delete comes before the snapshot read, so every row of that page
            // is then inserted.
            if (_rowVersion == 0 && questionListTables != null && questionListTables.Count > 0)
            {
                await _questionListTableRepository.DeleteAllAsync();
            }

            if ((questionListTables == null) || (questionListTables != null && !questionListTables.Any()))
            {
                DebugLog.WriteLine("QuestionListTable | NO RECORDS... SO GO FOR NEXT API CALL...");
                return;
            }

            DebugLog.WriteLine("QuestionListTable | TOTAL COUNT | " + questionListTables.Count);
            var questionListTableData = await _questionListTableRepository.AllAsync();
            var rwVersions = new List<long>();
            foreach (var item in questionListTables)
            {
                try
                {
                    // Maps the server ListTableId to the local ListTable by ServerId. When no
                    // match is found, the row is skipped without logging and its version is not
                    // collected.
                    var listTable =
                        await _listTableRepository.FirstOrDefaultAsync(a => a.ServerId == item.ListTableId);
                    if (listTable != null)
                    {
                        var questionListTableModel = new QuestionListTable()
                        {
                            ServerId = item.Id,
                            ListTableId = listTable.Id,
                            QuestionId = item.QuestionId,
                            RwVersion = item.RwVersion
                        };

                        if (isSupportDifferentialSync)
                        {
                            // Rows match by QuestionId. An update copies the local Id and happens
                            // only when both versions exist and differ.
                            var existingQuestionListTable = questionListTableData.Find(x => x.QuestionId == questionListTableModel.QuestionId); //check already exist
                            if (existingQuestionListTable != null)
                            {
                                if (existingQuestionListTable.RwVersion != null && questionListTableModel.RwVersion != null)
                                {
                                    var newRwVersion = BitConverter.ToInt64(questionListTableModel.RwVersion, 0);
                                    var existingRwVersion = BitConverter.ToInt64(existingQuestionListTable.RwVersion, 0);
                                    if (newRwVersion != existingRwVersion)
                                    {
                                        questionListTableModel.Id = existingQuestionListTable.Id;
                                        await _questionListTableRepository.UpdateAsync(questionListTableModel); //update question record
                                    }
                                }
                            }
                            else
                            {
                                await _questionListTableRepository.InsertAsync(questionListTableModel); //insert question record
                            }

                            // An unchanged row still adds its version, and a row that throws adds
                            // none. Later rows still add theirs, so the stored version can move
                            // past a failed row. Example: for versions 10, 11 and 12, if row 11
                            // fails, 12 is stored.
                            if (questionListTableModel.RwVersion != null)
                            {
                                var intRwVersion = BitConverter.ToInt64(questionListTableModel.RwVersion, 0);
                                rwVersions.Add(intRwVersion);
                            }
                        }
                        else
                        {
                            // Without differential sync every mapped row is inserted; the table
                            // was emptied above only when _rowVersion was 0.
                            await _questionListTableRepository.InsertAsync(questionListTableModel);
                        }
                    }
                }
                catch (Exception ex)
                {
                    //for catch block break point
                    DebugLog.WriteLine(ex.Message);
                }
            }

            if (isSupportDifferentialSync)
            {
                // The last collected version in page order becomes the resume point.
                long lastRwVersion = 0;
                if (rwVersions.Count > 0)
                {
                    lastRwVersion = rwVersions.Last();
                    DebugLog.WriteLine("QuestionListTable | Last Row Version | : " + lastRwVersion);
                }

                if (lastRwVersion != 0)
                {
                    await _rowVersionsRepository.AddOrUpdateRowVersion("QuestionListTable", lastRwVersion);
                }

                rwVersions.Clear();


                if (repeatCall && lastRwVersion != 0)
                {
                    // Recursion continues while pages return more than one row and a version was
                    // stored. Passing 0 here would restart the download from version 0.
                    await SyncQuestionListTableByRowVersions(lastRwVersion);
                }
            }
        }
    }
}
