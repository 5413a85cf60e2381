/*
 * Fetches the list of system features from the server through the shared base API, parses the JSON
 * body, and returns an empty list rather than null or an exception.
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
    public class SystemFeatureApi : ISystemFeatureApi
    {
        private readonly IBaseApi _baseApi;

        public SystemFeatureApi(IBaseApi baseApi)
        {
            _baseApi = baseApi;
        }

        public async Task<IEnumerable<SystemFeature>> GetSystemFeatures()
        {
            try
            {
                var url = URLHelper.GetSystemFeatureUrl();
                var httpResult = await _baseApi.GetRequestAsync(url);
                var result = await httpResult.Content.ReadAsStringAsync();
                var systemFeatureModelResult = JsonConvert.DeserializeObject<IEnumerable<SystemFeature>>(result);
                // A JSON body of null parses to null, so the caller gets an empty list instead.
                return systemFeatureModelResult ?? new List<SystemFeature>();
            }
            catch (Exception ex)
            {
                // A failure in the request, the read or the parse is logged here and then falls
                // through to the empty list below.
                DebugLog.WriteLine(ex.Message);
            }

            return new List<SystemFeature>();
        }
    }
}
