/*
 * Gives the page a data template that renders an empty, transparent box 15 units tall, which
 * leaves blank vertical space wherever the template is used.
 */
using Plugin.Media;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;
using BelraRo.Base;
using System.Runtime.CompilerServices;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using Syncfusion.SfListView.XForms;
namespace BelraRo.Pages
{
    public partial class InventoryCountSheetItemsPage : BasePage
    {
        private DataTemplate SpacerTemplate
        {
            get
            {
                // Each read of the property returns a new template, and its factory builds a new
                // BoxView each time it renders, so no view is shared.
                return new DataTemplate(() => new BoxView
                {
                    BackgroundColor = Color.Transparent,
                    HeightRequest = 15d
                });
            }
        }
    }
}
