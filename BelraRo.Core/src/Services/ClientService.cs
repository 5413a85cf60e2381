/*
 * Resolves a client record from an access code through IBaseApi and stores the chosen client's
 * details on the device. AccessCodeValidation and IsAccessCodeValid each call GetClientUrl and
 * accept only a 200 reply. ManageClientData appends the client to a JSON user-history list in
 * Preferences and lets the client helper delete data or duplicates. It then saves the client name,
 * URL, app version and database name through the setting service. IsFirstTimeLogIn reads the flag
 * that AccountService clears after a successful login.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using BelraRo.Core.Enums;
using BelraRo.Core.Models;
using System.Collections.Generic;
using Xamarin.Essentials;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Helpers;

namespace BelraRo.Core.Services
{
    public class ClientService : IClientService
    {
        private readonly ISettingService _settingService;
        private readonly IBaseApi _baseApi;

        //Helpers
        private readonly IClientHelper _clientHelper;

        public ClientService(
            IBaseApi baseApi,
            IClientHelper clientHelper,
            ISettingService settingService)
        {
            _baseApi = baseApi;
            _settingService = new SettingService();
            _clientHelper = clientHelper;
        }

        /// <summary>
        /// To Get Client URL From Api With Access Code
        /// </summary>
        /// <param name="accessCode"></param>
        public async Task<Client> GetClientUrl(string accessCode)
        {
            return await _baseApi.GetClientUrl(accessCode);
        }

        public bool IsFirstTimeLogIn()
        {
            var isFirstTimeLogIn = _settingService.GetPreferences(AppPreferences.IsFirstTimeLogIn);
            // A null value counts as a first login; otherwise the stored text is parsed, so
            // "False" gives false and a non-boolean string throws FormatException.
            return isFirstTimeLogIn == null || (bool.Parse(isFirstTimeLogIn));
        }

        private async Task<bool> IsAppFeatureEnabled(UserAuth userAuth, Client client)
        {
            // Makes a fresh lookup for the access code instead of reusing the client passed in;
            // only a 200 status returns true.
            var ClientDetails = await this.GetClientUrl(userAuth.AccessCode);

            if (ClientDetails.StatusCode == HttpStatusCode.OK)
            {
                ClientDetails.ErrorMessage = ClientDetails.ErrorMessage;
                return true;
            }
            else
            {
                client = ClientDetails;
                return false;
            }
        }

        public void ManageClientData(UserAuth userAuth, Client client)
        {
            // The database name is the client name with spaces removed and lower-cased, so "North
            // Site" becomes "northsite".
            var cleanClientName = client?.Name.Replace(" ", "").ToLower();
            if (client != null)
            {
                DebugLog.WriteLine("Client Name : " + client.Name);
                DebugLog.WriteLine("Client Url : " + client.Url);
                DebugLog.WriteLine("Client AppVersion : " + client.AppVersion.ToString());
                DebugLog.WriteLine("Client DB name : " + cleanClientName);
            }

            var userHistoryList = new List<UserHistory>();
            var myHistory = Preferences.Get(AppPreferences.UserHistory.ToString(), "");
            var userName = Preferences.Get(AppPreferences.Username.ToString(), "");
            var jsonHitory = string.Empty;
            var newUser = new UserHistory
            {
                ClientName = client.Name,
                ClientUrl = client.Url,
                ClientDBName = cleanClientName,
                AppVersion = client.AppVersion,
                AuthData = userAuth.AuthData,
                AccessCode = userAuth.AccessCode
            };
            // Each call appends an entry, even for a client already in the history; with no stored
            // history, the list starts with just this entry.
            if (string.IsNullOrEmpty(myHistory))
            {
                userHistoryList.Add(newUser);
            }
            else
            {
                userHistoryList = JsonConvert.DeserializeObject<List<UserHistory>>(myHistory);
                userHistoryList.Add(newUser);
            }
            jsonHitory = JsonConvert.SerializeObject(userHistoryList);
            Preferences.Set(AppPreferences.UserHistory.ToString(), jsonHitory);

            // The value is read back only to log it.
            var userHistoryCheck = Preferences.Get(AppPreferences.UserHistory.ToString(), "");

            DebugLog.WriteLine("User History : " + userHistoryCheck);

            // The helpers run with the username read above, before the client preferences below
            // are overwritten.
            _clientHelper.DeleteDatabaseIfNeeded(userName, client.Name);
            _clientHelper.RemoveDuplicateClient(userName, client.Name);

            // These keys hold the current client, so the last call to this method decides which
            // client is active.
            _settingService.SavePreferences(AppPreferences.ClientName.ToString(), client.Name);
            _settingService.SavePreferences(AppPreferences.ClientURL.ToString(), client.Url);
            _settingService.SavePreferences(AppPreferences.ClientAppVersion.ToString(), client.AppVersion.ToString());
            _settingService.SavePreferences(AppPreferences.ClientDBName.ToString(), cleanClientName);
        }

        public async Task<bool> IsAccessCodeValid(UserAuth userAuth, Client client)
        {
            var canContinue = await IsAppFeatureEnabled(userAuth, client);
            return canContinue;
        }

        public async Task<Client> AccessCodeValidation(UserAuth userAuth)
        {
            var client = await this.GetClientUrl(userAuth.AccessCode);
            if (client.StatusCode == HttpStatusCode.OK)
            {
                // The minimum mobile version is stored only for a 200 reply; any other status
                // returns null.
                Preferences.Set(AppPreferences.MinimumMobileAppVersion.ToString(), client.MinimumMobileVersion);

                return client;
            }
            else
            {
                return null;
            }
        }
    }
}
