/*
 * Wraps two GET calls for system users: one returns the lowest row version as a byte array, and
 * the other returns the users newer than a given row version. Both read the body as JSON, log any
 * exception, and return a fallback value instead of throwing.
 */
using Newtonsoft.Json;
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces.Api;
using BelraRo.Core.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BelraRo.Core.Interfaces;

namespace BelraRo.Core.Services
{
    public class SystemUserApi : ISystemUserApi
    {
        private readonly IBaseApi _baseApi;

        public SystemUserApi(IBaseApi baseApi)
        {
            _baseApi = baseApi;
        }

        public async Task<byte[]> GetLowestRowVersion()
        {
            try
            {
                var url = URLHelper.GetSystemUserSyncLowestVersionUrl();
                var httpResult = await _baseApi.GetRequestAsync(url);
                var result = await httpResult.Content.ReadAsStringAsync();
                // The bytes are returned unconverted, and SystemUserService turns the first eight
                // of them into a long with BitConverter.
                return JsonConvert.DeserializeObject<byte[]>(result);
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            // A failure gives null, which the caller checks before converting.
            return null;
        }

        /// <summary>
        /// The default rowVersion of 0 is what SyncAllSystemUsers sends for a full download.
        /// </summary>
        public async Task<IList<SystemUser>> GetAllSystemUsers(long rowVersion = 0)
        {
            try
            {
                var url = URLHelper.GetSystemUserUrl(rowVersion);
                var httpResult = await _baseApi.GetRequestAsync(url);
                var result = await httpResult.Content.ReadAsStringAsync();
                var customerModelResult = JsonConvert.DeserializeObject<IList<SystemUser>>(result);
                return customerModelResult ?? new List<SystemUser>();
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            // Errors give an empty list, so a caller cannot tell a failure from a reply with no
            // changes.
            return new List<SystemUser>();
        }
    }
}
