using BelraRo.Base;
using BelraRo.Helpers;
using BelraRo.Resources;
using BelraRo.ViewModels;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InventoryCountSheetItemsPage : BasePage
    {
        private DataTemplate CreateItemActionsTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                var actions = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 1,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                var editLabel = new Label
                {
                    BackgroundColor = Color.LightGray,
                    FontFamily = (string)FindResource("FontAwesomeRegular"),
                    FontSize = (double)FindResource("TitleIconSize"),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Text = "\uF044",
                    TextColor = (Color)FindResource("BrandColor"),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // The icon is shown only when the bound entry's IsEditable is true.
                editLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEditable"));
                var editTap = new TapGestureRecognizer();
                // The command comes from the list view's BindingContext because each row's context
                // is the entry itself, which is passed as the parameter.
                editTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ItemEditCommand", source: inventoryListView));
                editTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                editLabel.GestureRecognizers.Add(editTap);
                actions.Children.Add(editLabel);

                var deleteLabel = new Label
                {
                    BackgroundColor = Color.Red,
                    FontFamily = (string)FindResource("FontAwesomeRegular"),
                    FontSize = (double)FindResource("TitleIconSize"),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Text = "\uF2ED",
                    TextColor = (Color)FindResource("BrandColor"),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // The delete icon shows only when the entry's IsDeletable is true.
                deleteLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsDeletable"));
                var deleteTap = new TapGestureRecognizer();
                deleteTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ItemDeleteCommand", source: inventoryListView));
                deleteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                deleteLabel.GestureRecognizers.Add(deleteTap);
                actions.Children.Add(deleteLabel);

                grid.Children.Add(actions);
                return grid;
            });
        }

        /// <summary>
        /// Page resources take precedence; otherwise the application dictionary is used, whose
        /// indexer throws if the key is missing there too.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return ForPlatform(value);
            return ForPlatform(Application.Current.Resources[key]);
        }

        // A per-platform value is taken for this platform, as XAML does.
        private static object ForPlatform(object value) => value is OnPlatform<string> text ? (string)text : value is OnPlatform<double> size ? (double)size : value;
    }
}
