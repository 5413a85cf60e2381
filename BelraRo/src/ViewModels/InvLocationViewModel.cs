/*
 * Lets the user pick an inventory location and hands the choice back through the add/edit result.
 * Init loads every location from the repository into InvMobileLoationData for the list to show.
 * Tapping a list item marks Result as Saved with LocationModel, completes ResultTask and pops the
 * page. Clearing the search text marks Result as Deleted instead. On Android, closing waits
 * briefly before the base close logic runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using BelraRo.Base;
using BelraRo.Core;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;
using BelraRo.Core.Repositories;
using BelraRo.Enums;
using BelraRo.Interfaces;
using Xamarin.Forms;

namespace BelraRo.ViewModels
{
    public class InvLocationViewModel : AddEditViewModel<InvMobile_Location>
    {
        private readonly IInvMobileLocationRepository invMobileLocationRepository;
        /// <summary>
        /// Starts as an empty instance rather than null, so Result.Model is not null unless
        /// something assigns null through LocationModel.
        /// </summary>
        private InvMobile_Location _locationModel = new InvMobile_Location();

        public InvMobile_Location LocationModel
        {
            get => _locationModel;
            set
            {
                if (Equals(_locationModel, value))
                {
                    return;
                }
                _locationModel = value;
                OnPropertyChanged(nameof(LocationModel));
            }
        }

        private List<InvMobile_Location> _InvMobileLoationData;
        public List<InvMobile_Location> InvMobileLoationData
        {
            get => _InvMobileLoationData;
            set
            {
                // Lists compare by reference here, so a list rebuilt by a reload always raises a
                // change even when its contents match.
                if (Equals(InvMobileLoationData, value))
                {
                    return;
                }
                _InvMobileLoationData = value;
                OnPropertyChanged(nameof(InvMobileLoationData));
            }
        }

        private string _searchTextValue;
        /// <summary>
        /// Backing property for SearchText; each real change raises notifications for both names,
        /// so bindings on SearchText refresh even when only this member is written.
        /// </summary>
        private string _searchText
        {
            get => _searchTextValue;
            set
            {
                if (string.Equals(_searchTextValue, value, StringComparison.Ordinal))
                {
                    return;
                }
                _searchTextValue = value;
                OnPropertyChanged(nameof(SearchText));
                OnPropertyChanged(nameof(_searchText));
            }
        }
        public string SearchText
        {
            get => _searchText;
            set
            {
                if (string.Equals(SearchText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _searchText = value;
                // The whitespace check already covers null and empty, so values such as "" or "
                // " flag the result as Deleted; typing text again does not undo this, and only an
                // item tap later sets Saved.
                if (string.IsNullOrEmpty(value) || string.IsNullOrWhiteSpace(value))
                {                    
                    Result.Status = AddEditResultStatus.Deleted;
                }
                OnPropertyChanged(nameof(SearchText));
            }
        }
        public ICommand TableListItemTapped
        {
            get
            {
                // A new Command is built on every read of this property, so each binding gets its
                // own instance.
                return new Command<ItemTappedEventArgs>((obj) =>
                {
                    // Runs on the main thread so the navigation pop happens there whichever thread
                    // raised the tap.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        var item = (string)obj.Item;
                        Result.Status = AddEditResultStatus.Saved;
                        // Result carries LocationModel as it stands, not the tapped row.
                        Result.Model = LocationModel;
                        // ResultTask is completed before the pop, so the result is already set by
                        // the time the page leaves the stack.
                        ResultTask.TrySetResult(Result);
                        await Navigation.PopAsync();
                        return;
                    });
                });
          
            }
        }
        public InvLocationViewModel(IApp app,
                                 IDialogsService dialogsService,
                                 INavigationService navigationService,
                                 IInsightsService insightsService,
                                 IInvMobileLocationRepository invMobileLocationRepository)
                                 : base(app, dialogsService, navigationService, insightsService)
        {
            this.invMobileLocationRepository = invMobileLocationRepository;
        }

        /// <summary>
        /// As async void, base.Init runs first and then the load is awaited without a task being
        /// returned, so callers cannot await completion or catch its exceptions.
        /// </summary>
        public override async void Init(object args)
        {
            base.Init(args);
            await LoadLocaionData();
        }
        private async Task LoadLocaionData()
        {
            // If AllAsync yields null, the null-conditional leaves InvMobileLoationData null
            // instead of throwing.
            var invMobileLocationdata = await invMobileLocationRepository.AllAsync();
            InvMobileLoationData = invMobileLocationdata?.ToList();
        }

        public override async void OnClosing()
        {
            // On Android the base close is deferred by 200 ms; on other platforms it runs at once.
            if (Device.RuntimePlatform == "Android")
            {
                await Task.Delay(200);
            }
            base.OnClosing();
        }
    }
}
