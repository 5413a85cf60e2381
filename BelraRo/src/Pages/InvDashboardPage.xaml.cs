/*
 * Defines a Xamarin.Forms page on BasePage whose constructor only loads its compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BelraRo.Base;
using BelraRo.Resources;

namespace BelraRo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InvDashboardPage : BasePage
    {
        public InvDashboardPage(){
            InitializeComponent();
        }
    }
}
