using BelraRo.Base;
using Xamarin.Forms;
using BelraRo.Resources;

namespace BelraRo.Pages
{
    public partial class InvTableListSelectionPage : BasePage
    {
        /// <summary>
        /// All behaviour comes from the XAML bindings; this class adds no logic.
        /// </summary>
        public InvTableListSelectionPage()
        {
            // Required by the Forms framework to create the Visual Tree for this page
            InitializeComponent();
        }
    }
}
