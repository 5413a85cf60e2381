/*
 * Backs a modal page titled "Location" whose only added behavior is a close button in the toolbar.
 * Init does nothing beyond calling the base.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using BelraRo.Base;
using BelraRo.Core;
using BelraRo.Core.Models;
using BelraRo.Interfaces;
using BelraRo.Views;
using BelraRo.Resources;
using BelraRo.Core.Utilities;
using BelraRo.ViewModels;

namespace BelraRo.ViewModels
{
    public class LocationViewModel: BaseViewModel
    {
        IDialogsService _dialoagService;
        INavigationService _navigationService;
        ToolbarItem _crossButton;
        #region Public properties

        public LocationViewModel(IApp app,
            IDialogsService dialogsService,
            INavigationService navigationService, IInsightsService insightsService) : base(app, dialogsService, navigationService, insightsService)
        {
            Title="Location";
            _dialoagService = dialogsService;
            _navigationService = navigationService;

            // Sends "CurrentLocation", with this view model as sender, before the modal pop
            // starts. The pop is not awaited.
            _crossButton = new ToolbarItem("crossButton", "CrossGreen.png", () =>
            {
                MessagingCenter.Send<LocationViewModel>(this, "CurrentLocation");
                _navigationService.PopModalAsync();
            });
            ToolbarItems.Add(_crossButton);
        }

        public override async void Init(object args)
        {
            base.Init(args);
        }

        #endregion
    }
}
