/*
 * Fetches job-form categories from the server through the shared base API and turns the JSON body
 * into a list of JobFormCategory. Both methods build a URL with URLHelper, send a GET, read the
 * body as a string and deserialize it with Newtonsoft.Json. A null result or any exception yields
 * an empty list, with the exception message written to DebugLog.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Api;
using BelraRo.Core.Models;
using Newtonsoft.Json;

namespace BelraRo.Core.Services
{
    public class JobFormCategoryApi : IJobFormCategoryApi
    {
        private readonly IBaseApi _baseApi;

        public JobFormCategoryApi(IBaseApi baseApi)
        {
            _baseApi = baseApi;
        }

        public async Task<IList<JobFormCategory>> GetJobFormCategoriesByServerId(int serverId)
        {
            try
            {
                // The argument goes into the URL as a job form id, and JobFormCategoryService
                // passes each stored job form's ServerId here.
                var url = URLHelper.GetJobFormCategoryByJobFormIdUrl(serverId);
                var response = await _baseApi.GetRequestAsync(url);
			    var responseJson = await response.Content.ReadAsStringAsync();
			    var data = JsonConvert.DeserializeObject<IList<JobFormCategory>>(responseJson);
                return data ?? new List<JobFormCategory>();
            }
            catch (Exception e)
            {
                DebugLog.WriteLine(e.Message);
            }
            // Reached only after a caught exception, so callers can't tell a failed request from a
            // form with no categories.
            return new List<JobFormCategory>();
        }

        public async Task<IList<JobFormCategory>> GetJobFormCategories_V2()
        {
            try
            {
                var url = URLHelper.GetAllJobFormCategoryUrl();
                var response = await _baseApi.GetRequestAsync(url);
			    var responseJson = await response.Content.ReadAsStringAsync();
			    var data = JsonConvert.DeserializeObject<IList<JobFormCategory>>(responseJson);
                return data ?? new List<JobFormCategory>();
            }
            catch (Exception e)
            {
                DebugLog.WriteLine(e.Message);
            }
            return new List<JobFormCategory>();
        }
    }
}
