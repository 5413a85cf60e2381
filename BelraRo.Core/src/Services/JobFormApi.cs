/*
 * Fetches job-form data for a row-version sync: the lowest row version as raw bytes, and the forms
 * from a given version onward. Each method builds its URL with URLHelper, sends it through
 * IBaseApi, parses the body with Json.NET, and logs any exception instead of throwing it.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using BelraRo.Core.Enums;
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Models;
using Newtonsoft.Json;

namespace BelraRo.Core.Services
{
    public class JobFormApi : IJobFormApi
    {
        private readonly IBaseApi _baseApi;
        public JobFormApi(IBaseApi baseApi)
        {
            _baseApi = baseApi;
        }

        /// <summary>
        /// Gives null both on failure and when the body parses to null; callers must handle null
        /// before converting the bytes.
        /// </summary>
        public async Task<byte[]> GetLowestRowVersion()
        {
            try
            {
                var url = URLHelper.GetJobFormSyncLowestVersionUrl();
                var response = await _baseApi.GetRequestAsync(url);
                var json = await response.Content.ReadAsStringAsync();
                var data = JsonConvert.DeserializeObject<byte[]>(json);
                return data;
            }
            catch (System.Exception e)
            {
                DebugLog.WriteLine(e.Message);
            }
            return null;
        }

        public async Task<ICollection<JobForm>> GetJobFormsFromServer(long rowVersion = 0)
        {
            try
            {
                var url = URLHelper.GetJobFormUrl(rowVersion);
                var response = await _baseApi.GetRequestAsync(url);
                var json = await response.Content.ReadAsStringAsync();
                var data = JsonConvert.DeserializeObject<ICollection<JobForm>>(json);
                // The ?? returns the same empty list as the catch path, so callers never receive
                // null, and a failed request looks the same as having no forms.
                return data ?? new List<JobForm>();
            }
            catch (System.Exception e)
            {
                DebugLog.WriteLine(e.Message);
            }
            return new List<JobForm>();
        }
    }
}
