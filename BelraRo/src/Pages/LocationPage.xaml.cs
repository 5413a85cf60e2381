/*
 * A page derived from BasePage whose only work is loading its XAML-defined content.
 */
using BelraRo.Base;
using BelraRo.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationPage : BasePage
    {
        public LocationPage()
        {
            InitializeComponent();
        }
    }
}
