/*
 * A list cell whose button opens the page resolved for LocationViewModel as a modal, wrapped in a
 * BaseNavigationPage, over the navigation service's current page; exceptions from building the
 * cell or navigating are logged and swallowed.
 */
using BelraRo.Base;
using BelraRo.Core;
using BelraRo.Interfaces;
using BelraRo.ViewModels;
using System;
using System.ComponentModel;
using Autofac;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationAnswerTypeCell : CustomViewCell
    {
        public LocationAnswerTypeCell()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// An async void event handler can't hand exceptions back to its caller, so the catch below
        /// is what keeps navigation errors from escaping.
        /// </summary>
        private async void LocationButtonPressed(object sender, EventArgs e)
        {
            try
            {
                var navigationService = (Application.Current as IApp)?.Container.Resolve<INavigationService>();
                // This is also reached when the application doesn't implement IApp, and the press
                // then does nothing.
                if (navigationService == null) return;
                var rootPage = new BaseNavigationPage(navigationService.ResolvePageFor<LocationViewModel>());
                await navigationService.CurrentPage.Navigation.PushModalAsync(rootPage);
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }
    }
}
