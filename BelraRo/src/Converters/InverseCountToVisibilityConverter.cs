using System;
using System.Globalization;
using Xamarin.Forms;

namespace BelraRo.Converters
{
    /// <summary>
    /// True when a collection (or a count) is empty or null.
    /// </summary>
    public class InverseCountToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !CountToVisibilityConverter.HasItems(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
