/*
 * Drives Xamarin.Forms page navigation by view-model type. IPageLocator turns a view-model type
 * and its arguments into a page with its binding context, and the service pushes or pops that page
 * on the INavigation it currently holds. SetMainViewModel installs the root page and sets that
 * INavigation, so it has to run before any push or pop, and SetNavigation can swap in another one
 * for a while. Most push and pop work is queued on the main thread, and errors are written to
 * DebugLog rather than thrown. Other view models are reached through the binding contexts of pages
 * on the stack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BelraRo.Base;
using BelraRo.Core;
using BelraRo.Core.Interfaces;
using BelraRo.Enum;
using BelraRo.Interfaces;
using BelraRo.Models;
using Xamarin.Forms;

namespace BelraRo.Services
{
    public class NavigationService : INavigationService
    {
        protected IApp App { get; private set; }
        /// <summary>
        /// The stack that all pushes and pops use; it is null until SetMainViewModel or
        /// SetNavigation assigns it.
        /// </summary>
        protected INavigation Navigation { get; private set; }
        /// <summary>
        /// Holds one earlier Navigation for SetNavigationToDefault; only one level is kept.
        /// </summary>
        protected INavigation PreviousNavigation { get; private set; }
        protected IPageLocator PageLocator { get; private set; }

        /// <summary>
        /// True when only the root page remains, with modal pages not counted.
        /// </summary>
        public bool IsRootPage => Navigation.NavigationStack.Count == 1;

        public IBaseViewModel CurrentViewModel => CurrentPage?.BindingContext as IBaseViewModel;

        public IBaseViewModel CurrentModalViewModel
        {
            get
            {
                if (Navigation != null)
                {
                    return Navigation.ModalStack?.LastOrDefault()?.BindingContext as IBaseViewModel;
                }

                return null;
            }
        }

        /// <summary>
        /// The top of the regular navigation stack, ignoring modal pages, which
        /// CurrentModalViewModel covers instead.
        /// </summary>
        public Page CurrentPage => Navigation?.NavigationStack?.LastOrDefault();

        public NavigationService(IApp app, IPageLocator pageLocator)
        {
            this.App = app;
            this.PageLocator = pageLocator;
        }

        public void SetMainViewModel<T>(object args = null) where T : IBaseViewModel
        {
            // Builds the root inside a closure so the code below can either run it inline or queue
            // it on the main thread.
            var initNavigation = new Action(() =>
            {
                try
                {
                    var page = ResolvePageFor<T>(args);
                    if (page == null)
                    {
                        throw new Exception("Resolve page for " + typeof(T).Name + " returned null!");
                    }

                    // If it is a flyout page set the page to the detail page.
                    if (page is FlyoutPage flyoutPage)
                    {
                        // The flyout keeps its menu page and gets its detail wrapped in a
                        // navigation page, so pushes land in the detail area while the drawer
                        // stays reachable.
                        flyoutPage.Detail = new BaseNavigationPage(flyoutPage.Detail);

                        Navigation = flyoutPage.Detail.Navigation;

                        this.App.MainPage = flyoutPage;
                    }
                    else
                    {
                        var navigaionPage = new BaseNavigationPage(page);

                        Navigation = navigaionPage.Navigation;

                        this.App.MainPage = navigaionPage;
                    }
                }
                catch (Exception ex)
                {
                    // A failure leaves Navigation and MainPage as they were, and nothing reaches
                    // the caller.
                    DebugLog.WriteLine(ex.Message);
                }
            });

            // On Android the root is always set on a later main-thread pass. Elsewhere it is set
            // at once when no MainPage exists yet and queued otherwise. In the queued cases
            // Navigation still holds its old value when this method returns.
            if (Device.RuntimePlatform == Device.Android)
            {
                Device.BeginInvokeOnMainThread(initNavigation);
            }
            else
            {
                if (this.App.MainPage == null)
                {
                    initNavigation();
                }
                else
                {
                    Device.BeginInvokeOnMainThread(initNavigation);
                }
            }
        }

        public Task NavigateToAsync<T>(object args = null) where T : IBaseViewModel
        {
            try
            {
                var page = ResolvePageFor<T>(args);
                if (page == null)
                {
                    DebugLog.WriteLine("No page found for args: " + (args != null ? $"{args.GetType()} {args}" : "null"));
                    return Task.FromResult(false);
                }

                // Nothing is pushed when Navigation is null or when the top page already has the
                // same page type, such as pushing one view model twice in a row. Both cases fall
                // through to a false result, even though the page was already resolved.
                if (Navigation != null && Navigation.NavigationStack.Last().GetType() != page.GetType())
                {
                    // The completion source lets the caller await a push that only runs later on
                    // the main thread; a failed push faults the returned task.
                    var tcs = new TaskCompletionSource<bool>();

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            await Navigation.PushAsync(page);
                            tcs.SetResult(true);
                        }
                        catch (Exception ex)
                        {
                            DebugLog.WriteLine(ex.Message);
                            tcs.SetException(ex);
                        }
                    });

                    return tcs.Task;
                }
            }
            catch (Exception e)
            {
                DebugLog.WriteLine(e.Message);
                DebugLog.WriteLine(e?.InnerException?.Message);
            }

            return Task.FromResult(false);
        }

        public async Task NavigateToModalAsync<T>(object args = null) where T : IBaseViewModel
        {
            // The push is only queued, so the returned task completes before the modal page
            // appears, and push errors are only logged.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    var page = ResolvePageFor<T>(args);

                    await Navigation.PushModalAsync(page);
                }
                catch (Exception ex)
                {
                    DebugLog.WriteLine(ex.Message);
                }
            });
        }

        public bool IsPopping { get; set; }

        public async Task PopAsync()
        {
            // As with the modal push, awaiting this returns once the pop is queued, not after the
            // pop finishes.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await Navigation.PopAsync();
                }
                catch (Exception ex)
                {
                    DebugLog.WriteLine(ex.Message);
                }
            });
        }

        public void PopModalAsync()
        {
            try
            {
                Device.BeginInvokeOnMainThread(
                    async () =>
                    {
                        try
                        {
                            // The check runs on the main thread just before popping, so a call
                            // with no modal open does nothing.
                            if (Navigation.ModalStack.Count == 0)
                            {
                                return;
                            }

                            await Navigation.PopModalAsync();
                        }
                        catch (Exception ex)
                        {
                            DebugLog.WriteLine(ex.Message);
                        }
                    });
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        public async Task PopToRootAsync()
        {
            try
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        await Navigation.PopToRootAsync();
                    }
                    catch (Exception ex)
                    {
                        DebugLog.WriteLine(ex.Message);
                    }
                });
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        public Page ResolvePageFor<T>(object args = null) where T : IBaseViewModel
        {
            return PageLocator.ResolvePageAndViewModel(typeof(T), args);
        }

        public async Task GoBackTo<TViewModel>()
        {
            if (Navigation != null)
            {
                var pageType = PageLocator.ResolvePageType(typeof(TViewModel));
                // Walks from the page just under the top down to the one above the root, removing
                // each page until one of the target type is found; ToList copies the stack so the
                // removals don't disturb the loop. Example: the stack Root, A, B, C, D with target
                // A loses C and B, leaving Root, A, D, and the pop below then leaves Root, A. With
                // no match, every middle page is removed and the pop lands on Root.
                foreach (var page in Navigation.NavigationStack.Skip(1).Reverse().Skip(1).ToList())
                {
                    if (page.GetType() == pageType)
                    {
                        break;
                    }

                    Navigation.RemovePage(page);
                }

                await PopAsync();
            }
        }

        public void OpenDrawerMenu()
        {
            PresentDrawerMenu(true);
        }

        public void CloseDrawerMenu()
        {
            PresentDrawerMenu(false);
        }

        public void ToggleDrawerMenu()
        {
            // Only a FlyoutPage main page has a drawer, so other main pages ignore this call as
            // well as the open and close calls.
            if (this.App.MainPage is FlyoutPage page)
            {
                page.IsPresented = !page.IsPresented;
            }
        }

        private void PresentDrawerMenu(bool isPresented)
        {
            if (this.App.MainPage is FlyoutPage page)
            {
                page.IsPresented = isPresented;
            }
        }

        public void SetNavigation(INavigation navigation)
        {
            // Calling this twice loses the first saved value, since only one previous INavigation
            // is stored.
            this.PreviousNavigation = this.Navigation;
            this.Navigation = navigation;
        }

        public void SetNavigationToDefault()
        {
            this.Navigation = this.PreviousNavigation;
        }

        /// <summary>
        /// Navigates to AddEditModel and waits for the result
        /// </summary>
        /// <typeparam name="TViewModel">The ViewModel type</typeparam>
        /// <typeparam name="TResult">The result model type</typeparam>
        /// <param name="args">optional args to be passed to the ViewModel</param>
        public async Task<AddEditResult<TResult>> NavigateToAddEditModel<TViewModel, TResult>(object args = null)
            where TViewModel : AddEditViewModel<TResult>
            where TResult : class, IIdentifiable
        {
            // Resolved synchronously so ResultTask exists before the push. The await ends when the
            // view model sets its result or the push fails, not when the page is popped.
            var page = ResolvePageFor<TViewModel>(args);
            // The cast throws before any push if the locator did not set a TViewModel as the
            // binding context.
            var vm = (TViewModel)page.BindingContext;
            var pushFailed = new TaskCompletionSource<bool>();

            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await Navigation.PushAsync(page);
                }
                catch (Exception ex)
                {
                    DebugLog.WriteLine(ex.Message);
                    pushFailed.TrySetException(ex);
                }
            });

            // The task returned by WhenAny is awaited as well, so a failed push rethrows its
            // exception here; otherwise the view model's result is read next.
            await await Task.WhenAny(vm.ResultTask.Task, pushFailed.Task);
            return await vm.ResultTask.Task;
        }

        public IReadOnlyList<IBaseViewModel> GetNavigationStack()
        {
            try
            {
                if (Navigation != null)
                {
                    if (Navigation.NavigationStack != null && Navigation.NavigationStack.Any())
                    {
                        // Pages whose binding context is not an IBaseViewModel are left out, so
                        // the list can be shorter than the stack; the root page comes first.
                        return Navigation.NavigationStack.Where(page => page?.BindingContext is IBaseViewModel)
                           .Select(page => page.BindingContext as IBaseViewModel)
                           .ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }

            // A fresh empty list is returned when there is no Navigation, the stack is empty, or
            // an error occurs.
            return Enumerable.Empty<IBaseViewModel>().ToList();
        }

        public void NotifyViewModel<T>(
            object sender,
            ViewModelNotificationType notificationType,
            object args = null)
            where T : IBaseViewModel
        {
            try
            {
                // Searches from the top so the most recent matching page wins. The type must match
                // exactly, so subclasses are skipped, and only that one view model is notified.
                foreach (var baseViewModel in GetNavigationStack().Reverse())
                {
                    if (baseViewModel.GetType() == typeof(T))
                    {
                        baseViewModel.OnNavigationServiceNotification(sender, notificationType, args);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }
    }
}
