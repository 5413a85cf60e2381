/*
 * Builds the category page's view tree in code: a title bar of tappable icon-and-caption stacks, a
 * header showing the form title, the category list and a hidden route button. Taps and data bind
 * by property path to the page's binding context, which supplies the commands and the list.
 * Resources resolve through FindStaticResource, page first.
 */
using BelraRo.Base;
using BelraRo.Resources;
using Xamarin.Forms;

namespace BelraRo.Pages
{
    public partial class CategoryPage : BasePage
    {
        private void InitializeComponent()
        {
            double microSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label));
            var brandColor = (Color)FindStaticResource("BrandColor");

            NavigationPage.SetHasNavigationBar(this, true);

            var titleGrid = new Grid
            {
                Margin = new Thickness(0, 0, 10, 0),
                ColumnSpacing = 20
            };
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var exitStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = -1,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(exitStack, 0);
            exitStack.GestureRecognizers.Add(CreateTap("ExitFormCommand"));
            exitStack.Children.Add(new Label
            {
                TranslationY = 2,
                FontFamily = (string)FindStaticResource("FontAwesomeSolid"),
                FontSize = 26,
                HorizontalOptions = LayoutOptions.Center,
                Text = "\uF00D",
                TextColor = brandColor,
                VerticalOptions = LayoutOptions.Center
            });
            exitStack.Children.Add(new Label
            {
                FontSize = microSize,
                Text = AppResources.Cancel,
                TextColor = brandColor
            });
            titleGrid.Children.Add(exitStack);

            var middleStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 20,
                Orientation = StackOrientation.Horizontal
            };
            Grid.SetColumn(middleStack, 2);

            var routeStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 1,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            routeStack.SetBinding(VisualElement.IsVisibleProperty, "IsRouteEnable");
            routeStack.GestureRecognizers.Add(CreateTap("RouteCommand"));
            routeStack.Children.Add(new Label
            {
                FontFamily = (string)FindStaticResource("FontAwesomeSolid"),
                FontSize = (double)FindStaticResource("TitleIconSize"),
                HorizontalOptions = LayoutOptions.Center,
                TranslationX = 2,
                Text = "\uF56E",
                TextColor = brandColor,
                VerticalOptions = LayoutOptions.Center
            });
            routeStack.Children.Add(new Label
            {
                FontSize = microSize,
                Text = AppResources.Route,
                TextColor = brandColor
            });
            middleStack.Children.Add(routeStack);

            var copyStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 1,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            copyStack.SetBinding(VisualElement.IsVisibleProperty, "IsCopyVisible");
            copyStack.GestureRecognizers.Add(CreateTap("CopyCommand"));
            var copyIcon = new Label
            {
                FontFamily = (string)FindStaticResource("FontAwesomeRegular"),
                FontSize = 22,
                Text = "\uF0C5",
                TextColor = brandColor,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(copyIcon, 2);
            copyStack.Children.Add(copyIcon);
            copyStack.Children.Add(new Label
            {
                FontSize = microSize,
                Text = AppResources.Copy,
                TextColor = brandColor
            });
            middleStack.Children.Add(copyStack);
            var summaryStack = new StackLayout { Spacing = 1, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            summaryStack.GestureRecognizers.Add(CreateTap("SummaryCommand"));
            summaryStack.Children.Add(new Label { FontFamily = (string)FindStaticResource("FontAwesomeRegular"), FontSize = 22, Text = "\uF15C", TextColor = brandColor, HorizontalOptions = LayoutOptions.Center });
            summaryStack.Children.Add(new Label { FontSize = microSize, Text = "Summary", TextColor = brandColor });
            middleStack.Children.Add(summaryStack);
            titleGrid.Children.Add(middleStack);

            var saveStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 1,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(saveStack, 3);
            saveStack.GestureRecognizers.Add(CreateTap("SaveCommand"));
            var saveIcon = new Label
            {
                FontFamily = (string)FindStaticResource("FontAwesomeRegular"),
                FontSize = 22,
                Text = "\uF0C7",
                TextColor = brandColor,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(saveIcon, 3);
            saveStack.Children.Add(saveIcon);
            saveStack.Children.Add(new Label
            {
                FontSize = microSize,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = AppResources.Save,
                TextColor = brandColor
            });
            titleGrid.Children.Add(saveStack);

            var sendStack = new StackLayout
            {
                Spacing = 1,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(sendStack, 4);
            sendStack.GestureRecognizers.Add(CreateTap("SendCommand"));
            sendStack.Children.Add(new Label
            {
                FontFamily = (string)FindStaticResource("FontAwesomeSolid"),
                FontSize = (double)FindStaticResource("TitleIconSize"),
                HorizontalOptions = LayoutOptions.Center,
                Text = "\uF00C",
                TextColor = brandColor,
                VerticalOptions = LayoutOptions.Center
            });
            sendStack.Children.Add(new Label
            {
                FontSize = microSize,
                Text = AppResources.Submit,
                TextColor = brandColor
            });
            titleGrid.Children.Add(sendStack);

            NavigationPage.SetTitleView(this, titleGrid);

            var contentStack = new StackLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            contentStack.SetDynamicResource(VisualElement.BackgroundColorProperty, "CategoryListBackgroundColor");

            var headerStack = new StackLayout
            {
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start
            };
            headerStack.SetDynamicResource(VisualElement.BackgroundColorProperty, "CategoryListBackgroundColor");

            var formTitleLabel = new Label
            {
                Margin = new Thickness(15, 30, 80, 5),
                FontFamily = (string)FindStaticResource("Regular"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = new Color(0.5137255191802979, 0.5137255191802979, 0.5333333611488342, 1),
                VerticalOptions = LayoutOptions.End,
                VerticalTextAlignment = TextAlignment.End,
                FontSize = new OnIdiom<double>
                {
                    Phone = (double)FindStaticResource("Medium"),
                    Tablet = (double)FindStaticResource("Font16")
                }
            };
            formTitleLabel.SetBinding(Label.TextProperty, "FormTitle");
            headerStack.Children.Add(formTitleLabel);
            contentStack.Children.Add(headerStack);

            contentStack.Children.Add(new BoxView
            {
                BackgroundColor = (Color)FindStaticResource("SeperatorColor"),
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start
            });

            var listGrid = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                ColumnSpacing = 0,
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            listGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            listGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var categoryList = new ListView
            {
                Margin = new Thickness(0),
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetRow(categoryList, 0);
            categoryList.SetBinding(ListView.ItemsSourceProperty, "Categories");
            categoryList.SetBinding(ListView.SelectedItemProperty, new Binding("SelectedCategory", BindingMode.TwoWay));
            categoryList.SetDynamicResource(VisualElement.BackgroundColorProperty, "CategoryListBackgroundColor");

            categoryList.ItemTemplate = new DataTemplate(LoadCategoryTemplate);
            listGrid.Children.Add(categoryList);

            listGrid.Children.Add(new BoxView
            {
                HeightRequest = 0.5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false,
                TranslationY = -51,
                VerticalOptions = LayoutOptions.End,
                Color = Color.LightGray
            });

            var routeButton = new Button
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                CornerRadius = 0,
                FontFamily = (string)FindStaticResource("Bold"),
                HeightRequest = 50,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false,
                Text = AppResources.Route,
                TextColor = brandColor,
                VerticalOptions = LayoutOptions.End,
                FontSize = new OnIdiom<double>
                {
                    Phone = (double)FindStaticResource("Font16"),
                    Tablet = (double)FindStaticResource("Font18")
                }
            };
            routeButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "CategoryListBackgroundColor");
            routeButton.SetBinding(Button.CommandProperty, "RouteCommand");
            listGrid.Children.Add(routeButton);

            contentStack.Children.Add(listGrid);
            Content = contentStack;
        }

        /// <summary>
        /// One category row: its name, a disclosure arrow and a separator line.
        /// </summary>
        private object LoadCategoryTemplate()
        {
            var name = new Label
            {
                Margin = new Thickness(15, 15, 40, 15),
                FontFamily = (string)FindStaticResource("Regular"),
                FontSize = (double)FindStaticResource("Font16"),
                VerticalTextAlignment = TextAlignment.Center
            };
            name.SetBinding(Label.TextProperty, "Name");
            name.SetDynamicResource(Label.TextColorProperty, "TextDarkPrimary");
            var arrow = new Image { Margin = new Thickness(0, 0, 15, 0), HorizontalOptions = LayoutOptions.End, Source = "Discloser.png" };
            var separator = new BoxView { HeightRequest = 0.5, Color = (Color)FindStaticResource("SeperatorColor") };
            // The name and the arrow share one grid cell; the arrow sits at the end, and the
            // name's 40-unit right margin keeps the text clear of it.
            return new ViewCell { View = new StackLayout { Spacing = 0, Children = { new Grid { Children = { name, arrow } }, separator } } };
        }

        private static TapGestureRecognizer CreateTap(string commandPath)
        {
            var tap = new TapGestureRecognizer();
            // The path resolves against the binding context the recognizer inherits from its view.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
            return tap;
        }

        /// <summary>
        /// Looks in the page's own resources first, then falls back to the application's; the
        /// application indexer throws if neither holds the key. A per-platform value is taken for this platform, as XAML does.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources == null || !Resources.TryGetValue(key, out var value))
                value = Application.Current.Resources[key];
            // Only OnPlatform<string> is converted, so other per-platform types come back
            // unconverted.
            return value is OnPlatform<string> platform ? (string)platform : value;
        }
    }
}
