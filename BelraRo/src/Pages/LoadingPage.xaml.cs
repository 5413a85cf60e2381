/*
 * Shows a loading screen without a navigation bar or back button, and resizes two round bubbles
 * from the page width whenever layout allocates a size.
 */
using BelraRo.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingPage : ContentPage
    {
		public LoadingPage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            // Each bubble is a square 76% of the page width with a corner radius of half that,
            // which makes it a circle: a width of 400 gives 304 with radius 152.
            var bubbleDimen = width * 0.76;

            bubble1.WidthRequest = bubbleDimen;
            bubble1.HeightRequest = bubbleDimen;
            bubble1.TranslationX = bubbleDimen / 2;
            bubble1.TranslationY = -(bubbleDimen / 2) - 15;
            bubble1.CornerRadius = float.Parse($"{bubbleDimen / 2}");

            bubble2.WidthRequest = bubbleDimen;
            bubble2.HeightRequest = bubbleDimen;
            // Mirrors the first bubble, shifted left and down by half its size.
            bubble2.TranslationX = -bubbleDimen / 2;
            bubble2.TranslationY = bubbleDimen / 2;
            bubble2.CornerRadius = float.Parse($"{bubbleDimen / 2}");

            base.OnSizeAllocated(width, height);
        }
    }
}
