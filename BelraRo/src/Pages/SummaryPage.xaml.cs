/*
 * Code-behind for a page whose XAML holds a PDF viewer, shown with its built-in toolbar turned
 * off.
 */
using BelraRo.Base;
using BelraRo.ViewModels;
using Syncfusion.SfPdfViewer.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace BelraRo.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SummaryPage : BasePage
	{
		public SummaryPage()
		{
			InitializeComponent();
			// This must follow InitializeComponent, which assigns pdfViewerControl from the XAML
			// markup.
			this.pdfViewerControl.Toolbar.Enabled = false;
		}
	}
}
