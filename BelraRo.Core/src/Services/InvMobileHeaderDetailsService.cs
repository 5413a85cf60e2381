/*
 * Downloads the current user's inventory header-detail rows from the server API into the local
 * repository, then tells the server the download has finished. The signed-in user name comes from
 * saved preferences and is matched against local system users. The user id and the device id are
 * sent with both API calls. The local table is read only to choose between one bulk insert and
 * per-row upserts. Any exception stops the run and is only logged.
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
    /// Defines the <see cref="InvMobileHeaderDetailsService" />.
    /// </summary>
    public class InvMobileHeaderDetailsService : IInvMobileHeaderDetailsService
    {
        #region Field Declaration

        private readonly ISettingService settingService;

        private readonly IInvMobileHeaderDetailsApi invMobileHeaderDetailsApi;

        private readonly IInvMobileHeaderDetailsRepository invMobileHeaderDetailsRepository;

        private readonly ISystemUserRepository systemUserRepository;

        #endregion

        #region Constructors and Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="InvMobileHeaderDetailsService"/> class.
        /// </summary>
        /// <param name="invMobileHeaderDetailsApi">The invMobileHeaderDetailsApi<see cref="IInvMobileHeaderDetailsApi"/>.</param>
        /// <param name="settingService">The settingService<see cref="ISettingService"/>.</param>
        /// <param name="invMobileHeaderDetailsRepository">The invMobileHeaderDetailsRepository<see cref="IInvMobileHeaderDetailsRepository"/>.</param>
        /// <param name="systemUserRepository">The systemUserRepository<see cref="ISystemUserRepository"/>.</param>
        public InvMobileHeaderDetailsService(IInvMobileHeaderDetailsApi invMobileHeaderDetailsApi, ISettingService settingService, IInvMobileHeaderDetailsRepository invMobileHeaderDetailsRepository, ISystemUserRepository systemUserRepository)
        {
            this.invMobileHeaderDetailsApi = invMobileHeaderDetailsApi;
            this.settingService = settingService;
            this.invMobileHeaderDetailsRepository = invMobileHeaderDetailsRepository;
            this.systemUserRepository = systemUserRepository;
        }
        #endregion

        /// <summary>
        /// The SyncAllInvMobileHeaderDetailsData.
        /// </summary>
        /// <returns>The <see cref="Task"/>.</returns>
        public async Task SyncAllInvMobileHeaderDetailsData()
        {
            try
            {
                DebugLog.WriteLine("");
                string userName = settingService.GetPreferences(AppPreferences.Username);
                // The stored user name must match a local system user, compared case-insensitively
                // through ToLower; with no match nothing is fetched, written or reported.
                var user = await systemUserRepository.FirstOrDefaultAsync(a => a.UserName.ToLower() == userName.ToLower());
                if (user != null)
                {
                    // Read before the fetch only for its count, which picks the insert strategy
                    // below.
                    var invMobileHeaderDetails = await invMobileHeaderDetailsRepository.AllAsync();
                    var lstInvMobileHeaderDetails = await invMobileHeaderDetailsApi.GetAllInvMobileHeaderDetailsAsync(Utils.SetOrGetDeviceId(), user.UserId);
                    // A null or empty server list ends the run without writing locally or calling
                    // ProcessCompleteAsync.
                    if (lstInvMobileHeaderDetails != null && lstInvMobileHeaderDetails.Count > 0)
                    {
                        DebugLog.WriteLine("HeadersDetail Data : " + lstInvMobileHeaderDetails.Count);
                        DebugLog.WriteLine("Db Data Count : " + invMobileHeaderDetails.Count);
                        // An empty local table takes every server row in one InsertAllAsync call;
                        // otherwise each row goes through InsertOrReplaceAsync, so local rows
                        // absent from the server list are kept.
                        if (invMobileHeaderDetails.Count == 0)
                        {
                            DebugLog.WriteLine("Insert All");
                            await invMobileHeaderDetailsRepository.InsertAllAsync(lstInvMobileHeaderDetails);
                        }
                        else
                        {
                            foreach (var item in lstInvMobileHeaderDetails)
                            {
                                await invMobileHeaderDetailsRepository.InsertOrReplaceAsync(item);
                            }
                        }
                        // Reached only after every row was written, since a failed write throws to
                        // the catch and skips this call; the returned flag is only logged.
                        bool result = await invMobileHeaderDetailsApi.ProcessCompleteAsync(Utils.SetOrGetDeviceId(), user.UserId);
                        if (result)
                        {
                            DebugLog.WriteLine("Process Header Detail Completed..!!!");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged by message only and not rethrown, so the caller's await
                // completes normally.
                DebugLog.WriteLine(ex.Message);
            }
        }
    }
}
