/*
 * Builds in code the visual row for one inventory count sheet item, returning a ViewCell that
 * plays the role of a list data template. LoadDataTemplate lays out a two-column grid: five
 * stacked detail labels on the left, and on the right a round 64x64 frame holding the counted
 * quantity, unit and requested quantity, followed by a thin separator. Every font and converter
 * value comes from FindStaticResource, which searches the objects in parentValues in order and
 * then the application's resources. Set parentValues before LoadDataTemplate runs, or only
 * application-level resources are found. All bindings are paths on the cell's BindingContext, so
 * the bound item must expose the named properties.
 */
using BelraRo.Base;
using Xamarin.Forms;

namespace BelraRo.Pages
{
	public partial class InventoryCountSheetItemsPage : BasePage
	{
		private sealed partial class ItemRowTemplate
		{
			/// <summary>
			/// Elements or Application objects searched for resources, in order; null means only
			/// application resources are used.
			/// </summary>
			internal object[] parentValues;

			internal object LoadDataTemplate()
			{
				var viewCell = new ViewCell();
				var rootLayout = new StackLayout();
				var rowGrid = new Grid();
				var detailsGrid = new Grid();
				// Looked up once and shared by the four optional detail labels; if the key is
				// missing this is null and those bindings carry no converter.
				var emptyStringToVisibilityConverter = (IValueConverter)FindStaticResource("EmptyStringToVisibilityConverter");

				// The star column gives the details all width the status frame leaves; the auto
				// column sizes to the 64-wide frame plus its margin.
				rowGrid.ColumnDefinitions = new ColumnDefinitionCollection
				{
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = GridLength.Auto }
				};

				detailsGrid.Margin = new Thickness(20, 10, 10, 10);
				detailsGrid.Padding = new Thickness(0);
				detailsGrid.ColumnSpacing = 0;
				// One auto-height row per detail label, rows 0 to 4, so a hidden label's row
				// collapses instead of leaving a gap.
				detailsGrid.RowDefinitions = new RowDefinitionCollection
				{
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Auto }
				};
				detailsGrid.RowSpacing = 1;

				var itemNameLabel = new Label();
				Grid.SetRow(itemNameLabel, 0);
				Grid.SetColumn(itemNameLabel, 0);
				// The casts require these keys to exist: a missing key yields null, and unboxing
				// null into double throws.
				itemNameLabel.FontFamily = (string)FindStaticResource("Bold");
				itemNameLabel.FontSize = (double)FindStaticResource("Font16");
				itemNameLabel.HorizontalOptions = LayoutOptions.Start;
				itemNameLabel.HorizontalTextAlignment = TextAlignment.Start;
				itemNameLabel.SetBinding(Label.TextProperty, new Binding("ItemName"));
				itemNameLabel.SetDynamicResource(Label.TextColorProperty, "TextDarkPrimary");
				itemNameLabel.VerticalOptions = LayoutOptions.Start;
				itemNameLabel.VerticalTextAlignment = TextAlignment.Center;
				detailsGrid.Children.Add(itemNameLabel);

				var itemNumberLabel = new Label();
				Grid.SetRow(itemNumberLabel, 1);
				Grid.SetColumn(itemNumberLabel, 0);
				itemNumberLabel.FontFamily = (string)FindStaticResource("SemiBold");
				itemNumberLabel.FontSize = (double)FindStaticResource("Small");
				itemNumberLabel.HorizontalOptions = LayoutOptions.Start;
				itemNumberLabel.HorizontalTextAlignment = TextAlignment.Start;
				// Visibility follows ItemNumber through the shared converter, so an item lacking a
				// number can drop this line.
				itemNumberLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ItemNumber", converter: emptyStringToVisibilityConverter));
				// With ItemNumber "A100" the label reads "Item Number : A100"; the same pattern is
				// used for barcode and area.
				itemNumberLabel.SetBinding(Label.TextProperty, new Binding("ItemNumber", stringFormat: "Item Number : {0}"));
				itemNumberLabel.SetDynamicResource(Label.TextColorProperty, "TextDarkSecondary");
				itemNumberLabel.VerticalOptions = LayoutOptions.Center;
				itemNumberLabel.VerticalTextAlignment = TextAlignment.Start;
				detailsGrid.Children.Add(itemNumberLabel);

				var barcodeLabel = new Label();
				Grid.SetRow(barcodeLabel, 2);
				Grid.SetColumn(barcodeLabel, 0);
				barcodeLabel.FontFamily = (string)FindStaticResource("SemiBold");
				barcodeLabel.FontSize = (double)FindStaticResource("Small");
				barcodeLabel.HorizontalOptions = LayoutOptions.Start;
				barcodeLabel.HorizontalTextAlignment = TextAlignment.Start;
				barcodeLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Barcode", converter: emptyStringToVisibilityConverter));
				barcodeLabel.SetBinding(Label.TextProperty, new Binding("Barcode", stringFormat: "Barcode : {0}"));
				barcodeLabel.SetDynamicResource(Label.TextColorProperty, "TextDarkSecondary");
				// TranslationY moves the drawn label down one unit after layout without changing
				// the row heights.
				barcodeLabel.TranslationY = 1;
				barcodeLabel.VerticalOptions = LayoutOptions.Center;
				barcodeLabel.VerticalTextAlignment = TextAlignment.Start;
				detailsGrid.Children.Add(barcodeLabel);

				var areaLabel = new Label();
				Grid.SetRow(areaLabel, 3);
				Grid.SetColumn(areaLabel, 0);
				areaLabel.FontFamily = (string)FindStaticResource("SemiBold");
				areaLabel.FontSize = (double)FindStaticResource("Small");
				areaLabel.HorizontalOptions = LayoutOptions.Start;
				areaLabel.HorizontalTextAlignment = TextAlignment.Start;
				areaLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Area", converter: emptyStringToVisibilityConverter));
				areaLabel.SetBinding(Label.TextProperty, new Binding("Area", stringFormat: "Area : {0}"));
				areaLabel.SetDynamicResource(Label.TextColorProperty, "TextDarkSecondary");
				areaLabel.VerticalOptions = LayoutOptions.Start;
				areaLabel.VerticalTextAlignment = TextAlignment.Start;
				detailsGrid.Children.Add(areaLabel);

				var commentsLabel = new Label();
				Grid.SetRow(commentsLabel, 4);
				Grid.SetColumn(commentsLabel, 0);
				// The small top margin separates the free-text comments from the labelled fields
				// above.
				commentsLabel.Margin = new Thickness(0, 3, 0, 0);
				commentsLabel.FontFamily = (string)FindStaticResource("Regular");
				commentsLabel.FontSize = (double)FindStaticResource("Small");
				commentsLabel.HorizontalOptions = LayoutOptions.Start;
				commentsLabel.HorizontalTextAlignment = TextAlignment.Start;
				commentsLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Comments", converter: emptyStringToVisibilityConverter));
				// Long comments are cut to two lines, truncated at the end, so rows keep a bounded
				// height.
				commentsLabel.LineBreakMode = LineBreakMode.TailTruncation;
				commentsLabel.MaxLines = 2;
				commentsLabel.SetBinding(Label.TextProperty, new Binding("Comments"));
				commentsLabel.SetDynamicResource(Label.TextColorProperty, "TextDarkSecondary");
				commentsLabel.VerticalOptions = LayoutOptions.Start;
				commentsLabel.VerticalTextAlignment = TextAlignment.Start;
				detailsGrid.Children.Add(commentsLabel);

				// No column is set, so the details grid takes the default column 0.
				rowGrid.Children.Add(detailsGrid);

				var statusFrame = new Frame();
				// Only the column is set; with no row definitions the frame sits in the single
				// implicit row beside the details.
				Grid.SetColumn(statusFrame, 1);
				statusFrame.Margin = new Thickness(0, 0, 20, 0);
				statusFrame.Padding = new Thickness(0);
				// Background follows the item's StatusColor; CornerRadius 32 on a 64x64 request
				// draws a circle.
				statusFrame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("StatusColor"));
				statusFrame.SetDynamicResource(Frame.BorderColorProperty, "TextDarkSecondary");
				statusFrame.CornerRadius = 32;
				statusFrame.HasShadow = false;
				statusFrame.HeightRequest = 64;
				statusFrame.HorizontalOptions = LayoutOptions.Center;
				statusFrame.VerticalOptions = LayoutOptions.Center;
				statusFrame.WidthRequest = 64;

				var quantityLayout = new StackLayout();
				quantityLayout.HorizontalOptions = LayoutOptions.Center;
				quantityLayout.Orientation = StackOrientation.Vertical;
				quantityLayout.Spacing = 0;
				quantityLayout.VerticalOptions = LayoutOptions.Center;

				var qtyCountLabel = new Label();
				qtyCountLabel.FontAttributes = FontAttributes.Bold;
				// These sizes are literal numbers, unlike the resource-based sizes used for the
				// detail labels.
				qtyCountLabel.FontSize = 14;
				qtyCountLabel.HorizontalOptions = LayoutOptions.Center;
				qtyCountLabel.HorizontalTextAlignment = TextAlignment.Center;
				qtyCountLabel.SetBinding(Label.TextProperty, new Binding("QtyCount"));
				qtyCountLabel.SetDynamicResource(Label.TextColorProperty, "TextDarkPrimary");
				qtyCountLabel.VerticalOptions = LayoutOptions.Center;
				qtyCountLabel.VerticalTextAlignment = TextAlignment.Center;
				quantityLayout.Children.Add(qtyCountLabel);

				var uomLabel = new Label();
				uomLabel.FontAttributes = FontAttributes.Bold;
				uomLabel.FontSize = 11;
				uomLabel.HorizontalOptions = LayoutOptions.Center;
				uomLabel.HorizontalTextAlignment = TextAlignment.Center;
				uomLabel.SetBinding(Label.TextProperty, new Binding("Uom"));
				uomLabel.SetDynamicResource(Label.TextColorProperty, "TextDarkPrimary");
				uomLabel.VerticalOptions = LayoutOptions.Center;
				uomLabel.VerticalTextAlignment = TextAlignment.Center;
				quantityLayout.Children.Add(uomLabel);

				var qtyRequestedLabel = new Label();
				qtyRequestedLabel.FontAttributes = FontAttributes.Bold;
				qtyRequestedLabel.FontSize = 12;
				qtyRequestedLabel.HorizontalOptions = LayoutOptions.Center;
				qtyRequestedLabel.HorizontalTextAlignment = TextAlignment.Center;
				// Bound directly with no converter, so IsHeaderTypePickTicket must give a bool;
				// the requested quantity shows only when it is true.
				qtyRequestedLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsHeaderTypePickTicket"));
				// With QtyRequested 5 the label shows "Req : 5".
				qtyRequestedLabel.SetBinding(Label.TextProperty, new Binding("QtyRequested", stringFormat: "Req : {0}"));
				qtyRequestedLabel.SetDynamicResource(Label.TextColorProperty, "TextDarkPrimary");
				qtyRequestedLabel.VerticalOptions = LayoutOptions.Center;
				qtyRequestedLabel.VerticalTextAlignment = TextAlignment.Center;
				quantityLayout.Children.Add(qtyRequestedLabel);

				statusFrame.Content = quantityLayout;
				rowGrid.Children.Add(statusFrame);
				rootLayout.Children.Add(rowGrid);

				// The separator is added after the row grid in the vertical stack, so it draws a
				// half-unit light gray line under each row.
				var separator = new BoxView();
				separator.BackgroundColor = Color.LightGray;
				separator.HeightRequest = 0.5;
				rootLayout.Children.Add(separator);

				viewCell.View = rootLayout;
				return viewCell;
			}

			/// <summary>
			/// The first match wins, so an earlier parent's key shadows later parents and the
			/// application dictionary.
			/// </summary>
			private object FindStaticResource(string key)
			{
				if (parentValues != null)
				{
					foreach (var parent in parentValues)
					{
						// A VisualElement supplies its own Resources and an Application supplies
						// its dictionary; any other object gives null and is skipped.
						ResourceDictionary resources = (parent as VisualElement)?.Resources ?? (parent as Application)?.Resources;
						if (resources != null && resources.TryGetValue(key, out var value))
							return ForPlatform(value);
					}
				}

				// Fallback when no parent has the key or parentValues is null; this also covers a
				// running app whose parents hold no resources.
				if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var applicationValue))
					return ForPlatform(applicationValue);

				// Reached when no dictionary has the key; callers that cast to a value type will
				// then throw.
				return null;
			}
		}
	}
}
