/*
 * Wraps the list-table item endpoints: the lowest row version, items changed after a row version,
 * and the items of one list table by id. Every method builds its URL with URLHelper, reads the
 * body as a string and deserializes it with Json.NET; the response status is not checked. Any
 * exception is logged and replaced by null for the row version or an empty list for the item
 * collections.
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
    public class ListTableItemApi : IListTableItemApi
    {
        private readonly IBaseApi _baseApi;

        public ListTableItemApi(IBaseApi baseApi)
        {
            _baseApi = baseApi;
        }

        public async Task<byte[]> GetLowestRowVersion()
        {
            try
            {
                var url = URLHelper.GetListTableItemSyncLowestVersionUrl();
                var response = await _baseApi.GetRequestAsync(url);
                var responseForLowestRowVersion = await response.Content.ReadAsStringAsync();
                // A base64 string in the body becomes the byte array, and a JSON null body gives
                // null.
                var results = JsonConvert.DeserializeObject<byte[]>(responseForLowestRowVersion);
                return results;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            return null;
        }

        public async Task<ICollection<ListTableItem>> GetListTableItemsByRowVersion(long rowVersion = 0)
        {
            try
            {
                var url = URLHelper.GetListTableItemsByRowVersionUrl(rowVersion);
                var response = await _baseApi.GetRequestAsync(url);
                var responseString = await response.Content.ReadAsStringAsync();
                // Json.NET fills the ICollection with a List. A null result from a JSON null body
                // is replaced by an empty List, so callers can enumerate without a null check.
                var results = JsonConvert.DeserializeObject<ICollection<ListTableItem>>(responseString);
                return results ?? new List<ListTableItem>();
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            return new List<ListTableItem>();
        }

        public async Task<ICollection<ListTableItem>> GetAllListTableItemsById(int id)
        {
            try
            {
                var url = URLHelper.GetListTableItemsByIdUrl(id);
                var response = await _baseApi.GetRequestAsync(url);
                var responseString = await response.Content.ReadAsStringAsync();
                // The id goes into the URL only through URLHelper. Any value is sent as given, and
                // a failed call yields an empty list rather than an exception.
                var results = JsonConvert.DeserializeObject<ICollection<ListTableItem>>(responseString);
                return results ?? new List<ListTableItem>();
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            return new List<ListTableItem>();
        }

        /// <summary>
        /// Builds the same URL and handles the response exactly as GetAllListTableItemsById, so
        /// both return the same items for the same id.
        /// </summary>
        public async Task<ICollection<ListTableItem>> GetAllListTableItemsByIdV2(int id)
        {
            try
            {
                var url = URLHelper.GetListTableItemsByIdUrl(id);
                var response = await _baseApi.GetRequestAsync(url);
                var responseString = await response.Content.ReadAsStringAsync();
                var results = JsonConvert.DeserializeObject<ICollection<ListTableItem>>(responseString);
                return results ?? new List<ListTableItem>();
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            return new List<ListTableItem>();
        }
    }
}
