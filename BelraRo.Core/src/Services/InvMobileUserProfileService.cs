/*
 * Pulls the server's InvMobile_UserProfile table into the local repository, using batches keyed by
 * a row version when VersionHelper allows differential sync. SyncInvMobileUserProfileData starts
 * from the stored version, or the server's lowest one, and fetches the rows. It inserts or updates
 * each row by UserId, saves the version of the last row it handled, and calls itself again while
 * repeatCall remains set. The repeatCall and _rowVersion fields keep their values between
 * recursive rounds and between calls on the same instance. DeleteAllInActiveRecords separately
 * removes profiles whose IsActive is false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Interfaces.Services;
using BelraRo.Core.Models;
using BelraRo.Interfaces;
using Newtonsoft.Json;

namespace BelraRo.Core.Services
{
    public class InvMobileUserProfileService : IInvMobileUserProfileService
    {
        private readonly IInsightsService insightsService;
        private readonly IInvMobileApi invMobileApi;
        private readonly IInvMobileUserProfileRepository invMobileUserProfileRepository;
        private readonly IRowVersionsRepository rowVersionsRepository;
        /// <summary>
        /// Set by a reply of more than one row, and cleared by a single matching row or by any
        /// failing row. An early return on an empty reply leaves it as it was for the next call.
        /// </summary>
        private bool repeatCall;
        /// <summary>
        /// Version sent to the server. It stays 0 with differential sync off, and it keeps the
        /// previous run's value when neither a stored nor a lowest version is found.
        /// </summary>
        private long _rowVersion = 0;

        public InvMobileUserProfileService(IInvMobileApi invMobileApi,
                                          IInsightsService insightsService,
                                          IRowVersionsRepository rowVersionsRepository,
                                          IInvMobileUserProfileRepository invMobileUserProfileRepository)
        {
            this.invMobileApi = invMobileApi;
            this.insightsService = insightsService;
            this.rowVersionsRepository = rowVersionsRepository;
            this.invMobileUserProfileRepository = invMobileUserProfileRepository;

        }


        /// <summary>
        /// Exceptions outside the per-row handler are logged, reported through insightsService and
        /// not rethrown.
        /// </summary>
        public async Task SyncInvMobileUserProfileData()
        {
            try
            {
                bool isSupportDifferentialSync = VersionHelper.CanSupportDifferentialSync();

                if (isSupportDifferentialSync)
                {
                    // A stored version for this table is used first; the server's lowest version
                    // is requested only when nothing is stored.
                    var rowVersionData = await rowVersionsRepository.FirstOrDefaultAsync(x => x.TableName.Equals("InvMobile_UserProfile"));

                    if (rowVersionData != null)
                    {
                        _rowVersion = rowVersionData.LastRwVersion;
                    }
                    else
                    {
                        var lowestRowVersionData = await invMobileApi.GetLowestRowVersion("InvMobile_UserProfile");
                        if (lowestRowVersionData != null)
                        {
                            // Reads the first 8 bytes in machine byte order, so on a little-endian
                            // device the bytes 07 00 00 00 00 00 00 00 give 7. An array shorter
                            // than 8 bytes throws into the outer catch.
                            _rowVersion = BitConverter.ToInt64(lowestRowVersionData, 0);
                        }
                    }

                    DebugLog.WriteLine($"{_rowVersion} | ROW VERSION | FOR API CALL | ");
                }

                var serverData = await invMobileApi.GetInvMobileTableDataAsync("InvMobile_UserProfile", _rowVersion);

                var tableData = JsonConvert.DeserializeObject<List<InvMobile_UserProfile>>(serverData);

                if (isSupportDifferentialSync)
                {
                    // A single row carrying the version just sent ends repetition. A single row
                    // with another version leaves repeatCall unchanged, so an earlier true can
                    // still trigger another round.
                    if (tableData != null && tableData.Count == 1)
                    {
                        var rwVersion = tableData.FirstOrDefault().RwVersion;
                        if (rwVersion != null)
                        {
                            if (BitConverter.ToInt64(rwVersion, 0) == _rowVersion)
                            {
                                repeatCall = false;
                            }
                        }
                    }
                    else if (tableData != null && tableData.Count() > 1)
                    {
                        repeatCall = true;
                    }
                }

                // With version 0, the local table is emptied before the load, so every fetched
                // profile is inserted. With differential sync off, this happens on every call.
                if (_rowVersion == 0)
                {
                    await invMobileUserProfileRepository.DeleteAllAsync();
                }


                // Returns before any version is saved and before the recursion check, which ends
                // the chain of rounds.
                if (tableData == null || tableData != null && !tableData.Any())
                {
                    DebugLog.WriteLine($"{"InvMobile_UserProfile"} | NO RECORDS... SO GO FOR NEXT API CALL...");
                    return;
                }

                DebugLog.WriteLine($"{tableData.Count} | TOTAL COUNT | ");

                var rwVersions = new List<long>();
                // The local snapshot is taken once, before the loop, so a UserId that appears
                // twice in one reply is inserted twice.
                var tableDataList = await invMobileUserProfileRepository.AllAsync();

                // Set by any failing row. From then on, no later versions are collected, and the
                // saved version stays at the last row handled before the failure.
                bool rowFailed = false;
                foreach (var tableItem in tableData)
                {
                    try
                    {
                        var model = new InvMobile_UserProfile
                        {
                            Id = tableItem.Id,
                            UserId = tableItem.UserId,
                            ApplicationId = tableItem.ApplicationId,
                            FirstName = tableItem.FirstName,
                            LastName = tableItem.LastName,
                            Username = tableItem.Username,
                            CompanyId = tableItem.CompanyId,
                            Email = tableItem.Email,
                            LastUpdatedDate = tableItem.LastUpdatedDate,
                            UserProfileId = tableItem.UserProfileId,
                            HomePhone = tableItem.HomePhone,
                            BusinessPhone = tableItem.BusinessPhone,
                            HomeAddress1 = tableItem.HomeAddress1,
                            HomeAddress2 = tableItem.HomeAddress2,
                            HomeCity = tableItem.HomeCity,
                            HomeState = tableItem.HomeState,
                            HomeCountry = tableItem.HomeCountry,
                            HomePostalCode = tableItem.HomePostalCode,
                            BusinessAddress1 = tableItem.BusinessAddress1,
                            BusinessAddress2 = tableItem.BusinessAddress2,
                            BusinessCity = tableItem.BusinessCity,
                            BusinessState = tableItem.BusinessState,
                            BusinessCountry = tableItem.BusinessCountry,
                            BusinessPostalCode = tableItem.BusinessPostalCode,
                            PrimaryRoleName = tableItem.PrimaryRoleName,
                            ClientCode = tableItem.ClientCode,
                            CCFormEmails = tableItem.CCFormEmails,
                            HasResetPassword = tableItem.HasResetPassword,
                            AllJobs = tableItem.AllJobs,
                            IsPurchaseChangeOrderViewByJobs = tableItem.IsPurchaseChangeOrderViewByJobs,
                            IsReceivingViewByJobs = tableItem.IsReceivingViewByJobs,
                            IsActive = tableItem.IsActive,
                            RwVersion = tableItem.RwVersion,
                            AuditDate = tableItem.AuditDate
                        };
                        // Profiles are matched on UserId, not Id or UserProfileId.
                        var localData = tableDataList.FirstOrDefault(x => x.UserId == model.UserId);

                        if (localData != null)
                        {
                            // An update happens only when both versions exist and differ. A local
                            // profile with a null version on either side is never rewritten here.
                            if (localData.RwVersion != null && model.RwVersion != null)
                            {
                                var serverByteValue = BitConverter.ToInt64(model.RwVersion, 0);
                                var localByteValue = BitConverter.ToInt64(localData.RwVersion, 0);

                                if (serverByteValue != localByteValue)
                                {
                                    await invMobileUserProfileRepository.UpdateAsync(model);
                                }
                            }
                        }
                        else
                        {
                            await invMobileUserProfileRepository.InsertAsync(model);
                        }

                        // Collected in reply order, including rows whose versions already matched
                        // and were not written.
                        if (isSupportDifferentialSync && model.RwVersion != null && !rowFailed)
                        {
                            var _rwVersion = BitConverter.ToInt64(model.RwVersion, 0);
                            rwVersions.Add(_rwVersion);
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugLog.WriteLine(ex.Message);
                        DebugLog.WriteLine(ex.InnerException?.Message);
                        // No later version is recorded, so the saved version stays below this row and the next sync retries it.
                        repeatCall = false;
                        rowFailed = true;
                    }
                }

                if (isSupportDifferentialSync)
                {
                    long lastRwVersion = 0;
                    if (rwVersions.Count > 0)
                    {
                        // Takes the last row's version in reply order, not the maximum: versions
                        // 200, 210, 205 store 205.
                        lastRwVersion = rwVersions.Last();
                        DebugLog.WriteLine($"{lastRwVersion} | Last Row Version | ");
                    }

                    if (lastRwVersion != 0)
                    {
                        // The recursive round reads this value back from rowVersionsRepository as
                        // its starting version.
                        await rowVersionsRepository.AddOrUpdateRowVersion("InvMobile_UserProfile", lastRwVersion);
                    }

                    // ** clear the data
                    rwVersions.Clear();
                    rwVersions = null;

                    // Another round runs only while repeatCall is true. It is set by a reply of
                    // more than one row, and cleared by a single row matching the sent version or
                    // by a failing row.
                    if (repeatCall)
                    {
                        await SyncInvMobileUserProfileData();
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                DebugLog.WriteLine(ex.InnerException?.Message);
                insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }

        public async Task DeleteAllInActiveRecords()
        {
            try
            {
                // Deletes one record at a time. An exception stops the loop, keeps the deletions
                // already made, and is only logged.
                var inActiveRecords = await invMobileUserProfileRepository.FindAsync(x => x.IsActive == false);
                if (inActiveRecords != null && inActiveRecords.Count > 0)
                {
                    foreach (var record in inActiveRecords)
                    {
                        await invMobileUserProfileRepository.DeleteAsync(record);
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
