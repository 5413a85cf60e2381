using BelraRo.Base;
using BelraRo.Helpers;
using BelraRo.Resources;
using BelraRo.ViewModels;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InventoryCountSheetItemsPage : BasePage
    {

    }
}
