/*
 * Wraps three GET calls for form categories: the lowest row version, the categories changed since
 * a row version, and the category ids linked to a form. Each response body is deserialized with
 * Newtonsoft.Json, and exceptions are logged and swallowed.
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
    public class FormCategoryApi : IFormCategoryApi
    {
        private readonly IBaseApi _baseApi;

        public FormCategoryApi(IBaseApi baseApi)
        {
            _baseApi = baseApi;
        }

        /// <summary>
        /// Returns null on any failure; a byte array is read from a base64 JSON string.
        /// </summary>
        public async Task<byte[]> GetLowestRowVersion()
        {
            try
            {
                string url = URLHelper.GetFormCategorySyncLowestVersionUrl();
                var httpResponseMessage = await _baseApi.GetRequestAsync(url);
                var content = await httpResponseMessage.Content.ReadAsStringAsync();
                var result = JsonConvert.DeserializeObject<byte[]>(content);
                return result;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Returns an empty list on failure or on a JSON "null", never null.
        /// </summary>
        public async Task<ICollection<FormCategory>> GetFormCategories(long rowVersion = 0)
        {
            try
            {
                string url = URLHelper.GetFormCategoryUrl(rowVersion);
                var response = await _baseApi.GetRequestAsync(url);
                var result = JsonConvert.DeserializeObject<ICollection<FormCategory>>(await response.Content.ReadAsStringAsync());
                return result ?? new List<FormCategory>();
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }

            return new List<FormCategory>();
        }

        /// <summary>
        /// Unlike the list method, this returns null both on failure and on a JSON "null", so
        /// callers must check for null; a body "[3,7]" gives {3, 7}.
        /// </summary>
        public async Task<int[]> GetFormCategoryIdsByFormServiceId(int id)
        {
            try
            {
                string url = URLHelper.GetFormFormCategoryByFormIdUrl(id);
                var httpResponseMessage = await _baseApi.GetRequestAsync(url);
                var content = await httpResponseMessage.Content.ReadAsStringAsync();
                var result = JsonConvert.DeserializeObject<int[]>(content);
                return result;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }

            return null;
        }
    }
}
