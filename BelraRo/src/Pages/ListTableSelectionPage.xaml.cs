/*
 * Code-behind for a XAML page that derives from Base.BasePage, with its markup compiled at build
 * time.
 */
using BelraRo.Behaviors;
using BelraRo.Resources;
using BelraRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListTableSelectionPage : Base.BasePage
    {
        #region - Constructors -

        public ListTableSelectionPage()
        {
            // Builds the controls declared in the page's XAML; without this call none of them
            // would be created.
            InitializeComponent();
        }

        #endregion
    }
}
