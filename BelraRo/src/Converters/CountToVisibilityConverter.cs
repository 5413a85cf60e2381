/*
 * Value converter that answers whether a value holds items; its shared HasItems check is also used
 * by the inverse converters.
 */
using System;
using System.Globalization;
using System.Collections;
using Xamarin.Forms;

namespace BelraRo.Converters
{
    /// <summary>
    /// True when a collection (or a count) has items; null counts as empty.
    /// </summary>
    public class CountToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return HasItems(value);
        }

        internal static bool HasItems(object value)
        {
            // A boxed int is read as a count, so 0 or a negative number gives false.
            if (value is int count)
            {
                return count > 0;
            }
            // Only the first element is requested, so a lazy sequence is not fully enumerated; a
            // string is IEnumerable too, so non-empty text counts as having items.
            return value is IEnumerable items && items.GetEnumerator().MoveNext();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
