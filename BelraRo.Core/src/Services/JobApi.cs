/*
 * Fetches job data from the server for a row-version sync: the lowest row version as raw bytes,
 * and the jobs from a given version onward. Both methods build the URL with URLHelper, send it
 * through IBaseApi and parse the body with Json.NET. They catch and log every exception, so
 * neither one throws.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using BelraRo.Core.Enums;
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Api;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Interfaces.Services;
using BelraRo.Core.Models;
using Newtonsoft.Json;
using Polly;

namespace BelraRo.Core.Services
{
    public class JobApi : IJobApi
    {
        private readonly IBaseApi _baseApi;
        public JobApi(IBaseApi baseApi)
        {
            _baseApi = baseApi;
        }

        /// <summary>
        /// Returns null on any exception, so callers cannot tell a failed request from a server
        /// that has no version.
        /// </summary>
        public async Task<byte[]> GetLowestRowVersion()
        {
            try
            {
                var url = URLHelper.GetJobSyncLowestVersionUrl();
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

        /// <summary>
        /// Never returns null: both a JSON null body and any exception give an empty list, so a
        /// failure looks the same as having no jobs. A rowVersion of 0 is passed to URLHelper like
        /// any other version.
        /// </summary>
        public async Task<ICollection<Job>> GetJobs(long rowVersion = 0)
        {
            try
            {
                var url = URLHelper.GetJobUrl(rowVersion);
                var response = await _baseApi.GetRequestAsync(url);
                var json = await response.Content.ReadAsStringAsync();
                var data = JsonConvert.DeserializeObject<ICollection<Job>>(json);
                if (data == null)
                {

                    return new List<Job>();
                }

                return data;
            }
            catch (System.Exception e)
            {
                DebugLog.WriteLine(e.Message);
            }
            return new List<Job>();
        }
    }
}
