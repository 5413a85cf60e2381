/*
 * Builds, in code, the view shown for each image in the cell's list, as a grid that stacks four
 * layers in the order they are added: the image, a close icon, a dark overlay and a round badge
 * holding a button. The item itself (binding ".") is both the image source and the parameter for
 * every command. Commands, button text and visibility flags bind to the owning cell, so all items
 * share them. Taps on the grid, the badge or the button raise ShowAllImagesCommand, and a tap on
 * the close icon raises DeleteAnImage.
 */
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;

namespace BelraRo.Views
{
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Views/AnswerTypes/SelectImageAnswerTypeCell.xaml")]
    public partial class SelectImageAnswerTypeCell : global::BelraRo.Views.CustomViewCell
    {
        /// <summary>
        /// Keeps the cell so that bindings made for each item can point at the cell's properties,
        /// while the item stays the binding context.
        /// </summary>
        private sealed class ImageTemplate
        {
            private readonly SelectImageAnswerTypeCell owner;

            internal ImageTemplate(SelectImageAnswerTypeCell owner)
            {
                this.owner = owner;
            }

            /// <summary>
            /// Each call builds a new, independent view tree, and the object return type fits the
            /// Func&lt;object&gt; shape a DataTemplate takes.
            /// </summary>
            internal object LoadDataTemplate()
            {
                Grid grid = new Grid
                {
                    Padding = new Thickness(10),
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                TapGestureRecognizer showAllTap = new TapGestureRecognizer();
                // Giving the cell as source resolves the command on the cell; the parameter
                // binding on the next line has no source, so it passes the tapped item.
                showAllTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ShowAllImagesCommand", source: owner));
                showAllTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                grid.GestureRecognizers.Add(showAllTap);

                CustomCachedImage image = new CustomCachedImage();
                image.SetValue(CachedImage.AspectProperty, Aspect.AspectFill);
                // Reads the resource once at build time, so later changes to it are not picked up,
                // unlike the dynamic resource on the badge.
                image.BackgroundColor = (Color)Application.Current.Resources["BrandColorLight"];
                image.SetBinding(CachedImage.SourceProperty, new Binding("."));
                image.WidthRequest = 100;
                grid.Children.Add(image);

                // End and start alignment puts the icon in the top-right corner, and the 10-unit
                // shifts move it into the grid's 10-unit padding.
                SvgCachedImage closeImage = new SvgCachedImage
                {
                    Margin = new Thickness(3),
                    HeightRequest = 20,
                    HorizontalOptions = LayoutOptions.End,
                    TranslationX = 10,
                    TranslationY = -10,
                    VerticalOptions = LayoutOptions.Start,
                    WidthRequest = 20
                };
                // Converts the file name to a source once, with no binding, so every item shows
                // the same icon.
                closeImage.SetValue(CachedImage.SourceProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("CloseRounded.svg"));
                // The flag comes from the cell, so the icons on all items show or hide together.
                closeImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsCrossVisible", BindingMode.TwoWay, source: owner));

                TapGestureRecognizer deleteTap = new TapGestureRecognizer();
                deleteTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("DeleteAnImage", source: owner));
                deleteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                closeImage.GestureRecognizers.Add(deleteTap);
                grid.Children.Add(closeImage);

                // The alpha of about 0.31 dims the image with translucent black.
                BoxView overlay = new BoxView
                {
                    CornerRadius = new CornerRadius(0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Color = new Color(0, 0, 0, 0.3137255)
                };
                // Shares IsBadgeVisible with the badge, so the overlay and the badge appear
                // together.
                overlay.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBadgeVisible", BindingMode.TwoWay, source: owner));
                grid.Children.Add(overlay);

                // A 40×40 frame with a corner radius of 20 is drawn as a circle.
                Frame badge = new Frame
                {
                    Padding = new Thickness(0),
                    CornerRadius = 20,
                    HasShadow = false,
                    HeightRequest = 40,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 40
                };
                // Follows later changes to PageBackgroundColor.
                badge.SetDynamicResource(VisualElement.BackgroundColorProperty, "PageBackgroundColor");
                badge.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBadgeVisible", BindingMode.TwoWay, source: owner));

                // Makes a tap anywhere on the badge act like the button inside it.
                TapGestureRecognizer badgeTap = new TapGestureRecognizer();
                badgeTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ShowAllImagesCommand", source: owner));
                badgeTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                badge.GestureRecognizers.Add(badgeTap);

                Button labelMore = new Button
                {
                    HorizontalOptions = LayoutOptions.Center,
                    TextColor = (Color)Application.Current.Resources["BrandColor"],
                    VerticalOptions = LayoutOptions.Center,
                    TranslationY = 0,
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    BackgroundColor = Color.Transparent,
                    StyleId = "LabelMore"
                };
                labelMore.SetBinding(Button.TextProperty, new Binding("MoreImagesText", source: owner));
                labelMore.SetBinding(Button.CommandProperty, new Binding("ShowAllImagesCommand", source: owner));
                labelMore.SetBinding(Button.CommandParameterProperty, new Binding("."));

                // A new name scope for each grid lets every item register "LabelMore" without
                // clashing with the other items.
                Xamarin.Forms.Internals.INameScope nameScope = new Xamarin.Forms.Internals.NameScope();
                Xamarin.Forms.Internals.NameScope.SetNameScope(grid, nameScope);
                nameScope.RegisterName("LabelMore", labelMore);

                badge.Content = labelMore;
                // Added last, so the badge is drawn above the overlay.
                grid.Children.Add(badge);

                return grid;
            }
        }
    }
}
