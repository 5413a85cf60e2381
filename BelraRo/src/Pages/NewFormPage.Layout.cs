/*
 * Builds the form page's layout in code: a title bar with route, save and submit actions, a tab
 * strip, the question list and a bottom bar with previous, next, duplicate and delete. Values and
 * commands are bound by path, so they resolve only against a binding context that has those
 * properties.
 */
using BelraRo.Base;
using BelraRo.Controls;
using BelraRo.Helpers;
using BelraRo.Models;
using BelraRo.Resources;
using BelraRo.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace BelraRo.Pages
{
    public partial class NewFormPage : BasePage
    {
        private BasePage This;
        private StackLayout HeaderTitleGrid;
        private Label lblJobName, lblCategoryName, LblSubmitIcon;
        private EnhancedListView FormListView;

        /// <summary>
        /// Previous and Next taps go to transparent BoxViews bound to the enable flags, so a
        /// disabled arrow stays shown in its converted color but takes no taps.
        /// </summary>
        private void InitializeComponent()
        {
            This = this;

            var titleGrid = new Grid
            {
                Margin = new Thickness(0, 0, 10, 0),
                VerticalOptions = LayoutOptions.Center
            };
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            HeaderTitleGrid = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Vertical,
                Spacing = -2,
                VerticalOptions = LayoutOptions.Center
            };

            lblJobName = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 1,
                TextColor = GetResource<Color>("BrandColor")
            };
            lblJobName.SetBinding(Label.TextProperty, "JobName");
            HeaderTitleGrid.Children.Add(lblJobName);

            lblCategoryName = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                LineBreakMode = LineBreakMode.TailTruncation
            };
            lblCategoryName.SetBinding(Label.TextProperty, "Title");
            lblCategoryName.SetDynamicResource(Label.TextColorProperty, "BrandColor");
            HeaderTitleGrid.Children.Add(lblCategoryName);

            titleGrid.Children.Add(HeaderTitleGrid);

            var routeStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Vertical,
                Spacing = 1,
                TranslationX = -5,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(routeStack, 1);
            routeStack.SetBinding(IsVisibleProperty, "RouteIconIsVisible");
            routeStack.GestureRecognizers.Add(CreateTap("RouteCommand"));
            routeStack.Children.Add(new Label
            {
                FontFamily = GetResource<string>("FontAwesomeSolid"),
                FontSize = GetResource<double>("TitleIconSize"),
                HorizontalOptions = LayoutOptions.Center,
                Text = "\uF56E",
                TextColor = GetResource<Color>("BrandColor"),
                TranslationX = 2,
                VerticalOptions = LayoutOptions.Center
            });
            routeStack.Children.Add(new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                Text = AppResources.Route,
                TextColor = GetResource<Color>("BrandColor")
            });
            titleGrid.Children.Add(routeStack);

            var saveStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Vertical,
                Spacing = 1,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(saveStack, 2);
            saveStack.GestureRecognizers.Add(CreateTap("SaveCommand"));
            saveStack.Children.Add(new Label
            {
                FontFamily = GetResource<string>("FontAwesomeRegular"),
                FontSize = 22,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "\uF0C7",
                TextColor = GetResource<Color>("BrandColor"),
                VerticalOptions = LayoutOptions.Center
            });
            saveStack.Children.Add(new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = AppResources.Save,
                TextColor = GetResource<Color>("BrandColor")
            });
            titleGrid.Children.Add(saveStack);

            var submitStack = new StackLayout
            {
                Margin = new Thickness(10, 0, 0, 0),
                Spacing = 1
            };
            Grid.SetColumn(submitStack, 3);
            submitStack.SetBinding(IsVisibleProperty, "SubmitIconIsVisible");
            submitStack.GestureRecognizers.Add(CreateTap("SubmitCommand"));

            LblSubmitIcon = new Label
            {
                FontFamily = GetResource<string>("FontAwesomeSolid"),
                FontSize = GetResource<double>("TitleIconSize"),
                HorizontalOptions = LayoutOptions.Center,
                Text = "\uF00C",
                VerticalOptions = LayoutOptions.Center
            };
            LblSubmitIcon.SetDynamicResource(Label.TextColorProperty, "BrandColor");
            submitStack.Children.Add(LblSubmitIcon);
            submitStack.Children.Add(new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                Text = AppResources.Submit,
                TextColor = GetResource<Color>("BrandColor")
            });
            titleGrid.Children.Add(submitStack);

            NavigationPage.SetTitleView(this, titleGrid);

            var mainGrid = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var tabs = new SegmentedControl
            {
                BackgroundColor = Color.LightGray
            };
            tabs.SetBinding(IsVisibleProperty, new Binding("Tabs", converter: GetResource<IValueConverter>("countToVisibilityConverter")));
            tabs.SetBinding(SegmentedControl.ItemSelectedProperty, "SelectedTab");
            tabs.SetBinding(SegmentedControl.ItemsSourceProperty, "Tabs");
            tabs.SetValue(SegmentedControl.ItemTemplateProperty, CreateTabItemTemplate());
            mainGrid.Children.Add(tabs);

            FormListView = new EnhancedListView(ListViewCachingStrategy.RetainElement)
            {
                Footer = "",
                HasUnevenRows = true,
                SelectionMode = ListViewSelectionMode.None,
                SeparatorVisibility = SeparatorVisibility.None
            };
            Grid.SetRow(FormListView, 1);
            FormListView.SetBinding(EnhancedListView.IsScrollTopProperty, "IsScrollToTop");
            FormListView.SetBinding(IsVisibleProperty, new Binding("CategoryDuplicated", converter: GetResource<IValueConverter>("TabViewVisibilityConverter")));
            FormListView.SetBinding(ListView.ItemsSourceProperty, new Binding("CurrentFormSubmissionQuestions",
                converter: GetResource<IValueConverter>("FormsListToDistinctFormListConverter"),
                converterParameter: this));
            FormListView.ItemTemplate = new FormItemTemplateSelector();

            FormListView.HeaderTemplate = CreateListHeaderSpacerTemplate();
            FormListView.FooterTemplate = CreateListFooterSpacerTemplate();

            mainGrid.Children.Add(FormListView);

            var bottomGrid = new Grid
            {
                HeightRequest = 70,
                RowSpacing = 0
            };
            Grid.SetRow(bottomGrid, 2);
            bottomGrid.SetDynamicResource(BackgroundColorProperty, "PageBackgroundColor");
            bottomGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            bottomGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            bottomGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            bottomGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            bottomGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            bottomGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var hideWhenNoActions = new MultiTrigger(typeof(Grid));
            hideWhenNoActions.Conditions.Add(new BindingCondition { Binding = new Binding("ShouldEnableNext"), Value = "False" });
            hideWhenNoActions.Conditions.Add(new BindingCondition { Binding = new Binding("ShouldEnablePrevious"), Value = "False" });
            hideWhenNoActions.Conditions.Add(new BindingCondition { Binding = new Binding("CanDuplicate"), Value = "False" });
            hideWhenNoActions.Conditions.Add(new BindingCondition { Binding = new Binding("DeleteButtonIsVisible"), Value = "False" });
            hideWhenNoActions.Setters.Add(new Setter { Property = IsVisibleProperty, Value = false });
            bottomGrid.Triggers.Add(hideWhenNoActions);

            var separator = new BoxView
            {
                HeightRequest = 1.5,
                Color = GetResource<Color>("SeperatorColor")
            };
            Grid.SetColumnSpan(separator, 4);
            bottomGrid.Children.Add(separator);

            var previousStack = new StackLayout
            {
                Spacing = 1,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(previousStack, 1);
            Grid.SetColumn(previousStack, 0);
            var previousIcon = new Label
            {
                Margin = new Thickness(15, 0),
                FontFamily = GetResource<string>("FontAwesomeSolid"),
                FontSize = 30,
                HorizontalOptions = LayoutOptions.Center,
                Text = "\uF060",
                VerticalOptions = LayoutOptions.Center
            };
            previousIcon.SetBinding(Label.TextColorProperty, new Binding("ShouldEnablePrevious", converter: GetResource<IValueConverter>("BoolToColorConverter")));
            previousStack.Children.Add(previousIcon);
            var previousText = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                HorizontalOptions = LayoutOptions.Center,
                Text = AppResources.Previous
            };
            previousText.SetBinding(Label.TextColorProperty, new Binding("ShouldEnablePrevious", converter: GetResource<IValueConverter>("BoolToColorConverter")));
            previousStack.Children.Add(previousText);
            bottomGrid.Children.Add(previousStack);

            var previousTapArea = new BoxView
            {
                BackgroundColor = Color.Transparent
            };
            Grid.SetRow(previousTapArea, 1);
            Grid.SetColumn(previousTapArea, 0);
            previousTapArea.SetBinding(IsVisibleProperty, "ShouldEnablePrevious");
            previousTapArea.GestureRecognizers.Add(CreateTap("PreviousCommand"));
            bottomGrid.Children.Add(previousTapArea);

            var middleStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            Grid.SetRow(middleStack, 1);
            Grid.SetColumn(middleStack, 1);
            Grid.SetColumnSpan(middleStack, 2);

            var duplicateStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Spacing = 1,
                VerticalOptions = LayoutOptions.Center
            };
            duplicateStack.SetBinding(IsVisibleProperty, "CanDuplicate");
            var duplicateIcon = new Label
            {
                FontFamily = GetResource<string>("FontAwesomeRegular"),
                FontSize = 30,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "\uF24D",
                TextColor = GetResource<Color>("BrandColor"),
                VerticalOptions = LayoutOptions.Center
            };
            duplicateIcon.GestureRecognizers.Add(CreateTap("DuplicateCommand"));
            duplicateStack.Children.Add(duplicateIcon);
            var duplicateText = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                HorizontalOptions = LayoutOptions.Center,
                TextColor = GetResource<Color>("BrandColor")
            };
            duplicateText.SetBinding(Label.TextProperty, "DuplicateButtonTitle");
            duplicateStack.Children.Add(duplicateText);
            middleStack.Children.Add(duplicateStack);

            var deleteStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Spacing = 1,
                VerticalOptions = LayoutOptions.Center
            };
            deleteStack.SetBinding(IsVisibleProperty, "DeleteButtonIsVisible");
            var deleteIcon = new Label
            {
                FontFamily = GetResource<string>("FontAwesomeRegular"),
                FontSize = 30,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "\uF2ED",
                TextColor = GetResource<Color>("BrandColor"),
                VerticalOptions = LayoutOptions.Center
            };
            deleteIcon.GestureRecognizers.Add(CreateTap("DeleteCommand"));
            deleteStack.Children.Add(deleteIcon);
            deleteStack.Children.Add(new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                HorizontalOptions = LayoutOptions.Center,
                Text = AppResources.Delete,
                TextColor = GetResource<Color>("BrandColor")
            });
            middleStack.Children.Add(deleteStack);
            bottomGrid.Children.Add(middleStack);

            var nextStack = new StackLayout
            {
                Spacing = 1,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(nextStack, 1);
            Grid.SetColumn(nextStack, 3);
            var nextIcon = new Label
            {
                FontFamily = GetResource<string>("FontAwesomeSolid"),
                FontSize = 30,
                HorizontalOptions = LayoutOptions.Center,
                Text = "\uF061",
                VerticalOptions = LayoutOptions.Center
            };
            nextIcon.SetBinding(Label.TextColorProperty, new Binding("ShouldEnableNext", converter: GetResource<IValueConverter>("BoolToColorConverter")));
            nextStack.Children.Add(nextIcon);
            var nextText = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                HorizontalOptions = LayoutOptions.Center,
                Text = AppResources.Next
            };
            nextText.SetBinding(Label.TextColorProperty, new Binding("ShouldEnableNext", converter: GetResource<IValueConverter>("BoolToColorConverter")));
            nextStack.Children.Add(nextText);
            bottomGrid.Children.Add(nextStack);

            var nextTapArea = new BoxView
            {
                BackgroundColor = Color.Transparent
            };
            Grid.SetRow(nextTapArea, 1);
            Grid.SetColumn(nextTapArea, 3);
            nextTapArea.SetBinding(IsVisibleProperty, "ShouldEnableNext");
            nextTapArea.GestureRecognizers.Add(CreateTap("NextCommand"));
            bottomGrid.Children.Add(nextTapArea);

            mainGrid.Children.Add(bottomGrid);

            Content = mainGrid;
        }

        /// <summary>
        /// The command path resolves against the binding context the tapped view inherits.
        /// </summary>
        private static TapGestureRecognizer CreateTap(string commandPath)
        {
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
            return tap;
        }

        /// <summary>
        /// Looks in the page's own resources first, then falls back to the application's resources;
        /// the fallback indexer throws if the key is missing there, and a wrong type fails the
        /// cast. A per-platform value is taken for this platform, as XAML does.
        /// </summary>
        private T GetResource<T>(string key)
        {
            if (Resources == null || !Resources.TryGetValue(key, out var value))
                value = Application.Current.Resources[key];
            return value is OnPlatform<T> platform ? (T)platform : (T)value;
        }
    }
}
