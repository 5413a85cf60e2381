/*
 * A XAML-compiled page deriving from BasePage, with a constructor that only builds its
 * markup-defined layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BelraRo.Base;

namespace BelraRo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoGalleryPage : BasePage
    {
        public PhotoGalleryPage()
        {
            // Named XAML elements are only assigned here, so code using them must come after this
            // call.
            InitializeComponent();
        }
    }
} 
