/*
 * Keeps the local system-user table in step with the server and answers user lookups from it.
 * SyncAllSystemUsers replaces the table with a full download. SyncSystemUserByRowVersions, when
 * VersionHelper allows it, fetches only rows newer than a stored row version and upserts them by
 * UserId. It then saves the last returned version and the last user name, and calls itself again
 * while the server keeps sending batches. The fields _rowVersion, repeatCall and LastUserName
 * carry state across those calls on the same instance. Lookups compare user names, ignoring case,
 * with the Username preference.
 */
using BelraRo.Core.Enums;
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Api;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BelraRo.Core.Services
{
    public class SystemUserService : ServiceBase, ISystemUserService
    {
        private readonly ISettingService _settingService;

        private readonly ISystemUserApi _systemUserApi;
        private readonly IRowVersionsRepository _rowVersionsRepository;
        private readonly ISystemUserRepository _systemUserRepository;
        /// <summary>
        /// Set when a batch holds more than one user, and cleared when a single-user batch matches
        /// the saved last user name; it gates the recursive call.
        /// </summary>
        private bool repeatCall;
        /// <summary>
        /// The version sent to the server. It persists across calls and is overwritten only from
        /// the stored version record or from the server's lowest version.
        /// </summary>
        private long _rowVersion;
        /// <summary>
        /// The user name that ended the previous multi-user batch, kept in preferences.
        /// </summary>
        private string LastUserName;

        public SystemUserService(
            IAppRepositoryManager appRepositoryManager,
            IRowVersionsRepository rowVersionsRepository,
            ISystemUserRepository systemUserRepository,
            ISettingService settingService, ISystemUserApi systemUserApi
        ) : base(appRepositoryManager)
        {
            _settingService = settingService;
            _rowVersionsRepository = rowVersionsRepository;
            _systemUserRepository = systemUserRepository;
            _systemUserApi = systemUserApi;
        }

        /// <summary>
        /// Loads every user and filters in memory. Returns the UserId as text, or an empty string
        /// when no name matches or the load fails.
        /// </summary>
        public async Task<string> GetUserId(string userName)
        {
            try
            {
                var userDetail = (await _systemUserRepository.AllAsync().ConfigureAwait(false))
                    .Find(x => x.UserName.ToLower().Equals(userName.ToLower()));
                if (userDetail != null)
                    return userDetail.UserId.ToString();
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            return "";
        }

        /// <summary>
        /// Null when no stored user matches the saved Username preference, or when anything throws.
        /// </summary>
        public async Task<SystemUser> GetCurrentUser()
        {
            try
            {
                var users = await _systemUserRepository.AllAsync().ConfigureAwait(false);
                var userName = _settingService.GetPreferences(AppPreferences.Username);
                var userDetail = users.Find(x => x.UserName.ToLower().Equals(userName.ToLower()));
                if (userDetail != null)
                    return userDetail;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Returns every stored user except the current one. Unlike the lookups above, its
        /// exceptions reach the caller.
        /// </summary>
        public async Task<IEnumerable<SystemUser>> SelectUsersForRoute()
        {
            var currentUser = _settingService.GetPreferences(AppPreferences.Username);
            return
                await _systemUserRepository.FindAsync(a => a.UserName.ToLower() != currentUser.ToLower())
                    .ConfigureAwait(false);
        }

        public async Task SyncAllSystemUsers()
        {
            try
            {
                var users = await _systemUserApi.GetAllSystemUsers().ConfigureAwait(false);

                // The table is cleared only when the server returned users, so an empty or failed
                // download keeps the existing rows.
                if (users != null && users.Count > 0)
                {
                    await _systemUserRepository.DeleteAllAsync().ConfigureAwait(false);
                }

                // Each insert has its own try block, so a bad record is logged and skipped while
                // the rest are still stored.
                foreach (var user in users)
                {
                    try
                    {
                        // Text fields are trimmed before storing, and the null-conditional
                        // operator keeps missing values null.
                        var systemUserModel = new SystemUser()
                        {
                            EmployeeCode = user.EmployeeCode?.Trim(),
                            FullName = user.FullName?.Trim(),
                            IsActive = user.IsActive,
                            ServerId = user.ServerId,
                            StatusCode = user.StatusCode,
                            UserId = user.UserId?.Trim(),
                            UserName = user.UserName?.Trim()
                        };
                        await _systemUserRepository.InsertAsync(systemUserModel).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        DebugLog.WriteLine(ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        public async Task SyncSystemUserByRowVersions(long rowVersion = 0)
        {
            try
            {
                // With differential sync off, no version is looked up and the call sends whatever
                // _rowVersion already holds. That is 0 on a fresh instance, which takes the
                // full-download path below.
                var isSupportDifferentialSync = VersionHelper.CanSupportDifferentialSync();

                if (isSupportDifferentialSync)
                {
                    //1. IF LAST ROWVERSION ALREADY AVALIBLE...FORWARD NEXT API CALL
                    var versionRecord = await _rowVersionsRepository.FirstOrDefaultAsync(x => x.TableName.Equals(nameof(SystemUser)));

                    // A stored version for the SystemUser table wins; the server is asked for its
                    // lowest version only when no record exists.
                    if (versionRecord != null)
                    {
                        _rowVersion = versionRecord.LastRwVersion;
                    }
                    else
                    {
                        var testRowVersion = await _systemUserApi.GetLowestRowVersion().ConfigureAwait(false);

                        if (testRowVersion != null)
                        {
                            // BitConverter reads the first eight bytes in the device's byte order;
                            // for example, bytes 0A 00 00 00 00 00 00 00 give 10 on a
                            // little-endian device. A shorter array throws into the outer catch.
                            _rowVersion = BitConverter.ToInt64(testRowVersion, 0);
                        }
                    }


                    DebugLog.WriteLine("SystemUser | ROW VERSION | FOR API CALL | " + _rowVersion.ToString());
                }

                //3. GET DATA FROM API AND FORWROD TO DB/LOCAL STORAGE...
                var users = await _systemUserApi.GetAllSystemUsers(_rowVersion).ConfigureAwait(false);

               

                if (isSupportDifferentialSync)
                {
                    // A one-user batch whose name matches the saved LastUserName, ignoring case,
                    // is taken as the end of the data. Any batch of two or more users asks for
                    // another round.
                    if (users.Count() == 1)
                    {
                        var apiData = users.FirstOrDefault().UserName;
                        LastUserName = _settingService.GetPreferences(AppPreferences.LastUserName);

                        if (apiData.ToLower() == LastUserName.ToLower())
                        {
                            repeatCall = false;
                        }
                    }
                    else if (users.Count() > 1)
                    {
                        repeatCall = true;
                    }
                }

                // Version 0 means a full download, so local users are cleared before re-inserting,
                // once the server returned some.
                if (_rowVersion == 0 && users != null && users.Any())
                {
                    await _systemUserRepository.DeleteAllAsync().ConfigureAwait(false);
                }

                // An empty batch returns before the version record is written, so the next run
                // starts again from the same version.
                if (users == null || (users != null && !users.Any()))
                {
                    DebugLog.WriteLine("SystemUser | NO RECORDS... SO GO FOR NEXT API CALL...");
                    return;
                }

                DebugLog.WriteLine("SystemUser | TOTAL COUNT | " + users.Count.ToString());

                //4. RETURN DATA CONTAINS LOCAL ROWVERSION AS BYTE ARRAY, I SENT IT TO INT AND UPDATE THIS AS THE LAST_ROWVERSION
                var rwVersions = new List<long>();

                // Existing rows are loaded once before the loop, so matches are made against the
                // table as it was before this batch. After the full-download clear above, that
                // list is empty and every user is inserted.
                var systemUserList = await _systemUserRepository.AllAsync().ConfigureAwait(false);
                var currentUser = await GetCurrentUser().ConfigureAwait(false);

                foreach (var user in users)
                {                    
                    try
                    {
                        // ServerId and StatusCode are not set here, unlike in SyncAllSystemUsers.
                        var systemUserModel = new SystemUser()
                        {
                            UserId = user.UserId?.Trim(),
                            UserName = user.UserName?.Trim(),
                            IsActive = user.IsActive,
                            FullName = user.FullName?.Trim(),
                            EmployeeCode = user.EmployeeCode?.Trim(),
                            RwVersion = user.RwVersion
                        };

                        // The existence check uses this user's id.
                        var existingRow = systemUserList.Find(x => x.UserId.Equals(systemUserModel.UserId));

                        // Copying the local Id onto the new model points UpdateAsync at the
                        // existing row.
                        if (existingRow != null)
                        {
                            systemUserModel.Id = existingRow.Id;
                            await _systemUserRepository.UpdateAsync(systemUserModel).ConfigureAwait(false);
                        }
                        else
                        {
                            await _systemUserRepository.InsertAsync(systemUserModel).ConfigureAwait(false);
                        }

                        //ADD BACK THE ROW VERSIONS
                        if (isSupportDifferentialSync && systemUserModel.RwVersion != null)
                        {
                            var newRWVersion = BitConverter.ToInt64(systemUserModel.RwVersion, 0);
                            rwVersions.Add(newRWVersion);
                        }

                        //SET CURRENT USER ID
                        if (currentUser != null && systemUserModel.UserName.ToLower().Equals(currentUser.UserName.ToLower()))
                        {
                            _settingService.SavePreferences(AppPreferences.UserId.ToString(), systemUserModel.UserId);
                        }

                    }
                    catch (Exception ex)
                    {
                        DebugLog.WriteLine(ex.Message);
                    }
                }


                if (isSupportDifferentialSync)
                {
                    // The version of the final user in server order is kept, not the largest;
                    // versions 5, 9, 7 give 7. The value 0 means none was collected.
                    long lastRwVersion = 0;
                    if (rwVersions.Count > 0)
                    {
                        lastRwVersion = rwVersions.Last();
                        DebugLog.WriteLine("SystemUser | Last Row Version | : " + lastRwVersion.ToString());
                    }

                    // Only multi-user batches update the saved LastUserName, which the next
                    // single-user batch is compared against.
                    if (users.Count() > 1)
                    {
                        LastUserName = string.Empty;
                        LastUserName = users.LastOrDefault().UserName;
                        _settingService.SavePreferences(AppPreferences.LastUserName.ToString(), LastUserName);
                        DebugLog.WriteLine("SystemUser | Last User Name | : " + LastUserName);
                    }

                    // A zero version is never stored, so a batch without versions leaves the
                    // record unchanged.
                    if (lastRwVersion != 0)
                    {
                        await _rowVersionsRepository.AddOrUpdateRowVersion(nameof(SystemUser), lastRwVersion).ConfigureAwait(false);
                    }

                    rwVersions.Clear();
                    rwVersions = null;

                    // The next call reloads _rowVersion from the record written just above, so it
                    // asks for rows after lastRwVersion. Recursion stops when repeatCall is false,
                    // which can carry over from earlier batches, when no version came back, or
                    // when the version did not move.
                    if (repeatCall && lastRwVersion != 0 && lastRwVersion != _rowVersion)
                    {
                        await SyncSystemUserByRowVersions(lastRwVersion).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure that reaches here ends the sync with only a log entry; nothing is
                // rethrown.
                DebugLog.WriteLine(ex.Message);
            }
        }
    }
}
