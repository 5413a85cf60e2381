/*
 * Keeps the local form categories and form-to-category links in step with the server.
 * SyncFormCategoryByRowVersions asks the API for categories newer than a row version (the stored
 * one, else the server's lowest, else the last value held). It inserts unknown categories, updates
 * changed ones and drops submission categories tied to inactive ones. It then stores the row
 * version of the last record handled and calls itself again while batches keep coming back with
 * more than one record. SyncFormFormCategory rebuilds the link table from one API call per form,
 * and DeleteAllInActiveRecords removes categories marked inactive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BelraRo;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Api;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Interfaces.Services;
using BelraRo.Core.Models;
using BelraRo.Core.Helpers;
using BelraRo.Interfaces;
using System.Linq.Expressions;



namespace BelraRo.Core.Services
{
    public class FormCategoryService : ServiceBase, IFormCategoryService
    {
        private readonly IFormCategoryApi _formCategoryApi;

        private readonly IFormService _formService;

        private readonly IInsightsService _insightsService;
        private readonly IFormCategoryRepository _formCategoryRepository;
        private readonly IRowVersionsRepository _rowVersionsRepository;
        private readonly IFormFormCategoryRepository _formFormCategoryRepository;
        private readonly IFormSubmissionCategoryRepository _formSubmissionCategoryRepository;
        /// <summary>
        /// Row version sent to the API; 0 asks for everything, and the value lives on this instance
        /// between calls, including recursive ones.
        /// </summary>
        private long _rowVersion = 0;
        /// <summary>
        /// Set by each pass of SyncFormCategoryByRowVersions to decide whether another pass
        /// follows; when a pass returns a single record with a new version it keeps the previous
        /// pass's value.
        /// </summary>
        private bool repeatCall = false;
        public FormCategoryService(IAppRepositoryManager appRepositoryManager,
            IFormCategoryRepository formCategoryRepository,
            IRowVersionsRepository rowVersionsRepository,
            IFormFormCategoryRepository formFormCategoryRepository,
            IFormSubmissionCategoryRepository formSubmissionCategoryRepository,
            IFormService formService,
            IInsightsService insightsService,
            IFormCategoryApi formCategoryApi) : base(appRepositoryManager)
        {
            _formService = formService;
            _insightsService = insightsService;
            _formCategoryRepository = formCategoryRepository;
            _formCategoryApi = formCategoryApi;
            _rowVersionsRepository = rowVersionsRepository;
            _formFormCategoryRepository = formFormCategoryRepository;
            _formSubmissionCategoryRepository = formSubmissionCategoryRepository;
        }

        public async Task<ICollection<FormCategory>> GetAllCategories()
        {
            return await _formCategoryRepository.AllAsync();
        }

        /// <summary>
        /// Replaces the whole link table rather than merging, so links of forms that GetForms no
        /// longer returns are dropped.
        /// </summary>
        public async Task SyncFormFormCategory()
        {
            try
            {
                IEnumerable<Form> forms = await _formService.GetForms();
                // All links are fetched first and the table is rewritten once, so a failure
                // partway through leaves the existing links in place.
                var links = new List<FormFormCategory>();
                foreach (Form form in forms)
                {
                    int[] categoryIds = await _formCategoryApi.GetFormCategoryIdsByFormServiceId(form.ServerId);
                    // A null result keeps that form's existing links; the other forms still go
                    // ahead.
                    if (categoryIds != null)
                    {
                        links.AddRange(categoryIds.Select(a =>
                        {
                            // The API is queried with the form's ServerId, but the stored link
                            // uses the local form Id.
                            return new FormFormCategory() { CategoryId = a, FormId = form.Id };
                        }));
                    }
                    else
                    {
                        links.AddRange(await _formFormCategoryRepository.FindAsync(a => a.FormId == form.Id));
                    }
                }
                // Delete and insert run only after every form was looked up; an exception in the
                // loop skips both and is logged and reported.
                _ = await _formFormCategoryRepository.DeleteAllAsync();
                _ = await _formFormCategoryRepository.InsertAllAsync(links);
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                DebugLog.WriteLine(ex.InnerException?.Message);
                _insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }

        }

        public async Task<ICollection<FormFormCategory>> GetAllFormFormCategoriesByFormId(int id)
        {
            return await _formFormCategoryRepository.FindAsync(a => a.FormId == id);
        }
        public async Task<ICollection<FormCategory>> GetFormCategories(long rowVersion = 0)
        {
            return await _formCategoryApi.GetFormCategories(rowVersion);
        }
        /// <summary>
        /// The rowVersion argument is not read; the version comes from the stored RowVersions row,
        /// which the previous pass has just written before any recursive call.
        /// </summary>
        public async Task SyncFormCategoryByRowVersions(long rowVersion = 0)
        {
            try
            {
                // When differential sync is not supported, no stored version is read, and
                // _rowVersion keeps whatever value it already held (0 on a new instance).
                bool isSupportDifferentialSync = VersionHelper.CanSupportDifferentialSync();
                if (isSupportDifferentialSync)
                {
                    RowVersions rowVersions = await _rowVersionsRepository.FirstOrDefaultAsync(x => x.TableName.Equals("FormCategory"));
                    if (rowVersions != null)
                        _rowVersion = rowVersions.LastRwVersion;
                    else
                    {
                        // Used only when no "FormCategory" row exists yet; if the API returns
                        // null, _rowVersion stays unchanged.
                        byte[] RowVersion = await _formCategoryApi.GetLowestRowVersion();
                        if (RowVersion != null) _rowVersion = BitConverter.ToInt64(RowVersion, 0);
                    }
                    DebugLog.WriteLine("FormCategory | ROW VERSION | FOR API CALL | " + _rowVersion.ToString());
                }

                ICollection<FormCategory> categories = await GetFormCategories(_rowVersion);
                if (isSupportDifferentialSync)
                {
                    // Example: asking from version 500 and getting back one record whose version
                    // is 500 means only the already-seen record came back, so no further pass is
                    // needed.
                    if (categories != null && categories.Count() == 1)
                    {
                        byte[] rwversion = categories.FirstOrDefault().RwVersion;
                        if (rwversion != null)
                        {
                            if (BitConverter.ToInt64(rwversion, 0) == _rowVersion)
                            {
                                repeatCall = false;
                            }
                        }
                    }
                    else if (categories != null && categories.Count() > 1)
                    {
                        // More than one record may mean more pages remain, so another pass is
                        // scheduled.
                        repeatCall = true;
                    }
                }
                // A zero row version means a full fetch, so local categories are wiped first, only
                // when the server returned some.
                if (_rowVersion == 0 && categories != null && categories.Any()) _ = await _formCategoryRepository.DeleteAllAsync();
                // On an empty or null result nothing is written and the stored row version stays
                // as it was.
                if (categories == null || (categories != null && !categories.Any()))
                {
                    DebugLog.WriteLine("FormCategory | NO RECORDS... SO GO FOR NEXT API CALL...");
                    return;
                }
                DebugLog.WriteLine("FormCategory | TOTAL COUNT | " + categories.Count.ToString());
                var rwVersions = new List<long>();
                // Local rows are loaded once before the loop, and incoming records are matched to
                // them by Id; ServerId is filled with that same Id.
                List<FormCategory> formCategoryList = await _formCategoryRepository.AllAsync();
                foreach (FormCategory item in categories)
                {
                    try
                    {
                        var formCategoryModel = new FormCategory()
                        {
                            Id = item.Id,
                            AllowDuplication = item.AllowDuplication,
                            AllowIssues = item.AllowIssues,
                            IsActive = item.IsActive,
                            Name = item.Name?.Trim(),
                            SortOrder = item.SortOrder,
                            ServerId = item.Id,
                            Token = item.Token,
                            RwVersion = item.RwVersion
                        };
                        FormCategory category = formCategoryList.Find(x => x.Id == formCategoryModel.Id);
                        if (category != null)
                        {
                            // An existing category is updated only when both sides carry row
                            // versions and the two 8-byte values differ; if either is null, the
                            // stored row is left as is.
                            if (category.RwVersion != null && formCategoryModel.RwVersion != null)
                            {
                                long localRwVersion = BitConverter.ToInt64(formCategoryModel.RwVersion, 0);
                                long serverContainedRwVersion = BitConverter.ToInt64(category.RwVersion, 0);
                                if (localRwVersion != serverContainedRwVersion)
                                {
                                    _ = await _formCategoryRepository.UpdateAsync(formCategoryModel);
                                }
                            }
                        }
                        else
                        {
                            _ = await _formCategoryRepository.InsertAsync(formCategoryModel);
                        }
                        // Delete the form submission category if FormCategory is deleted on the server.
                        if (!formCategoryModel.IsActive)
                        {
                            // Only the first submission category with that OriginalCategoryId is
                            // removed on each pass.
                            var submissionCategory = await _formSubmissionCategoryRepository.FirstOrDefaultAsync(x => x.OriginalCategoryId == formCategoryModel.Id);
                            if (submissionCategory != null)
                                _ = await _formSubmissionCategoryRepository.DeleteAsync(submissionCategory);
                        }
                        if (isSupportDifferentialSync)
                        {
                            if (formCategoryModel.RwVersion != null)
                            {
                                long latestRwVersion = BitConverter.ToInt64(formCategoryModel.RwVersion, 0);
                                rwVersions.Add(latestRwVersion);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugLog.WriteLine(ex.Message);
                    }
                }
                if (isSupportDifferentialSync)
                {
                    long lastRwVersion = 0;
                    if (rwVersions.Count > 0)
                    {
                        // Last() is the version of the last record handled, in server order, not
                        // necessarily the largest.
                        lastRwVersion = rwVersions.Last();
                        DebugLog.WriteLine("FormCategory | Last Row Version | : " + lastRwVersion.ToString());
                    }
                    // With no versions collected, nothing is stored and recursion stops, which
                    // also ends the loop when every record failed.
                    if (lastRwVersion != 0)
                    {
                        await _rowVersionsRepository.AddOrUpdateRowVersion("FormCategory", lastRwVersion);
                    }
                    else
                    {
                        repeatCall = false;
                    }
                    rwVersions.Clear();
                    rwVersions = null;
                    if (repeatCall)
                    {
                        // Recurses until a pass returns one already-seen record, an empty result,
                        // or no usable versions.
                        await SyncFormCategoryByRowVersions(lastRwVersion);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures outside the per-record loop, such as the API call or the row version
                // lookup, end the sync here and are reported.
                DebugLog.WriteLine(ex.Message);
                DebugLog.WriteLine(ex.InnerException?.Message);
                _insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }
        /// <summary>
        /// Deletes one row at a time; an exception stops the remaining deletes and is only logged.
        /// </summary>
        public async Task DeleteAllInActiveRecords()
        {
            try
            {
                var categories = await _formCategoryRepository.FindAsync(x => x.IsActive == false);
                if (categories != null && categories.Count > 0)
                    foreach (var item in categories)
                        _ = await _formCategoryRepository.DeleteAsync(item);
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }
    }
}
