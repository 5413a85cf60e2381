/*
 * Abstraction over user dialogs: alerts, yes/no questions, an action menu, a loading indicator and
 * toasts, with Task forms for the ones that await the user.
 */
using System.Threading.Tasks;

namespace BelraRo.Interfaces
{
    public interface IDialogsService
    {
        void Alert(string message, string title = null, string closeButton = null);
        Task AlertAsync(string message, string title = null, string closeButton = null);
        Task<bool> QuestionAsync(string message, string title = null, string acceptButton = null, string cancelButton = null);
        Task<string> ActionMenu(string title, string cancel, string destruction, string[] items);
        void ShowLoading(string title);
        void HideLoading();
        void ShowToast(string title);
    }
}
