/*
 * Turns a view model type into a ready page. It creates the view model, finds the page type either
 * from the view model's PageType or by renaming the view model type, creates and binds the page,
 * and then calls Init with the arguments. When the view model names a drawer menu view model, the
 * result is wrapped in a FlyoutPage. Subclasses can override the creation hooks, as
 * AutofacPageLocator does.
 */
using System;
using System.Reflection;
using BelraRo.Core;
using BelraRo.Extension;
using BelraRo.Interfaces;
using Xamarin.Forms;

namespace BelraRo.PageLocator
{
    public class PageLocator : IPageLocator
    {
        /// <summary>
        /// By default, these hooks need a public parameterless constructor, and they return null
        /// when the created object lacks the interface.
        /// </summary>
        protected virtual IBasePage CreatePage(Type pageType)
            => Activator.CreateInstance(pageType) as IBasePage;

        protected virtual IBaseViewModel CreateViewModel(Type viewModelType)
            => Activator.CreateInstance(viewModelType) as IBaseViewModel;

        protected virtual Type FindPageTypeForViewModel(Type viewModelType)
        {
            
            // Every "ViewModel" in the full name becomes "Page", e.g.
            // "BelraRo.ViewModels.LoginViewModel, BelraRo" gives "BelraRo.Pages.LoginPage,
            // BelraRo".
            var viewName = viewModelType.AssemblyQualifiedName.Replace("ViewModel", "Page");
            // Type.GetType returns null when no type with that name can be loaded, and that case
            // is turned into an exception here.
            var viewType = Type.GetType(viewName);
            if (viewType == null)
            {
                throw new ArgumentException($"Can't find a page of type '{viewName}' for ViewModel '{viewModelType.Name}'");
            }

            return viewType;
        }

        public Type ResolvePageType(Type viewModelType)
            => FindPageTypeForViewModel(viewModelType);

        /// <summary>
        /// The page is resolved and bound before Init runs. Any failure while doing so, or inside
        /// Init, is logged and reported, not rethrown, so page can still be null. A failure inside
        /// CreateViewModel is outside the try and propagates to the caller.
        /// </summary>
        public Page ResolvePageAndViewModel(Type viewModelType, object args)
        {
            Page page = null;
            var viewModel = CreateViewModel(viewModelType);
            try
            {

                var viewModelTypeInfo = viewModelType.GetTypeInfo();
                page = ResolvePage(viewModel);

                viewModel.Init(args);

            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                viewModel.ReportError(ex, $"Failed to initialise ViewModel {viewModel.GetType().Name}");
            }

            // The drawer page is resolved recursively with null arguments, and the page built
            // above becomes the Detail.
            if (viewModel.DrawerMenuViewModelType != null)
            {
                var flyoutPage = new FlyoutPage
                {
                    Flyout = ResolvePageAndViewModel(viewModel.DrawerMenuViewModelType, null),
                    Detail = page
                };
                // The drawer's view model gets OnAppearing when the drawer opens and
                // OnDisappearing when it closes. Its BindingContext is cast to IBaseViewModel.
                flyoutPage.IsPresentedChanged += (sender, eventArgs) =>
               {
                   if (flyoutPage.IsPresented)
                   {
                       ((IBaseViewModel)flyoutPage.Flyout.BindingContext).OnAppearing();
                   }
                   else
                   {

                       ((IBaseViewModel)flyoutPage.Flyout.BindingContext).OnDisappearing();
                   }
               };

                return flyoutPage;
            }

            return page;
        }

        public Page ResolvePage(IBaseViewModel viewModel)
        {
            // An explicit PageType on the view model takes precedence over the naming rule.
            var pageType = viewModel.PageType ?? ResolvePageType(viewModel.GetType());

            var page = CreatePage(pageType);
            // CreatePage yields null when the created object is not an IBasePage.
            if (page == null)
            {
                throw new ArgumentException($"Page for '{viewModel.GetType().Name}' should be of type 'BasePage' instead of '{pageType.Name}'");
            }

            // bind the page and the viewmodel together
            page.BindViewModel(viewModel);

            // This is null when the IBasePage instance is not a Xamarin.Forms Page.
            return page as Page;
        }
    }
}
