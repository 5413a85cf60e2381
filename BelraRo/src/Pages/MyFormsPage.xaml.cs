/*
 * Code-behind for a Xamarin.Forms page derived from BasePage whose constructor just builds its
 * compiled XAML layout.
 */
using BelraRo.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using BelraRo.ViewModels;

namespace BelraRo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class MyFormsPage : BasePage
    {
        public MyFormsPage()
        {
            // Creates the controls declared in XAML; fields for named elements stay null until
            // this call.
            InitializeComponent();
        }
    }
}
