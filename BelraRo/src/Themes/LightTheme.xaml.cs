/*
 * A Xamarin.Forms resource dictionary whose entries come from its XAML markup.
 */
using Xamarin.Forms;

namespace BelraRo.Themes
{
    public partial class LightTheme : ResourceDictionary
    {
        public LightTheme()
        {
            // Without this call the dictionary holds none of the markup's resources.
            InitializeComponent();
        }
    }
}
