/*
 * Maps view model types or instances to pages, or a view model type to its page type alone.
 */
using System;
using Xamarin.Forms;

namespace BelraRo.Interfaces
{
	public interface IPageLocator
	{
		Page ResolvePageAndViewModel(Type viewModelType, object args = null);

		Page ResolvePage(IBaseViewModel viewModel);

		Type ResolvePageType(Type viewmodel);
	}
}
