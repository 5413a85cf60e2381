/*
 * Creates the page by loading its compiled XAML layout, with no other setup.
 */
using BelraRo.Base;
using BelraRo.Core.Models;
using BelraRo.Core.ViewModels;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.Pages {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnsyncedFormsPage : BasePage {
        public UnsyncedFormsPage()
        {
            // Builds the controls declared in XAML, so any code that uses them must run after this
            // call.
            InitializeComponent();
        }
    }
}
