/*
 * Offers a fixed list of job sort choices and saves the tapped one as a preference. Init builds
 * the two options, and the tap command maps the tapped item's position to a SortBy value, stores
 * it through ISettingService and pops this page.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using BelraRo.Base;
using BelraRo.Core;
using BelraRo.Core.Enums;
using BelraRo.Core.Interfaces;
using BelraRo.Interfaces;
using BelraRo.Models;
using BelraRo.Resources;
using Xamarin.Forms;

namespace BelraRo.ViewModels
{
    public class JobSortingViewModel : BaseViewModel
    {
        ISettingService _settingService;
        INavigationService _navigationService;

        ObservableCollection<JobSortOptionsModel> _sortOptions;
        public ObservableCollection<JobSortOptionsModel> SortOptions
        {
            get
            {
                return _sortOptions;
            }
            set
            {
                if (Equals(SortOptions, value))
                    return;

                _sortOptions = value;
                OnPropertyChanged(nameof(SortOptions));
            }
        }

        public ICommand SortOptionTappedCommand { get; }

        public JobSortingViewModel(IApp app, IDialogsService dialogsService, INavigationService navigationService,
                                   ISettingService settingService, IInsightsService insightsService)
                                   : base(app, dialogsService, navigationService, insightsService)
        {
            Title = AppResources.JobsSortOptions;
            _navigationService = navigationService;
            _settingService = settingService;
            // The command takes ItemTappedEventArgs, so it must be bound to a list's item-tapped
            // event.
            SortOptionTappedCommand = new Command<ItemTappedEventArgs>(SortOptionTappedCommandMethod);
        }

        public override void Init(object args)
        {
            base.Init(args);
            InitOptions();
        }

        /// <summary>
        /// Each call installs a new collection whose order matters: ApplySorting treats position 0
        /// as sort by id and any other position as sort by name.
        /// </summary>
        void InitOptions()
        {
            if (SortOptions == null)
            {
                SortOptions = new ObservableCollection<JobSortOptionsModel>();
            }

            SortOptions = new ObservableCollection<JobSortOptionsModel>()
            {
                new JobSortOptionsModel()
                {
                    SortOption = AppResources.JobId
                },
                new JobSortOptionsModel()
                {
                    SortOption = AppResources.JobName
                }
            };
        }

        void SortOptionTappedCommandMethod(ItemTappedEventArgs obj)
        {
            // IndexOf returns -1 when the tapped item is not a JobSortOptionsModel from this
            // collection, and ApplySorting then takes the by-name branch.
            var selectedItemIndex = SortOptions.IndexOf(obj.Item as JobSortOptionsModel);
            ApplySorting(selectedItemIndex);
            // The pop starts only after the preference is saved, and it is not awaited.
            _navigationService.PopAsync();
        }

        void ApplySorting(int sortOptionIndex)
        {
            // Index 0 is the JobId option built first in InitOptions; every other index, including
            // -1, saves ByName.
            if (sortOptionIndex == 0)
            {
                // The preference stores the SortBy name as text, for example "ById", under the
                // SortOption key.
                _settingService.SavePreferences(AppPreferences.SortOption.ToString(), SortBy.ById.ToString());
            }
            else
            {
                _settingService.SavePreferences(AppPreferences.SortOption.ToString(), SortBy.ByName.ToString());
            }
        }
    }
}
