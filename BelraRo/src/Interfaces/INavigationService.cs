/*
 * Navigation contract keyed by view model type: callers name a view model type plus optional args,
 * and pages are resolved from it. It covers push, modal push, popping, returning to a chosen
 * model, drawer control, swapping the INavigation in use, typed add/edit flows and notifying a
 * model type.
 */
using System.Threading.Tasks;
using BelraRo.Base;
using BelraRo.Core.Interfaces;
using BelraRo.Enum;
using BelraRo.Models;
using Xamarin.Forms;

namespace BelraRo.Interfaces
{
    public interface INavigationService
    {
        void SetMainViewModel<T>(object args = null) where T : IBaseViewModel;
        Task NavigateToAsync<T>(object args = null) where T : IBaseViewModel;
        Task NavigateToModalAsync<T>(object args = null) where T : IBaseViewModel;

        bool IsPopping { get; set; }

        Task PopAsync();

        void PopModalAsync();

        Task PopToRootAsync();

        Page ResolvePageFor<T>(object args = null) where T : IBaseViewModel;

        Task GoBackTo<TViewModel>();

        bool IsRootPage { get; }
        IBaseViewModel CurrentViewModel { get; }
        IBaseViewModel CurrentModalViewModel { get; }
        Page CurrentPage { get; }

        //MENU
        void OpenDrawerMenu();
        void CloseDrawerMenu();
        void ToggleDrawerMenu();

        void SetNavigation(INavigation navigation);
        void SetNavigationToDefault();

        /// <summary>
        /// TResult must be an IIdentifiable class, and awaiting the call yields an AddEditResult
        /// wrapping that type.
        /// </summary>
        Task<AddEditResult<TResult>> NavigateToAddEditModel<TViewModel, TResult>(object args = null) 
            where TViewModel : AddEditViewModel<TResult>
            where TResult : class, IIdentifiable;

        void NotifyViewModel<T>(object sender, ViewModelNotificationType notificationType, object args = null) where T : IBaseViewModel;
    }
}
