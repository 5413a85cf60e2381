/*
 * Backs a XAML resource dictionary that is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BelraRo.Resources;
using BelraRo.Converters;
using Syncfusion.XForms.Buttons;

namespace BelraRo.Themes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DarkTheme : ResourceDictionary
    {
        public DarkTheme()
        {
            // Without this call, the dictionary holds none of the resources its XAML declares.
            InitializeComponent();
        }
    }
}
