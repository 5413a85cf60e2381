/*
 * Fetches the headers for a device and user from the server, and tells the server when their
 * processing is complete, through the injected IBaseApi. Both calls catch every exception, log its
 * message and return a fallback value.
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
    public class InvMobileHeaderApi : IInvMobileHeaderApi
    {
        private readonly IBaseApi _baseApi;

        public InvMobileHeaderApi(IBaseApi baseApi)
        {
            _baseApi = baseApi;
        }

        /// <summary>
        /// Returns an empty list when the server body deserializes to null, but null when an
        /// exception occurs. A caller can therefore tell an empty result from a failed call.
        /// </summary>
        public async Task<ICollection<InvMobile_Header>> GetAllInvMobileHeaderAsync(string deviceId, string userId)
        {
            try
            {
                DebugLog.WriteLine("Device ID | " + deviceId);
                DebugLog.WriteLine("User ID | " + userId);

                var url = URLHelper.GetInvMobileHeaderUrl(deviceId, userId);
                var result = JsonConvert.DeserializeObject<ICollection<InvMobile_Header>>(await (await _baseApi.GetRequestAsync(url)).Content.ReadAsStringAsync());
                return result ?? new List<InvMobile_Header>();
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Sends a PUT with an empty body, with the device and user ids carried in the URL. The
        /// reply is read as a JSON boolean, and false also covers any exception.
        /// </summary>
        public async Task<Boolean> ProcessCompleteAsync(string deviceId, string userId)
        {
            try
            {
                DebugLog.WriteLine("Device ID | " + deviceId);
                DebugLog.WriteLine("User ID | " + userId);

                var url = URLHelper.GetInvMobileHeaderProcessCompleteUrl(deviceId, userId);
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
