using System.Windows.Input;
using Xamarin.Forms;

namespace BelraRo.Effects
{
    /// <summary>
    /// Long press on a view runs the attached Command with CommandParameter; the press is detected
    /// by a platform effect, so without one registered nothing fires.
    /// </summary>
    public class LongPressedEffect : RoutingEffect
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(LongPressedEffect), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.CreateAttached("CommandParameter", typeof(object), typeof(LongPressedEffect), null);

        public LongPressedEffect() : base("BelraRo.LongPressedEffect")
        {
        }
    }
}
