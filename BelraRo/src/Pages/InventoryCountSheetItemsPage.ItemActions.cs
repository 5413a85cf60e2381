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

                // Each icon shows only when the bound entry allows its action (IsEditable,
                // IsDeletable). The command comes from the list view's BindingContext because each
                // row's context is the entry itself, which is passed as the parameter.
                actions.Children.Add(ActionLabel(Color.LightGray, "\uF044", "IsEditable", "BindingContext.ItemEditCommand"));
                actions.Children.Add(ActionLabel(Color.Red, "\uF2ED", "IsDeletable", "BindingContext.ItemDeleteCommand"));

                grid.Children.Add(actions);
                return grid;
            });
        }

        private Label ActionLabel(Color background, string glyph, string visibleWhen, string commandPath)
        {
            var label = new Label
            {
                BackgroundColor = background,
                FontFamily = (string)FindResource("FontAwesomeRegular"),
                FontSize = (double)FindResource("TitleIconSize"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = glyph,
                TextColor = (Color)FindResource("BrandColor"),
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            label.SetBinding(VisualElement.IsVisibleProperty, new Binding(visibleWhen));
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(commandPath, source: inventoryListView));
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            label.GestureRecognizers.Add(tap);
            return label;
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
