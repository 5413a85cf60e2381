/*
 * Defines a page that derives from the local Base.BasePage and whose layout comes from XAML
 * compiled at build time, with warning XFS0001 suppressed only around the base-class declaration.
 */
#pragma warning disable XFS0001 // Base.BasePage is Not Xamarin.CommunityToolkit.UI.Views.BasePage.

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SyncSettingsPage : Base.BasePage
#pragma warning restore XFS0001 // Base.BasePage is Not Xamarin.CommunityToolkit.UI.Views.BasePage.
    {
        public SyncSettingsPage()
        {
            // Builds the controls declared in the XAML, so any named elements stay null until this
            // call returns.
            InitializeComponent();
        }
    }
}
