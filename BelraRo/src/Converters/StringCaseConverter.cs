/*
 * Value converter that changes the case of a value's text, as chosen by the converter parameter;
 * null input gives null, and ConvertBack is unsupported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace BelraRo.Converters
{
    /// <summary>
    /// Upper-cases the text, or lower-cases it when the parameter is "Lower".
    /// </summary>
    public class StringCaseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value?.ToString();
            // The parameter check ignores case, so "lower" works too; ToUpper and ToLower use the
            // current culture rather than the binding's culture argument.
            return string.Equals(parameter as string, "Lower", StringComparison.OrdinalIgnoreCase) ? text?.ToLower() : text?.ToUpper();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
