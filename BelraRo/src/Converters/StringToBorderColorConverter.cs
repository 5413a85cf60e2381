using System;
using System.Globalization;
using BelraRo.Resources;
using Xamarin.Forms;

namespace BelraRo.Converters
{
    /// <summary>
    /// Red border for a form that needs a resync, brand colour otherwise.
    /// </summary>
    public class StringToBorderColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Equals(value, AppResources.Resync) ? Application.Current.Resources["DestructiveRed"] : Application.Current.Resources["BrandColor"];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
