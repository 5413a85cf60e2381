/*
 * Code-behind for a compiled XAML page built on BasePage.
 */
using BelraRo.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectCompanyPage : BasePage
    {
        public SelectCompanyPage()
        {
            // Loads the XAML; named elements are null before this call.
            InitializeComponent();
        }
    }
}
