using System;
using System.Globalization;
using BelraRo.Core.Enums;
using BelraRo.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BelraRo.Converters
{
    /// <summary>
    /// True for the job sort option (its display text) that matches the saved sort order.
    /// </summary>
    public class SortOptionToBoolean : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var sortOrder = Preferences.Get(AppPreferences.SortOption.ToString(), "");
            return Equals(value, AppResources.JobId) ? sortOrder == "ById" : sortOrder == "ByName";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
