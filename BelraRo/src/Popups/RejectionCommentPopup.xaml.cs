/*
 * Shows a popup for collecting a rejection comment, with all of its logic kept in a view model
 * created in the constructor. ShowPopup passes the caller's callback to that view model before
 * showing the layout, and the layout's open and close events are passed on to it.
 */
using BelraRo.Interfaces;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RejectionCommentPopup : ContentPage, IRejectionCommentPopup
    {
        public RejectionCommentPopup()
        {
            InitializeComponent();
            // The handlers below cast BindingContext back to this view model type, so assigning a
            // different type would make those casts yield null.
            BindingContext = new RejectionCommentPopupViewModel();
        }

        public void ShowPopup(Action<string, bool> action)
        {
            (BindingContext as RejectionCommentPopupViewModel).ConfigureData(action);
            // The callback is configured first so that it is already in place when the layout
            // opens.
            popUpLayout.Show(false);
        }

        private void PopUpLayoutClosed(object sender, EventArgs e)
        {
            (BindingContext as RejectionCommentPopupViewModel).PopUpLayoutClosed(sender, e);
        }

        private void PopUpLayoutOpened(object sender, EventArgs e)
        {
            (BindingContext as RejectionCommentPopupViewModel).PopUpLayoutOpened(sender, e);
        }
    }
}
