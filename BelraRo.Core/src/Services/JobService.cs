/*
 * Keeps the local job table in step with the server and answers local job queries. The sync method
 * picks a starting row version: the stored one for the Job table, or zero. It downloads changed
 * jobs and clears the table first on a full download. It then inserts new jobs and updates those
 * whose eight-byte row version changed. It saves the last collected version and, when the batch
 * held several records and no row failed, calls itself again for the next batch. The fields
 * _rowVersion and repeatCall live on the instance, so their values carry over between calls.
 */
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Api;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Interfaces.Services;
using BelraRo.Core.Models;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraRo.Core.Services
{
    public class JobService : ServiceBase, IJobService
    {
        private readonly IJobApi _jobApi;
        private readonly IJobRepository _jobRepository;
        private readonly IRowVersionsRepository _rowVersionsRepository;
        private readonly IJobFormRepository _jobFormRepository;

        /// <summary>
        /// Set true when a batch holds more than one record, and set false only when a single
        /// record repeats the version just sent. A single record with a different version leaves
        /// the value from the previous call in place.
        /// </summary>
        private bool repeatCall = false;
        /// <summary>
        /// Version sent in the current request. It is assigned only when differential sync is
        /// supported; otherwise it keeps its earlier value, which is zero on a fresh instance.
        /// </summary>
        private long _rowVersion;

        public JobService(
            IAppRepositoryManager appRepositoryManager,
            IJobRepository jobRepository,
            IRowVersionsRepository rowVersionsRepository,
            IJobFormRepository jobFormRepository,
            IJobApi jobApi
            ) : base(appRepositoryManager)
        {
            _jobApi = jobApi;
            _jobRepository = jobRepository;
            _rowVersionsRepository = rowVersionsRepository;
            _jobFormRepository = jobFormRepository;
        }
        
        public async Task<IEnumerable<Job>> GetJobs()
        {
            // Sorts by Name ascending and materializes the result, so callers get a finished list
            // rather than a deferred query.
            var jobs = (await _jobRepository.AllAsync()).OrderBy(a => a.Name);
            return jobs.ToList();
        }

        public async Task<IEnumerable<Job>> GetAllActiveJobWhichHasJobForms()
        {
            // Both tables are loaded in full and matched in memory, so every job scans the whole
            // form list.
            var AllJobs = await _jobRepository.AllAsync();
            var jobForms = await _jobFormRepository.AllAsync();

            var jobforArray = new List<Job>();
            foreach (var jobObj in AllJobs)
            {
                // Only the form's IsActive flag is tested, not the job's own flag. ToList never
                // yields null, so the count check alone decides inclusion.
                List<JobForm> jobFormList = jobForms.Where(a => a.JobId == jobObj.Id && a.IsActive).ToList();
                if((jobFormList != null) && (jobFormList.Count > 0))
                {
                    jobforArray.Add(jobObj);
                }
            }

            // A job appears once however many active forms point at it, because the loop adds each
            // job at most once.
            return jobforArray.OrderBy(a => a.Name).ToList();
        }

        public async Task<int> GetJobCount()
        {
            // Counts the same filtered set, not every stored job.
            var jobs = await GetAllActiveJobWhichHasJobForms();
            return jobs.Count();
        }

        private async Task<IEnumerable<Job>> GetJobsFromServer(long rowVersion = 0)
        {
            var jobs = await _jobApi.GetJobs(rowVersion);
            // AsQueryable only wraps the list in memory. The later Count() and Any() calls
            // enumerate that same data.
            return jobs.AsQueryable();
        }

        public async Task SyncJobsByRowVersions(long rowVersion = 0)
        {
            try
            {
                bool isSupportDifferentialSync = VersionHelper.CanSupportDifferentialSync();
                if (isSupportDifferentialSync)
                {
                    // The stored version is used only when the caller passes a non-zero value. The
                    // argument's own value is never sent, so passing 0 forces a full download from
                    // version 0.
                    var rowVersionModel = await _rowVersionsRepository.FirstOrDefaultAsync(x => x.TableName.Equals("Job"));
                    if (rowVersionModel != null && rowVersion != 0)
                    {
                        _rowVersion = rowVersionModel.LastRwVersion;
                    }
                    else
                    {
                        _rowVersion = 0;
                    }
                    DebugLog.WriteLine("Job | ROW VERSION | FOR API CALL | " + _rowVersion);
                }

                // With differential sync off, the request uses whatever _rowVersion already holds.
                var jobs = await GetJobsFromServer(_rowVersion);

                // this is to avoid longer calling.
                if (isSupportDifferentialSync)
                {
                    // Example: _rowVersion 500 and the server returns one job whose version is
                    // 500; repeatCall is cleared and no further call follows.
                    if (jobs != null && jobs.Count() == 1)
                    {
                        var rw = jobs.FirstOrDefault().RwVersion;
                        // BitConverter.ToInt64 reads the first eight bytes in machine byte order
                        // and throws for a shorter array. Here that throw is caught only by the
                        // outer handler, which ends the whole sync.
                        if (rw != null && BitConverter.ToInt64(rw, 0) == _rowVersion)
                        {
                            // this is because sometimes same record with same rw will come in the API call.
                            repeatCall = false;
                        }
                    }
                    else if (jobs != null && jobs.Count() > 1)
                    {
                        repeatCall = true;
                    }
                }

                // A full download that returned rows clears the table before writing. An empty or
                // null result never clears it.
                if (_rowVersion == 0 && jobs != null && jobs.Count() > 0)
                {
                    await _jobRepository.DeleteAllAsync();
                }

                // Leaves before any row-version bookkeeping, so an empty batch saves no version
                // and never recurses.
                if (jobs == null || jobs != null && !jobs.Any())
                {
                    DebugLog.WriteLine("Job | NO RECORDS... SO GO FOR NEXT API CALL...");
                    return;
                }

                DebugLog.WriteLine("Job | TOTAL COUNT | " + jobs.Count());
                var rwVersions = new List<long>();
                bool rowFailed = false;

                // Read once, after any clearing above, so a full download inserts every row. Rows
                // inserted inside the loop are not added here, so a repeated Id within one
                // response reaches InsertAsync again.
                var jobsList = await _jobRepository.AllAsync();

                foreach (var jobItem in jobs)
                {
                    try
                    {
                        var jobModel = new Job()
                        {
                            Id = jobItem.Id,
                            Latitude = jobItem.Latitude,
                            Longitude = jobItem.Longitude,
                            IsActive = jobItem.IsActive,
                            Name = jobItem.Name?.Trim(),
                            JobNumber = jobItem.JobNumber?.Trim(),
                            ServerId = jobItem.Id,
                            ContactId = jobItem.ContactId,
                            RwVersion = jobItem.RwVersion
                        };
                        // Local and server jobs are matched by Id. ServerId is filled with the
                        // same value.
                        var localDBJob = jobsList.Find(x => x.Id == jobModel.Id);
                        if (localDBJob != null)
                        {
                            // An update happens only when both versions are present and differ. A
                            // local row without a version is left as it is.
                            if (localDBJob.RwVersion != null && jobModel.RwVersion != null)
                            {
                                var rowVersionNum = BitConverter.ToInt64(jobModel.RwVersion, 0);
                                var dbRowVersionNum = BitConverter.ToInt64(localDBJob.RwVersion, 0);
                                if (rowVersionNum != dbRowVersionNum)
                                {
                                    await _jobRepository.UpdateAsync(jobModel);
                                }
                            }
                        }
                        else
                        {
                            await _jobRepository.InsertAsync(jobModel);
                        }

                        if (isSupportDifferentialSync)
                        {
                            // Once any row has failed, later versions are not collected, so the
                            // saved version is the last one recorded before the failure.
                            if (jobModel.RwVersion != null && !rowFailed)
                            {
                                var rowVersionNum = BitConverter.ToInt64(jobModel.RwVersion, 0);
                                rwVersions.Add(rowVersionNum);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure is logged and skipped so the remaining rows are still written.
                        // The flag later blocks the recursive call.
                        rowFailed = true;
                        DebugLog.WriteLine(ex.Message);
                    }
                }

                if (isSupportDifferentialSync)
                {
                    long lastRwVersion = 0;
                    if (rwVersions.Count > 0)
                    {
                        // Takes the last version in response order, not the largest. For example,
                        // versions 210 then 205 save 205.
                        lastRwVersion = rwVersions.Last();
                        DebugLog.WriteLine("Job | Last Row Version | : " + lastRwVersion);
                    }

                    if (lastRwVersion != 0)
                    {
                        await _rowVersionsRepository.AddOrUpdateRowVersion("Job", lastRwVersion);
                    }

                    rwVersions.Clear();
                    rwVersions = null;

                    // The recursive call passes a non-zero value, so it re-reads the version just
                    // stored and asks for the next batch.
                    if (repeatCall && lastRwVersion != 0 && !rowFailed)
                    {
                        await SyncJobsByRowVersions(lastRwVersion);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception outside the per-row handler ends the sync and is only logged, so
                // callers never see it.
                DebugLog.WriteLine(ex.Message);
            }
        }

        public async Task DeleteAllInActiveRecords()
        {
            try
            {
                // Rows are deleted one at a time. An exception partway keeps the earlier
                // deletions, leaves the rest, and is only logged.
                var jobList = await _jobRepository.FindAsync(x => x.IsActive == false);
                if (jobList != null && jobList.Count > 0)
                {
                    foreach (var jobModel in jobList)
                    {
                        await _jobRepository.DeleteAsync(jobModel);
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
