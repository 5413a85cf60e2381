/*
 * Builds one list row as a ViewCell whose grid shows the item's title, last-updated date, detail,
 * optional reference and a form-type badge down the left column, with a "more" image and a sync
 * button sharing the top of the right column. Every control binds to the row item's properties,
 * except the long-press effect and the image's tap, which both reach the page's ShowOptionCommand
 * and pass the row item. The image's trigger and the button's visibility both depend on
 * IsSyncVisible, so the two controls swap places in that cell. A full-width separator closes the
 * row.
 */
using Xamarin.Forms;
using BelraRo.Base;
using BelraRo.Effects;
using BelraRo.Views;

namespace BelraRo.Pages
{
    public partial class UnsyncedFormsPage : BasePage
    {
        /// <summary>
        /// Each call builds a new control tree and returns it typed as object, so no control is
        /// shared between rows.
        /// </summary>
        private object LoadDataTemplate()
        {
            // Rows 0 to 4 hold the left-hand labels and the badge, and row 5 holds the separator.
            // Column 0 stretches for the text, column 1 sizes to the image or button, and column 2
            // is a fixed 15-unit gutter that only the separator spans.
            var grid = new Grid
            {
                Margin = new Thickness(20, 10, 10, 10),
                Padding = new Thickness(0),
                RowSpacing = 1,
                ColumnSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition {Width = GridLength.Auto},
                    new ColumnDefinition {Width = new GridLength(15)},
                }
            };
            // Source = this makes the path resolve against the page's BindingContext rather than
            // the row item. Path "." then hands the row item itself to the command.
            grid.SetBinding(LongPressedEffect.CommandProperty, new Binding { Source = this, Path = "BindingContext.ShowOptionCommand" });
            grid.SetBinding(LongPressedEffect.CommandParameterProperty, new Binding { Path = "." });

            // Font sizes are cast straight from application resources, so a missing key throws
            // KeyNotFoundException and a value that is not a double throws InvalidCastException.
            var title = new Label { FontFamily = GetResource<string>("SemiBold"), FontSize = (double)Application.Current.Resources["Font16"], HorizontalOptions = LayoutOptions.Start, HorizontalTextAlignment = TextAlignment.Start };
            title.SetBinding(Label.TextProperty, "Title");
            // A dynamic resource lets the colour follow later changes to the "TextDarkPrimary"
            // entry, unlike the colours read once for the badge text and the sync button.
            title.SetDynamicResource(Label.TextColorProperty, "TextDarkPrimary");
            title.VerticalOptions = LayoutOptions.Start;
            title.VerticalTextAlignment = TextAlignment.Center;
            grid.Children.Add(title, 0, 0);

            var date = new Label { FontFamily = GetResource<string>("Regular"), FontSize = (double)Application.Current.Resources["Small"], HorizontalOptions = LayoutOptions.Start, HorizontalTextAlignment = TextAlignment.Start };
            date.SetBinding(Label.TextProperty, "LastUpdated");
            date.SetDynamicResource(Label.TextColorProperty, "TextDarkSecondary");
            date.VerticalOptions = LayoutOptions.Start;
            date.VerticalTextAlignment = TextAlignment.Start;
            grid.Children.Add(date, 0, 1);

            var detail = new Label { FontFamily = GetResource<string>("Regular"), FontSize = (double)Application.Current.Resources["Small"], HorizontalOptions = LayoutOptions.Start, HorizontalTextAlignment = TextAlignment.Start };
            detail.SetBinding(Label.TextProperty, "Detail");
            detail.SetDynamicResource(Label.TextColorProperty, "TextDarkSecondary");
            detail.VerticalOptions = LayoutOptions.Start;
            detail.VerticalTextAlignment = TextAlignment.Start;
            grid.Children.Add(detail, 0, 2);

            var referenceNumber = new Label { FontFamily = GetResource<string>("Regular"), FontSize = (double)Application.Current.Resources["Small"], HorizontalOptions = LayoutOptions.Start, HorizontalTextAlignment = TextAlignment.Start };
            referenceNumber.SetBinding(Label.TextProperty, "FormReference");
            referenceNumber.SetDynamicResource(Label.TextColorProperty, "TextDarkSecondary");
            referenceNumber.VerticalOptions = LayoutOptions.Start;
            referenceNumber.VerticalTextAlignment = TextAlignment.Start;
            // Only this label has bound visibility, so the item decides through
            // IsFormReferenceVisible whether its reference is shown.
            referenceNumber.SetBinding(VisualElement.IsVisibleProperty, "IsFormReferenceVisible");
            grid.Children.Add(referenceNumber, 0, 3);

            // The badge keeps a fixed 70-unit width and rounded corners, and its label is centred
            // inside it.
            var formTypeFrame = new Frame
            {
                Margin = new Thickness(0, 5, 0, 0),
                Padding = new Thickness(2, 2, 2, 4),
                CornerRadius = 10,
                HasShadow = false,
                HorizontalOptions = LayoutOptions.Start,
                BackgroundColor = (Color)Application.Current.Resources["BrandColor"],
                WidthRequest = 70
            };

            var formType = new Label() { BackgroundColor = Color.Transparent, FontFamily = GetResource<string>("Regular"), FontSize = (double)Application.Current.Resources["Small"], HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center };
            formType.SetBinding(Label.TextProperty, "FormType");
            formType.TextColor = (Color)Application.Current.Resources["TextLightPrimary"];
            formType.VerticalOptions = LayoutOptions.Center;
            formType.VerticalTextAlignment = TextAlignment.Center;
            formTypeFrame.Content = formType;
            grid.Children.Add(formTypeFrame, 0, 4);

            // TranslationY moves the image 5 units down after layout, so the shift does not change
            // the height of row 0.
            var more = new CustomCachedImage
            {
                HeightRequest = 25,
                HorizontalOptions = LayoutOptions.End,
                Source = "more_green.png",
                IsVisible = true,
                VerticalOptions = LayoutOptions.Start,
                Aspect = Aspect.AspectFill,
                TranslationY = 5,
                WidthRequest = 25,
            };

            // A tap on the image runs the same command with the same parameter as a long press on
            // the whole row.
            var moreGestureRecognizer = new TapGestureRecognizer();
            moreGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding { Source = this, Path = "BindingContext.ShowOptionCommand" });
            moreGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding { Path = "." });
            more.GestureRecognizers.Add(moreGestureRecognizer);

            // While the bound IsSyncVisible matches the trigger's Value, the setter below sets the
            // image's IsVisible to false, and the sync button becomes visible under that same
            // condition.
            var trigger = new DataTrigger(typeof(CustomCachedImage));
            trigger.Binding = new Binding { Path = "IsSyncVisible" };
            trigger.Value = "True";

            var setter = new Setter
            {
                Property = VisualElement.IsVisibleProperty,
                Value = "False"
            };
            // This replaces the string set above with the result of the platform's visibility
            // converter, so the setter applies a converted value rather than the text "False".
            setter.Value = new Xamarin.Forms.VisualElement.VisibilityConverter().ConvertFromInvariantString("False");
            trigger.Setters.Add(setter);
            more.Triggers.Add(trigger);

            grid.Children.Add(more, 1, 0);

            var sync = new Xamarin.Forms.Button()
            {
                BackgroundColor = Color.Transparent
            };

            // The border colour comes from SyncText through a converter resource. If that resource
            // is not an IValueConverter, the as cast yields null and the binding runs with no
            // converter.
            sync.SetBinding(Button.BorderColorProperty, new Binding { Path = "SyncText", Converter = (Application.Current.Resources["StringToBorderColorConverter"] as Xamarin.Forms.IValueConverter) });
            sync.BorderWidth = 0.5;
            sync.SetBinding(VisualElement.IsVisibleProperty, new Binding { Path = "IsSyncVisible" });
            sync.SetBinding(Button.CommandProperty, new Binding { Path = "SyncCommand" });
            sync.SetBinding(Button.CommandParameterProperty, new Binding { Path = "." });
            sync.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button));
            // On iOS the button gets a fixed height here and a fixed 85-unit width below, while
            // other platforms size it from its content.
            if (Device.RuntimePlatform == Device.iOS)
                sync.HeightRequest = 40;
            sync.HorizontalOptions = LayoutOptions.End;
            sync.SetBinding(Button.TextProperty, new Binding { Path = "SyncText" });
            sync.TextColor = (Color)Application.Current.Resources["BrandColor"];
            sync.VerticalOptions = LayoutOptions.Center;
            if (Device.RuntimePlatform == Device.iOS)
                sync.WidthRequest = 85;
            // The right and bottom arguments are exclusive, so the button covers only column 1
            // across rows 0 to 3. It is centred over the text block and overlaps the image's cell.
            grid.Children.Add(sync, 1, 2, 0, 4);

            var seperator = new Xamarin.Forms.BoxView()
            {
                HeightRequest = 0.5,
                HorizontalOptions = LayoutOptions.Fill,
                Margin = new Thickness(0, 10, 0, 0),
                VerticalOptions = LayoutOptions.Start
            };
            // "SeperatorColor" is a dynamic resource, so the separator's background follows later
            // changes to that entry.
            seperator.SetDynamicResource(VisualElement.BackgroundColorProperty, "SeperatorColor");
            // The separator spans columns 0 to 2, the full width including the gutter, and sits in
            // row 5 only.
            grid.Children.Add(seperator, 0, 3, 5, 6);

            // The grid becomes the view of a ViewCell, and that cell is what the method returns.
            var cell = new ViewCell();
            cell.View = grid;
            return cell;
        }
    }
}
