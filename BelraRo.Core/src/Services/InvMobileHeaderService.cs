/*
 * Fetches the current user's inventory header rows for this device from the server API, saves them
 * locally, and then notifies the server that processing is complete. The user comes from the
 * preferences user name matched against local system users, and its id travels with the device id
 * on both API calls. Counting local rows decides whether the server list is bulk inserted or
 * upserted one row at a time. Failures are logged and end the run.
 */
using System;
using System.Threading.Tasks;
using BelraRo.Core.Enums;
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Interfaces.Services;
using BelraRo.Core.Models;

namespace BelraRo.Core.Services
{
    /// <summary>
    /// Defines the <see cref="InvMobileHeaderService" />.
    /// </summary>
    public class InvMobileHeaderService : IInvMobileHeaderService
    {
        #region Field Declaration

        private readonly ISettingService settingService;

        private readonly IInvMobileHeaderApi invMobileHeaderApi;

        private readonly IInvMobileHeaderRepository invMobileHeaderRepository;

        private readonly ISystemUserRepository systemUserRepository;

        #endregion

        #region Constructors and Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="InvMobileHeaderService"/> class.
        /// </summary>
        /// <param name="invMobileHeaderApi">The invMobileHeaderApi<see cref="IInvMobileHeaderApi"/>.</param>
        /// <param name="settingService">The settingService<see cref="ISettingService"/>.</param>
        /// <param name="invMobileHeaderRepository">The invMobileHeaderRepository<see cref="IInvMobileHeaderRepository"/>.</param>
        /// <param name="systemUserRepository">The systemUserRepository<see cref="ISystemUserRepository"/>.</param>
        public InvMobileHeaderService(IInvMobileHeaderApi invMobileHeaderApi, ISettingService settingService, IInvMobileHeaderRepository invMobileHeaderRepository, ISystemUserRepository systemUserRepository)
        {
            this.invMobileHeaderApi = invMobileHeaderApi;
            this.settingService = settingService;
            this.invMobileHeaderRepository = invMobileHeaderRepository;
            this.systemUserRepository = systemUserRepository;
        }
        #endregion

        /// <summary>
        /// The SyncAllInvMobileHeaderData.
        /// </summary>
        /// <returns>The <see cref="Task"/>.</returns>
        public async Task SyncAllInvMobileHeaderData()
        {
            try
            {
                DebugLog.WriteLine("");
                string userName = settingService.GetPreferences(AppPreferences.Username);
                // Matching is case-insensitive via ToLower on both names; no match means no fetch,
                // no write and no notification.
                var user = await systemUserRepository.FirstOrDefaultAsync(a => a.UserName.ToLower() == userName.ToLower());
                if (user != null)
                {
                    // Only the count of this list is used, to choose the write path below.
                    var invMobileHeaders = await invMobileHeaderRepository.AllAsync();
                    var lstInvMobileHeader = await invMobileHeaderApi.GetAllInvMobileHeaderAsync(Utils.SetOrGetDeviceId(), user.UserId);
                    // A null or empty reply returns without touching local data or the server.
                    if (lstInvMobileHeader != null && lstInvMobileHeader.Count > 0)
                    {
                        DebugLog.WriteLine("Headers Data : " + lstInvMobileHeader.Count);
                        DebugLog.WriteLine("Db Data Count : " + invMobileHeaders.Count);
                        // With an empty local table, one InsertAllAsync call takes the whole list.
                        // Otherwise each header is inserted or replaced individually, and local
                        // headers missing from the reply stay.
                        if (invMobileHeaders.Count == 0)
                        {
                            DebugLog.WriteLine("Insert All");
                            await invMobileHeaderRepository.InsertAllAsync(lstInvMobileHeader);
                        }
                        else
                        {
                            foreach (var item in lstInvMobileHeader)
                            {
                                await invMobileHeaderRepository.InsertOrReplaceAsync(item);
                            }
                        }
                        // The completion call happens only once every header was saved, because a
                        // write failure jumps to the catch first; its result just drives a log
                        // line.
                        bool result = await invMobileHeaderApi.ProcessCompleteAsync(Utils.SetOrGetDeviceId(), user.UserId);
                        if (result)
                        {
                            DebugLog.WriteLine("Process Header Completed..!!!");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged; the exception is not rethrown.
                DebugLog.WriteLine(ex.Message);
            }
        }
    }
}
