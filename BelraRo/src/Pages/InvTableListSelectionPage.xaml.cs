using BelraRo.Base;
using Xamarin.Forms;
using BelraRo.Resources;

namespace BelraRo.Pages
{
    public partial class InvTableListSelectionPage : BasePage
    {
        /// <summary>
        /// Search, paging and selection work only through the XAML bindings, not here.
        /// </summary>
        public InvTableListSelectionPage()
        {
            // Required by the Forms framework to create the Visual Tree for this page
            InitializeComponent();
        }
    }
}
