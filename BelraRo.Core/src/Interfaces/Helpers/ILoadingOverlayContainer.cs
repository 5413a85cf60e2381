/*
 * Declares showing a loading overlay with a default message and dismissing it.
 */
namespace BelraRo.Core.Interfaces.Helpers
{
    public interface ILoadingOverlayContainer
    {
        void Show(string message = "Please wait...");
        void Dismiss();
    }
}
