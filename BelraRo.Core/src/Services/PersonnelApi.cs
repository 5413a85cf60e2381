/*
 * Fetches personnel data from the server through IBaseApi, building the URLs with URLHelper and
 * parsing each response body as JSON. Both methods log exceptions and swallow them: the
 * lowest-version call then yields null, and the personnel page yields an empty list.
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
    public class PersonnelApi : IPersonnelApi
    {
        private readonly IBaseApi _baseApi;

        public PersonnelApi(IBaseApi baseApi)
        {
            _baseApi = baseApi;
        }

        /// <summary>
        /// Null if the request or parsing fails.
        /// </summary>
        public async Task<byte[]> GetLowestRowVersion()
        {
            try
            {
                string url = URLHelper.GetPersonnelSyncLowestVersionUrl();
                var response = await _baseApi.GetRequestAsync(url);
                // The body is read as text whatever the response status, so parsing alone decides
                // whether a value comes back.
                string result = await response.Content.ReadAsStringAsync();
                // Json.NET reads a JSON string as Base64 into the byte array.
                return JsonConvert.DeserializeObject<byte[]>(result);
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Never null: a null body or any failure gives an empty list.
        /// </summary>
        public async Task<ICollection<M_Personnel>> GetAllPersonnelByRowVersion(long rowVersion = 0)
        {
            try
            {
                string url = URLHelper.GetPersonnelUrl(rowVersion);
                var response = await _baseApi.GetRequestAsync(url);
                string result = await response.Content.ReadAsStringAsync();
                // The List is returned typed as ICollection, so callers see only count,
                // enumeration and add or remove.
                return JsonConvert.DeserializeObject<List<M_Personnel>>(result) ?? new List<M_Personnel>();
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            return new List<M_Personnel>();
        }
    }
}
