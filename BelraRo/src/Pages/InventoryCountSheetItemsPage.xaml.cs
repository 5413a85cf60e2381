/*
 * Code-behind for a Syncfusion list of count sheet items. The constructor sets the row and
 * right-swipe templates, the swipe handler sizes the swipe area from each row's edit and delete
 * flags, and taps are passed to the page's view model.
 */
using BelraRo.Core.Models;
using BelraRo.Base;
using Syncfusion.ListView.XForms;

namespace BelraRo.Pages
{
    public partial class InventoryCountSheetItemsPage : BasePage
    {
        public InventoryCountSheetItemsPage()
        {
            InitializeComponent();
            // Each row template is built by ItemRowTemplate.LoadDataTemplate, with this page
            // passed as its only parent value.
            inventoryListView.ItemTemplate = new Xamarin.Forms.DataTemplate(new ItemRowTemplate { parentValues = new object[] { this } }.LoadDataTemplate);
            inventoryListView.RightSwipeTemplate = CreateItemActionsTemplate();
        }

        private void ListView_SwipeStarted(object sender, SwipeStartedEventArgs e)
        {
            // This event is called when an item's swiping action is started by using the bounded gestures as Left-to-Right and Right-to-Left swipes.

            if (e.ItemData is InvMobile_HeaderDetails)
            {
                var itemData = e.ItemData as InvMobile_HeaderDetails;
                // The reveal width is 75 per allowed action, so 150 when both are allowed and 75
                // when one is.
                if (itemData.IsEditable && itemData.IsDeletable)
                {
                    inventoryListView.SwipeOffset = 150;
                }
                else if (itemData.IsEditable && !itemData.IsDeletable)
                {
                    inventoryListView.SwipeOffset = 75;
                }
                else if(!itemData.IsEditable && itemData.IsDeletable)
                {
                    inventoryListView.SwipeOffset = 75;
                }
                else
                {
                    // With neither action allowed the swipe is cancelled; items of other types
                    // keep the last SwipeOffset.
                    e.Cancel = true;
                }
                
            }

        }

        /// <summary>
        /// BindingContext must be an InventoryCountSheetItemsViewModel, which handles the tap.
        /// </summary>
        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            (BindingContext as ViewModels.InventoryCountSheetItemsViewModel).TapCommandHandler(sender, e);
        }
    }
}
