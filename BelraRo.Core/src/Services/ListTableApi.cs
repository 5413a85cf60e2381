/*
 * Wraps two GET endpoints for list tables: the lowest row version of the table sync, and the
 * list-table rows changed after a row version. Both methods build the URL with URLHelper, read the
 * body as a string and deserialize it with Json.NET, without checking the response status. Any
 * exception is logged; the row version then comes back as null and the rows as an empty list.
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
    public class ListTableApi : IListTableApi
    {
        private readonly IBaseApi _baseApi;

        public ListTableApi(IBaseApi baseApi)
        {
            _baseApi = baseApi;
        }

        public async Task<byte[]> GetLowestRowVersion()
        {
            try
            {
                var url = URLHelper.GetListTableSyncLowestVersionUrl();
                var response = await _baseApi.GetRequestAsync(url);
                var responseForLowestRowVersion = await response.Content.ReadAsStringAsync();
                // Json.NET turns a base64 string in the body into the byte array. A JSON null body
                // gives null.
                var results = JsonConvert.DeserializeObject<byte[]>(responseForLowestRowVersion);
                return results;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            return null;
        }

        public async Task<List<ListTable>> GetAllListTablesData(long rowVersion = 0)
        {
            try
            {
                var url = URLHelper.GetListTableUrl(rowVersion);
                var response = await _baseApi.GetRequestAsync(url);
                var responseString = await response.Content.ReadAsStringAsync();
                // A JSON null body becomes an empty list, so callers get a list both on success
                // and on failure.
                var results = JsonConvert.DeserializeObject<List<ListTable>>(responseString) ?? new List<ListTable>();

                return results;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            return new List<ListTable>();
        }
    }
}
