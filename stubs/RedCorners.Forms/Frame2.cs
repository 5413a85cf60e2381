// Stand-in for RedCorners.Forms: Frame2 is a Xamarin.Forms Frame with a shadow colour and radius.
using Xamarin.Forms;

namespace RedCorners
{
    internal static class RedCornersMarker
    {
    }
}

namespace RedCorners.Forms
{
    /// <summary>
    /// Shadow values are stored but not drawn, unlike RedCorners.Forms.
    /// </summary>
    public class Frame2 : Frame
    {
        public static readonly BindableProperty ShadowColorProperty = BindableProperty.Create(nameof(ShadowColor), typeof(Color), typeof(Frame2), Color.Default);

        public static readonly BindableProperty ShadowRadiusProperty = BindableProperty.Create(nameof(ShadowRadius), typeof(float), typeof(Frame2), 0f);

        public Color ShadowColor
        {
            get => (Color)GetValue(ShadowColorProperty);
            set => SetValue(ShadowColorProperty, value);
        }

        public float ShadowRadius
        {
            get => (float)GetValue(ShadowRadiusProperty);
            set => SetValue(ShadowRadiusProperty, value);
        }
    }
}
