/*
 * Wraps GET calls for form category questions: the lowest row version, the questions changed since
 * a row version, and the questions of one category. The last call builds its URL from the stored
 * ClientURL preference rather than from URLHelper. Exceptions are logged, and the list calls
 * return an empty list instead of null.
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
    public class FormCategoryQuestionApi : IFormCategoryQuestionApi
    {
        private readonly IBaseApi _baseApi;
        private readonly ISettingService _settingService;

        public FormCategoryQuestionApi(IBaseApi baseApi, ISettingService settingService)
        {
            _baseApi = baseApi;
            _settingService = settingService;
        }

        /// <summary>
        /// Returns null on any failure.
        /// </summary>
        public async Task<byte[]> GetLowestRowVersion()
        {
            try
            {
                string url = URLHelper.GetFormCategoryQuestionSyncLowestVersionUrl();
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
        /// Returns an empty list on failure or on a JSON "null".
        /// </summary>
        public async Task<ICollection<FormCategoryQuestion>> GetFormCategoryQuestions_V2(long rowVersion = 0)
        {
            try
            {
                string url = URLHelper.GetFormCategoryQuestionUrl(rowVersion);
                var response = await _baseApi.GetRequestAsync(url);
                var result = JsonConvert.DeserializeObject<ICollection<FormCategoryQuestion>>(await response.Content.ReadAsStringAsync());
                return result ?? new List<FormCategoryQuestion>();
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }

            return new List<FormCategoryQuestion>();
        }

        public async Task<ICollection<FormCategoryQuestion>> GetFormCategoryQuestionsByCategoryId(int id)
        {
            try
            {
                // ClientURL is read on every call, and the path is appended to it directly, so the
                // stored value must end with a separator: ClientURL "X/" and id 12 give
                // "X/FormCategoryQuestion/GetFormCategoryQuestions?id=12".
                string ClientURL = _settingService.GetPreferences(Enums.AppPreferences.ClientURL);
                string url = String.Format("{0}FormCategoryQuestion/GetFormCategoryQuestions?id={1}", ClientURL, id);
                DebugLog.WriteLine("[API URL] | " + url);

                // A null response throws on Content and ends in the catch, which returns an empty
                // list.
                var response = await _baseApi.GetRequestAsync(url);
                var result = JsonConvert.DeserializeObject<ICollection<FormCategoryQuestion>>(await response.Content.ReadAsStringAsync());
                return result ?? new List<FormCategoryQuestion>();
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }

            return new List<FormCategoryQuestion>();
        }
    }
}
