/*
 * Page on BasePage with compiled XAML, loaded by InitializeComponent; it has no behaviour of its
 * own.
 */
using BelraRo.Base;
using Xamarin.Forms.Xaml;

namespace BelraRo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DrawerMenuPage : BasePage
    {
        public DrawerMenuPage()
        {
            InitializeComponent();
        }
    }
}
