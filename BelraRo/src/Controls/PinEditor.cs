/*
 * An Editor subclass that adds no members beyond its default constructor.
 */
using Xamarin.Forms;

namespace BelraRo.Controls
{
    public class PinEditor : Editor
    {
        public PinEditor() : base()
        {

        }
    }
}
