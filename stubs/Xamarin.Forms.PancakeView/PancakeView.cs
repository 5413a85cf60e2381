// Stand-in for Xamarin.Forms.PancakeView (1.x): a ContentView with a border colour, per-corner radius and shadow flag.
namespace Xamarin.Forms.PancakeView
{
    public class PancakeView : ContentView
    {
        public Color BorderColor { get; set; }

        public CornerRadius CornerRadius { get; set; }

        public bool HasShadow { get; set; }
    }
}
