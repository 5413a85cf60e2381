/*
 * Wraps the two GET endpoints for user route groups and turns their JSON bodies into models with
 * Newtonsoft.Json. The lowest-row-version call gives the starting cursor that
 * UserRouteGroupService uses when no cursor is stored. Exceptions are logged, and null is
 * returned.
 */
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace BelraRo.Core.Services
{
    public class UserRouteGroupApi : IUserRouteGroupApi
    {
        private readonly IBaseApi _baseApi;

        public IBaseApi BaseApi => _baseApi;

        public UserRouteGroupApi(IBaseApi baseApi)
        {
            _baseApi = baseApi;
        }

        public async Task<byte[]> GetLowestRowVersion()
        {
            try
            {
                string url = URLHelper.GetUserRouteGroupLowestVersionUrl();
                HttpResponseMessage response = await BaseApi.GetRequestAsync(url);
                string result = await response.Content.ReadAsStringAsync();
                // The body is read as a byte array, which the service turns into a long with
                // BitConverter.ToInt64.
                return JsonConvert.DeserializeObject<byte[]>(result);
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            return null;
        }

        public async Task<ICollection<UserRouteGroup>> GetAllUserRouteGroupAsync(long rowVersion = 0)
        {
            try
            {
                DebugLog.WriteLine("Row Version | " + rowVersion.ToString());
                string url = URLHelper.GetUserRouteGroupUrl(rowVersion);
                HttpResponseMessage response = await BaseApi.GetRequestAsync(url);
                string result = await response.Content.ReadAsStringAsync();
                var results = JsonConvert.DeserializeObject<ICollection<UserRouteGroup>>(result);
                // A JSON null body becomes an empty list. Only an exception produces null below,
                // which the service treats as a failed fetch and so does not clear its table.
                return results ?? new List<UserRouteGroup>();
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            return null;
        }
    }
}
