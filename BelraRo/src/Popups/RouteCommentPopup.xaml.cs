/*
 * Page that hosts a popup layout with a view model it creates itself; callers set the message
 * text, then show the popup with a callback for the result.
 */
using System;
using BelraRo.Interfaces;
using BelraRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RouteCommentPopup : ContentPage, IRouteCommentPopup
    {
        public RouteCommentPopup()
        {
            InitializeComponent();
            BindingContext = new RouteCommentPopupViewModel();
        }

        public void DisplayContext(string title)
        {
            (BindingContext as RouteCommentPopupViewModel).ConformationMessage = title;
        }

        /// <summary>
        /// The callback is stored in the view model before the layout is shown, so the popup's
        /// buttons already have a target when it appears.
        /// </summary>
        public void ShowPopup(Action<string, bool> action)
        {
            (BindingContext as RouteCommentPopupViewModel).ConfigureData(action);
            popUpLayout.Show(false);
        }

        private void PopUpLayoutClosed(object sender, EventArgs e)
        {
            (BindingContext as RouteCommentPopupViewModel).PopUpLayoutClosed(sender, e);
        }

        private void PopUpLayoutOpened(object sender, EventArgs e)
        {
            (BindingContext as RouteCommentPopupViewModel).PopUpLayoutOpened(sender, e);
        }
    }
}
