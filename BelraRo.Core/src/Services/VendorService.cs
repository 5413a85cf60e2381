/*
 * Copies vendors from the vendor API into the local Vendor table and returns vendor company names
 * for a form. When differential sync is supported, SyncVendorsByRowVersion takes its starting
 * version from the stored Vendor row-version record and saves the last version it received. It
 * calls itself again while repeatCall stays set. GetVendors combines locally stored vendors, job
 * forms and job-vendor links, and caches both the vendor list and its answer in static members
 * shared by every instance.
 */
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
    public class VendorService : ServiceBase, IVendorService
    {
        /// <summary>
        /// Row version sent to the API. It is kept between calls, so without differential sync it
        /// stays at its earlier value, which is zero on a new instance.
        /// </summary>
        long _rowVersion;
        /// <summary>
        /// Set when a differential batch returns more than one vendor. Cleared when a single vendor
        /// carries the requested version. It is never reset when a sync starts.
        /// </summary>
        bool repeatCall;
        readonly IVendorApi _vendorApi;
        readonly IRowVersionsRepository _rowVersionsRepository;
        readonly IVendorRepository _vendorRepository;
        readonly IJobVendorRepository _jobVendorRepository;
        readonly IJobFormRepository _jobFormRepository;
        private readonly IAppDatabase _appDatabase;
        /// <summary>
        /// A non-empty type together with a positive id means StaticResults already holds an
        /// answer.
        /// </summary>
        public static string EntityTypeStatic = string.Empty;
        public static int EntityIdStatic = 0;
        public static List<Vendor> staticVendors { get; set; }
        public static List<string> StaticResults { get; set; }

        public VendorService(IAppRepositoryManager appRepositoryManager,IAppDatabase appDatabase, IRowVersionsRepository rowVersionsRepository
            , IVendorRepository vendorRepository, IJobVendorRepository jobVendorRepository
            , IJobFormRepository jobFormRepository, IVendorApi vendorApi) : base(appRepositoryManager)
        {
            _rowVersionsRepository = rowVersionsRepository;
            _vendorRepository = vendorRepository;
            _jobVendorRepository = jobVendorRepository;
            _jobFormRepository = jobFormRepository;
            _vendorApi = vendorApi;
            _appDatabase = appDatabase;
        }

        /// <summary>
        /// Passing 0 forces a full download from version 0. Any non-zero argument only means
        /// continue: the version actually used is the one stored for the Vendor table, or 0 when
        /// none is stored.
        /// </summary>
        public async Task SyncVendorsByRowVersion(long rowVersion = 0)
        {
            try
            {

                var isSupportDifferentialSync = VersionHelper.CanSupportDifferentialSync();
                if (isSupportDifferentialSync)
                {
                    var rowVersionDetail = (await _rowVersionsRepository.AllAsync()).Find(x => x.TableName.Equals("Vendor"));
                    if (rowVersionDetail != null && rowVersion != 0)
                        _rowVersion = rowVersionDetail.LastRwVersion;
                    else
                        _rowVersion = 0;
                    DebugLog.WriteLine("Vendor | ROW VERSION | FOR API CALL | " + _rowVersion);

                }
                var vendors = await _vendorApi.GetAllVendors(_rowVersion);

                //update only required data in case of differential sync
                if (isSupportDifferentialSync)
                {
                    // A single vendor whose version equals the requested one means nothing newer
                    // exists, so the recursion stops.
                    if (vendors != null && vendors.Count() == 1)
                    {
                        var lastRwVersionTemp = vendors.FirstOrDefault().RwVersion;
                        if (lastRwVersionTemp != null && BitConverter.ToInt64(lastRwVersionTemp, 0) == _rowVersion)
                            repeatCall = false;
                    }
                    else if (vendors != null && vendors.Count() > 1)
                    {
                        repeatCall = true;
                    }
                }

                // On a full sync that returned data, every local vendor is deleted first, so the
                // items below are inserted into an empty table.
                if (_rowVersion == 0 && vendors != null && vendors.Count > 0)
                    await _vendorRepository.DeleteAllAsync();

                if (vendors == null || (vendors != null && vendors.Any() == false))
                {
                    DebugLog.WriteLine("Vendor | NO RECORDS... SO GO FOR NEXT API CALL...");
                    return;
                }

                DebugLog.WriteLine("Vendor | TOTAL COUNT | " + vendors.Count);
                
                // All inserts and updates share one transaction, made on its own connection so they
                // are saved before it commits; a failure on one item is logged and skipped, not rolled back.
                await _appDatabase.GetOrCreateConnection().RunInTransactionAsync((obj) =>
                {

                    // Reads the existing vendors once inside the transaction, so each incoming
                    // item is matched in memory by ServerId.
                    var vendorsData = obj.Table<Vendor>().ToList();

                    foreach (var item in vendors)
                    {
                        try
                        {
                            Vendor objModel = new Vendor();
                            objModel.CompanyName = item.CompanyName;
                            objModel.ServerId = item.Id;
                            objModel.RwVersion = item.RwVersion;
                            objModel.ContactId = item.ContactId;

                            //sync data from api and store in database
                            if (isSupportDifferentialSync)
                            {
                                var existedData = vendorsData.Find(x => x.ServerId == objModel.ServerId);

                                //update data on basis of differential sync
                                if (existedData != null)
                                {
                                    // Reuses the local primary key, so Update replaces the
                                    // existing row instead of adding one.
                                    objModel.Id = existedData.Id;
                                    // Skips rows whose version is unchanged. If either version is
                                    // null, the record is neither updated nor inserted.
                                    if (existedData.RwVersion != null && objModel.RwVersion != null)
                                    {
                                        var lastRwVersion = BitConverter.ToInt64(objModel.RwVersion, 0);
                                        var existedRwVersion = BitConverter.ToInt64(existedData.RwVersion, 0);
                                        if (lastRwVersion == existedRwVersion)
                                            continue;
                                        else
                                            obj.Update(objModel);
                                    }
                                }
                                else
                                {
                                    obj.Insert(objModel);
                                }
                            }
                            else //normal insert
                            {
                                // Without differential sync every vendor is inserted, with no
                                // check for an existing ServerId.
                                obj.Insert(objModel);
                            }
                        }
                        catch (Exception ex)
                        {
                            DebugLog.WriteLine(ex.Message);
                        }

                    }
                }
              );
                //save rowversion in database after saving records in local db
                if (isSupportDifferentialSync)
                {
                    long lastRwVersion = 0;
                    //update rowversion data in database on the basis of rowversion

                    if (vendors.Count > 0)
                    {
                        // The last vendor in the response supplies the new checkpoint, read from
                        // the first eight bytes of its RwVersion.
                        var row = vendors.LastOrDefault();
                        if (row != null)
                        {
                            lastRwVersion = BitConverter.ToInt64(row.RwVersion, 0);
                            DebugLog.WriteLine("Vendor | Last Row Version | : " + lastRwVersion);
                        }

                    }
                    // A zero version is never saved, so the stored checkpoint moves only when a
                    // real version was read.
                    if (lastRwVersion != 0)
                        await _rowVersionsRepository.AddOrUpdateRowVersion("Vendor", lastRwVersion);

                    // The recursive call passes a non-zero value, so it starts from the checkpoint
                    // just saved; a stored 1200 is what the next request sends.
                    if (repeatCall)
                        await SyncVendorsByRowVersion(lastRwVersion);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one from the transaction or from the recursive call, is
                // logged and not rethrown.
                DebugLog.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Returns company names in name order. For JobForm, these are only the vendors linked to
        /// the job of the job form with that server id; for UserForm, they are all vendors.
        /// </summary>
        public async Task<List<string>> GetVendors(string entityType, int entityId)
        {
            // The vendor list is read from storage only while the static cache is empty.
            if (staticVendors == null)
            {
                staticVendors = await _vendorRepository.AllAsync();
            }
            var jobforms = await _jobFormRepository.AllAsync();
            var jobVendors = await _jobVendorRepository.AllAsync();
            // Once a result is cached, later calls return a copy of it, whatever entityType and
            // entityId they pass.
            if (EntityTypeStatic != string.Empty && EntityIdStatic > 0)
            {
                return StaticResults.ToList();
            }
            EntityIdStatic = entityId;
            if (entityType == "JobForm")
            {
                var jobForm = jobforms.FirstOrDefault(a => a.ServerId == entityId);
                if (jobForm != null)
                {
                    var jVendors = jobVendors.Where(a => a.JobId == jobForm.JobId);
                    // Keeps vendors whose ServerId appears as a VendorId among the job's links;
                    // links to vendors 4 and 9 keep only those two vendors.
                    var filterVendors = staticVendors.Where(a => jVendors.Any(z => z.VendorId == a.ServerId)).OrderBy(a => a.CompanyName).ToList();
                    EntityTypeStatic = "JobForm";
                    StaticResults = filterVendors.Select(a => a.CompanyName).ToList();
                }
            }
            else if (entityType == "UserForm")
            {
                var filterVendors = staticVendors.OrderBy(a => a.CompanyName).ToList();
                EntityTypeStatic = "UserForm";
                StaticResults = filterVendors.Select(a => a.CompanyName).ToList();

            }
            return StaticResults;
        }
    }
}
