/*
 * Page class derived from BasePage whose constructor builds its layout from the paired XAML.
 */
using BelraRo.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.Pages
{
    public partial class NotificationSettingsPage : Base.BasePage
    {
        public NotificationSettingsPage()
        {
            // Creates the XAML-declared controls; they are unavailable until this call runs.
            InitializeComponent();
        }
    }
}
