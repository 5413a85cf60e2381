/*
 * Backs a compiled XAML resource dictionary, filled from its markup at construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.ResourceDictionaries {

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ControlTemplateResources : ResourceDictionary {

        public ControlTemplateResources() {
            // Without this call the dictionary stays empty.
            InitializeComponent();
        }
    }
}
