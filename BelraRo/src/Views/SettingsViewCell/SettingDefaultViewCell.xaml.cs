/*
 * Code-behind for a Xamarin.Forms list cell whose layout comes from its compiled XAML.
 */
using BelraRo.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.Views.SettingsViewCell
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingDefaultViewCell : Xamarin.Forms.ViewCell
    {
        public SettingDefaultViewCell()
        {
            // Builds the XAML-declared content; without this call the cell shows nothing.
            InitializeComponent();
        }
    }
}
