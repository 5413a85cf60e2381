/*
 * Defines a page whose constructor loads its XAML-declared interface.
 */
namespace BelraRo.Pages {
    
    
    public partial class InvLocationPage : global::BelraRo.Base.BasePage {
        
        public InvLocationPage() {
            // Named XAML elements stay null until this call runs.
            this.InitializeComponent();
        }
    }
}
