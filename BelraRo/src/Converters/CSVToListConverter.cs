/*
 * Value converter that turns a comma-separated string into a List of its parts; null or non-string
 * input gives an empty list, and ConvertBack is unsupported.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace BelraRo.Converters
{
    /// <summary>
    /// Splits comma-separated text into its non-empty parts.
    /// </summary>
    public class CSVToListConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Parts are not trimmed: "a, b,,c" gives "a", " b" and "c".
            return (value as string)?.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList() ?? new List<string>();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
