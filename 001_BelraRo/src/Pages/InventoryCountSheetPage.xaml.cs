using BelraRo.Base;
using BelraRo.Core.Models;
using Syncfusion.ListView.XForms;
using SwipeStartedEventArgs = Syncfusion.ListView.XForms.SwipeStartedEventArgs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InventoryCountSheetPage : BasePage
    {
        public InventoryCountSheetPage()
        {
            InitializeComponent();

            SetupUi();
        }

        public void SetupUi()
        {


        }

        /// <summary>
        /// SwipeOffset is shared by the whole list, so it is set on each swipe start to fit that
        /// sheet; items that are not InvMobile_Header keep the last offset.
        /// </summary>
        private void ListView_SwipeStarted(object sender, SwipeStartedEventArgs e)
        {
            var vm = BindingContext as ViewModels.InventoryCountSheetViewModel;

       
            if (e.ItemData is InvMobile_Header)
            {
                var inventory = e.ItemData as InvMobile_Header;

                // No swiping while selecting items.
                if (vm.IsSelection)
                {
                    e.Cancel = true;
                    return;
                }

                // Each action is 75 wide, so both need 150.
                if (inventory.IsEditable && inventory.IsDeletable)
                {
                    // Both Edit and Delete
                    inventoryListView.SwipeOffset = 150;
                    return;
                }
                else if (inventory.IsEditable && !inventory.IsDeletable)
                {
                    // Edit only
                    inventoryListView.SwipeOffset = 75;
                    return;
                }
                else if (!inventory.IsEditable && inventory.IsDeletable)
                {
                    // delete only
                    inventoryListView.SwipeOffset = 75;
                    return;
                }
                // Neither action is allowed, so nothing is revealed.
                e.Cancel = true;
            }

        }
    }
}
