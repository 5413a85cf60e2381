/*
 * Fetches form category question queries and runs query strings on a remote endpoint through the
 * injected IBaseApi, parsing the JSON replies with Newtonsoft. Each method builds its URL with
 * URLHelper, sends a GET, or a POST with an empty body, and parses the response text. Any
 * exception is caught, its message goes to DebugLog, and a fallback is returned: null for the row
 * version, otherwise an empty list or empty string. The methods share only _baseApi and keep no
 * other state, so they can be called in any order.
 */
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Api;
using BelraRo.Core.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace BelraRo.Core.Services
{
    public class FormCategoryQuestionsQueryApi : IFormCategoryQuestionsQueryApi
    {
        private readonly IBaseApi _baseApi;

        public FormCategoryQuestionsQueryApi(IBaseApi baseApi)
        {
            _baseApi = baseApi;
        }

        //GET /GetFormCategoryQuestionQuerySyncLowestVersion
        public async Task<byte[]> GetLowestRowVersion()
        {
            try
            {
                var url = URLHelper.GetFormCategoryQuestionQuerySyncLowestVersionUrl();
                var httpResponse = await _baseApi.GetRequestAsync(url);
                // Json.NET reads a base64 JSON string into a byte array. A JSON null body also
                // yields null, the same value as the failure path.
                return JsonConvert.DeserializeObject<byte[]>(await httpResponse.Content.ReadAsStringAsync());
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            // Reached only after an exception, so callers see null both for a failed call and for
            // a missing version.
            return null;
        }

        //GET /GetFormCategoryQuestionsQueryByRowVersionUrl
        public async Task<IEnumerable<FormCategoryQuestionsQuery>> GetFormCategoryQuestionsQueryByRowVersion(long rowVersion = 0)
        {
            try
            {
                // With the default rowVersion of 0, the helper builds the URL for version 0.
                var url = URLHelper.GetFormCategoryQuestionsQueryByRowVersionUrl(rowVersion);
                var httpResponse = await _baseApi.GetRequestAsync(url);
                var response = JsonConvert.DeserializeObject<IEnumerable<FormCategoryQuestionsQuery>>(await httpResponse.Content.ReadAsStringAsync());
                // A body of JSON null becomes an empty list, so callers never receive null here.
                return response ?? new List<FormCategoryQuestionsQuery>();
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }

            // Reached only after an exception, so a failed request and an empty result both appear
            // to callers as an empty list.
            return new List<FormCategoryQuestionsQuery>();
        }

        //GET /GetFormCategoryQuestionsQueryByCategoryIdUrl
        public async Task<IEnumerable<FormCategoryQuestionsQuery>> GetFormCategoryQuestionsQuery(int id)
        {
            try
            {
                // The id is passed to the helper as the category id for the URL.
                var url = URLHelper.GetFormCategoryQuestionsQueryByCategoryIdUrl(id);
                var httpResponse = await _baseApi.GetRequestAsync(url);
                var response = JsonConvert.DeserializeObject<IEnumerable<FormCategoryQuestionsQuery>>(await httpResponse.Content.ReadAsStringAsync());
                return response ?? new List<FormCategoryQuestionsQuery>();
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            return new List<FormCategoryQuestionsQuery>();
        }

        //POST /GetFormCategoryQuestionQueryResultUrl
        public async Task<string> GetFormCategoryQuestionsQueryResultData(string query)
        {
            try
            {
                // The query text goes into the URL, not the body; the POST body is an empty
                // string.
                var url = URLHelper.GetFormCategoryQuestionQueryResultUrl(query);
                var httpResponse = await _baseApi.PostRequestAsync(url, "");
                // The reply is a JSON-encoded string, so this unwraps one level and returns the
                // inner text without parsing it further.
                var response = JsonConvert.DeserializeObject<String>(await httpResponse.Content.ReadAsStringAsync());
                return response ?? string.Empty;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            return string.Empty;
        }

        //POST PersonnelTable
        public async Task<List<M_Personnel>> GetPersonnelTableDataAsync(string query)
        {
            try
            {
                // Uses the same endpoint as the raw result method and differs only in parsing the
                // inner text into typed rows.
                var url = URLHelper.GetFormCategoryQuestionQueryResultUrl(query);
                var httpResponse = await _baseApi.PostRequestAsync(url, "");
                // The body arrives as a JSON string that itself holds JSON: parsing it as a
                // string gives the array, with the escapes inside values kept.
                var response = JsonConvert.DeserializeObject<String>(await httpResponse.Content.ReadAsStringAsync()) ?? string.Empty;
                // For example, a body of "[{...}]" in quotes becomes the text [{...}], which is
                // parsed into a list. Empty inner text deserializes to null, which falls back to
                // an empty list.
                var data = JsonConvert.DeserializeObject<List<M_Personnel>>(response) ?? new List<M_Personnel>();
                return data;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            return new List<M_Personnel>();
        }

        //POST SettingsTable
        public async Task<List<Settings>> GetSettingsTableDataAsync(string query)
        {
            try
            {
                var url = URLHelper.GetFormCategoryQuestionQueryResultUrl(query);
                var httpResponse = await _baseApi.PostRequestAsync(url, "");
                // Same unwrapping as the personnel call: the result is a JSON-encoded string, so
                // it is parsed as a string before parsing as a list.
                var response = JsonConvert.DeserializeObject<String>(await httpResponse.Content.ReadAsStringAsync()) ?? string.Empty;
                // Empty or null inner text ends up as an empty list instead of null.
                var data = JsonConvert.DeserializeObject<List<Settings>>(response) ?? new List<Settings>();
                return data;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            // Reached only when an exception was logged.
            return new List<Settings>();
        }
    }
}
