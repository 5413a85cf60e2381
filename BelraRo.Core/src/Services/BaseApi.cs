/*
 * Sends authenticated HTTP requests for the app and looks up client, ping and version data. The
 * GET, POST and PUT wrappers return null when the device has no internet connection. They attach a
 * Basic header built by GetAuthInfo from the stored username and password, and they turn
 * exceptions into a null response after logging them and, for most exception types, reporting them
 * to insights. Callers therefore check for null before reading a response. PostWaitAndRetryAsync
 * adds Polly retries for exceptions and has no connectivity check, while GetClientUrl,
 * IsClientAccessable and GetCurrentVersion use a plain HttpClient without the auth header.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using BelraRo.Core.Helpers;
using BelraRo.Core.Enums;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Models;
using BelraRo.Interfaces;
using Polly;
using System.Collections.Generic;
using Xamarin.Essentials;
using System.Net.Http.Headers;
using System.Net.Http;
using BelraRo.Core.Interfaces.Helpers;
using System.Text;

namespace BelraRo.Core.Services
{
    public class BaseApi : IBaseApi
    {
        private readonly ISettingService settingService;
        private readonly IInsightsService insightsService;
        private readonly IHttpClientHelper httpClientHelper;

        public BaseApi(
            ISettingService settingService,
            IInsightsService insightsService,
            IHttpClientHelper httpClientHelper)
        {
            this.settingService = settingService;
            this.insightsService = insightsService;
            this.httpClientHelper = httpClientHelper;
        }

        #region GET PUT POST Methods

        /// <summary>
        /// GET Method with URI
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        public async Task<HttpResponseMessage> GetRequestAsync(string uri)
        {
            HttpResponseMessage httpResponseMessage;
            // Without internet access the method returns null before building a client, so being
            // offline is neither an exception nor a report.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                return null;
            }

            // The URL is attached to each insights report from this method, so a failure can be
            // tied to its request.
            var additionalErrorInfo = new Dictionary<string, string> { { "Url", uri } };
            try
            {
                var httpClient = new HttpClient();
                // On iOS the plain client is replaced by one from the helper; the header and
                // timeout below apply to whichever client is used.
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    //Below function will make changes to check if iOS is on background
                    httpClient = httpClientHelper.GetHttpClientWithBypassIOSBackgroundSessionCheck();
                }

                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", GetAuthInfo());
                // The 45-minute timeout applies to this GET only; the POST, PUT and retry methods
                // keep the HttpClient default.
                httpClient.Timeout = TimeSpan.FromMinutes(45);
                // A non-success status comes back as a normal response; only transport failures,
                // cancellation and timeouts reach the catch blocks.
                httpResponseMessage = await httpClient.GetAsync(uri);
            }
            catch (System.Net.WebException webErr)
            {
                DebugLog.WriteLine("Web Exception | " + webErr.Message);
                insightsService.ReportException(webErr, additionalErrorInfo);
                return null;
            }
            catch (TaskCanceledException taskErr)
            {
                DebugLog.WriteLine("TaskCanceled Exception | " + taskErr.Message);
                insightsService.ReportException(taskErr, additionalErrorInfo);
                return null;
            }
            catch (HttpRequestException httpErr)
            {
                // HttpRequestException is only logged, not reported to insights, unlike the other
                // cases.
                DebugLog.WriteLine("Http Request Exception | " + httpErr.Message);
                return null;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine("Exception Type | " + ex.GetType()?.ToString());
                DebugLog.WriteLine("Exception | " + ex.Message);
                insightsService.ReportException(ex, additionalErrorInfo);
                return null;
            }

            // A non-null result here means a response was received, whatever its status code.
            return httpResponseMessage;
        }

        /// <summary>
        /// POST Method with URI
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="strItems"></param>
        /// <returns></returns>
        public async Task<HttpResponseMessage> PostRequestAsync(string uri, string strItems)
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                return null;
            }

            var additionalErrorInfo = new Dictionary<string, string> { { "Url", uri } };
            try
            {
                var httpClient = new HttpClient();
                // The body is sent as given with content type application/json, so strItems must
                // already be serialized JSON.
                var content = new StringContent(strItems);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    //Below function will make changes to check if iOS is on background
                    httpClient = httpClientHelper.GetHttpClientWithBypassIOSBackgroundSessionCheck();
                }
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", GetAuthInfo());
                // The status is not checked here, so callers inspect IsSuccessStatusCode
                // themselves.
                return await httpClient.PostAsync(uri, content);
            }
            catch (TaskCanceledException taskErr)
            {
                DebugLog.WriteLine("TaskCanceled Exception | " + taskErr.Message);
                insightsService.ReportException(taskErr, additionalErrorInfo);
                return null;
            }
            catch (HttpRequestException httpErr)
            {
                DebugLog.WriteLine("Http Request Exception | " + httpErr.Message);
                return null;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine("Exception | " + ex.Message);
                insightsService.ReportException(ex, additionalErrorInfo);
                return null;
            }
        }

        /// <summary>
        /// PUT Method with URI
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="strItems"></param>
        /// <returns></returns>
        public async Task<HttpResponseMessage> PutRequestAsync(string uri, string strItems)
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                return null;
            }
            var additionalErrorInfo = new Dictionary<string, string> { { "Url", uri } };
            try
            {
                // PUT uses the plain HttpClient on every platform, without the iOS helper that GET
                // and POST use.
                var httpClient = new HttpClient();
                var content = new StringContent(strItems);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", GetAuthInfo());
                return await httpClient.PutAsync(uri, content);
            }
            catch (TaskCanceledException taskErr)
            {
                DebugLog.WriteLine("TaskCanceled Exception | " + taskErr.Message);
                insightsService.ReportException(taskErr, additionalErrorInfo);
                return null;
            }
            catch (HttpRequestException httpErr)
            {
                DebugLog.WriteLine("Http Request Exception | " + httpErr.Message);
                return null;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine("Exception | " + ex.Message);
                insightsService.ReportException(ex, additionalErrorInfo);
                return null;
            }
        }

        /// <summary>
        /// POST Method For Sync Data With URI
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="strItems"></param>
        /// <returns></returns>
        public async Task<HttpResponseMessage> PostWaitAndRetryAsync(string uri, string strItems)
        {
            // This method adds the request body to error reports and has no connectivity check, so
            // offline failures surface as exceptions that the policy retries.
            var additionalErrorInfo = new Dictionary<string, string> { { "URL", uri }, { "Parameters", strItems } };
            try
            {
                var content = new StringContent(strItems);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                var httpClient = new HttpClient();
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    //Below function will make changes to check if iOS is on background
                    httpClient = httpClientHelper.GetHttpClientWithBypassIOSBackgroundSessionCheck();
                }

                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", GetAuthInfo());

                // Polly retries up to 3 times after the first attempt, waiting 2^attempt seconds
                // (2, 4 and 8), so a call that keeps failing takes at least 14 seconds before the
                // last exception is rethrown. Only thrown exceptions trigger a retry; an error
                // status such as 500 is a normal response and is returned at once.
                var policy = Policy.Handle<Exception>()
                    .WaitAndRetryAsync(retryCount: 3, sleepDurationProvider: retryAttempt => TimeSpan.FromSeconds(
                        Math.Pow(2, retryAttempt)
                    ), onRetry: (ex, timeSpan, retryCount, context) =>
                    {
                        // Each retry is reported with its message stored in the shared dictionary,
                        // which overwrites the previous attempt's message.
                        additionalErrorInfo["Message"] = "Form submission Retrying | " + ex.Message;
                        insightsService.ReportException(ex, additionalErrorInfo);
                        // A fresh StringContent is built for the next attempt; the lambda passed
                        // to ExecuteAsync captures the variable content, so it sends the
                        // replacement.
                        content = new StringContent(strItems);
                        content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    });

                // A fixed half-second pause comes before the first attempt.
                await Task.Delay(500);

                // ExecuteAsync runs the first attempt and any retries, and returns the first
                // response received, whatever its status.
                var results = await policy.ExecuteAsync(() => httpClient.PostAsync(uri, content));

                DebugLog.WriteLine("RESULT : " + JsonConvert.SerializeObject(results));

                return results;
            }
            catch (TaskCanceledException taskErr)
            {
                DebugLog.WriteLine("TaskCanceled Exception | " + taskErr.Message);
                // Once the retries are exhausted, the final exception lands in these catch blocks;
                // this one reports without the URL and body.
                insightsService.ReportException(taskErr);
                return null;
            }
            catch (HttpRequestException httpErr)
            {
                DebugLog.WriteLine("Http Request Exception | " + httpErr.Message);
                return null;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine("Exception | " + ex.Message);
                // The final exception's message replaces any retry message before the last report.
                additionalErrorInfo["Message"] = ex.Message;
                insightsService.ReportException(ex, additionalErrorInfo);
                return null;
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// To Get Client URL From Api With Access Code
        /// </summary>
        /// <param name="code"></param>
        public async Task<Client> GetClientUrl(string code)
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                return new Client();
            }
            try
            {
                var client = new HttpClient();
                // The base address comes from the BELRARO_ACCESS_URL environment variable when it
                // is set, otherwise from a fixed default, and the access code is appended as given
                // as a query value.
                string url = (Environment.GetEnvironmentVariable("BELRARO_ACCESS_URL") ?? "https://access.example") + "/api/V3/Client/GetWithVersion?accessCode=" + code;
                var response = await client.GetAsync(url);
                var myClient = new Client();
                if (response != null && response.IsSuccessStatusCode)
                {
                    var contentString = await response.Content.ReadAsStringAsync();
                    myClient = JsonConvert.DeserializeObject<Client>(contentString);
                    if (!string.IsNullOrEmpty(myClient.Url))
                    {
                        var URL = myClient.Url;
                        bool IsAPI = false;
                        if (URL.Contains("/api"))
                        {
                            IsAPI = true;
                        }
                        if (URL.Contains("/api/"))
                        {
                            IsAPI = false;
                        }
                        if (IsAPI)
                        {
                            URL += "/";
                        }
                        myClient.Url = URL;
                    }
                }
                // StatusCode is set on every reply, so callers can tell 200 from other codes;
                // after a failed reply the object is otherwise a new, empty Client.
                myClient.StatusCode = response.StatusCode;
                // 404, 302 and 200 clear ErrorMessage; any other status stores the text returned
                // by the content object's ToString.
                if (myClient.StatusCode == HttpStatusCode.NotFound
                    || myClient.StatusCode == HttpStatusCode.Found
                    || myClient.StatusCode == HttpStatusCode.OK)
                {
                    myClient.ErrorMessage = "";
                }
                else if (response.Content != null)
                {
                    myClient.ErrorMessage = response.Content.ToString();
                }
                return myClient;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                // Any exception, including a failed deserialization, yields an empty Client, as
                // does being offline.
                return new Client();
            }
        }

        /// <summary>
        /// Check Server is live or not
        /// </summary>
        /// <returns></returns>
        public async Task<bool> IsClientAccessable()
        {
            // There is no try/catch here, so a network failure throws to the caller. The body must
            // parse as a boolean such as "true"; anything else leaves result false.
            var url = URLHelper.GetPingUrl();

            var client = new HttpClient();
            var response = await client.GetAsync(url);
            var content = await response.Content.ReadAsStringAsync();
            bool.TryParse(content, out var result);
            return result;
        }

        /// <summary>
        /// To get current version to validate app should work or not
        /// </summary>
        /// <returns></returns>
        public async Task<decimal> GetCurrentVersion()
        {
            var url = URLHelper.GetVersioningUrl();
            var client = new HttpClient();
            var response = await client.GetAsync(url);
            var json = await response.Content.ReadAsStringAsync();
            // The version arrives as a JSON string, so the quotes are stripped: "\"2.1\"" becomes
            // "2.1", is saved as WebApiVersion and parsed as 2.1 with the invariant culture; a
            // non-numeric body throws FormatException.
            json = json.Replace("\"", string.Empty);

            DebugLog.WriteLine("App Version => " + json);

            Preferences.Set(AppPreferences.WebApiVersion.ToString(), json);
            return decimal.Parse(json, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// To get authenticate user information and return string with username and password
        /// </summary>
        public string GetAuthInfo()
        {
            string strUpassword = string.Empty;
            // Without a setting service the header value is the empty string.
            if (settingService == null)
            {
                return strUpassword;
            }

            strUpassword = settingService.GetPreferences(AppPreferences.Username) +
                ":" + settingService.GetPreferences(AppPreferences.Password);

            // Encodes the UTF-8 bytes of "user:password" as base64; "a:b" gives "YTpi".
            strUpassword = Convert.ToBase64String(Encoding.UTF8.GetBytes(strUpassword));
            return strUpassword;
        }
        #endregion Helpers
    }
}
