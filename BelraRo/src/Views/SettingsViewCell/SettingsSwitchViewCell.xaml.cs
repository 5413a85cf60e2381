/*
 * A Xamarin.Forms list cell whose constructor builds its content from XAML via
 * InitializeComponent.
 */
using Xamarin.Forms;

namespace BelraRo.Views.SettingsViewCell
{
    public partial class SettingsSwitchViewCell : ViewCell
    {
        public SettingsSwitchViewCell()
        {
            InitializeComponent();
        }
    }
}
