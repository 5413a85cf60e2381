/*
 * Builds the item template for a list of picked images. Each item becomes a padded grid that holds
 * the image and a small close icon at its top-right corner. Tapping the image passes the item to
 * EditImageCommand, and tapping the icon passes it to DeleteAnImage. Both commands are read from
 * This rather than from the item, because the item itself is the image source.
 */
using BelraRo.Controls;
using BelraRo.Core;
using BelraRo.Core.Interfaces.Helpers;
using BelraRo.Core.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autofac;
using BelraRo.Interfaces;
using FFImageLoading.Svg.Forms;
using Xamarin.CommunityToolkit.Behaviors.Internals;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BelraRo.Views
{
    public partial class SelectImageAnswerTypeCell : CustomViewCell
    {
        DataTemplate CreateSelectedImageTemplate()
        {
            // The factory runs for each displayed item, so every item gets its own grid and
            // gesture recognizers.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Padding = new Thickness(10),
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                var image = new Image
                {
                    Aspect = Aspect.AspectFit,
                    WidthRequest = 100
                };
                image.SetDynamicResource(VisualElement.BackgroundColorProperty, "PageBackgroundColor");
                // Binding "." uses the bound item itself as the image source.
                image.SetBinding(Image.SourceProperty, new Binding("."));
                var editTap = new TapGestureRecognizer();
                editTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("EditImageCommand", source: This));
                editTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                image.GestureRecognizers.Add(editTap);
                grid.Children.Add(image);

                // TranslationX 10 and TranslationY -10 push the icon out into the grid's 10-unit
                // padding, so it sits on the image's corner.
                var closeIcon = new SvgCachedImage
                {
                    Margin = new Thickness(3),
                    HeightRequest = 20,
                    HorizontalOptions = LayoutOptions.End,
                    Source = "CloseRounded.svg",
                    TranslationX = 10,
                    TranslationY = -10,
                    VerticalOptions = LayoutOptions.Start,
                    WidthRequest = 20
                };
                var deleteTap = new TapGestureRecognizer();
                deleteTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("DeleteAnImage", source: This));
                // The tapped item becomes the command parameter, which identifies which image to
                // delete.
                deleteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                closeIcon.GestureRecognizers.Add(deleteTap);
                grid.Children.Add(closeIcon);

                return grid;
            });
        }
    }
}
