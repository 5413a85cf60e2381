using BelraRo.Base;
using BelraRo.Behavior;
using BelraRo.Models.Entities;
using BelraRo.Resources;
using System.Net.Http;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InventoryCountSheetPage : BasePage
    {
    }
}
