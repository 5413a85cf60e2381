using System;
using System.Globalization;
using Xamarin.Forms;

namespace BelraRo.Converters
{
    /// <summary>
    /// Values: IsBusy, then a collection. True when not busy and the collection is empty, to show
    /// the empty state only once loading is over.
    /// </summary>
    public class InverseCountToVisibilityMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return !(values[0] is bool isBusy && isBusy) && !CountToVisibilityConverter.HasItems(values[1]);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
