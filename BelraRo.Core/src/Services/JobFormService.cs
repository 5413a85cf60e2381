/*
 * Keeps the local JobForm table in step with the server and pairs stored job forms with their
 * forms for display. GetJobForms joins a job's active job forms with active forms by local Form
 * Id. SyncAllJobForms wipes and reloads every job form. SyncJobFormsByRowVersion pulls only rows
 * newer than the checkpoint stored under "JobForm" in the row versions repository, inserts or
 * updates them, saves the last row's version and calls itself again while repeatCall stays set.
 * Both sync paths translate the server's FormId into a local Form Id, so forms must be synced
 * first, and rows whose form isn't stored are skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;

namespace BelraRo.Core.Services
{
    public class JobFormService : ServiceBase, IJobFormService
    {
        private readonly IJobFormApi _jobFormApi;
        private readonly IFormService _formService;
        private readonly IJobFormRepository _jobFormRepository;
        private readonly IRowVersionsRepository _rowVersionsRepository;
        private readonly IFormRepository _formRepository;
        /// <summary>
        /// Kept on the instance across calls: it is set when a response has more than one row and
        /// cleared only when a single row comes back carrying exactly the checkpoint version.
        /// </summary>
        private bool repeatCall;
        /// <summary>
        /// Checkpoint the current sync call started from; each recursive call overwrites it.
        /// </summary>
        private long _rowVersion;

        public JobFormService(IAppRepositoryManager appRepositoryManager,
            IJobFormRepository jobFormRepository,
            IRowVersionsRepository rowVersionsRepository,
            IFormRepository formRepository,
            IJobFormApi jobFormApi,
            IFormService formService)
            : base(appRepositoryManager)
        {
            _jobFormApi = jobFormApi;
            _jobFormRepository = jobFormRepository;
            _formRepository = formRepository;
            _rowVersionsRepository = rowVersionsRepository;
            _formService = formService;
        }

        /// <summary>
        /// FormId on a stored job form is the local Form Id set during sync, and job forms whose
        /// FormId matches no active form are dropped.
        /// </summary>
        public async Task<IList<JobFormViewModel>> GetJobForms(int jobId)
        {
            var jobForms = await _jobFormRepository.FindAsync(a => a.JobId == jobId && a.IsActive == true);
            var forms = await _formRepository.FindAsync(x => x.IsActive == true);
            var jobFormModels = new List<JobFormViewModel>();
            foreach (var jobForm in jobForms)
            {
                var form = forms.FirstOrDefault(a => a.Id == jobForm.FormId);
                if (form != null)
                {
                    jobFormModels.Add(new JobFormViewModel
                    {
                        Form = form,
                        JobForm = jobForm
                    });
                }
            }
            return jobFormModels;
        }

        /// <summary>
        /// Full resync from row version 0; job forms that refer to a form not stored locally are
        /// left out.
        /// </summary>
        public async Task SyncAllJobForms()
        {
            try
            {
                // The table is cleared before the fetch, so if the request or insert throws, it
                // stays empty until a later sync succeeds.
                await _jobFormRepository.DeleteAllAsync();
                var jobFormsFromServer = await _jobFormApi.GetJobFormsFromServer(0);
                List<Form> forms = await _formRepository.AllAsync();
                // Each server FormId is matched against Form.ServerId and replaced with that
                // form's local Id, while Id and ServerId both take the server's Id.
                await _jobFormRepository.InsertAllAsync(jobFormsFromServer.Where(jobForm => forms.Any(a => a.ServerId == jobForm.FormId)).Select(jobForm => new JobForm
                {
                    Id = jobForm.Id,
                    EmailAddress = jobForm.EmailAddress,
                    ServerId = jobForm.Id,
                    IsActive = jobForm.IsActive,
                    FormId = forms.FirstOrDefault(a => a.ServerId == jobForm.FormId).Id,
                    JobId = jobForm.JobId,
                }));
            }
            catch (Exception e)
            {
                DebugLog.WriteLine(e.Message);
            }
        }

        public async Task SyncJobFormsByRowVersion(long rowVersion = 0)
        {
            try
            {
                // The starting point always comes from the stored checkpoint, not from the
                // rowVersion argument, so the recursive call works because the checkpoint has just
                // been saved.
                var existingRowVersion = await _rowVersionsRepository.FirstOrDefaultAsync(x => x.TableName.Equals("JobForm"));
                if (existingRowVersion != null){
                    _rowVersion = existingRowVersion.LastRwVersion;
                }
                else
                {
                    _rowVersion = 0;
                }
                DebugLog.WriteLine("JobForm | ROW VERSION | FOR API CALL | " + _rowVersion.ToString());

                var jobFormsFromServer = await _jobFormApi.GetJobFormsFromServer(_rowVersion);
                List<Form> forms = await _formRepository.AllAsync();

                // Example: with checkpoint 500 and a single returned row at version 500,
                // repeatCall is cleared. BitConverter reads the first eight bytes in the
                // platform's byte order.
                if (jobFormsFromServer != null && jobFormsFromServer.Count() == 1)
                {
                    byte[] rowVs = jobFormsFromServer.FirstOrDefault().RwVersion;
                    if(rowVs !=null && BitConverter.ToInt64(rowVs, 0) == _rowVersion) {
                        repeatCall = false;
                    }
                }
                else if(jobFormsFromServer !=null &&  jobFormsFromServer.Count() > 1)
                {
                    // A single row at a different version leaves repeatCall as the previous call
                    // set it.
                    repeatCall = true;
                }

                var rwVersions = new List<long>();
                // With no checkpoint yet, a non-empty response clears the table first, which makes
                // the first run a full reload. An empty response leaves stored rows alone.
                if (_rowVersion == 0 && jobFormsFromServer != null && jobFormsFromServer.Count() > 0){
                    await _jobFormRepository.DeleteAllAsync();
                }
               

                // Returns before the checkpoint is touched, so the next call starts from the same
                // version.
                if(jobFormsFromServer ==null || (jobFormsFromServer!= null && jobFormsFromServer.Any()==false))
                {
                    DebugLog.WriteLine("JobForm | NO RECORS... SO GO FOR NEXT API CALL...");
                    return;
                }
                DebugLog.WriteLine("JobForm | TOTAL COUNT | " + jobFormsFromServer.Count.ToString());
                // Existing rows are loaded once and matched by Id, which for synced rows equals
                // the server Id.
                var jobFormsData = await _jobFormRepository.AllAsync();
                bool rowFailed = false;
                foreach (var item in jobFormsFromServer)
                {
                    try
                    {
                        var form = forms.FirstOrDefault(a => a.ServerId == item.FormId);
                        if (form != null)
                        {
                            // Unlike SyncAllJobForms, this path also copies IsRoutable and
                            // RwVersion.
                            var jobFormModel = new JobForm
                            {
                                Id = item.Id,
                                EmailAddress = item.EmailAddress,
                                ServerId = item.Id,
                                IsActive = item.IsActive,
                                IsRoutable = item.IsRoutable,
                                FormId = form.Id,
                                JobId = item.JobId,
                                RwVersion = item.RwVersion
                            };

                            var jobformInDb = jobFormsData.Find(x => x.Id == jobFormModel.Id);
                            if(jobformInDb !=null)
                            {
                                // An existing row is rewritten only when both versions are present
                                // and their 64-bit values differ. If either version is null, the
                                // row is left unchanged.
                                if (jobformInDb.RwVersion != null && jobFormModel.RwVersion != null)
                                {
                                    var firstRwV = BitConverter.ToInt64(jobFormModel.RwVersion, 0);
                                    var secondRwV = BitConverter.ToInt64(jobformInDb.RwVersion, 0);
                                    if (firstRwV != secondRwV)
                                    {
                                        await _jobFormRepository.UpdateAsync(jobFormModel);
                                    }
                                }
                            }
                            else
                            {
                                await _jobFormRepository.InsertAsync(jobFormModel);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // The loop carries on with the next row, but rowFailed is never reset, so
                        // every later row is still saved yet kept out of the checkpoint.
                        DebugLog.WriteLine(e.Message);
                        rowFailed = true;
                    }

                    // The stored checkpoint is the last row's version, so this relies on the
                    // server returning rows in ascending version order. After a row that failed
                    // to save, no version is recorded, so the checkpoint stays before it.
                    if(item.RwVersion!=null && !rowFailed){
                   
                        long rwVersion = BitConverter.ToInt64(item.RwVersion, 0);
                        rwVersions.Add(rwVersion);
                    }
                }


                long lastRwVersion = 0;
                if(rwVersions.Count>0)
                {
                    // This takes the last recorded version, not the largest: versions 101, 105,
                    // 103 store 103.
                    lastRwVersion =rwVersions.Last();
                    DebugLog.WriteLine("JobForm | Last Row Version | : " + lastRwVersion.ToString());
                }

                

                DebugLog.WriteLine("JobForm count : " + jobFormsFromServer.Count().ToString());

                // A checkpoint of 0 is never written, so a run that recorded no version leaves the
                // stored checkpoint as it was.
                if (lastRwVersion != 0)
                {
                    await _rowVersionsRepository.AddOrUpdateRowVersion("JobForm", lastRwVersion);
                }
                rwVersions.Clear();
                rwVersions = null;

                // Example: from checkpoint 500, rows ending at 520 trigger a fetch from 520. A
                // reply of one row at 520 then clears repeatCall, and because 520 equals the new
                // start, the recursion stops.
                if (repeatCall && lastRwVersion != 0 && lastRwVersion != _rowVersion)
                {
                    await SyncJobFormsByRowVersion(lastRwVersion);
                }
                
            }
            catch (Exception e)
            {
                DebugLog.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Removes inactive job forms one at a time. An exception ends the loop, leaving the
        /// remaining rows for a later call.
        /// </summary>
        public async Task DeleteAllInActiveRecords()
        {
            try{
               var inActiveList = await _jobFormRepository.FindAsync(x=> x.IsActive == false);
                if(inActiveList !=null && inActiveList.Count>0){
                    foreach (var item in inActiveList)
                    {
                        await _jobFormRepository.DeleteAsync(item);
                    }
                }
                return;
            }
            catch(Exception e)
            {
                DebugLog.WriteLine(e.Message);
                return;
            }
        }
    }
}
