/*
 * Content view that takes its resources from a template dictionary and applies the
 * duplicate-button template from it.
 */
using BelraRo.ResourceDictionaries;
using Xamarin.Forms;

namespace BelraRo.Views
{
    public class CustomContentView : ContentView
    {
        public CustomContentView()
        {
            Resources = new ControlTemplateResources();
            ControlTemplate = (ControlTemplate)Resources["TemplateWithDuplicateButton"];
        }
    }
}
