/*
 * Fetches forms from the server through the base API: the lowest row version as a byte array, and
 * the forms changed since a given row version. Exceptions are logged and turn into null or an
 * empty list.
 */
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraRo.Core.Services
{
    public class FormApi : IFormApi
    {
        private readonly IBaseApi _baseApi;

        public FormApi(IBaseApi baseApi)
        {
            _baseApi = baseApi;
        }

        /// <summary>
        /// Returns null on any failure, including a null response message.
        /// </summary>
        public async Task<byte[]> GetLowestRowVersion()
        {
            try
            {
                string url = URLHelper.GetFormLowestRowVersionUrl();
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
        /// Never returns null: a failure and an empty result both give an empty list. A null
        /// response throws on Content and ends in the catch.
        /// </summary>
        public async Task<ICollection<Form>> GetAllActiveForms(long rowVersion = 0)
        {
            try
            {
                string url = URLHelper.GetFormUrl(rowVersion);
                var response = await _baseApi.GetRequestAsync(url);
                var result = JsonConvert.DeserializeObject<ICollection<Form>>(await response.Content.ReadAsStringAsync());
                return result ?? new List<Form>();
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            return new List<Form>();
        }
    }
}
