/*
 * Extracts the Url from WebView navigation event arguments for a binding. Both the navigating and
 * the navigated argument types are handled.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace BelraRo.Converters
{
    public class WebNavigationEventArgsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is WebNavigatingEventArgs webNavigatingEventArgs)
            {
                return webNavigatingEventArgs.Url;
            }
            else if (value is WebNavigatedEventArgs webNavigatedEventArgs)
            {
                return webNavigatedEventArgs.Url;
            }
            else
            {
                // Any other value, including null, becomes an empty string rather than null.
                return string.Empty;
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
