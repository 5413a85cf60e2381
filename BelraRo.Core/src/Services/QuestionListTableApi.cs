/*
 * Fetches question-list-table sync data through the shared base API and deserializes the JSON
 * bodies with Json.NET. Both methods log and swallow exceptions instead of throwing them.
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
    public class QuestionListTableApi : IQuestionListTableApi
    {
        private readonly IBaseApi _baseApi;

        public QuestionListTableApi(IBaseApi baseApi)
        {
            _baseApi = baseApi;
        }

        /// <summary>
        /// Json.NET reads a byte array from a base64 JSON string; any exception makes the method
        /// return null.
        /// </summary>
        public async Task<byte[]> GetLowestRowVersion()
        {
            try
            {
                var url = URLHelper.GetQuestionListTableSyncLowestVersionUrl();
                var response = await _baseApi.GetRequestAsync(url);
                return JsonConvert.DeserializeObject<byte[]>(await response.Content.ReadAsStringAsync());
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                return default;
            }
        }

        public async Task<ICollection<QuestionListTable>> GetQuestionListTableData(long rowVersion = 0)
        {
            try
            {
                var url = URLHelper.GetQuestionListTableUrl(rowVersion);
                var response = await _baseApi.GetRequestAsync(url);
                // A body that deserializes to null and any exception both produce an empty list,
                // so the result is never null.
                return JsonConvert.DeserializeObject<ICollection<QuestionListTable>>(await response.Content.ReadAsStringAsync()) ?? new List<QuestionListTable>();
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            return new List<QuestionListTable>();
        }

    }

}
