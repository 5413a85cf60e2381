/*
 * Contract for pages: they take a view model and are told when they close.
 */
namespace BelraRo.Interfaces
{
    public interface IBasePage
    {
        void BindViewModel(IBaseViewModel viewModel);
        void OnPageClosing();
    }
}
