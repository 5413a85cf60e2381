/*
 * Sends form submissions, updated submissions, image questions and finalize requests to the server
 * as JSON using Newtonsoft. Each method first checks that Xamarin.Essentials reports internet
 * access, then serializes its argument, posts it and parses the response body. No network, a null
 * argument where checked, a non-success status (EnsureSuccessStatusCode throws) or any other
 * exception yields a fallback of 0, null or an empty string. The error is logged and reported to
 * the insights service. Post makes a single request; the other methods go through
 * PostWaitAndRetryAsync.
 */
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Api;
using BelraRo.Core.Models;
using BelraRo.Interfaces;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace BelraRo.Core.Services
{
    public class FormSubmissionApi : IFormSubmissionApi
    {
        private readonly IBaseApi _baseApi;
        private readonly IInsightsService insightsService;
        private ISettingService settingService;
        public FormSubmissionApi(IBaseApi baseApi,ISettingService settingService, IInsightsService insightsService)
        {
            _baseApi = baseApi;
            this.insightsService = insightsService;
            this.settingService = settingService;
        }

        /// <summary>
        /// Returns the new server Id parsed from a JSON integer body. A result of 0 comes from
        /// being offline or from a failure, and callers cannot tell the two apart.
        /// </summary>
        public async Task<int> Post(object form)
        {
            try
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    var url = URLHelper.GetFormSubmissionUrl();
                    var payload = Newtonsoft.Json.JsonConvert.SerializeObject(form);
                    var responseMessage = await _baseApi.PostRequestAsync(url, payload);
                    responseMessage.EnsureSuccessStatusCode();
                    var serverId = Newtonsoft.Json.
                        JsonConvert.DeserializeObject<int>(await responseMessage.Content.ReadAsStringAsync());
                    return serverId;
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                DebugLog.WriteLine(ex.InnerException?.Message);
                insightsService.ReportException(ex);
            }
            return 0;
        }
        /// <summary>
        /// Returns the deserialized association model, or null when offline or on any error. The
        /// full payload and response are written to the debug log.
        /// </summary>
        public async Task<FormSubmissionAssociationModel> RePost(object form)
        {
            try
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    var url = URLHelper.GetUpdatedFormSubmissionUrl();
                    var payload = Newtonsoft.Json.JsonConvert.SerializeObject(form);
                    DebugLog.WriteLine("RePost Payload | " + payload);
                    var responseMessage = await _baseApi.PostWaitAndRetryAsync(url, payload);
                    responseMessage.EnsureSuccessStatusCode();
                    var result = await responseMessage.Content.ReadAsStringAsync();
                    DebugLog.WriteLine("Result | " + result);
                    var response = Newtonsoft.Json.JsonConvert.DeserializeObject<FormSubmissionAssociationModel>(result);
                    return response;
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                DebugLog.WriteLine(ex.InnerException?.Message);
                insightsService.ReportException(ex);
            }
            return null;
        }
        /// <summary>
        /// The argument must be a FormSubmissionQuestion. Any other type makes the cast throw,
        /// which is caught and returns an empty string. The response body is read as a JSON string.
        /// </summary>
        public async Task<string> PostImageQuestion(object formSubmissionQuestion)
        {
            try
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet && formSubmissionQuestion != null)
                {
                    var url = URLHelper.GetUpdatedFormSubmissionImageUrl();
                    var payload = Newtonsoft.Json.JsonConvert.SerializeObject(formSubmissionQuestion);
                    var questionData = (FormSubmissionQuestion)formSubmissionQuestion;
                    // Only requests with an empty answer value are logged, which keeps large image
                    // payloads out of the log; a null answer or value is not logged.
                    if (questionData.FormSubmissionAnswer?.AnswerValue == "")
                    {
                        DebugLog.WriteLine("Request | " + payload);
                    }

                    var responseMessage = await _baseApi.PostWaitAndRetryAsync(url, payload);
                    responseMessage.EnsureSuccessStatusCode();
                    var result = await responseMessage.Content.ReadAsStringAsync();
                    DebugLog.WriteLine("Result | " + result);
                    // An empty body returns string.Empty, the same value as the failure path.
                    if (!string.IsNullOrEmpty(result))
                    {
                        var serverId = Newtonsoft.Json.JsonConvert.
                            DeserializeObject<string>(result);
                        return serverId;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                DebugLog.WriteLine(ex.InnerException?.Message);
                insightsService.ReportException(ex);
            }
            return string.Empty;
        }
        /// <summary>
        /// Unlike the other retry calls, this one checks for a null response before
        /// EnsureSuccessStatusCode, so a null response also returns an empty string.
        /// </summary>
        public async Task<string> FinalizeForm(object formSubmission)
        {
            try
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet && formSubmission != null)
                {
                    var url = URLHelper.GetUpdatedFinalizeFormSubmissionUrl();
                    var payload = Newtonsoft.Json.JsonConvert.SerializeObject(formSubmission);
                    DebugLog.WriteLine("Form Submission URL | " + url);
                    DebugLog.WriteLine("Payload | " + payload);
                    var responseMessage = await _baseApi.PostWaitAndRetryAsync(url, payload);
                    if (responseMessage != null)
                    {
                        responseMessage.EnsureSuccessStatusCode();
                        var result = await responseMessage.Content.ReadAsStringAsync();
                        DebugLog.WriteLine("Result | " + result);
                        if (!string.IsNullOrEmpty(result))
                        {
                            var serverId = Newtonsoft.Json.JsonConvert.DeserializeObject<string>(result);
                            return serverId;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                DebugLog.WriteLine(ex.InnerException?.Message);
                insightsService.ReportException(ex);
            }
            return string.Empty;
        }

        
    }
}
