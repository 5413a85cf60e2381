/*
 * A Xamarin.Forms page built on BasePage, with its XAML compiled at build time.
 */
namespace BelraRo.Pages {
    using BelraRo.Base;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TableListSelectionPage : BasePage {
        public TableListSelectionPage() {
            // Builds the page's XAML layout; nothing in the page exists before this runs.
            this.InitializeComponent();
        }
    }
}
