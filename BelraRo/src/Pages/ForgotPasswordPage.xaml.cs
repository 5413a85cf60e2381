/*
 * Code-behind for a build-time-compiled XAML page deriving from BasePage, adding no behavior
 * beyond loading markup.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotPasswordPage : BelraRo.Base.BasePage
    {
        public ForgotPasswordPage()
        {
            // Builds the XAML-declared elements; named elements stay null until this runs.
            InitializeComponent ();
        }
    }
}
