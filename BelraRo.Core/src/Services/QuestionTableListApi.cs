/*
 * Fetches question table list data from the server through the shared base API and turns the JSON
 * replies into objects. Both methods log and swallow any exception, so callers get null for the
 * lowest version and an empty list for the entries instead of an error.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Api;
using BelraRo.Core.Models;
using Newtonsoft.Json;

namespace BelraRo.Core.Services
{
    public class QuestionTableListApi : IQuestionTableListApi
    {
        private readonly IBaseApi _baseApi;

        public QuestionTableListApi(IBaseApi baseApi)
        {
            _baseApi = baseApi;
        }

        public async Task<byte[]> GetLowestRowVersion()
        {
            try
            {
                var URI = URLHelper.GetQuestionTableListSyncLowestVersionUrl();
                var returnedResponse = await _baseApi.GetRequestAsync(URI);
                var data = await returnedResponse.Content.ReadAsStringAsync();
                // Newtonsoft reads a base64 JSON string into the byte array; callers then read its
                // first eight bytes as a long row version.
                return JsonConvert.DeserializeObject<byte[]>(data);
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            return null;
        }

        public async Task<IList<QuestionTableList>> GetAllQuestionTableListEntries(long rowVersion = 0)
        {
            try
            {
                var URI = URLHelper.GetQuestionTableListUrl(rowVersion);
                var returnedResponse = await _baseApi.GetRequestAsync(URI);
                var data = await returnedResponse.Content.ReadAsStringAsync();
                // A JSON null body gives an empty list, the same result as a failure, so callers
                // cannot tell the two apart.
                return JsonConvert.DeserializeObject<IList<QuestionTableList>>(data) ?? new List<QuestionTableList>();
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            return new List<QuestionTableList>();
        }
    }
}
