/*
 * Clears the app's preferences while keeping the user history and device id, and splits a login
 * string into an access code and credentials. GetAccessCode checks for separators in a fixed
 * order: '/', then '\\', then '@'. The first separator found decides how the string is read. With
 * '/' or '\\' the access code comes before the separator, with '@' it comes after, and with no
 * separator the whole trimmed value is used for both parts.
 */
using System;
using System.Collections.Generic;
using System.Web;
using BelraRo.Core.Enums;
using BelraRo.Core.Models;
using Xamarin.Essentials;
using Newtonsoft.Json;

namespace BelraRo.Core.Helpers
{
    public static class AuthHelper
    {
        /// <summary>
        /// Both values are read before Preferences.Clear, because clearing first would lose them.
        /// Each is written back only if it is non-empty, so an empty history or device id leaves no
        /// key behind.
        /// </summary>
        public static void SaveAndResetPrefeences()
        {
            List<UserHistory> userHistory = new List<UserHistory>();

            var userHistoryPref = Preferences.Get(AppPreferences.UserHistory.ToString(), "");
            if (!string.IsNullOrEmpty(userHistoryPref)) {
                userHistory = JsonConvert.DeserializeObject<List<UserHistory>>(userHistoryPref);
            }

            var deviceId = Preferences.Get(AppPreferences.DeviceId.ToString(), "");
            Preferences.Clear();

            // Save it back to preferences after clearing all preferences
            if (userHistory.Count > 0)
            {
                var userHistoryJson = JsonConvert.SerializeObject(userHistory);
                Preferences.Set(AppPreferences.UserHistory.ToString(), userHistoryJson);
            }

            if (!string.IsNullOrEmpty(deviceId))
            {
                Preferences.Set(AppPreferences.DeviceId.ToString(), deviceId);
            }
        }

        /// <summary>
        /// Returns null for a null or empty value. With password "pw", "ACME/user1" and
        /// "user1@ACME" both give AccessCode "ACME" and AuthData "user1:pw". Only the first two
        /// pieces are used, so "a/b/c" gives "a" and "b". "a/b@c" takes the '/' branch and gives
        /// username "b@c".
        /// </summary>
        public static UserAuth GetAccessCode(string value, string passwordValue)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            else if (value.IndexOf("/", StringComparison.CurrentCulture) != -1)
            {
                var splitValue = value.Split('/');

                var userAuth = new UserAuth();

                if (splitValue != null && splitValue.Length > 0)
                {
                    DebugLog.WriteLine("Access Code is : " + splitValue[0]);
                    DebugLog.WriteLine("Username is : " + splitValue[1]);
                    userAuth.AccessCode = splitValue[0]?.Trim();
                    userAuth.AuthData = splitValue[1]?.Trim() + ":" + passwordValue;
                }

                return userAuth;
            }
            else if (value.IndexOf("\\", StringComparison.CurrentCulture) != -1)
            {
                var splitValue = value.Split('\\');

                var userAuth = new UserAuth();

                if (splitValue != null && splitValue.Length > 0)
                {
                    DebugLog.WriteLine("Access Code is : " + splitValue[0]);
                    DebugLog.WriteLine("Username is : " + splitValue[1]);
                    userAuth.AccessCode = splitValue[0]?.Trim();
                    userAuth.AuthData = splitValue[1]?.Trim() + ":" + passwordValue;
                }

                return userAuth;
            }
            else if (value.IndexOf("@", StringComparison.CurrentCulture) != -1)
            {
                // Here the pieces are swapped: index 1 becomes the access code and index 0 the
                // username.
                var splitValue = value.Split('@');

                var userAuth = new UserAuth();

                if (splitValue != null && splitValue.Length > 0)
                {
                    DebugLog.WriteLine("Access Code is : " + splitValue[1]);
                    DebugLog.WriteLine("Username is : " + splitValue[0]);
                    userAuth.AccessCode = splitValue[1]?.Trim();
                    userAuth.AuthData = splitValue[0]?.Trim() + ":" + passwordValue;
                }

                return userAuth;
            }

            // With no separator, "ACME" and password "pw" give AccessCode "ACME" and AuthData
            // "ACME:pw".
            return new UserAuth()
            {
                AccessCode = value?.Trim(),
                AuthData = value?.Trim() + ":" + passwordValue
            };
        }
    }
}
