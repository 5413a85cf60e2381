/*
 * Wraps the server calls for route groups: the lowest row version, and the route group list from a
 * given row version. Both log and swallow exceptions; the list call returns null on failure, which
 * the service uses to keep its local data.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Models;
using Newtonsoft.Json;

namespace BelraRo.Core.Services
{
    public class RouteGroupApi : IRouteGroupApi
    {
        private readonly IBaseApi _baseApi;

        public RouteGroupApi(IBaseApi baseApi)
        {
            _baseApi = baseApi;
        }

        public async Task<byte[]> GetLowestRowVersion()
        {
            try
            {
                var URI = URLHelper.GetRouteGroupLowestVersionUrl();
                var returnedResponse = await _baseApi.GetRequestAsync(URI);
                var data = await returnedResponse.Content.ReadAsStringAsync();
                // The JSON is expected as a base64 string, which Newtonsoft converts to bytes;
                // null is returned on any failure.
                return JsonConvert.DeserializeObject<byte[]>(data);
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            return null;
        }

        public async Task<System.Collections.Generic.ICollection<RouteGroup>> GetAllRouteGroupAsync(long rowVersion = 0)
        {
            try
            {
                DebugLog.WriteLine("Row Version | " + rowVersion);
                var URI = URLHelper.GetRouteGroupUrl(rowVersion);
                var returnedResponse = await _baseApi.GetRequestAsync(URI);
                var data = await returnedResponse.Content.ReadAsStringAsync();
                // A JSON null body becomes an empty collection, so null from this method only ever
                // means the request or parsing failed.
                return JsonConvert.DeserializeObject<System.Collections.Generic.ICollection<RouteGroup>>(data) ?? new System.Collections.Generic.List<RouteGroup>();
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            return null;
        }
    }
}
