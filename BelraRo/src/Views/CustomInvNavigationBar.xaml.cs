/*
 * A content view built from compiled XAML markup; its code only loads that markup.
 */
using Acr.UserDialogs;
using BelraRo.Helpers;
using BelraRo.Resources;
using BelraRo.ViewModels;
using BelraRo.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomInvNavigationBar : ContentView
    {
        public CustomInvNavigationBar()
        {
            // Named elements from the XAML stay null until this call builds them.
            InitializeComponent();
        }
    }
}
