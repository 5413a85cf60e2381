/*
 * Checks a username and password against the account-status endpoint and, when the server accepts
 * them, stores them through the setting service for later requests. AreStoredCredentialsValid
 * reads the saved pair and passes it to AreUserCredentialsValid. That method rejects empty input
 * locally and otherwise asks CheckUserAuthorization for the HTTP status. CheckUserAuthorization
 * sends the pair as a Basic authorization header, uses the stored values for any blank argument,
 * and turns every caught failure into status 0. Only a 202 Accepted reply counts as valid, and
 * success writes the credentials and clears the first-login flag through SaveUserPreferences.
 */
using System;
using System.Net;
using System.Text;
using System.Net.Http;
using System.Threading.Tasks;
using BelraRo.Interfaces;
using BelraRo.Core.Enums;
using BelraRo.Core.Helpers;
using Xamarin.Essentials;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Helpers;
using System.Net.Http.Headers;

namespace BelraRo.Core.Services
{
    public class AccountService : IAccountService
    {
        private readonly ISettingService _settingService;
        private readonly IInsightsService _insightsService;
        private readonly IHttpClientHelper httpClientHelper;

        public AccountService(
            ISettingService settingService,
            IInsightsService insightsService,
            IHttpClientHelper httpClientHelper
        )
        {
            _settingService = settingService;
            _insightsService = insightsService;
            this.httpClientHelper = httpClientHelper;
        }

        public async Task<bool> AreStoredCredentialsValid()
        {
            // Reads the pair saved by an earlier successful login; if either is missing or empty,
            // the check below returns false without a network call.
            var username = _settingService.GetPreferences(AppPreferences.Username);
            var password = _settingService.GetPreferences(AppPreferences.Password);

            if (await AreUserCredentialsValid(username, password))
            {
                SaveUserPreferences(username, password);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Account authentication to check user account has login permission for the app.
        /// username : it should be email address
        /// password : this access code for App login.
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public async Task<bool> AreUserCredentialsValid(string userName, string password)
        {
            try
            {
                // Null or empty input is rejected before any request, so a blank field never
                // reaches the server.
                if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password))
                {
                    return false;
                }

                var azureResultStatus = await CheckUserAuthorization(userName, password);
                // Only 202 Accepted means success; a 200 OK reply, or the 0 returned after a
                // caught exception, yields false.
                if (azureResultStatus == HttpStatusCode.Accepted)
                {
                    SaveUserPreferences(userName, password);
                    return true;
                }
                else
                {
                    return false;
                }

            }
            catch (Exception ex)
            {
                // Any unexpected exception is logged and reported to insights, and the caller just
                // sees false.
                DebugLog.WriteLine(ex.Message);
                DebugLog.WriteLine(ex.InnerException?.Message);
                _insightsService.ReportException(ex,
                    DebugLog.ReturnData(ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Calling web service to authorize username and password to check app module.
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public async Task<HttpStatusCode> CheckUserAuthorization(string userName = "", string password = "")
        {
            try
            {
                // The status URL comes from URLHelper; the request below carries no body, only the
                // authorization header.
                var url = URLHelper.GetAccountStatusUrl();

                //Authorized username and password will pass below.
                userName = string.IsNullOrEmpty(userName) ?
                _settingService.GetPreferences(AppPreferences.Username) : userName;
                // Blank arguments fall back to the stored username and password, so calling with
                // no arguments re-checks the saved login.
                password = string.IsNullOrEmpty(password) ?
                    _settingService.GetPreferences(AppPreferences.Password) : password;
                // The header value is the base64 of "user:password" in UTF-8; for example "a" and
                // "b" become "a:b" and then "YTpi".
                var credentials = userName + ":" + password;

                credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials));

                var httpClient = new HttpClient();
                // On iOS the client comes from the helper instead of the plain one created above;
                // the authorization header is set afterwards, so both paths carry it.
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    httpClient = httpClientHelper.GetHttpClientWithBypassIOSBackgroundSessionCheck();
                }
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);
                var response = await httpClient.GetAsync(url);
                var content = response.Content;

                DebugLog.WriteLine($"Response StatusCode: {(int)response.StatusCode}");

                // Returns the raw status code without checking success; interpretation is left to
                // AreUserCredentialsValid.
                var statusCode = response?.StatusCode ?? 0;
                return statusCode;
            }
            catch (TaskCanceledException taskErr)
            {
                DebugLog.WriteLine("TaskCanceled Exception | " + taskErr.Message);
                _insightsService.ReportException(taskErr,
                    DebugLog.ReturnData(taskErr.Message));
                // A timeout or cancellation is reported and mapped to 0, which callers treat as
                // not accepted.
                return 0;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                DebugLog.WriteLine(ex.InnerException?.Message);
                _insightsService.ReportException(ex,
                    DebugLog.ReturnData(ex.Message));
                return 0;
            }
        }

        /// <summary>
        /// Stores the pair under the Username and Password keys and writes "False"
        /// (false.ToString()) for IsFirstTimeLogIn, which ClientService.IsFirstTimeLogIn later
        /// parses back.
        /// </summary>
        private void SaveUserPreferences(string userName, string password)
        {
            _settingService.SavePreferences(AppPreferences.Username.ToString(), userName);
            _settingService.SavePreferences(AppPreferences.Password.ToString(), password);
            _settingService.SavePreferences(AppPreferences.IsFirstTimeLogIn.ToString(), false.ToString());
        }
    }
}
