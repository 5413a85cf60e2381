/*
 * Builds, in code, the row template for a Syncfusion list of count sheets or pick tickets, and
 * decides how far each row may be swiped. The constructor inflates the XAML and then calls
 * SetupUi, which assigns the item template and the right-swipe template to inventoryListView. Each
 * row binds partly to its own item (name, status, dates, counts) and partly to the page's view
 * model through Source = this. Because of that, changing the view model's IsSelection or
 * IsPickTicket restyles every row at once. The swipe handler reads the same IsSelection flag, plus
 * the item's IsEditable and IsDeletable, to pick a swipe width or cancel the swipe.
 */
using BelraRo.Base;
using BelraRo.Core.Models;
using BelraRo.Views;
using Syncfusion.ListView.XForms;
using SwipeStartedEventArgs = Syncfusion.ListView.XForms.SwipeStartedEventArgs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InventoryCountSheetPage : BasePage
    {
        public InventoryCountSheetPage()
        {
            // InitializeComponent has to run first because SetupUi writes to inventoryListView, a
            // field that only exists once the XAML has been loaded.
            InitializeComponent();

            SetupUi();
        }

        /// <summary>
        /// Each row is a cell grid holding two overlapping children: a selection marker label and a
        /// vertical stack made of a status badge, a details grid and a separator. The template is a
        /// factory lambda, so every realized row gets its own fresh set of views.
        /// </summary>
        public void SetupUi()
        {
            // Looks a key up in the page's own Resources first and only then in the application
            // dictionary, so page-level entries override app-wide ones. A key found in neither
            // reaches the application dictionary's indexer, so every key used below must exist in
            // one of the two.
            object FindStaticResource(string key) =>
                Resources.TryGetValue(key, out object value) ? value : Application.Current.Resources[key];

            inventoryListView.ItemTemplate = new DataTemplate(() =>
            {
                // Each FontSize uses an `as double? ?? n` fallback, so a resource that is missing
                // from the page or is not a double falls back to the literal, here 14.
                // TranslationX 20 puts the marker in the space the details grid leaves free when
                // it shifts right in selection mode.
                Label dateSortLabel = new Label()
                {
                    FontFamily = FindStaticResource("FontAwesomeRegular") as string,
                    FontSize = FindStaticResource("TitleIconSize") as double? ?? 14,
                    HorizontalOptions = LayoutOptions.Start,
                    TextColor = (Color)FindStaticResource("BrandColor"),
                    TranslationX = 20d,
                    VerticalOptions = LayoutOptions.Center,
                    Text = "\uF111"
                };

                // Source = this is needed because the cell's binding context is the list item, not
                // the view model. Binding through the page's BindingContext shows the marker only
                // while the view model is in selection mode.
                dateSortLabel.SetBinding(IsVisibleProperty,
                    new Binding
                    {
                        Source = this,
                        Path = "BindingContext.IsSelection"
                    });

                // These two triggers swap the marker glyph according to the item's own IsSelected.
                // Toggling one item therefore re-renders only that row's marker.
                dateSortLabel.Triggers.Add(
                    new DataTrigger(typeof(Label))
                    {
                        Binding = new Binding("IsSelected"),
                        Value = "True",
                        Setters = { new Setter { Property = Label.TextProperty, Value = "\uF058" } }
                    }
                );

                // This trigger restores the glyph set in the initializer once IsSelected goes back
                // to false, so a deselected row does not keep the selected glyph.
                dateSortLabel.Triggers.Add(
                    new DataTrigger(typeof(Label))
                    {
                        Binding = new Binding("IsSelected"),
                        Value = "False",
                        Setters = { new Setter { Property = Label.TextProperty, Value = "\uF111" } }
                    }
                );

                var stackToView = new StackLayout() { Orientation = StackOrientation.Vertical, Spacing = 0 };

                // The status badge is a fixed 120 by 25 box pushed to the right edge. Its
                // background comes from the item's StatusColor and its white, centred text from
                // Status.
                var grid = new Grid
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    ColumnSpacing = 0,
                    HeightRequest = 25,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    RowSpacing = 0,
                    WidthRequest = 120
                };
                grid.SetBinding(BackgroundColorProperty, new Binding { Path = "StatusColor" });

                var countsheetStatusGridLbl = new Label
                {
                    FontFamily = FindStaticResource("SemiBold") as string,
                    FontSize = FindStaticResource("Small") as double? ?? 12,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = Color.White,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                };
                countsheetStatusGridLbl.SetBinding(Label.TextProperty, new Binding { Path = "Status" });

                grid.Children.Add(countsheetStatusGridLbl);

                stackToView.Children.Add(grid);

                // The grid has eight auto-height rows, one per detail label. The SetRow calls
                // below fill indices 0 to 7 in order, and the arrow image spans all of them.
                var detailsGrid = new Grid
                {
                    Margin = new Thickness(20, 0, 0, 7),
                    RowSpacing = 0,
                    TranslationY = 0,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    }
                };

                // In selection mode the details shift 35 units right so they clear the marker
                // label, which overlaps the left side of the same cell. The False trigger below
                // moves them back to 0.
                detailsGrid.Triggers.Add(
                    new DataTrigger(typeof(Grid))
                    {
                        Binding = new Binding { Source = this, Path = "BindingContext.IsSelection" },
                        Value = "True",
                        Setters = { new Setter { Property = TranslationXProperty, Value = 35d } }
                    }
                );

                detailsGrid.Triggers.Add(
                    new DataTrigger(typeof(Grid))
                    {
                        Binding = new Binding { Source = this, Path = "BindingContext.IsSelection" },
                        Value = "False",
                        Setters = { new Setter { Property = TranslationXProperty, Value = 0d } }
                    }
                );

                var areaNameGridLbl = new Label
                {
                    FontFamily = FindStaticResource("Bold") as string,
                    FontSize = FindStaticResource("Font16") as double? ?? 16,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 2,
                    Margin = new Thickness(0, 0, 10, 0),
                    VerticalOptions = LayoutOptions.Start,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(areaNameGridLbl, 0);
                areaNameGridLbl.SetDynamicResource(Label.TextColorProperty, "TextDarkPrimary");
                areaNameGridLbl.SetBinding(Label.TextProperty, new Binding { Path = "Name" });
                // For pick tickets the setter's value is itself a Binding. While the view model's
                // IsPickTicket is true, the label therefore shows the item's PickTicketName
                // instead of Name.
                areaNameGridLbl.Triggers.Add(
                    new DataTrigger(typeof(Label))
                    {
                        Binding = new Binding { Source = this, Path = "BindingContext.IsPickTicket" },
                        Value = "True",
                        Setters = { new Setter { Property = Label.TextProperty, Value = new Binding { Path = "PickTicketName" } } }
                    }
                );
                detailsGrid.Children.Add(areaNameGridLbl);

                var locationGridLbl = new Label
                {
                    FontFamily = FindStaticResource("Bold") as string,
                    FontSize = FindStaticResource("Small") as double? ?? 12,
                    HorizontalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    Margin = new Thickness(0, 5, 10, 0),
                    TranslationY = -2,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(locationGridLbl, 1);
                locationGridLbl.SetDynamicResource(Label.TextColorProperty, "TextDarkSecondary");
                locationGridLbl.SetBinding(Label.TextProperty, new Binding { Path = "Location" });
                detailsGrid.Children.Add(locationGridLbl);

                var destinationLocationGridLbl = new Label
                {
                    FontFamily = FindStaticResource("Bold") as string,
                    FontSize = FindStaticResource("Small") as double? ?? 12,
                    HorizontalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    TranslationY = -2,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(destinationLocationGridLbl, 2);
                // The destination and requester lines, in rows 2 and 3, are visible only while the
                // view model's IsPickTicket is true. For count sheets they show nothing.
                destinationLocationGridLbl.SetBinding(Label.IsVisibleProperty, new Binding { Source = this, Path = "BindingContext.IsPickTicket" });
                destinationLocationGridLbl.SetBinding(Label.TextProperty, new Binding { Path = "DestinationLocation" });
                destinationLocationGridLbl.SetDynamicResource(Label.TextColorProperty, "TextDarkSecondary");
                detailsGrid.Children.Add(destinationLocationGridLbl);

                var requesterGridLbl = new Label
                {
                    FontFamily = FindStaticResource("Bold") as string,
                    FontSize = FindStaticResource("Small") as double? ?? 12,
                    HorizontalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    TranslationY = -2,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(requesterGridLbl, 3);
                requesterGridLbl.SetBinding(Label.IsVisibleProperty, new Binding { Source = this, Path = "BindingContext.IsPickTicket" });
                requesterGridLbl.SetBinding(Label.TextProperty, new Binding { Path = "RequesterDisplayName" });
                requesterGridLbl.SetDynamicResource(Label.TextColorProperty, "TextDarkSecondary");
                detailsGrid.Children.Add(requesterGridLbl);

                var countSheetCreatedToStringGridLbl = new Label
                {
                    FontFamily = FindStaticResource("Regular") as string,
                    FontSize = FindStaticResource("Font13") as double? ?? 13,
                    HorizontalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Start,
                    VerticalTextAlignment = TextAlignment.Start
                };
                Grid.SetRow(countSheetCreatedToStringGridLbl, 4);
                // The item count passes through the converter stored under inventoryCountToString.
                // If that resource is not an IValueConverter, the `as` cast yields null and the
                // binding shows the raw count.
                countSheetCreatedToStringGridLbl.SetBinding(Label.TextProperty, new Binding { Path = "ItemCount", Converter = FindStaticResource("inventoryCountToString") as IValueConverter });
                countSheetCreatedToStringGridLbl.SetDynamicResource(Label.TextColorProperty, "TextDarkSecondary");
                detailsGrid.Children.Add(countSheetCreatedToStringGridLbl);

                var createdByGridLbl = new Label
                {
                    FontFamily = FindStaticResource("Regular") as string,
                    FontSize = FindStaticResource("Small") as double? ?? 12,
                    HorizontalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 2,
                    Margin = new Thickness(0, 5, 10, 15),
                    VerticalOptions = LayoutOptions.Start,
                    VerticalTextAlignment = TextAlignment.Start
                };
                Grid.SetRow(createdByGridLbl, 5);
                // Despite the variable's name, this label binds to the item's Comments and
                // truncates them after two lines. Its 15-unit bottom margin separates them from
                // the date lines.
                createdByGridLbl.SetBinding(Label.TextProperty, new Binding { Path = "Comments" });
                createdByGridLbl.SetDynamicResource(Label.TextColorProperty, "TextDarkSecondary");
                detailsGrid.Children.Add(createdByGridLbl);

                var countSheetDateLbl = new Label
                {
                    StyleId = "countSheetDate",
                    FontFamily = FindStaticResource("Regular") as string,
                    FontSize = 12,
                    HorizontalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    Margin = new Thickness(0, 0, 10, 0),
                    VerticalOptions = LayoutOptions.Start,
                    VerticalTextAlignment = TextAlignment.Start
                };
                Grid.SetRow(countSheetDateLbl, 6);
                // StringFormat wraps DateCreatedLocal, so the label reads "Count Sheet Date : "
                // followed by the formatted date. While IsPickTicket is true, the trigger below
                // swaps in a binding to the same property with the pick-ticket prefix.
                countSheetDateLbl.SetBinding(Label.TextProperty, new Binding { StringFormat = "Count Sheet Date : {0}", Path = "DateCreatedLocal" });
                countSheetDateLbl.SetDynamicResource(Label.TextColorProperty, "TextDarkSecondary");
                countSheetDateLbl.Triggers.Add(
                    new DataTrigger(typeof(Label))
                    {
                        Binding = new Binding { Source = this, Path = "BindingContext.IsPickTicket" },
                        Value = "True",
                        Setters = {
                            new Setter { Property = Label.TextProperty, Value = new Binding { StringFormat = "Pick Ticket Created Date : {0}", Path = "DateCreatedLocal" }
                        } }
                    }
                );
                detailsGrid.Children.Add(countSheetDateLbl);

                var lastUpdatedDateLbl = new Label
                {
                    StyleId = "lastUpdatedDate",
                    FontFamily = FindStaticResource("Regular") as string,
                    FontSize = 12,
                    HorizontalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    Margin = new Thickness(0, 0, 10, 0),
                    VerticalOptions = LayoutOptions.Start,
                    VerticalTextAlignment = TextAlignment.Start
                };
                Grid.SetRow(lastUpdatedDateLbl, 7);
                // UpdatedDate is bound with no StringFormat, so it appears exactly as the
                // property's string form.
                lastUpdatedDateLbl.SetBinding(Label.TextProperty, new Binding { Path = "UpdatedDate" });
                lastUpdatedDateLbl.SetDynamicResource(Label.TextColorProperty, "TextDarkSecondary");
                detailsGrid.Children.Add(lastUpdatedDateLbl);

                var goToMobileCountSheetImage = new CustomCachedImage
                {
                    Aspect = Aspect.AspectFill,
                    HeightRequest = 15,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    TranslationX = -15,
                    WidthRequest = 15
                };
                // Spanning all eight rows lets VerticalOptions Center place the arrow midway down
                // the whole details block, at the right edge.
                Grid.SetRowSpan(goToMobileCountSheetImage, 8);
                // The inverse converter hides the arrow in selection mode. The options tap target
                // below is therefore only reachable outside selection mode.
                goToMobileCountSheetImage.SetBinding(IsVisibleProperty,
                    new Binding
                    {
                        Source = this,
                        Converter = FindStaticResource("InverseBoolConverter") as IValueConverter,
                        Path = "BindingContext.IsSelection"
                    });
                goToMobileCountSheetImage.Source = "RightArrow.png";

                var showOptionTapGesture = new TapGestureRecognizer();
                // The command comes from the view model's ShowOptionCommand through the page. The
                // "." parameter binding passes the row's own item, so the command receives the
                // tapped header.
                showOptionTapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding { Path = "BindingContext.ShowOptionCommand", Source = this });
                showOptionTapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                goToMobileCountSheetImage.GestureRecognizers.Add(showOptionTapGesture);

                detailsGrid.Children.Add(goToMobileCountSheetImage);

                stackToView.Children.Add(detailsGrid);

                var separatorLine = new BoxView() { };
                separatorLine.SetValue(BackgroundColorProperty, Color.LightGray);
                separatorLine.SetValue(HeightRequestProperty, 0.5);
                stackToView.Children.Add(separatorLine);

                // Both children share grid cell (0,0) and overlap. The stack is added last, so it
                // is drawn above the marker label.
                var cellGrid = new Grid();
                cellGrid.Children.Add(dateSortLabel);
                cellGrid.Children.Add(stackToView);

                return new ViewCell { View = cellGrid };
            });

            // The right-swipe content comes from LoadDataTemplate. ListView_SwipeStarted below
            // decides how much of that content a swipe reveals.
            inventoryListView.RightSwipeTemplate = new DataTemplate(LoadDataTemplate);
        }

        /// <summary>
        /// The offset it sets is 75 per allowed action. For example, an item that is both editable
        /// and deletable gets 150, an editable-only item gets 75, and an item that is neither has
        /// its swipe cancelled.
        /// </summary>
        private void ListView_SwipeStarted(object sender, SwipeStartedEventArgs e)
        {
            var vm = BindingContext as ViewModels.InventoryCountSheetViewModel;

       
            // Items that are not InvMobile_Header pass through untouched. They keep whatever
            // SwipeOffset the last header swipe left behind.
            if (e.ItemData is InvMobile_Header)
            {
                var inventory = e.ItemData as InvMobile_Header;

                // Swiping is blocked completely while selection mode is active. This matches the
                // hidden arrow and the shifted row layout of that mode.
                if (vm.IsSelection)
                {
                    e.Cancel = true;
                    return;
                }

                // SwipeOffset is a single list-wide property rather than a per-item one. It is
                // rewritten at the start of each swipe to fit the item being swiped.
                if (inventory.IsEditable && inventory.IsDeletable)
                {
                    // Both Edit and Delete
                    inventoryListView.SwipeOffset = 150;
                    return;
                }
                else if (inventory.IsEditable && !inventory.IsDeletable)
                {
                    // Edit only
                    inventoryListView.SwipeOffset = 75;
                    return;
                }
                else if (!inventory.IsEditable && inventory.IsDeletable)
                {
                    // delete only
                    inventoryListView.SwipeOffset = 75;
                    return;
                }
                // This line is reached only when both IsEditable and IsDeletable are false.
                // Cancelling stops the swipe, since there is no action to reveal.
                e.Cancel = true;
            }

        }
    }
}
