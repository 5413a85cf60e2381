/*
 * Xamarin.Forms page built on BasePage, with its XAML compiled at build time.
 */
using BelraRo.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SystemFeaturePage : BasePage
    {
        public SystemFeaturePage()
        {
            // Builds the page's content from its XAML markup.
            InitializeComponent();
        }
    }
}
