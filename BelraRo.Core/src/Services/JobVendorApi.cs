/*
 * Wraps three GET endpoints for job-vendor links: the lowest row version, links changed after a
 * row version, and the links of one job. Each method builds its URL with URLHelper, reads the body
 * as a string and deserializes it with Json.NET. The response status is not checked, so a body
 * that is not valid JSON throws and falls into the catch. Any exception is logged and becomes null
 * for the row version or an empty list for the lists.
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
    public class JobVendorApi : IJobVendorApi
    {

        private readonly IBaseApi _baseApi;

        public JobVendorApi(IBaseApi baseApi)
        {
            _baseApi = baseApi;
        }

        public async Task<byte[]> GetLowestRowVersion()
        {
            try
            {
                var url = URLHelper.GetJobVendorSyncLowestVersionUrl();
                var response = await _baseApi.GetRequestAsync(url);
                var responseForLowestRowVersion = await response.Content.ReadAsStringAsync();
                // Json.NET reads a byte array from a base64 string. A JSON null body yields null.
                var results = JsonConvert.DeserializeObject<byte[]>(responseForLowestRowVersion);
                return results;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            return null;
        }

        public async Task<List<JobVendor>> GetJobVendorsByRowVersion(long rowVersion = 0)
        {
            try
            {
                var url = URLHelper.GetJobVendorByRowVersionUrl(rowVersion);
                var response = await _baseApi.GetRequestAsync(url);
                var responseString = await response.Content.ReadAsStringAsync();
                // A JSON null body deserializes to null, which the ?? turns into an empty list.
                var results = JsonConvert.DeserializeObject<List<JobVendor>>(responseString) ?? new List<JobVendor>();
                return results;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            return new List<JobVendor>(); ;
        }

        public async Task<List<JobVendor>> GetJobVendorsByJobId(int jobId)
        {
            try
            {
                var url = URLHelper.GetJobVendorByJobIdUrl(jobId);
                var response = await _baseApi.GetRequestAsync(url);
                var responseString = await response.Content.ReadAsStringAsync();
                // Callers such as the full sync rely on getting a list here even when one job's
                // request fails.
                var results = JsonConvert.DeserializeObject<List<JobVendor>>(responseString) ?? new List<JobVendor>();
                return results;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            return new List<JobVendor>(); ;
        }
    }
}
