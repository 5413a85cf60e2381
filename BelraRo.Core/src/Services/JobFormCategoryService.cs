/*
 * Copies job-form categories from the server into the local category repository.
 * SyncJobFormCategories walks the job forms already stored locally and, for each one, fetches its
 * categories and replaces the stored rows with that JobFormId. SyncJobFormCategories_V2 fetches
 * every category in one call and swaps the whole table. The first depends on job forms having been
 * synced already, since it reads their ServerIds from the job form repository. Both log and
 * swallow any exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Api;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Interfaces.Services;
using BelraRo.Core.Models;
using SQLite;
using Xamarin.Forms;

namespace BelraRo.Core.Services
{
    public class JobFormCategoryService : ServiceBase, IJobFormCategoryService
    {
        private readonly IJobFormCategoryApi _jobFormCategoryApi;
        private readonly IJobFormCategoryRepository _jobFormCategoryRepository;

        private readonly IJobFormRepository _jobFormRepository;
        private readonly IAppDatabase _appDatabase;
        
        public JobFormCategoryService(IAppRepositoryManager appRepositoryManager,
         IAppDatabase appDatabase,
            IJobFormCategoryRepository jobFormCategoryRepository,
            IJobFormRepository jobFormRepository,
            IJobFormCategoryApi jobFormCategoryApi)
            : base(appRepositoryManager)
        {
            _jobFormCategoryApi = jobFormCategoryApi;
            _jobFormCategoryRepository = jobFormCategoryRepository;
            _jobFormRepository = jobFormRepository;
            _appDatabase = appDatabase;

        }

        /// <summary>
        /// Makes one API request per stored job form, one after another.
        /// </summary>
        public async Task SyncJobFormCategories()
        {
            try
            {
                var jobFormsInDb = await _jobFormRepository.AllAsync();
                int[] jobForms = jobFormsInDb.Select(a => a.ServerId).ToArray();

                // Counts only forms that returned categories and is used just in the log line.
                var index = 0;
                foreach (var item in jobForms)
                {
                    var jobFormCategories = await _jobFormCategoryApi.GetJobFormCategoriesByServerId(item);
                    DebugLog.WriteLine("Count : " + index + " Form category count : " + jobFormCategories?.Count);
                   
                    if (jobFormCategories != null && jobFormCategories.Count > 0)
                    {
                        index++;
                        // A failed fetch comes back empty, so a form's stored categories are cleared only here.
                        foreach (var storedCategory in await _jobFormCategoryRepository.FindAllAsync(a => a.JobFormId == item))
                            await _jobFormCategoryRepository.DeleteAsync(storedCategory);
                        // Only three fields are copied: the server row's Id becomes ServerId, and
                        // the other properties keep their defaults.
                        await _jobFormCategoryRepository.InsertAllAsync(jobFormCategories.Select(a => new JobFormCategory
                        {
                            ServerId = a.Id,
                            FormCategoryId = a.FormCategoryId,
                            JobFormId = a.JobFormId,
                            
                        }));
                    }
                }

            }
            catch (Exception e)
            {
                // An exception ends the whole loop, so forms after the failing one keep their old
                // categories until the next run.
                DebugLog.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Single-request variant that replaces the whole category table rather than working form
        /// by form.
        /// </summary>
        public async Task SyncJobFormCategories_V2()
        {
            try
            {
                IList<JobFormCategory> jobFormCategories = await _jobFormCategoryApi.GetJobFormCategories_V2();
                // A failed fetch comes back empty, so the stored categories are replaced only when rows came back.
                if (jobFormCategories.Count > 0) await _jobFormCategoryRepository.DeleteAllAsync();
                DebugLog.WriteLine("Count | JobForm Category count : " + jobFormCategories?.Count);
                // Rows are stored exactly as deserialized, without the Id-to-ServerId remapping
                // that SyncJobFormCategories applies.
                await _jobFormCategoryRepository.InsertAllAsync(jobFormCategories);
            }
            catch (Exception e)
            {
                DebugLog.WriteLine(e.Message);
            }
        }
    }
}
