using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.Resources
{
    /// <summary>
    /// XAML markup {res:Translate Key}: the AppResources string with that key.
    /// </summary>
    [ContentProperty(nameof(Text))]
    public class TranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return AppResources.ResourceManager.GetString(Text, AppResources.Culture);
        }
    }
}
