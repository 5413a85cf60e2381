/*
 * Builds the page's layout in code rather than XAML: a title bar whose sync-all and history icons
 * bind to view-model commands, and a list of unsynced forms that trades visibility with an
 * empty-state view through the two count converters.
 */
using BelraRo.Base;
using BelraRo.Helpers;
using BelraRo.Resources;
using BelraRo.ViewModels;
using BelraRo.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace BelraRo.Pages {
    public partial class UnsyncedFormsPage : BasePage {
        private UnsyncedFormsPage This;

        /// <summary>
        /// Registers the page as "This" in its name scope, so that bindings can find it by that
        /// name.
        /// </summary>
        private void InitializeComponent() {
            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("This", this);
            This = this;

            NavigationPage.SetHasNavigationBar(this, true);

            var titleGrid = new Grid {
                Margin = new Thickness(0, 0, 10, 0),
                ColumnSpacing = 20
            };
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var titleLabel = new Label {
                FontSize = GetResource<double>("Font17"),
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 1,
                Text = AppResources.UnsyncedForms,
                TextColor = GetResource<Color>("BrandColor"),
                VerticalOptions = LayoutOptions.Center
            };
            if (Device.RuntimePlatform == Device.iOS) {
                titleLabel.HorizontalOptions = LayoutOptions.Center;
            }
            titleGrid.Children.Add(titleLabel);

            var syncAllStack = new StackLayout {
                Spacing = 1,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(syncAllStack, 1);
            var syncAllIcon = new Label {
                FontFamily = GetResource<string>("FontAwesomeSolid"),
                FontSize = GetResource<double>("TitleIconSize"),
                HorizontalOptions = LayoutOptions.Center,
                Text = "\uF2F1",
                TextColor = GetResource<Color>("BrandColor"),
                VerticalOptions = LayoutOptions.Center
            };
            var syncAllTap = new TapGestureRecognizer();
            syncAllTap.SetBinding(TapGestureRecognizer.CommandProperty, "SyncAllCommand");
            syncAllIcon.GestureRecognizers.Add(syncAllTap);
            syncAllStack.Children.Add(syncAllIcon);
            syncAllStack.Children.Add(new Label {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                Text = AppResources.SyncAll,
                TextColor = GetResource<Color>("BrandColor")
            });
            titleGrid.Children.Add(syncAllStack);

            var historyStack = new StackLayout {
                Spacing = 1,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(historyStack, 2);
            var historyTap = new TapGestureRecognizer();
            historyTap.SetBinding(TapGestureRecognizer.CommandProperty, "TogglePublishCommand");
            historyStack.GestureRecognizers.Add(historyTap);
            historyStack.Children.Add(new Label {
                FontFamily = GetResource<string>("FontAwesomeSolid"),
                FontSize = GetResource<double>("TitleIconSize"),
                HorizontalOptions = LayoutOptions.Center,
                Text = "\uF15C",
                TextColor = GetResource<Color>("BrandColor"),
                VerticalOptions = LayoutOptions.Center
            });
            historyStack.Children.Add(new Label {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                Text = AppResources.ViewHistory,
                TextColor = GetResource<Color>("BrandColor")
            });
            titleGrid.Children.Add(historyStack);

            NavigationPage.SetTitleView(this, titleGrid);

            var contentGrid = new Grid();

            var formsList = new ListView {
                Margin = new Thickness(0),
                HasUnevenRows = true,
                SelectionMode = ListViewSelectionMode.None,
                SeparatorVisibility = SeparatorVisibility.None,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Footer = new BoxView()
            };
            formsList.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("UnsyncedForms.Count", converter: GetResource<IValueConverter>("countToVisibilityConverter")));
            formsList.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "UnsyncedForms");

            formsList.ItemTemplate = new DataTemplate(LoadDataTemplate);
            contentGrid.Children.Add(formsList);

            var emptyState = new EmptyStateView {
                VerticalOptions = LayoutOptions.Center
            };
            emptyState.SetBinding(EmptyStateView.DescriptionProperty, "EmptyViewErrorText");
            emptyState.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("UnsyncedForms.Count", converter: GetResource<IValueConverter>("inverseCountToVisibilityConverter")));
            contentGrid.Children.Add(emptyState);

            Content = contentGrid;
        }

        /// <summary>
        /// Looks up the page's own resources first, then the application's; a key missing from both
        /// throws, and a wrong type throws on the cast. A per-platform value is taken for this platform, as XAML does.
        /// </summary>
        private T GetResource<T>(string key) {
            if (Resources == null || !Resources.TryGetValue(key, out var value)) {
                value = Application.Current.Resources[key];
            }
            return value is OnPlatform<T> platform ? (T)platform : (T)value;
        }
    }
}
