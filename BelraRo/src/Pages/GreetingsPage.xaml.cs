/*
 * Code-behind for a compiled XAML page whose constructor only loads its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GreetingsPage : BelraRo.Base.BasePage
    {
        public GreetingsPage()
        {
            // Builds the XAML-defined elements; named elements stay unset until this call runs.
            InitializeComponent();
        }
	}
}
