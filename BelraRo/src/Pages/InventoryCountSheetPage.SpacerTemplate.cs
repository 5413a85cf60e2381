/*
 * Builds a data template whose items are blank, transparent boxes of fixed height, giving vertical
 * spacing with nothing visible.
 */
using System.Diagnostics.CodeAnalysis;
using BelraRo.Base;
using BelraRo.Services;
using BelraRo.ViewModels;
using BelraRo.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.Pages
{
    public partial class InventoryCountSheetPage : BasePage
    {
        private DataTemplate CreateSpacerTemplate()
        {
            // The factory runs each time the template creates content, so every spacer gets its
            // own new BoxView instead of sharing one.
            return new DataTemplate(() => new BoxView
            {
                BackgroundColor = Color.Transparent,
                HeightRequest = 15d
            });
        }
    }
}
