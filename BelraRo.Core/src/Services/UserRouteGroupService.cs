/*
 * Brings local user route groups in step with the server. When differential sync is supported, it
 * keeps a row-version cursor under "UserRouteGroup", saves or updates each returned row, moves the
 * cursor forward and calls itself while batches keep coming. Without differential sync, it still
 * fetches and saves rows with whatever cursor the instance holds, but it stores no cursor and does
 * not repeat. Failures are logged and reported to the insights service.
 */
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Interfaces.Services;
using BelraRo.Core.Models;
using BelraRo.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BelraRo.Core.Services
{
    public class UserRouteGroupService : ServiceBase, IUserRouteGroupService
    {
        private readonly IUserRouteGroupApi _userRouteGroupApi;
        private readonly IInsightsService _insightsService;
        private readonly IRowVersionsRepository _rowVersionsRepository;
        private readonly IUserRouteGroupRepository _userRouteGroupRepository;
        /// <summary>
        /// Not reset at the start of a call. If differential sync is off, or there is no stored
        /// cursor and the lowest-version call returns null, the value from an earlier call is used
        /// for the fetch.
        /// </summary>
        private long _rowVersion;
        private bool repeatCall = false;

        public UserRouteGroupService(IAppRepositoryManager appRepositoryManager,
            IRowVersionsRepository rowVersionsRepository,
            IUserRouteGroupApi userRouteGroupApi,
            IUserRouteGroupRepository userRouteGroupRepository,
            IInsightsService insightsService) : base(appRepositoryManager)
        {
            _userRouteGroupApi = userRouteGroupApi;
            _insightsService = insightsService;
            _rowVersionsRepository = rowVersionsRepository;
            _userRouteGroupRepository = userRouteGroupRepository;
        }

        public async Task SyncUserRouteGroupByRowVersion(long rowVersion = 0)
        {
            try
            {
                bool isSupportDifferentialSync = VersionHelper.CanSupportDifferentialSync();
                if (isSupportDifferentialSync)
                {
                    var rowVersionModel = await _rowVersionsRepository.FirstOrDefaultAsync(x => x.TableName.Equals("UserRouteGroup"));
                    if (rowVersionModel != null)
                        _rowVersion = rowVersionModel.LastRwVersion;
                    else
                    {
                        // With no stored cursor, the server's lowest version is the start point
                        // instead of 0. So the clear below runs only when that value decodes to 0,
                        // or when the call returned null and the field was already 0.
                        var lowestRowVersion = await _userRouteGroupApi.GetLowestRowVersion();
                        if (lowestRowVersion != null)
                        {
                            _rowVersion = BitConverter.ToInt64(lowestRowVersion, 0);
                        }
                    }
                    DebugLog.WriteLine("UserRouteGroup | ROW VERSION | FOR API CALL | " + _rowVersion.ToString());
                }
                // Fetches newer rows using the cursor chosen above.
                var userRouteGroups = await _userRouteGroupApi.GetAllUserRouteGroupAsync(_rowVersion);

                if (isSupportDifferentialSync)
                {
                    if (userRouteGroups != null && userRouteGroups.Count() == 1)
                    {
                        var rwVersion = userRouteGroups.FirstOrDefault().RwVersion;
                        if (rwVersion != null && BitConverter.ToInt64(rwVersion, 0) == _rowVersion)
                        {
                            repeatCall = false;
                        }
                    }
                    else if (userRouteGroups != null && userRouteGroups.Count() > 1)
                    {
                        repeatCall = true;
                    }
                }

                // Unlike the UserForm sync, the table is cleared whenever the cursor is 0 and the
                // fetch did not fail (null), even when the server then returns no rows.
                if (_rowVersion == 0 && userRouteGroups != null)
                {
                    await _userRouteGroupRepository.DeleteAllAsync();
                }
                if (userRouteGroups == null || (userRouteGroups != null && !userRouteGroups.Any()))
                {
                    DebugLog.WriteLine("UserRouteGroup | NO RECORDS... SO GO FOR NEXT API CALL...");
                    return;
                }

                DebugLog.WriteLine("UserRouteGroup | TOTAL COUNT | " + userRouteGroups.Count.ToString());
                List<long> rwVersions = new List<long>();
                var userRouteGroupList = await _userRouteGroupRepository.AllAsync();
                bool rowFailed = false;
                foreach (var item in userRouteGroups)
                {
                    try
                    {
                        var userRouteGroup = new UserRouteGroup
                        {
                            Id = item.Id,
                            Name = item.Name,
                            UserId = item.UserId,
                            IsActive = item.IsActive,
                            RwVersion = item.RwVersion
                        };
                        // Rows are matched by Id against one snapshot of the local table, read
                        // just before the loop.
                        var existingUserRouteGroupModel = userRouteGroupList.Find(x => x.Id == userRouteGroup.Id);
                        if (existingUserRouteGroupModel != null)
                        {
                            if (existingUserRouteGroupModel.RwVersion != null && userRouteGroup.RwVersion != null)
                            {
                                var currentUserRouteGroupModelRwVersion = BitConverter.ToInt64(userRouteGroup.RwVersion, 0);
                                var existingUserRouteGroupModelRwVersion = BitConverter.ToInt64(existingUserRouteGroupModel.RwVersion, 0);
                                if (currentUserRouteGroupModelRwVersion != existingUserRouteGroupModelRwVersion)
                                {
                                    // The incoming model does not carry a GroupId, so the local
                                    // value is copied over. Without this, an update would replace
                                    // it with the default.
                                    userRouteGroup.GroupId = existingUserRouteGroupModel.GroupId;
                                    await _userRouteGroupRepository.UpdateAsync(userRouteGroup);
                                }
                            }
                        }
                        else
                        {
                            await _userRouteGroupRepository.InsertAsync(userRouteGroup);
                        }
                        // Versions are collected only in differential mode, so otherwise the
                        // cursor is never written.
                        if (isSupportDifferentialSync)
                        {
                            if (userRouteGroup.RwVersion != null && !rowFailed)
                            {
                                var version = BitConverter.ToInt64(userRouteGroup.RwVersion, 0);
                                rwVersions.Add(version);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugLog.WriteLine(ex.Message);
                        DebugLog.WriteLine(ex.InnerException?.Message);
                        if (isSupportDifferentialSync)
                        {
                            // Unlike the UserForm sync, a failed row also clears repeatCall. After
                            // a failure the batch is saved, but there is no further call.
                            repeatCall = false;
                            rowFailed = true;
                        }
                    }
                }
                if (isSupportDifferentialSync)
                {
                    long lastRwVersion = 0;
                    if (rwVersions.Count > 0)
                    {
                        // The last collected version in server order becomes the new cursor. Later
                        // rows after a failure are not counted.
                        lastRwVersion = rwVersions.Last();
                        DebugLog.WriteLine("UserRouteGroup | Last Row Version | : " + lastRwVersion.ToString());
                    }
                    if (lastRwVersion != 0)
                    {
                        await _rowVersionsRepository.AddOrUpdateRowVersion("UserRouteGroup", lastRwVersion);
                    }
                    rwVersions.Clear();
                    rwVersions = null;
                    // Recursion needs a multi-row batch, a non-zero new cursor and forward
                    // movement. The next call reloads the just-stored value.
                    if (repeatCall == true && lastRwVersion != 0 && lastRwVersion != _rowVersion)
                    {
                        await SyncUserRouteGroupByRowVersion(lastRwVersion);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                DebugLog.WriteLine(ex.InnerException?.Message);
                // Exceptions that escape the loop are logged, including the inner message, and
                // reported to the insights service.
                _insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }
    }
}
