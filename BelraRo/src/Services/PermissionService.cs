using System.Threading.Tasks;
using BelraRo.Interfaces;
using BelraRo.Resources;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace BelraRo.Services
{
    public class PermissionService : IPermissionService
    {
        private IDialogsService _dialogsService;

        public PermissionService(IDialogsService dialogsService)
        {
            _dialogsService = dialogsService;
        }

        /// <summary>
        /// True only if the final status check reports Granted. On the way it may show the system
        /// prompt, an in-app question or the app settings.
        /// </summary>
        public async Task<bool> GetPermission(Permission permission)
        {
            //If permission is not granted, and the user didnt check the 'never ask again' once, the permission dialog will be automatically shown.
            if (!await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(permission))
            {
                //If the permission is not granted and the dont ask again flag is not set, a permission dialog will be show according to OS
                await CrossPermissions.Current.RequestPermissionsAsync(permission);
            }

            //If permission is denied, we request permission. If user denies several times, for Android the dont ask again flag will get automatically check
            //and the request permission dialog will no more be shown. (Problem from OS)
            if (await CrossPermissions.Current.CheckPermissionStatusAsync(permission) != PermissionStatus.Granted)
            {
                // Second chance after a refusal: explain the need, or point to settings.
                await RequestPermissionAsync(permission);
            }

            return await CrossPermissions.Current.CheckPermissionStatusAsync(permission) == PermissionStatus.Granted;
        }

        private async Task RequestPermissionAsync(Permission permission)
        {
            // When no rationale is expected after a refusal, the system prompt may not appear
            // again, so only the settings screen can grant it.
            if (!await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(permission))
            {
                if (await _dialogsService.QuestionAsync(string.Format(AppResources.NeedPermissionGoToSettings, permission), AppResources.AppName, AppResources.OpenSettings, AppResources.Cancel))
                {
                    // Not awaited: the status check that follows runs without waiting for the user
                    // to come back from settings.
                    CrossPermissions.Current.OpenAppSettings();
                }
            }
            else
            {
                if (await _dialogsService.QuestionAsync(string.Format(AppResources.PermissionRationaleMessage, permission), AppResources.AppName, AppResources.Grant, AppResources.Cancel))
                {
                    await CrossPermissions.Current.RequestPermissionsAsync(permission);
                }
            }
        }
    }
}
