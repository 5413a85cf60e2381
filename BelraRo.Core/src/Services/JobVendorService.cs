/*
 * Keeps the local job-vendor link table in step with the server in two ways. SyncAllJobVendors
 * asks the server for the links of each locally stored job and swaps the whole table for the
 * result. SyncJobVendorsByRowVersion sends the stored JobVendor row version, or zero, and clears
 * the table on a full download. It matches rows by job and vendor id, inserts or updates them by
 * comparing eight-byte row versions, and saves the last version seen. It calls itself while
 * batches keep moving the version forward. _rowVersion and repeatCall are instance fields, so
 * their values carry over between calls.
 */
using Autofac.Core;
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Api;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Interfaces.Services;
using BelraRo.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BelraRo.Core.Services
{
    public class JobVendorService : ServiceBase, IJobVendorService
    {

        private readonly IJobVendorApi _jobVendorApi;
        private readonly IJobVendorRepository _jobVendorRepository;
        private readonly IJobRepository _jobRepository;
        private readonly IRowVersionsRepository _rowVersionsRepository;
        /// <summary>
        /// Version sent in the current request. The recursion guard compares the batch's last
        /// version against it.
        /// </summary>
        private long _rowVersion;
        /// <summary>
        /// Set true for a batch of more than one record, and false only when a single record
        /// repeats the version sent. Otherwise it keeps the previous call's value.
        /// </summary>
        private bool repeatCall = false;

        public JobVendorService(IAppRepositoryManager appRepositoryManager,
            IRowVersionsRepository rowVersionsRepository,
            IJobVendorRepository jobVendorRepository,
            IJobRepository jobRepository,
            IJobVendorApi jobVendorApi

            ) : base(appRepositoryManager)
        {
            _jobVendorApi = jobVendorApi;
            _rowVersionsRepository = rowVersionsRepository;
            _jobVendorRepository = jobVendorRepository;
            _jobRepository = jobRepository;

        }
        
        /// <summary>
        /// Fetches every job's links first and replaces the stored links only when some were
        /// returned.
        /// </summary>
        public async Task SyncAllJobVendors()
        {
            try
            {
                var jobs = await _jobRepository.AllAsync();
                var allJobVendors = new List<JobVendor>();
                foreach (var job in jobs)
                {
                    // The request uses the local job's ServerId. A failed request yields an empty
                    // list, so that job adds nothing, yet the table is still replaced when other
                    // jobs returned links.
                    var jobVendors = await _jobVendorApi.GetJobVendorsByJobId(job.ServerId);
                    // The two ids and the row version are kept, so a later incremental sync can
                    // compare versions.
                    allJobVendors.AddRange(jobVendors.Select(a => new JobVendor()
                    {
                        JobId = a.JobId,
                        VendorId = a.VendorId,
                        RwVersion = a.RwVersion
                    }));
                }
                // When no job returned any link, the existing table is left untouched rather than
                // emptied.
                if (allJobVendors.Count > 0)
                {
                    await _jobVendorRepository.DeleteAllAsync();
                    await _jobVendorRepository.InsertAllAsync(allJobVendors);
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        public async Task SyncJobVendorsByRowVersion(long rowVersion = 0)
        {
            try
            {
                // The stored version is used only for a non-zero argument. A recursive call passes
                // the version it just saved, so it re-reads that same stored value.
                var rowVersionModel = await _rowVersionsRepository.FirstOrDefaultAsync(x => x.TableName.Equals("JobVendor"));
                if (rowVersionModel != null && rowVersion != 0)
                {
                    _rowVersion = rowVersionModel.LastRwVersion;
                }
                else
                {
                    _rowVersion = 0;
                }

                DebugLog.WriteLine("Job Vendor | ROW VERSION | FOR API CALL | " + _rowVersion);

                var jobsVendors = await _jobVendorApi.GetJobVendorsByRowVersion(_rowVersion);

                // this is to avoid longer calling.
                if (jobsVendors != null && jobsVendors.Count() == 1)
                {
                    var rw = jobsVendors.FirstOrDefault().RwVersion;
                    if (rw != null && BitConverter.ToInt64(rw, 0) == _rowVersion)
                    {
                        // this is because sometimes same record with same rw will come in the API call.
                        repeatCall = false;
                    }
                }
                else if(jobsVendors != null && jobsVendors.Count() > 1)
                {
                    repeatCall = true;
                }

                var rwVersions = new List<long>();

                // A full download that returned rows clears the table. The local list below is
                // read after this, so every row of that batch is inserted. An empty or null result
                // never clears the table.
                if (_rowVersion == 0 && jobsVendors != null && jobsVendors.Count > 0)
                {
                    await _jobVendorRepository.DeleteAllAsync();
                }

                if (jobsVendors == null || jobsVendors != null && !jobsVendors.Any())
                {
                    DebugLog.WriteLine("Job Vendors | NO RECORS... SO GO FOR NEXT API CALL...");
                    return;
                }

                DebugLog.WriteLine("Job Vendors | TOTAL COUNT | " + jobsVendors.Count());

                var jobsVendorsList = await _jobVendorRepository.AllAsync();

                foreach (var job in jobsVendors)
                {
                    try
                    {
                        var jobVendorModel = new JobVendor()
                        {
                            JobId = job.JobId,
                            VendorId = job.VendorId,
                            RwVersion = job.RwVersion
                        };

                        // Matches the local row by its job and vendor ids.
                        var localDBJobVendor = jobsVendorsList.Find(x => x.JobId == jobVendorModel.JobId && x.VendorId == jobVendorModel.VendorId);
                        if (localDBJobVendor != null)
                        {
                            // Carries the existing row's Id into the new model, so the update is
                            // made with the stored row's key.
                            jobVendorModel.Id = localDBJobVendor.Id;
                            // An update happens only when both versions are present and differ. A
                            // local row without a version is not updated.
                            if (localDBJobVendor.RwVersion != null && jobVendorModel.RwVersion != null)
                            {
                                var rowVersionNum = BitConverter.ToInt64(jobVendorModel.RwVersion, 0);
                                var dbRowVersionNum = BitConverter.ToInt64(localDBJobVendor.RwVersion, 0);
                                if (rowVersionNum != dbRowVersionNum)
                                {
                                    await _jobVendorRepository.UpdateAsync(jobVendorModel);
                                }
                            }
                        }
                        else
                        {
                            await _jobVendorRepository.InsertAsync(jobVendorModel);
                        }

                        // Unlike the job sync, versions are still collected after an earlier row
                        // failed. Only a row whose write threw is left out.
                        if (jobVendorModel.RwVersion != null)
                        {
                            var rowVersionNum = BitConverter.ToInt64(jobVendorModel.RwVersion, 0);
                            rwVersions.Add(rowVersionNum);
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugLog.WriteLine(ex.Message);
                    }
                }

                long lastRwVersion = 0;
                if (rwVersions.Count > 0)
                {
                    // Takes the last version in response order, not the largest.
                    lastRwVersion = rwVersions.Last();
                    DebugLog.WriteLine("Job Vendors | Last Row Version | : " + lastRwVersion);
                }

                if (lastRwVersion != 0)
                {
                    await _rowVersionsRepository.AddOrUpdateRowVersion("JobVendor", lastRwVersion);
                }

                rwVersions.Clear();
                rwVersions = null;

                // Stops when the batch ended at the version just sent. For example, sent 500 and
                // ended at 500 stops; sent 500 and ended at 620 with repeatCall set makes the next
                // call send 620.
                if (repeatCall && lastRwVersion != 0 && lastRwVersion != _rowVersion)
                {
                    await SyncJobVendorsByRowVersion(lastRwVersion);
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }


    }
}
