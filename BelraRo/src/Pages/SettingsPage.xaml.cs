/*
 * Settings page whose constructor only builds the layout declared in its XAML.
 */
using BelraRo.Base;

using Xamarin.Forms;
using Xamarin.Essentials;
using BelraRo.Models;

namespace BelraRo.Pages
{
    public partial class SettingsPage : BasePage
    {
        public SettingsPage()
        {
            // Named XAML elements stay null until this call returns.
            InitializeComponent();
        }
    }
}
