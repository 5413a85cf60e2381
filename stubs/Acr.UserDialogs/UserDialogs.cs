// Stand-in for Acr.UserDialogs: alerts, confirms, action sheets and prompts go to Xamarin.Forms' dialogs on the current page; loading and toasts go to the log.
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    public enum InputType
    {
        Default
    }

    public class PromptResult
    {
        public PromptResult(bool ok, string text)
        {
            Ok = ok;
            Text = text;
        }

        public bool Ok { get; }

        public string Text { get; }
    }

    public class UserDialogs
    {
        public static UserDialogs Instance { get; } = new UserDialogs();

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

        public void Alert(string message, string title = null, string okText = null) => AlertAsync(message, title, okText);

        public Task AlertAsync(string message, string title = null, string okText = null) =>
            Device.InvokeOnMainThreadAsync(() => CurrentPage().DisplayAlert(title, message, okText));

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null) =>
            Device.InvokeOnMainThreadAsync(() => CurrentPage().DisplayAlert(title, message, okText, cancelText));

        public async Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", InputType inputType = InputType.Default)
        {
            var text = await Device.InvokeOnMainThreadAsync(() => CurrentPage().DisplayPromptAsync(title, message, okText, cancelText, placeholder));
            return new PromptResult(text != null, text ?? string.Empty);
        }

        /// <summary>
        /// The cancel token is ignored here, so cancelling it leaves the sheet open, unlike
        /// Acr.UserDialogs, which dismisses the dialog.
        /// </summary>
        public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons) =>
            Device.InvokeOnMainThreadAsync(() => CurrentPage().DisplayActionSheet(title, cancel, destructive, buttons));

        /// <summary>
        /// ShowLoading, HideLoading and Toast only write to the console in this stub, while
        /// Acr.UserDialogs shows a progress dialog and a toast on screen.
        /// </summary>
        public void ShowLoading(string title = null) => Console.WriteLine("Loading: " + title);

        public void HideLoading() => Console.WriteLine("Loading done");

        public void Toast(string title) => Console.WriteLine("Toast: " + title);
    }
}
