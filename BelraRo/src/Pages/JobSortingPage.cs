/*
 * Code-behind for a XAML-compiled page built on BasePage; construction only loads its markup.
 */
using BelraRo.Base;
using BelraRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobSortingPage : BasePage
    {
        public JobSortingPage()
        {
            // Builds the controls defined in XAML; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
