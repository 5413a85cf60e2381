/*
 * Xamarin.Forms page deriving from BasePage, whose layout comes entirely from its compiled XAML.
 */
using BelraRo.Base;
using BelraRo.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.Pages {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignaturePadPage : BasePage {
        public SignaturePadPage() {
            // Builds the XAML layout; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
