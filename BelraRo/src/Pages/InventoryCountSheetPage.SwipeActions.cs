/*
 * Builds the per-row action view for the inventory list: a grid holding a horizontal stack with an
 * edit label and a delete label. Each label shows or hides from a flag on the row item, and a tap
 * sends that row item to an edit or delete command on the list view's binding context.
 */
using BelraRo.Base;
using BelraRo.Converters;
using BelraRo.Helpers;
using BelraRo.Resources;
using BelraRo.Views;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.Pages
{
    public partial class InventoryCountSheetPage : BasePage
    {
        /// <summary>
        /// Each call returns a new view tree. Inside a row, the binding context is the row item, so
        /// bindings without an explicit source resolve against that item.
        /// </summary>
        object LoadDataTemplate()
        {
            var editLabel = new Label
            {
                BackgroundColor = Color.LightGray,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "\uF044",
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
            };
            // Dynamic resources keep the font, size and color tied to these resource keys, so
            // replacing the resources at runtime restyles the label without rebuilding it.
            editLabel.SetDynamicResource(Label.FontFamilyProperty, "FontAwesomeRegular");
            editLabel.SetDynamicResource(Label.FontSizeProperty, "TitleIconSize");
            editLabel.SetDynamicResource(Label.TextColorProperty, "BrandColor");
            // When the row item's IsEditable is false, the label is hidden and the delete label
            // takes the remaining width.
            editLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEditable"));

            var editTap = new TapGestureRecognizer();
            // The command is read from inventoryListView's BindingContext because the row's own
            // context is the item. The "." parameter binding passes the whole row item to the
            // command.
            editTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ItemEditCommand", source: inventoryListView));
            editTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            editLabel.GestureRecognizers.Add(editTap);

            var deleteLabel = new Label
            {
                BackgroundColor = Color.Red,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "\uF2ED",
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
            };
            deleteLabel.SetDynamicResource(Label.FontFamilyProperty, "FontAwesomeRegular");
            deleteLabel.SetDynamicResource(Label.FontSizeProperty, "TitleIconSize");
            deleteLabel.SetDynamicResource(Label.TextColorProperty, "BrandColor");
            // Visibility and the tap handling follow the edit label's pattern, using IsDeletable
            // and ItemDeleteCommand instead.
            deleteLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsDeletable"));

            var deleteTap = new TapGestureRecognizer();
            deleteTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ItemDeleteCommand", source: inventoryListView));
            deleteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            deleteLabel.GestureRecognizers.Add(deleteTap);

            return new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    new StackLayout
                    {
                        // Because both labels fill and expand, they share the row's width when
                        // both are visible. The spacing of 1 leaves a thin gap between them.
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Orientation = StackOrientation.Horizontal,
                        Spacing = 1.00,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Children =
                        {
                            editLabel,
                            deleteLabel,
                        }
                    }
                }
            };
        }
    }
}
