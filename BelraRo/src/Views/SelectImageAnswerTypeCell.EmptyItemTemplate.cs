/*
 * Gives the cell a static data template whose items render as a transparent box with zero height
 * and width, so they take no visible space.
 */
using BelraRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BelraRo.Resources;
using Plugin.Media;
using Acr.UserDialogs;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;
using Xamarin.Essentials;

namespace BelraRo.Views
{
    public partial class SelectImageAnswerTypeCell : CustomViewCell
    {
        private static DataTemplate EmptyItemTemplate
        {
            get
            {
                // Each read of the property builds a new template, and each item made from it gets
                // its own BoxView.
                return new DataTemplate(() => new BoxView
                {
                    HeightRequest = 0d,
                    WidthRequest = 0d,
                    Color = Color.Transparent
                });
            }
        }
    }
}
