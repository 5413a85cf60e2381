/*
 * Inverts a bool for bindings: true gives false and false gives true. A null value gives false,
 * and a non-null value that is not a bool makes the cast throw.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace BelraRo.Converters
{
    public class TabViewVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return false;
            }
            if ((bool)value)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Throws, so this converter works only for one-way bindings.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
