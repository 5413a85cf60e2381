/*
 * Mirrors route groups from the server into the local repository, matching on the server Id and
 * keeping the local GroupId on updates. With differential sync it resumes from the stored row
 * version for this table, or, when none is stored, from the lowest version the server reports. It
 * then saves the version of the last handled group and calls itself again while more than one
 * group keeps coming back and the version advances. Any exception outside the per-item loop is
 * logged and sent to the insights service rather than thrown, and _rowVersion and repeatCall
 * persist across passes and calls.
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
    public class RouteGroupService : ServiceBase, IRouteGroupService
    {
        private readonly IRouteGroupApi _routeGroupApi;
        private readonly IInsightsService _insightsService;
        private readonly IRowVersionsRepository _rowVersionsRepository;
        private readonly IRouteGroupRepository _routeGroupRepository;
        /// <summary>
        /// Start version of the current pass; it is not reassigned when differential sync is off or
        /// when neither a stored nor a server lowest version is found, so it keeps its previous
        /// value, which is 0 on a fresh instance.
        /// </summary>
        private long _rowVersion;
        /// <summary>
        /// Turned on by a reply with more than one group and turned off only by a single-group
        /// reply that matches the start version.
        /// </summary>
        private bool repeatCall = false;
        public RouteGroupService(IAppRepositoryManager appRepositoryManager, IRowVersionsRepository rowVersionsRepository,
            IRouteGroupApi routeGroupApi,
            IRouteGroupRepository routeGroupRepository,
            IInsightsService insightsService) : base(appRepositoryManager)
        {
            _routeGroupApi = routeGroupApi;
            _insightsService = insightsService;
            _rowVersionsRepository = rowVersionsRepository;
            _routeGroupRepository = routeGroupRepository;
        }

        public async Task SyncRouteGroupByRowVersion(long rowVersion = 0)
        {
            try
            {
                var isSupportDifferentialSync = VersionHelper.CanSupportDifferentialSync();
                if (isSupportDifferentialSync)
                {
                    // The rowVersion argument is not read; the start point comes only from the
                    // stored record or from the server.
                    var rowVersionModel = await _rowVersionsRepository.FirstOrDefaultAsync(x => x.TableName.Equals(nameof(RouteGroup)));
                    if (rowVersionModel != null)
                    {
                        _rowVersion = rowVersionModel.LastRwVersion;
                    }
                    else
                    {
                        // Consulted only when this table has no stored version yet, so a first
                        // sync can start from the server's lowest version instead of 0.
                        var lowestRowVersion = await _routeGroupApi.GetLowestRowVersion();
                        if (lowestRowVersion != null)
                        {
                            // Reads the first eight bytes in the platform's byte order; fewer than
                            // eight bytes throws, which the outer catch reports.
                            _rowVersion = BitConverter.ToInt64(lowestRowVersion, 0);
                        }
                    }
                    DebugLog.WriteLine("RouteGroup | ROW VERSION | FOR API CALL | " + _rowVersion);
                }

                var routeGroups = await _routeGroupApi.GetAllRouteGroupAsync(_rowVersion);

                if (isSupportDifferentialSync)
                {
                    if (routeGroups != null && routeGroups.Count == 1)
                    {
                        // A single group whose version equals the start version stops further
                        // passes.
                        var punchTypesRwVersion = routeGroups.FirstOrDefault().RwVersion;
                        if (punchTypesRwVersion != null && BitConverter.ToInt64(punchTypesRwVersion, 0) == _rowVersion)
                        {
                            repeatCall = false;
                        }
                    }
                    else if (routeGroups != null && routeGroups.Count > 1)
                    {
                        repeatCall = true;
                    }
                }

                // A full fetch clears the local route groups unless the fetch failed (null), so a
                // failed fetch keeps them.
                if (_rowVersion == 0 && routeGroups != null)
                {
                    await _routeGroupRepository.DeleteAllAsync();
                }

                // An empty reply ends the pass; if the start version was 0, the local table has
                // already been cleared by the step above.
                if (routeGroups == null || (routeGroups != null && !routeGroups.Any()))
                {
                    DebugLog.WriteLine("RouteGroup | NO RECORDS... SO GO FOR NEXT API CALL...");
                    return;
                }

                DebugLog.WriteLine("RouteGroup | TOTAL COUNT | " + routeGroups.Count);

                List<long> rwVersions = new List<long>();
                // Snapshot taken after any deletion; groups inserted during the loop are not seen
                // by later lookups, so duplicate ids in one reply each go to InsertAsync.
                var routeGroupList = await _routeGroupRepository.AllAsync();

                foreach (var rGroup in routeGroups)
                {
                    try
                    {
                        var routeGroup = new RouteGroup()
                        {
                            Id = rGroup.Id,
                            Name = rGroup.Name,
                            CompanyId = rGroup.CompanyId,
                            FormsId = rGroup.FormsId,
                            IsActive = rGroup.IsActive,
                            RwVersion = rGroup.RwVersion
                        };

                        // Example: a local group at version 700 and an incoming one at 750 gives
                        // an update that keeps the local GroupId; equal versions, or a null
                        // version on either side, give no write. Unknown ids are inserted.
                        var routeGroupData = routeGroupList.Find(x => x.Id == routeGroup.Id);
                        if (routeGroupData != null)
                        {
                            if (routeGroupData.RwVersion != null && routeGroup.RwVersion != null)
                            {
                                var validatedRwVersion = BitConverter.ToInt64(routeGroup.RwVersion, 0);
                                var existingRwVersion = BitConverter.ToInt64(routeGroupData.RwVersion, 0);
                                if (validatedRwVersion != existingRwVersion)
                                {
                                    routeGroup.GroupId = routeGroupData.GroupId;
                                    await _routeGroupRepository.UpdateAsync(routeGroup);
                                }
                            }
                        }
                        else
                        {
                            await _routeGroupRepository.InsertAsync(routeGroup);
                        }

                        if (isSupportDifferentialSync && routeGroup.RwVersion != null)
                        {
                            var rwVersion = BitConverter.ToInt64(routeGroup.RwVersion, 0);
                            rwVersions.Add(rwVersion);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failing group is skipped and its version is not collected, so the
                        // saved version reflects only groups handled without error.
                        DebugLog.WriteLine(ex.Message);
                        DebugLog.WriteLine(ex.InnerException?.Message);
                    }
                }

                if (isSupportDifferentialSync)
                {
                    long lastRwVersion = 0;
                    if (rwVersions.Count > 0)
                    {
                        // Last in reply order, not the maximum version.
                        lastRwVersion = rwVersions.Last();
                        DebugLog.WriteLine("RouteGroup | Last Row Version | : " + lastRwVersion);
                    }
                    if (lastRwVersion != 0)
                    {
                        await _rowVersionsRepository.AddOrUpdateRowVersion(nameof(RouteGroup), lastRwVersion);
                    }

                    rwVersions.Clear();
                    rwVersions = null;

                    // The next pass starts from the version just saved. If no version was
                    // gathered, or it did not advance, there is no next pass.
                    if (repeatCall && lastRwVersion != 0 && lastRwVersion != _rowVersion)
                    {
                        await SyncRouteGroupByRowVersion(lastRwVersion);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                DebugLog.WriteLine(ex.InnerException?.Message);
                // The caller sees the sync end quietly; the exception is also passed to the
                // insights service along with DebugLog.ReturnData of its message.
                _insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }
    }
}
