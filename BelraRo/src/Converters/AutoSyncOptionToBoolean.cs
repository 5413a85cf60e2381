using System;
using System.Globalization;
using BelraRo.Core.Enums;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BelraRo.Converters
{
    /// <summary>
    /// True for the auto-sync interval (minutes) that matches the saved one; 60 when none is saved.
    /// </summary>
    public class AutoSyncOptionToBoolean : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.ToString() == Preferences.Get(AppPreferences.AutoSyncSetting.ToString(), 60.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
