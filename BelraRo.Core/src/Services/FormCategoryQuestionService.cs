/*
 * Downloads form category questions and their answer field masks from the server and stores them
 * in local repositories. A full sync clears the local questions and reloads them one category at a
 * time. The V2 path pages through the server by row version: each page is inserted or updated by
 * id, field masks are merged, and the last row version is stored so the next call resumes from it.
 * While pages keep coming back with more than one record, the V2 path calls itself again with the
 * newer version. The V2 path logs and reports its errors rather than throwing them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BelraRo.Core.Extensions;
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Api;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Interfaces.Services;
using BelraRo.Core.Models;
using BelraRo.Interfaces;

namespace BelraRo.Core.Services
{
    public class FormCategoryQuestionService : ServiceBase, IFormCategoryQuestionService
    {
        private readonly IFormCategoryQuestionApi _formCategoryQuestionApi;
        private readonly IInsightsService _insightsService;
        private readonly IFormCategoryRepository _formCategoryRepository;
        private readonly IFormAnswerTypeRepository _formAnswerTypeRepository;
        private readonly IRowVersionsRepository _rowVersionsRepository;
        private readonly IFormCategoryQuestionRepository _formCategoryQuestionRepository;
        private readonly IFormCategoryQuestionFieldMaskRepository _formCategoryQuestionFieldMaskRepository;

        /// <summary>
        /// Set when a V2 page returns more than one record and cleared when a page returns exactly
        /// the one record at the requested version; it lives on the instance, so its value carries
        /// over between calls.
        /// </summary>
        private bool repeatCall = false;

        /// <summary>
        /// Row version sent to the V2 API; it is kept between calls and is not reset when
        /// differential sync is unsupported.
        /// </summary>
        long _rowVersion = 0;

        public FormCategoryQuestionService(IAppRepositoryManager appRepositoryManager,
           IFormCategoryRepository formCategoryRepository,
           IRowVersionsRepository rowVersionsRepository,
           IFormAnswerTypeRepository formAnswerTypeRepository,
           IFormCategoryQuestionRepository formCategoryQuestionRepository,
           IFormCategoryQuestionFieldMaskRepository formCategoryQuestionFieldMaskRepository,
           IFormCategoryQuestionApi formCategoryQuestionApi,
           IInsightsService insightsService)
            : base(appRepositoryManager)
        {
            _formCategoryQuestionApi = formCategoryQuestionApi;
            _insightsService = insightsService;
            _formCategoryRepository = formCategoryRepository;
            _rowVersionsRepository = rowVersionsRepository;
            _formAnswerTypeRepository = formAnswerTypeRepository;
            _formCategoryQuestionRepository = formCategoryQuestionRepository;
            _formCategoryQuestionFieldMaskRepository = formCategoryQuestionFieldMaskRepository;
        }

        /// <summary>
        /// Full rebuild: every local question is deleted before any category is fetched, so a
        /// failure partway through leaves only the categories already synced.
        /// </summary>
        public async Task SyncFormCategoryQuestions()
        {
            var categories = await _formCategoryRepository.AllAsync();
            await _formCategoryQuestionRepository.DeleteAllAsync();
            var answers = await _formAnswerTypeRepository.AllAsync();
            foreach (var category in categories)
            {
                // Questions are fetched by the category's server id, and SyncQuestions stores that
                // same server id as FormCategoryId.
                await SyncQuestionsFromCategoryServerId(category.ServerId, answers);
            }
        }

        /// <summary>
        /// Only active questions are returned; categoryId is compared with FormCategoryId, which
        /// the sync paths fill with server-side category ids.
        /// </summary>
        public async Task<ICollection<FormCategoryQuestion>> GetQuestionsByCategoryId(int categoryId)
        {
            return await _formCategoryQuestionRepository.FindAsync(a => a.FormCategoryId == categoryId && a.IsActive);
        }

        public async Task SyncQuestionsFromCategoryServerId(int originalCategoryId, List<FormAnswerType> answers)
        {
            var questions = await _formCategoryQuestionApi.GetFormCategoryQuestionsByCategoryId(originalCategoryId);
            await SyncQuestions(originalCategoryId, questions,answers);
        }

        public async Task SyncQuestions(int categoryServerId, ICollection<FormCategoryQuestion> questions, List<FormAnswerType> answers)
        {
            // Answer types the server names but the local list lacks fall back to the one named
            // "Text", so the list is expected to contain it.
            var defaultId = answers.FirstOrDefault(a => a.Name == "Text").Id;
            var query = questions.Select(question =>
                   new FormCategoryQuestion
                   {
                       AllowDuplicate = question.AllowDuplicate,
                       Description = question.Description,
                       DisplayDescription = question.DisplayDescription,
                       DisplayVendors = question.DisplayVendors,
                       SortOrder = question.SortOrder,
                       IsActive = question.IsActive,
                       FormCategoryId = categoryServerId,
                       ServerId = question.Id,
                       FormAnswerTypeId = answers.FirstOrDefault(a => a.ServerId == question.FormAnswerTypeId) == null ? defaultId : answers.FirstOrDefault(a => a.ServerId == question.FormAnswerTypeId).Id,
                       Token = question.Token
                   });
            // The projection is lazy and is only enumerated by the insert call.
            await _formCategoryQuestionRepository.InsertAllAsync(query);
        }

        /// <summary>
        /// Maps a server answer type id to its local id.
        /// </summary>
        public int GetFormAnswerTypeId(int formAnswerTypeId)
        {
            return _formAnswerTypeRepository.GetLocalIdByServerId(formAnswerTypeId);
        }

        /// <summary>
        /// Reloads answer types on each call, so the recursive call below sees current data.
        /// </summary>
        public async Task SyncFormCategoryQuestions_V2(long rowVersion = 0)
        {
            var answers = await _formAnswerTypeRepository.AllAsync();
            await SyncQuestionsFromServer_V2(answers, rowVersion);
        }

        public async Task SyncQuestionsFromServer_V2(List<FormAnswerType> answers, long rowVersion)
        {
            try
            {
                bool isSupportDifferentialSync;
                isSupportDifferentialSync = VersionHelper.CanSupportDifferentialSync();

                if (isSupportDifferentialSync)
                {
                    // A nonzero rowVersion argument only acts as a flag: the version actually sent
                    // is the one stored for this table, which the previous page has just written.
                    // Passing 0, or having no stored entry, requests everything.
                    var formRowVersions = await _rowVersionsRepository.FirstOrDefaultAsync(x => x.TableName.Equals("FormCategoryQuestion"));
                    if (formRowVersions != null && rowVersion != 0)
                    {
                        _rowVersion = formRowVersions.LastRwVersion;
                    }
                    else
                    {
                        _rowVersion = 0;
                    }
                    DebugLog.WriteLine("FormCategoryQuestion | ROW VERSION | FOR API CALL | " + _rowVersion);
                }
                var questions = await _formCategoryQuestionApi.GetFormCategoryQuestions_V2(_rowVersion);

                // A single record with Id 0 makes the code abandon the V2 path and run the full
                // per-category sync instead.
                if (questions.Count() == 1)
                {
                    if (questions.All(a => a.Id == 0))
                    {
                        await SyncFormCategoryQuestions();
                        return;
                    }
                }

                if (isSupportDifferentialSync)
                {
                    if (questions != null && questions.Count() == 1)
                    {
                        var lastRwVersion = questions.FirstOrDefault().RwVersion;
                        // Example: asking from version 500 and getting back one record whose
                        // RwVersion decodes to 500 means nothing newer exists, so paging stops.
                        if (lastRwVersion != null && BitConverter.ToInt64(lastRwVersion, 0) == _rowVersion)
                        {
                            repeatCall = false;
                        }
                    }
                    else if (questions != null && questions.Count() > 1)
                    {
                        repeatCall = true;
                    }
                }

                // On a full V2 download the local table is cleared, but only when the server
                // actually sent records, so an empty reply keeps the existing data.
                if (_rowVersion == 0)
                {
                    if (questions != null && questions.Count > 0)
                    {
                        await _formCategoryQuestionRepository.DeleteAllAsync();
                    }                    
                }

                if (questions is null || (questions != null && !questions.Any()))
                {
                    DebugLog.WriteLine("FormCategoryQuestion | NO RECORDS... SO GO FOR NEXT API CALL...");
                    return;
                }
                DebugLog.WriteLine("FormCategoryQuestion | TOTAL COUNT | " + questions.Count);

                var defaultId = answers.FirstOrDefault(a => a.Name == "Text").Id;

                // Local rows are loaded once and matched by Id, which is set to the server id, so
                // rows inserted during this loop are not seen by later items.
                List<FormCategoryQuestion> formCategoryQuestionData = await _formCategoryQuestionRepository.AllAsync();
                List<long> rwVersions = new List<long>();

                bool rowFailed = false;
                foreach (var item in questions)
                {
                    try
                    {
                        var formAnswerTypeId = answers.FirstOrDefault(a => a.ServerId == item.FormAnswerTypeId) == null ? defaultId : answers.FirstOrDefault(a => a.ServerId == item.FormAnswerTypeId).Id;
                        FormCategoryQuestion formCategoryQuestionModel = new FormCategoryQuestion
                        {
                            Id = item.Id,
                            AllowDuplicate = item.AllowDuplicate,
                            Description = item.Description?.Trim(),
                            DisplayDescription = item.DisplayDescription,
                            DisplayVendors = item.DisplayVendors,
                            SortOrder = item.SortOrder,
                            IsActive = item.IsActive,
                            FormCategoryId = item.FormCategoryId,
                            ServerId = item.Id,
                            FormAnswerTypeId = formAnswerTypeId,
                            Token = item.Token,
                            IsRequired = item.IsRequired,
                            IsRequiredOnSubmit = item.IsRequiredOnSubmit,
                            EntryType = item.EntryType,
                            RwVersion = item.RwVersion
                        };

                        // An existing row is updated only when both row versions are present and
                        // differ; if either is null the local row is left unchanged.
                        FormCategoryQuestion existingItems = formCategoryQuestionData.Find(x => x.Id == formCategoryQuestionModel.Id);
                        if (existingItems != null)
                        {
                            if (existingItems.RwVersion != null && formCategoryQuestionModel.RwVersion != null)
                            {
                                long remote = BitConverter.ToInt64(formCategoryQuestionModel.RwVersion, 0);
                                long local = BitConverter.ToInt64(existingItems.RwVersion, 0);
                                if (remote != local)
                                {
                                    await _formCategoryQuestionRepository.UpdateAsync(formCategoryQuestionModel);
                                }
                            }
                        }
                        else
                        {
                            await _formCategoryQuestionRepository.InsertAsync(formCategoryQuestionModel);
                        }

                        // After the first failed row no further versions are collected, so the
                        // stored version stops at the last row before the failure and the next
                        // sync fetches the failed row again.
                        if (isSupportDifferentialSync && formCategoryQuestionModel.RwVersion != null && !rowFailed)
                        {
                            long lastRowVersion = BitConverter.ToInt64(formCategoryQuestionModel.RwVersion, 0);
                            rwVersions.Add(lastRowVersion);
                        }
                    }
                    catch (Exception ex1)
                    {
                        // One bad row is logged and skipped so the remaining rows still get
                        // written.
                        DebugLog.WriteLine(ex1.Message);
                        if (isSupportDifferentialSync)
                        {
                            rowFailed = true;
                        }
                    }
                }

                // Masks come from every record in the page, whether or not its question row was
                // saved.
                List<FormCategoryQuestion> questions_Mask = questions.Where(a => a.FormCategoryQuestionFieldMask != null).ToList();
                List<FormCategoryQuestionFieldMask> items = questions_Mask.Select(a => new FormCategoryQuestionFieldMask
                {
                    Max = a.FormCategoryQuestionFieldMask.Max,
                    Min = a.FormCategoryQuestionFieldMask.Min,
                    QuestionId = a.Id
                }).ToList();
                
                if (items.Any())
                {
                    // The table is read, then emptied, and written back as a merge of old and new
                    // masks, so masks for questions outside this page survive.
                    List<FormCategoryQuestionFieldMask> existingItems = await _formCategoryQuestionFieldMaskRepository.AllAsync();
                    await _formCategoryQuestionFieldMaskRepository.DeleteAllAsync();
                    await Task.Delay(200);

                    if (existingItems != null && existingItems.Count > 0)
                    {
                        foreach (var item in items)
                        {
                            // Existing masks for the same question get the new Min and Max in
                            // place.
                            var existingItem = existingItems.Where(x => x.QuestionId == item.QuestionId).FirstOrDefault();
                            if (existingItem != null)
                            {
                                var dataTemp = existingItems.Where(x => x.QuestionId == item.QuestionId).FirstOrDefault();
                                if (dataTemp != null)
                                {
                                    dataTemp.Min = item.Min;
                                    dataTemp.Max = item.Max;
                                }
                            }
                        }
                        // Existing entries sit before the new ones in the list, so after the
                        // updates above the distinct step can reduce each QuestionId to one entry
                        // before the insert.
                        existingItems.AddRange(items);

                        var uniqueItems = existingItems.DistinctBy(q => q.QuestionId);
                        if (uniqueItems != null && uniqueItems.Count() > 0)
                        {
                            await _formCategoryQuestionFieldMaskRepository.InsertAllAsync(uniqueItems);
                        }                        
                    }
                    else if (items != null && items.Count() > 0)
                    {
                        // With no stored masks the new ones are inserted directly.
                        await _formCategoryQuestionFieldMaskRepository.InsertAllAsync(items);
                    }                    
                }
               
                if (isSupportDifferentialSync)
                {
                    long last_rowVersion = 0;
                    if (rwVersions.Count > 0)
                    {
                        // This is the version of the last row in server order, not necessarily the
                        // largest. For example, versions 10, 11, 12 store 12; if the row at 12
                        // failed, 11 is stored.
                        last_rowVersion = rwVersions.Last();
                        DebugLog.WriteLine("FormCategoryQuestion | Last Row Version | : " + last_rowVersion);
                    }                    
                    
                    if(last_rowVersion != 0)
                    {
                        // A zero version is never written, so a page with no usable versions
                        // leaves the stored checkpoint as it was.
                        await _rowVersionsRepository.AddOrUpdateRowVersion("FormCategoryQuestion", last_rowVersion);
                    }                    
                    rwVersions.Clear();
                    rwVersions = null;

                    // The extra check against _rowVersion stops a loop when a page ends on the
                    // same version it was requested with.
                    if (repeatCall && last_rowVersion != 0 && last_rowVersion != _rowVersion)
                    {
                        // Recursion continues while each page holds more than one record and the
                        // stored version advances. It ends when a page returns exactly one record
                        // matching the requested version, or one or zero records.
                        await SyncFormCategoryQuestions_V2(last_rowVersion);
                    }
                }                 
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                DebugLog.WriteLine(ex.InnerException?.Message);
                // Every error ends up here and is not rethrown; callers cannot tell that the sync
                // stopped.
                _insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }

        /// <summary>
        /// Deletes inactive questions one at a time; an error is logged and stops the loop, so rows
        /// after it stay.
        /// </summary>
        public async Task DeleteAllInActiveRecords()
        {
            try
            {
                var list = await _formCategoryQuestionRepository.FindAsync(x => x.IsActive == false);
                if (list != null && list.Count > 0)
                {
                    foreach (var item in list)
                    {
                        await _formCategoryQuestionRepository.DeleteAsync(item);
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
