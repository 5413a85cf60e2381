using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace BelraRo.Converters
{
    /// <summary>
    /// Lists each question once, in order, so one question object never makes two rows.
    /// </summary>
    public class FormsListToDistinctFormListConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as IEnumerable<object>)?.Distinct().ToList();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
