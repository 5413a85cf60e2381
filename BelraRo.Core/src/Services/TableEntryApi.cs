/*
 * Fetches table-entry data from the server by table name: the raw entries, the lowest row version,
 * the entries newer than a row version, and the maximum row versions returned by a posted query.
 * Each method builds a URL through URLHelper, sends it through the shared base API and turns the
 * body into a result. Failures are logged and give an empty or null value instead of an exception.
 * Several responses arrive as a JSON string that itself holds JSON, so they are decoded in two
 * steps or unwrapped by hand.
 */
using Newtonsoft.Json;
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces.Api;
using BelraRo.Core.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BelraRo.Core.Interfaces;

namespace BelraRo.Core.Services
{
    public class TableEntryApi : ITableEntryApi
    {
        private readonly IBaseApi _baseApi;

        public TableEntryApi(IBaseApi baseApi)
        {
            _baseApi = baseApi;
        }

        public async Task<string> GetTableEntriesByTableName(string tableName)
        {
            try
            {
                var url = URLHelper.GetTableEntriesByTableNameUrl(tableName);
                var httpResult = await _baseApi.GetRequestAsync(url);
                var content = httpResult.Content;
                string tableEntryResult;

                // A missing body gives an empty string instead of a read on null content.
                if (content != null)
                {
                    var result = await content.ReadAsStringAsync();
                    // The body is a JSON string literal; parsing it as a string removes the quotes
                    // and escapes and leaves the entry text for the caller to parse.
                    tableEntryResult = JsonConvert.DeserializeObject<string>(result);
                }
                else
                {
                    return string.Empty;
                }

                return tableEntryResult ?? string.Empty;
            }
            catch (TaskCanceledException tex)
            {
                DebugLog.WriteLine("TaskCanceled Exception | " + tex.Message);
                return string.Empty;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine("Exception | " + ex.Message);
                return string.Empty;
            }
        }

        public async Task<byte[]> GetLowestRowVersion(string tableName)
        {
            try
            {
                var url = URLHelper.GetTableEntryLowestRowVersionUrl(tableName);
                var httpResult = await _baseApi.GetRequestAsync(url);
                var result = await httpResult.Content.ReadAsStringAsync();
                // Returned unconverted, as in the system-user version call; null on failure.
                return JsonConvert.DeserializeObject<byte[]>(result);
            }
            catch (Exception e)
            {
                DebugLog.WriteLine(e.Message);
            }
            return null;
        }

        public async Task<TableEntryModel> GetTableEntriesByRowVersion(string tableName, long rowVersion = 0)
        {
            try
            {
                var url = URLHelper.GetTableEntriesByRowVersionUrl(tableName, rowVersion);
                var httpResult = await _baseApi.GetRequestAsync(url);
                var content = httpResult.Content;
                TableEntryModel tableEntryResult;

                if (content != null)
                {
                    var result = await content.ReadAsStringAsync();
                    // Two passes: the first unwraps the JSON string and the second parses its
                    // text. For example, a body of "\"{}\"" becomes {} and then an empty model.
                    var resultNew = JsonConvert.DeserializeObject<string>(result);
                    tableEntryResult = JsonConvert.DeserializeObject<TableEntryModel>(resultNew);
                }
                else
                {
                    return new TableEntryModel();
                }

                // Callers always get a model, never null; it is empty when the body is missing,
                // when it parses to null or when anything throws.
                return tableEntryResult ?? new TableEntryModel();
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            return new TableEntryModel();
        }

        public async Task<List<TableDataMaxRowVersion>> GetTableEntryMaxRowVersions(string query)
        {
            try
            {
                // The query goes into the URL, and the POST body is empty.
                var url = URLHelper.GetFormCategoryQuestionQueryResultUrl(query);
                var httpResult = await _baseApi.PostRequestAsync(url, "");
                var content = httpResult.Content;

                if (content != null)
                {
                    var result = await content.ReadAsStringAsync();
                    // Unwraps by hand instead of parsing twice: it trims the surrounding quotes
                    // and drops every backslash, so "[{\"a\":1}]" becomes [{"a":1}].
                    result = result.TrimStart(new char[] { '"' }).TrimEnd(new char[] { '"' }).Replace("\\", "");
                    DebugLog.WriteLine(result);
                    return JsonConvert.DeserializeObject<List<TableDataMaxRowVersion>>(result);
                }
                else
                {
                    // Unlike the other methods, a missing body or an error gives null here, so
                    // callers must check the result.
                    return null;
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                return null;
            }
        }
    }
}
