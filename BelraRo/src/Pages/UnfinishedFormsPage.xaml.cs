/*
 * Declares a page that derives from BasePage and whose constructor only builds its XAML-defined
 * layout.
 */
using BelraRo.Base;
using BelraRo.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;

namespace BelraRo.Pages
{
	public partial class UnfinishedFormsPage : BasePage
    {
        public UnfinishedFormsPage()
        {
            InitializeComponent();
        }
    }
}
