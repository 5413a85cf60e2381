/*
 * Puts Acr.UserDialogs behind IDialogsService. Each method first checks UserDialogs.Instance and
 * returns at once with nothing shown when it is null. Otherwise it fills any null or empty button
 * label from AppResources and forwards to the matching UserDialogs call. The task-returning
 * methods therefore always hand back a task, even before the dialog library has an instance.
 */
using System.Threading.Tasks;
using Acr.UserDialogs;
using BelraRo.Interfaces;
using BelraRo.Resources;

namespace BelraRo.Services
{
    public class DialogsService : IDialogsService
    {
        public DialogsService()
        {
        }

        public void Alert(string message, string title = null, string closeButton = null)
        {
            // Without an instance the alert is dropped silently, while the async variants below
            // return completed tasks instead.
            if (UserDialogs.Instance == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(closeButton))
            {
                closeButton = AppResources.OK;
            }

            UserDialogs.Instance.Alert(message, title, closeButton);
        }

        public Task AlertAsync(string message, string title = null, string closeButton = null)
        {
            if (UserDialogs.Instance == null)
            {
                // Completes immediately, so an awaiting caller moves on as if the alert had been
                // closed.
                return Task.FromResult(false);
            }

            if (string.IsNullOrEmpty(closeButton))
            {
                closeButton = AppResources.OK;
            }

            return UserDialogs.Instance.AlertAsync(message, title, closeButton);
        }

        public Task<bool> QuestionAsync(string message, string title = null, string acceptButton = null, string cancelButton = null)
        {
            if (UserDialogs.Instance == null)
            {
                // A missing dialog instance reads as the user declining, so callers such as a
                // permission prompt take their cancel branch.
                return Task.FromResult(false);
            }

            if (string.IsNullOrEmpty(acceptButton))
            {
                acceptButton = AppResources.OK;
            }

            if (string.IsNullOrEmpty(cancelButton))
            {
                cancelButton = AppResources.Cancel;
            }

            return UserDialogs.Instance.ConfirmAsync(message, title, acceptButton, cancelButton);
        }

        public Task<PromptResult> PromptAsync(
            string message,
            string title = null,
            string placeholder = "",
            InputType inputType = InputType.Default,
            string acceptButton = null,
            string cancelButton = null)
        {
            if (UserDialogs.Instance == null)
            {
                // Returns a result built from false and an empty string rather than null, so
                // callers can read it without a null check.
                return Task.FromResult(new PromptResult(false, ""));
            }

            // Only the buttons get defaults here; a null title passes through unchanged and the
            // placeholder defaults to an empty string.
            if (string.IsNullOrEmpty(acceptButton))
            {
                acceptButton = AppResources.OK;
            }

            if (string.IsNullOrEmpty(cancelButton))
            {
                cancelButton = AppResources.Cancel;
            }

            return UserDialogs.Instance.PromptAsync(message, title, acceptButton, cancelButton, placeholder, inputType);
        }

        public Task<string> ActionMenu(string title, string cancel, string destruction, string[] items)
        {
            if (UserDialogs.Instance == null)
            {
                return Task.FromResult(string.Empty);
            }

            // With items, the sheet lists them alongside the cancel and destruction labels, and
            // null fills the argument between the destruction label and the items.
            if (items != null)
            {
                return UserDialogs.Instance.ActionSheetAsync(title, cancel, destruction, null, items);
            }
            else
            {
                // Without items, a sheet is shown only when a destruction label exists. Otherwise
                // the caller gets the same empty string it would see when no dialog instance
                // exists.
                if (string.IsNullOrEmpty(destruction))
                {
                    return Task.FromResult(string.Empty);
                }

                return UserDialogs.Instance.ActionSheetAsync(title, cancel, destruction);
            }
        }

        public void ShowLoading(string title)
        {
            if (UserDialogs.Instance == null)
            {
                return;
            }

            UserDialogs.Instance.ShowLoading(title);
        }

        public void HideLoading()
        {
            if (UserDialogs.Instance == null)
            {
                return;
            }

            UserDialogs.Instance.HideLoading();
        }

        public void ShowToast(string title)
        {
            if (UserDialogs.Instance == null)
            {
                return;
            }
            UserDialogs.Instance.Toast(title);
        }
    }
}
