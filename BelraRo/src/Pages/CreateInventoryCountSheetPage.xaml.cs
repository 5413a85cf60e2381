using BelraRo.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateInventoryCountSheetPage : BasePage
    {
        public CreateInventoryCountSheetPage()
        {
            InitializeComponent();
        }

        // The rows are built again, so they show the location picked on the page that closed.
        protected override void OnAppearing()
        {
            base.OnAppearing();
            RowsList.ItemsSource = null;
            RowsList.SetBinding(ListView.ItemsSourceProperty, "ListItems");
        }
    }
}
