/*
 * A BasePage subclass whose constructor only loads its XAML-declared layout.
 */
using BelraRo.Base;
using BelraRo.ViewModels;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace BelraRo.Pages
{
    public partial class CategoryPage : BasePage
    {
        public CategoryPage()
        {
            // Must run first so that elements named in the XAML exist.
            InitializeComponent();
        }
    }
}
