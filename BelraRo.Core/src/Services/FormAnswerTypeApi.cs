/*
 * Wraps two GET calls for form answer types: the server's lowest row version as a byte array, and
 * the list of types changed since a given row version. Exceptions are only logged, and the methods
 * return null or an empty list.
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
    public class FormAnswerTypeApi : IFormAnswerTypeApi
    {
        private readonly IBaseApi _baseApi;

        public FormAnswerTypeApi(IBaseApi baseApi)
        {
            _baseApi = baseApi;
        }

        /// <summary>
        /// Returns null on any failure; a null response message throws on Content and lands in the
        /// catch.
        /// </summary>
        public async Task<byte[]> GetLowestRowVersion()
        {
            try
            {
                string url = URLHelper.GetFormAnswerValueTypeSyncLowestVersionUrl();
                var httpResponseMessage = await _baseApi.GetRequestAsync(url);
                var content = await httpResponseMessage.Content.ReadAsStringAsync();
                // Newtonsoft.Json reads a byte[] from a base64 JSON string.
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
        /// Never returns null: no content, a JSON "null" and an exception all give an empty list,
        /// so callers cannot tell a failure from having no changes.
        /// </summary>
        public async Task<List<FormAnswerType>> GetFormAnswerTypes(long rowVersion = 0)
        {
            try
            {
                string url = URLHelper.GetFormAnswerValueTypeUrl(rowVersion);
                var response = (await _baseApi.GetRequestAsync(url))?.Content;
                if (response != null)
                {
                    return JsonConvert.DeserializeObject<List<FormAnswerType>>(await response?.ReadAsStringAsync()) ??
                                   new List<FormAnswerType>();
                }
                return new List<FormAnswerType>();
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }

            return new List<FormAnswerType>();
        }
    }
}
