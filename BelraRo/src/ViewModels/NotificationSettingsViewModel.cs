/*
 * Builds the list of notification setting rows for the settings screen: Init runs the base
 * initialisation and then InitOptions, which assigns a fresh collection with one entry for push
 * and one for email notifications. Each assignment to AutoSyncSettings raises a change
 * notification, so a bound list redraws whenever the whole collection is swapped.
 */
using System.Collections.ObjectModel;
using BelraRo.Base;
using BelraRo.Interfaces;
using BelraRo.Models;
using BelraRo.Resources;

namespace BelraRo.ViewModels
{
    public class NotificationSettingsViewModel : BaseViewModel
    {
        ObservableCollection<NotificationSettingsModel> autoSyncSettings;
        public ObservableCollection<NotificationSettingsModel> AutoSyncSettings
        {
            get => autoSyncSettings;
            set
            {
                // Reassigning the same collection instance is ignored, so no redundant change
                // notification is raised; adding, removing or editing items inside the collection
                // does not pass through this setter.
                if (Equals(AutoSyncSettings, value)) return;

                autoSyncSettings = value;
                OnPropertyChanged(nameof(AutoSyncSettings));
            }
        }

        public NotificationSettingsViewModel(IApp app, IDialogsService dialogsService, INavigationService navigationService, IInsightsService insightsService) : base(app, dialogsService, navigationService, insightsService)
        {
        }

        public override void Init(object args)
        {
            base.Init(args);
            InitOptions();
        }

        private void InitOptions()
        {
            if (AutoSyncSettings == null)
                AutoSyncSettings = new ObservableCollection<NotificationSettingsModel>();

            //Auto sync settings
            AutoSyncSettings = new ObservableCollection<NotificationSettingsModel>
            {
                new NotificationSettingsModel
                {
                    SettingsType = AppResources.PushNotification
                },
                new NotificationSettingsModel
                {
                    SettingsType = AppResources.EmailNotification
                }
            };
        }
    }
}
