using System;
using System.Globalization;
using Xamarin.Forms;

namespace BelraRo.Converters
{
    /// <summary>
    /// True gives the brand colour; false gives transparent for a tab marker (parameter "Tab"),
    /// else the grey of a disabled item.
    /// </summary>
    public class BoolToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool flag && flag)
            {
                return Application.Current.Resources["BrandColor"];
            }
            return Equals(parameter, "Tab") ? Color.Transparent : Application.Current.Resources["LightGrayColor"];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
