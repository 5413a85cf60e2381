/*
 * Posts a query to the server and parses the reply into the maximum row version of each table; any
 * failure or missing content yields null.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Models;
using Newtonsoft.Json;

namespace BelraRo.Core.Services
{
    public class SyncApi : ISyncApi
    {
        private readonly IBaseApi _baseApi;

        public SyncApi(IBaseApi baseApi)
        {
            _baseApi = baseApi;
        }

        public async Task<List<TableDataMaxRowVersion>> GetAllTablesMaxRowVersions(string query)
        {
            try
            {
                var uri = URLHelper.GetFormCategoryQuestionQueryResultUrl(query);
                // The query travels in the URL; the posted body is empty.
                var returnedResponse = await _baseApi.PostRequestAsync(uri, "");
                var content = returnedResponse.Content;
                if (content != null)
                {
                    var data = await content.ReadAsStringAsync();
                    // The reply arrives as a JSON string that contains JSON, so the outer quotes
                    // are trimmed and every backslash is removed: "[{\"A\":1}]" becomes [{"A":1}].
                    data = data.TrimStart('"').TrimEnd('"').Replace("\\","");
                    DebugLog.WriteLine(data);
                    return JsonConvert.DeserializeObject<List<TableDataMaxRowVersion>>(data);
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            return null;
        }
    }
}
