/*
 * Same pattern as the header client, but for header detail rows. One GET fetches the detail rows
 * for a device and user, and one PUT marks them processed, both through the injected IBaseApi.
 * Each call catches every exception and logs its message.
 */
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraRo.Core.Services
{
    public class InvMobileHeaderDetailsApi : IInvMobileHeaderDetailsApi
    {
        private readonly IBaseApi _baseApi;

        public InvMobileHeaderDetailsApi(IBaseApi baseApi)
        {
            _baseApi = baseApi;
        }

        /// <summary>
        /// Unlike the header call, returns an empty list both for a null body and after an
        /// exception. Callers always get a non-null collection, but they can't tell a failed
        /// request from having no rows.
        /// </summary>
        public async Task<ICollection<InvMobile_HeaderDetails>> GetAllInvMobileHeaderDetailsAsync(string deviceId, string userId)
        {
            try
            {
                DebugLog.WriteLine("Device ID | " + deviceId);
                DebugLog.WriteLine("User ID | " + userId);

                var url = URLHelper.GetInvMobileHeaderDetailsUrl(deviceId, userId);
                var result = JsonConvert.DeserializeObject<ICollection<InvMobile_HeaderDetails>>(await (await _baseApi.GetRequestAsync(url)).Content.ReadAsStringAsync());
                return result ?? new List<InvMobile_HeaderDetails>();
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            return new List<InvMobile_HeaderDetails>();
        }

        /// <summary>
        /// Sends an empty-body PUT and returns its JSON boolean reply. An exception logs its
        /// message and yields false, the same result as a reply of false.
        /// </summary>
        public async Task<Boolean> ProcessCompleteAsync(string deviceId, string userId)
        {
            try
            {
                DebugLog.WriteLine("Device ID | " + deviceId);
                DebugLog.WriteLine("User ID | " + userId);

                var url = URLHelper.GetInvMobileHeaderDetailsProcessCompleteUrl(deviceId, userId);
                var result = JsonConvert.DeserializeObject<bool>(await (await _baseApi.PutRequestAsync(url, string.Empty)).Content.ReadAsStringAsync());

                return result;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            return false;
        }
    }
}
