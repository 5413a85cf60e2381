using System;
using System.Globalization;
using Xamarin.Forms;

namespace BelraRo.Converters
{
    /// <summary>
    /// Shows a count sheet's item count as "Items : N"; a missing count reads as 0.
    /// </summary>
    public class InventoryCountToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Format("Items : {0}", value ?? 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
