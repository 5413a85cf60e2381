using System.Collections;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BelraRo.DataTemplateSelectors
{
    /// <summary>
    /// The first items (2 on phones, 5 on tablets) show as thumbnails, the next one as the "+N more"
    /// tile, and the rest take no space.
    /// </summary>
    public class SelectImageItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate SimpleImageTemplate { get; set; }
        public DataTemplate MoreImagesTemplate { get; set; }
        public DataTemplate EmptyDataTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var index = ((container as ItemsView)?.ItemsSource as IList)?.IndexOf(item) ?? 0;
            var countLimit = DeviceInfo.Idiom == DeviceIdiom.Tablet ? 5 : 2;
            return index < countLimit ? SimpleImageTemplate : index == countLimit ? MoreImagesTemplate : EmptyDataTemplate;
        }
    }
}
