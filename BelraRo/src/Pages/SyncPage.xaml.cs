/*
 * Xamarin.Forms page whose constructor only builds the layout declared in its XAML.
 */
using BelraRo.Base;
using BelraRo.Helpers;
using BelraRo.ViewModels;
using Xamarin.Forms;

namespace BelraRo.Pages
{
    public partial class SyncPage : BasePage
    {
        public SyncPage()
        {
            // Builds the XAML-declared controls, so it must run before any of them are used.
            InitializeComponent();
        }
    }
}
