/*
 * Posts a reference query to the server and turns the reply into FormReference objects; any
 * failure, including a non-success status thrown by EnsureSuccessStatusCode, yields an empty list,
 * never null.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Api;
using BelraRo.Core.Models;
using Newtonsoft.Json;

namespace BelraRo.Core.Services
{
    public class FormReferenceApi : IFormReferenceApi
    {
        private readonly IBaseApi _baseApi;
        public FormReferenceApi(IBaseApi baseApi)
        {
            _baseApi = baseApi;
        }
        public async Task<ICollection<FormReference>> GetFormReferences(string query)
        {
            try
            {
                string body = JsonConvert.SerializeObject(new FormReferenceRequest { query = query });
                // The same query goes both into the JSON body and into the URL builder.
                string url = URLHelper.GetFormReferenceUrl(query);
                HttpResponseMessage response = await _baseApi.PostRequestAsync(url, body);
                response.EnsureSuccessStatusCode();
                string result = await response.Content.ReadAsStringAsync();
                // The response may be a JSON string wrapped in quotes with escaped inner
                // quotes; it is then unwrapped by parsing it as a JSON string.
                string _result = result.Trim().StartsWith("\"") ? JsonConvert.DeserializeObject<string>(result.Trim())?.Trim() : result.Trim();
                var jsonResult = JsonConvert.DeserializeObject<ICollection<FormReference>>(_result);
                // A JSON null body deserializes to null, which is replaced by an empty list here.
                return jsonResult ?? (new List<FormReference>());
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            return new List<FormReference>();
        }
    }
}
