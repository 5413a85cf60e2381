/*
 * Builds pages and view models by resolving them from an Autofac lifetime scope instead of calling
 * their parameterless constructors, so constructor dependencies are supplied by the container. The
 * `as` cast yields null when the resolved object does not implement the expected interface.
 */
using System;
using Autofac;
using BelraRo.Interfaces;

namespace BelraRo.PageLocator
{
    public class AutofacPageLocator: PageLocator
    {
        private readonly ILifetimeScope container;

        public AutofacPageLocator(ILifetimeScope container)
        {
            this.container = container;
        }

        protected override IBasePage CreatePage(Type pageType)
            => container.Resolve(pageType) as IBasePage;

        protected override IBaseViewModel CreateViewModel(Type viewModelType)
            => container.Resolve(viewModelType) as IBaseViewModel;
       
    }
}
