/*
 * Stores and reads string settings in Xamarin.Essentials Preferences. Values are saved under any
 * name but read back by the AppPreferences name, and an empty or missing value reads as null.
 */
using BelraRo.Core.Enums;
using BelraRo.Core.Interfaces;
using Xamarin.Essentials;

namespace BelraRo.Core.Services
{
    public class SettingService : ISettingService
    {
        #region Constructors 
        public SettingService()
        { }
        #endregion

        #region API(ISettingService) calls
        public void SavePreferences(string name, string value)
        {
            Preferences.Set(name, value);
        }

        public string GetPreferences(AppPreferences setting)
        {
            var value = Preferences.Get(setting.ToString(), "");
            return string.IsNullOrEmpty(value) ? null : value;
        }
        #endregion
    }
}
