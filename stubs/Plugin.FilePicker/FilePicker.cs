// Stand-in for Plugin.FilePicker: asks for a file path through a prompt on the current page and returns that file's data.
using System.IO;
using System.Threading.Tasks;
using Plugin.FilePicker.Abstractions;
using Xamarin.Forms;

namespace Plugin.FilePicker
{
    public static class CrossFilePicker
    {
        public static FilePickerImplementation Current { get; } = new FilePickerImplementation();
    }

    public class FilePickerImplementation
    {
        static Page CurrentPage()
        {
            var page = Application.Current.MainPage;
            var modals = page.Navigation.ModalStack;
            if (modals.Count > 0)
            {
                page = modals[modals.Count - 1];
            }
            while (true)
            {
                if (page is FlyoutPage flyout)
                {
                    page = flyout.Detail;
                }
                else if (page is IPageContainer<Page> container && container.CurrentPage != null)
                {
                    page = container.CurrentPage;
                }
                else
                {
                    return page;
                }
            }
        }

        /// <summary>
        /// Here the user types a path into a prompt instead of using the system file browser, and
        /// allowedTypes only appears in the prompt text rather than filtering files.
        /// </summary>
        public async Task<FileData> PickFile(string[] allowedTypes = null)
        {
            var types = allowedTypes == null ? "any" : string.Join(", ", allowedTypes);
            var path = await Device.InvokeOnMainThreadAsync(() => CurrentPage().DisplayPromptAsync("Pick a file", $"Path of the file ({types})"));
            return string.IsNullOrEmpty(path) ? null : new FileData(File.ReadAllBytes(path));
        }
    }
}

namespace Plugin.FilePicker.Abstractions
{
    public class FileData
    {
        public FileData(byte[] dataArray)
        {
            DataArray = dataArray;
        }

        public byte[] DataArray { get; }
    }
}
