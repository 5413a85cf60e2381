/*
 * Fetches auto-increment question data from the server and requests the next value of a sequence,
 * all through IBaseApi. Each method catches every exception, logs only its message, and returns
 * null, an empty list or an empty string instead of throwing.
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
    public class AutoIncrementApi : IAutoIncrementApi
    {
        private readonly IBaseApi _baseApi;

        public AutoIncrementApi(IBaseApi baseApi)
        {
            _baseApi = baseApi;
        }

        public async Task<byte[]> GetLowestRowVersion()
        {
            try
            {
                var url = URLHelper.GetQuestionAutoIncrementSyncLowestVersionUrl();
                // GetRequestAsync returns null when offline or after a caught error; reading
                // Content then throws, and the catch turns that into a null result.
                var response = await _baseApi.GetRequestAsync(url);

                // Json.NET reads a byte array from a base64 JSON string.
                return JsonConvert.DeserializeObject<byte[]>(await response.Content.ReadAsStringAsync());
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            return null;
        }

        public async Task<ICollection<QuestionAutoIncrement>> GetAutoIncrementsData(long rowVersion = 0)
        {
            try
            {
                var url = URLHelper.GetQuestionAutoIncrementUrl(rowVersion);
                var response = await _baseApi.GetRequestAsync(url);

                // The ?? covers a body of JSON null, so callers always get a collection.
                return JsonConvert.DeserializeObject<ICollection<QuestionAutoIncrement>>(
                    await response.Content.ReadAsStringAsync()
                ) ?? new List<QuestionAutoIncrement>();
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            return new List<QuestionAutoIncrement>();
        }

        public async Task<string> GetNextSequence(int originalQuestionId, string code, string UserName, string formToken)
        {
            try
            {
                var url = URLHelper.GetAutoIncrementRequestUrl();
                // DeviceType is sent as the fixed text "iOS", and DateRequested uses the local
                // device time.
                var autoIncrementRequest = JsonConvert.SerializeObject(new AutoIncrementRequest
                {
                    QuestionAutoIncrementId = originalQuestionId,
                    Token = code,
                    DeviceType = "iOS",
                    DateRequested = DateTime.Now,
                    UserName = UserName,
                    FormToken = formToken
                });

                var response = await _baseApi.PostRequestAsync(url, autoIncrementRequest);
                // A non-success status throws here, so the method returns the empty string rather
                // than an error body.
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            return string.Empty;
        }
    }
}
