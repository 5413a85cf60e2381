/*
 * Implements IAuthorizationPopup as a page whose logic lives in an AuthorizationPopupViewModel
 * bound as its context. ShowPopup gives the history and callback to that view model, then shows
 * popUpLayout; the handlers forward to it too.
 */
using BelraRo.Interfaces;
using BelraRo.Popups;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.Popups
{
    public partial class AuthorizationPopup : ContentPage, IAuthorizationPopup
    {
        public AuthorizationPopup()
        {
            InitializeComponent();
            // Every handler casts BindingContext back to this view model, so any other binding
            // context makes them throw.
            BindingContext = new AuthorizationPopupViewModel();
        }

        public void ShowPopup(BelraRo.Core.Models.UserHistory history, Action<BelraRo.Core.Models.UserHistory> action)
        {
            (BindingContext as AuthorizationPopupViewModel).ConfigureData(history, action);
            // Data is configured first so the popup opens already holding the history and
            // callback.
            popUpLayout.Show();
        }

        void TogglePasswordVisibility(object sender, EventArgs e)
        {
            (BindingContext as AuthorizationPopupViewModel).TogglePasswordVisibility();
        }

        private void PopUpLayoutClosed(object sender, EventArgs e)
        {
            (BindingContext as AuthorizationPopupViewModel).PopUpLayoutClosed(sender, e);
        }
        private void PopUpLayoutOpened(object sender, EventArgs e)
        {
            (BindingContext as AuthorizationPopupViewModel).PopUpLayoutOpened(sender, e);
        }
    }
}
