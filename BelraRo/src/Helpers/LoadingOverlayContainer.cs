/*
 * Shows and hides a loading indicator through the injected dialogs service, posting each call to
 * the UI thread so that code running on background threads can use it.
 */
using BelraRo.Core.Interfaces.Helpers;
using BelraRo.Interfaces;
using Xamarin.Forms;

namespace BelraRo.Helpers
{
    public class LoadingOverlayContainer : ILoadingOverlayContainer
    {
        private readonly IDialogsService _dialogsService;

        public LoadingOverlayContainer(IDialogsService dialogsService)
        {
            _dialogsService = dialogsService;
        }

        public void Show(string message)
        {
            // The call is queued rather than run inline, so Show returns before the indicator
            // appears.
            Device.BeginInvokeOnMainThread(() =>
            {
                _dialogsService.ShowLoading(message);
            });
        }

        public void Dismiss()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                _dialogsService.HideLoading();
            });
        }
    }
}
