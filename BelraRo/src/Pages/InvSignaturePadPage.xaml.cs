/*
 * Xamarin.Forms page derived from BasePage; its constructor only loads the XAML layout.
 */
using BelraRo.Base;
using Xamarin.Forms;

namespace BelraRo.Pages
{
    public partial class InvSignaturePadPage : BasePage
    {
        public InvSignaturePadPage()
        {
            // Must run before any XAML-named element is used.
            InitializeComponent();
        }
    }
}
