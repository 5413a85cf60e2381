/*
 * Sends handled exceptions to App Center Crashes together with context read from settings and from
 * Xamarin.Essentials connectivity. ReportException takes the caller's optional dictionary and has
 * it filled with connection state, user name, access code and version values. It attaches the same
 * dictionary as JSON text and then tracks the error. Filling the dictionary also sets the App
 * Center user id and custom properties, so each report refreshes those as a side effect.
 */
using System.Collections.Generic;
using BelraRo.Core.Enums;
using BelraRo.Core.Interfaces;
using BelraRo.Helpers;
using BelraRo.Interfaces;
using BelraRo.Models;
using BelraRo.Resources;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace BelraRo.Services
{
    public class InsightsService : IInsightsService
    {
        protected readonly IApp App;
        protected readonly IDialogsService _dialogsService;
        protected readonly ISettingService _settingService;

        public InsightsService(
            IApp app,
            IDialogsService dialogsService,
            ISettingService settingService)
        {
            this.App = app;
            _dialogsService = dialogsService;
            _settingService = settingService;
        }

        public void ReportException(System.Exception exception, IDictionary<string, string> data = null)
        {
            // A non-null dictionary from the caller is filled in place. The caller sees the added
            // keys afterwards, and any of its own entries with the same key names are overwritten.
            data = FillExtraReportInfoDictionary(data);

            // The attachment repeats the same properties as a JSON object mapping each key to its
            // value, under the file name ErrorReport.txt.
            var attachment = ErrorAttachmentLog.AttachmentWithText(JsonConvert.SerializeObject(data), "ErrorReport.txt");

            Microsoft.AppCenter.Crashes.Crashes.TrackError(exception, data, attachment);
        }

        private IDictionary<string, string> FillExtraReportInfoDictionary(IDictionary<string, string> inputDictionary = null)
        {
            if (inputDictionary == null)
            {
                inputDictionary = new Dictionary<string, string>();
            }

            AddDefaultExtraInfoToDictionary(inputDictionary);

            return inputDictionary;
        }

        private void AddDefaultExtraInfoToDictionary(IDictionary<string, string> inputDictionary)
        {
            // Stays empty for any NetworkAccess value not listed below, which leaves the
            // NetworkAccess entry as just the enum name followed by a dash.
            var connectivity = string.Empty;
            if (Connectivity.NetworkAccess == NetworkAccess.Unknown)
            {
                connectivity = "The state of the connectivity is not known.";
            }
            else if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                connectivity = "No connectivity.";
            }
            else if (Connectivity.NetworkAccess == NetworkAccess.Local)
            {
                connectivity = "Local network access only.";
            }
            else if (Connectivity.NetworkAccess == NetworkAccess.ConstrainedInternet)
            {
                connectivity = "Limited internet access.";
            }
            else if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                connectivity = "Local and Internet access.";
            }

            // A blank minimum version becomes a fixed text so the report always has a readable
            // value; the other settings are copied unchanged.
            var minMobileAppVersion = _settingService.GetPreferences(AppPreferences.MinimumMobileAppVersion);
            if (string.IsNullOrEmpty(minMobileAppVersion))
            {
                minMobileAppVersion = "Version not available";
            }

            // Only full Internet access counts as online, so ConstrainedInternet yields false even
            // though its description mentions internet.
            inputDictionary["IsOnline"] = Connectivity.NetworkAccess == NetworkAccess.Internet ? "true" : "false";
            inputDictionary["Username"] = _settingService.GetPreferences(AppPreferences.Username);
            inputDictionary["AccessCode"] = _settingService.GetPreferences(AppPreferences.AccessCode);
            inputDictionary["AppVersion"] = _settingService.GetPreferences(AppPreferences.ClientAppVersion);
            inputDictionary["MinMobileAppVersion"] = minMobileAppVersion;
            // Combines the enum name with the text chosen above, e.g. Local - Local network access
            // only.
            inputDictionary["NetworkAccess"] = $"{Connectivity.NetworkAccess.ToString()} - {connectivity}";

            // These App Center calls set the user id and custom properties for the app as a whole,
            // not just for this one error report.
            AppCenter.SetUserId(_settingService.GetPreferences(AppPreferences.Username));
            var properties = new CustomProperties();
            properties.Set("AccessCode", _settingService.GetPreferences(AppPreferences.AccessCode))
                .Set("ClientName", _settingService.GetPreferences(AppPreferences.ClientName));
            AppCenter.SetCustomProperties(properties);
        }
    }
}
