/*
 * Code-behind for a build-time-compiled XAML page whose constructor only loads that markup.
 */
using BelraRo.Base;
using Xamarin.Forms.Xaml;

namespace BelraRo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PdfViewerPage : BasePage
    {
        public PdfViewerPage()
        {
            InitializeComponent();
        }
    }
}
