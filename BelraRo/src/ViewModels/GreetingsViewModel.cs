/*
 * Builds a two-line welcome for the signed-in user, then hands the app over to the dashboard. Init
 * reads the stored username and looks up that user to prefer the full name. It formats both
 * greeting strings from resources, waits two seconds so they can be seen, and then replaces the
 * main view model.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using BelraRo.Base;
using BelraRo.Core.Enums;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;
using BelraRo.Interfaces;
using BelraRo.Resources;
using Xamarin.Forms;
namespace BelraRo.ViewModels
{
    public class GreetingsViewModel : BaseViewModel
    {
        private readonly ISettingService _settingService;
        private readonly ISystemUserRepository _systemUserRepository;
        private string _loggedInUser;
        private string _greetings;

        public GreetingsViewModel(IApp app, IDialogsService dialogsService, INavigationService navigationService, IInsightsService insightsService,
                ISettingService settingService, ISystemUserRepository systemUserRepository)
                : base(app, dialogsService, navigationService, insightsService)
        {
            _settingService = settingService;
            _systemUserRepository = systemUserRepository;
        }

        public string LoggedInUser
        {
            get => _loggedInUser;
            set
            {
                if (string.Equals(_loggedInUser, value, StringComparison.Ordinal))
                    return;
                _loggedInUser = value;
                OnPropertyChanged(nameof(LoggedInUser));
            }
        }

        public string Greetings
        {
            get => _greetings;
            set
            {
                if (string.Equals(_greetings, value, StringComparison.Ordinal))
                    return;
                _greetings = value;
                OnPropertyChanged(nameof(Greetings));
            }
        }

        public override async void Init(object args)
        {
            base.Init(args);

            // The username saved in preferences is both the lookup key and the fallback display
            // name.
            string username = _settingService.GetPreferences(AppPreferences.Username);
            
            var user = await _systemUserRepository.FirstOrDefaultAsync(x => x.UserName.Equals(username));
            // A missing user or an empty full name falls back to the raw username from
            // preferences.
            if (user != null && !string.IsNullOrEmpty(user.FullName))
            {
                LoggedInUser = string.Format(AppResources.HelloUser, user.FullName); 
            }
            else
            {
                LoggedInUser = string.Format(AppResources.HelloUser, username);
            }
            // The "dddd" format gives the full weekday name in the current culture, for example
            // Monday.
            Greetings = string.Format(AppResources.GreetingsUser, DateTime.Now.ToString("dddd"));
            // Holds the greeting on screen for 2000 ms before navigating.
            await Task.Delay(2000);
            // Skips the switch to the dashboard when no navigation service is available.
            if (Navigation != null)
            {
                Navigation.SetMainViewModel<DashboardViewModel>();
            }
        }
    }
}
