/*
 * Code-behind for a BasePage-derived page whose XAML is compiled at build time; it adds no logic
 * beyond loading it.
 */
using BelraRo.Resources;
using BelraRo.Helpers;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BelraRo.Base;

namespace BelraRo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SecuritySettingsPage : BasePage
    {
        public SecuritySettingsPage()
        {
            // Builds the controls declared in the paired XAML; named elements stay null until this
            // runs.
            InitializeComponent();
        }
    }
}
