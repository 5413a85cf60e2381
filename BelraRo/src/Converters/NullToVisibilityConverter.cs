using System;
using System.Globalization;
using Xamarin.Forms;

namespace BelraRo.Converters
{
    /// <summary>
    /// True when the value is set; null and the empty string count as not set.
    /// </summary>
    public class NullToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !string.IsNullOrEmpty(value?.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
