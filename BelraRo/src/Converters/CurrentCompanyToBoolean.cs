/*
 * Value converter that compares a value's text to the saved ClientName preference; ConvertBack is
 * unsupported.
 */
using System;
using System.Globalization;
using BelraRo.Core.Enums;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BelraRo.Converters
{
    /// <summary>
    /// True for the client name of the company currently selected.
    /// </summary>
    public class CurrentCompanyToBoolean : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Ordinal, case-sensitive match. With no saved name only an empty string value
            // matches, and a null value never does.
            return string.Equals(value?.ToString(), Preferences.Get(AppPreferences.ClientName.ToString(), ""));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
