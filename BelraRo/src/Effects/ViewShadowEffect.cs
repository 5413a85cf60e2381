using Xamarin.Forms;

namespace BelraRo.Effects
{
    /// <summary>
    /// Drop shadow drawn by a platform effect; without one registered it does nothing.
    /// </summary>
    public class ViewShadowEffect : RoutingEffect
    {
        public ViewShadowEffect() : base("BelraRo.ViewShadowEffect")
        {
        }

        public double Radius { get; set; }
        public Color Color { get; set; }
        public double DistanceX { get; set; }
        public double DistanceY { get; set; }
    }
}
