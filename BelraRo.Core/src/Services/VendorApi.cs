/*
 * Wraps the two GET endpoints for vendors and turns their JSON bodies into models with
 * Newtonsoft.Json. The lowest-row-version call returns null on any exception. The vendor list call
 * returns an empty list both on a JSON null body and on an exception, so callers cannot tell a
 * failed request from an empty result.
 */
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Api;
using BelraRo.Core.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraRo.Core.Services
{
    public class VendorApi : IVendorApi
    {
        private readonly IBaseApi _baseApi;

        public VendorApi(IBaseApi baseApi)
        {
            _baseApi = baseApi;
        }

        public async Task<byte[]> GetLowestRowVersion()
        {
            try
            {
                string url = URLHelper.GetVendorSyncLowestVersionUrl();
                var response = await _baseApi.GetRequestAsync(url);
                string result = await response.Content.ReadAsStringAsync();
                // The response body is read as a byte array.
                return JsonConvert.DeserializeObject<byte[]>(result);
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            return null;
        }

        public async Task<IList<Vendor>> GetAllVendors(long rowVersion = 0)
        {
            try
            {
                string url = URLHelper.GetVendorUrl(rowVersion);
                var response = await _baseApi.GetRequestAsync(url);
                string result = await response.Content.ReadAsStringAsync();
                var results = JsonConvert.DeserializeObject<IList<Vendor>>(result);
                // A null result from deserialization is turned into an empty list.
                return results ?? new List<Vendor>();
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            // Reached only after an exception has been logged. It gives the same empty list as a
            // successful request with no vendors.
            return new List<Vendor>();
        }
    }
}
