/*
 * Builds the cell's view in code: a bordered frame holding a horizontal image list, bound to this
 * cell's SelectedImages and ListViewHeight, above a tappable row that calls SelectPhotoPressed.
 */
using BelraRo.DataTemplateSelectors;
using BelraRo.Interfaces;
using BelraRo.Views;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.Views
{
    /// <summary>
    /// View for an answer type to select images
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectImageAnswerTypeCell : CustomViewCell
    {
        /// <summary>
        /// Set to the cell itself when InitializeComponent starts.
        /// </summary>
        private SelectImageAnswerTypeCell This;

        /// <summary>
        /// Builds the view in code; the thumbnail templates come from the other parts of this class.
        /// </summary>
        private void InitializeComponent()
        {
            This = this;

            var contentView = new CustomContentView();

            var mainGrid = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(15, 0, 15, 0),
                RowSpacing = 7
            };

            var frame = new Frame
            {
                Margin = new Thickness(0),
                Padding = new Thickness(10),
                BorderColor = (Color)Application.Current.Resources["LightGrayColor"],
                HasShadow = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsClippedToBounds = true,
                VerticalOptions = LayoutOptions.Start
            };
            frame.SetDynamicResource(VisualElement.BackgroundColorProperty, "PageBackgroundColor");

            var contentGrid = new Grid
            {
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.Start,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            var selectPhotoLayout = new StackLayout
            {
                Margin = new Thickness(0, 5, 0, 5),
                Orientation = StackOrientation.Horizontal
            };
            Grid.SetRow(selectPhotoLayout, 1);

            var selectPhotoTap = new TapGestureRecognizer();
            selectPhotoTap.Tapped += SelectPhotoPressed;
            selectPhotoLayout.GestureRecognizers.Add(selectPhotoTap);

            var photoIcon = new SvgCachedImage
            {
                HeightRequest = 22,
                Source = ImageSource.FromFile("defaultphoto.svg"),
                WidthRequest = 22
            };
            selectPhotoLayout.Children.Add(photoIcon);

            var selectPhotoLabel = new Label
            {
                FontFamily = (OnPlatform<string>)Application.Current.Resources["Regular"],
                FontSize = (double)Application.Current.Resources["Font15"],
                Text = "Tap to select photos",
                TextColor = (Color)Application.Current.Resources["LightGrayColor"],
                VerticalTextAlignment = TextAlignment.Center
            };
            selectPhotoLayout.Children.Add(selectPhotoLabel);

            contentGrid.Children.Add(selectPhotoLayout);

            var imagesView = new CollectionView();
            Grid.SetRow(imagesView, 0);
            imagesView.SetBinding(VisualElement.HeightRequestProperty, new Binding("ListViewHeight", source: this));
            imagesView.ItemsLayout = LinearItemsLayout.Horizontal;
            imagesView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("SelectedImages", source: this));

            var itemTemplateSelector = new SelectImageItemTemplateSelector();

            itemTemplateSelector.SimpleImageTemplate = CreateSelectedImageTemplate();
            itemTemplateSelector.MoreImagesTemplate = new DataTemplate(new ImageTemplate(this).LoadDataTemplate);
            itemTemplateSelector.EmptyDataTemplate = EmptyItemTemplate;

            imagesView.ItemTemplate = itemTemplateSelector;

            contentGrid.Children.Add(imagesView);

            frame.Content = contentGrid;
            mainGrid.Children.Add(frame);
            contentView.Content = mainGrid;
            View = contentView;
        }
    }
}
