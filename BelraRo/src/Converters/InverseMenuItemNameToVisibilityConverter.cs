/*
 * Value converter that is false only for text equal to the system features menu name.
 */
using System;
using System.Globalization;
using BelraRo.Resources;
using Xamarin.Forms;

namespace BelraRo.Converters
{
    /// <summary>
    /// True for every drawer menu item except the section header.
    /// </summary>
    public class InverseMenuItemNameToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Ordinal comparison that ignores case, so a title that differs only in letter case
            // still counts as the header and gives false.
            return !string.Equals(value?.ToString(), AppResources.SystemFeaturesMenuName, StringComparison.OrdinalIgnoreCase);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
