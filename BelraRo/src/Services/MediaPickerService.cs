/*
 * Lets the user take a photo or pick one from the gallery, returning it as a MediaFile or null
 * when anything stops the flow. TakePicture requests camera, photos and storage permissions
 * through IPermissionService. It then offers a Camera or Gallery choice through
 * IDialogsService.ActionMenu and calls the Plugin.Media camera or picker at medium size.
 */
using System;
using System.Threading.Tasks;
using BelraRo.Interfaces;
using BelraRo.Resources;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;

namespace BelraRo.Services
{
    public class MediaPickerService : IMediaPickerService
    {
        private IDialogsService _dialogsService;
        private IPermissionService _permissionService;

        public MediaPickerService(
            IApp app,
            IDialogsService dialogsService,
            IPermissionService permissionService)
        {
            _permissionService = permissionService;
            _dialogsService = dialogsService;
        }

        public async Task<MediaFile> TakePicture()
        {
            try
            {
                // All three permissions are required for either source and are checked in order.
                // The first one not granted ends the call with null before any menu appears.
                if (!await _permissionService.GetPermission(Permission.Camera))
                {
                    return null;
                }

                if (!await _permissionService.GetPermission(Permission.Photos))
                {
                    return null;
                }

                if (!await _permissionService.GetPermission(Permission.Storage))
                {
                    return null;
                }

                var menuOptionList = new[] { AppResources.Camera, AppResources.Gallery };
                // The option labels double as the returned value, so the comparisons below match
                // against the same AppResources strings.
                var menuOption = await _dialogsService.ActionMenu(
                    string.Empty,
                    AppResources.Cancel,
                    null,
                    menuOptionList);
                // An empty string comes back when there is no dialog instance, and Cancel comes
                // back when the user dismisses the sheet.
                if (string.IsNullOrEmpty(menuOption)
                    || menuOption == AppResources.Cancel)
                {
                    return null;
                }

                MediaFile mediaFile = null;
                // Initialize has to complete before the availability flags below are read.
                await CrossMedia.Current.Initialize();
                if (menuOption == AppResources.Camera)
                {
                    if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                    {
                        // The alert is queued on the main thread, and null is returned without
                        // waiting for the alert to close.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            _dialogsService.Alert("No camera available.", "No Camera", AppResources.OK);
                        });

                        return null;
                    }

                    // Camera shots are stored under a temp directory and scaled to the plugin's
                    // medium size.
                    mediaFile = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                    {
                        Directory = "temp", PhotoSize = PhotoSize.Medium
                    });
                }
                else if (menuOption == AppResources.Gallery)
                {
                    if (!CrossMedia.Current.IsPickPhotoSupported)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            _dialogsService.Alert("Permission not granted to photos.", "Photos Not Supported", AppResources.OK);
                        });

                        return null;
                    }

                    mediaFile = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions()
                    {
                        PhotoSize = PhotoSize.Medium
                    });
                }

                // Stays null if the chosen label matched neither option.
                return mediaFile;
            }
            catch (Exception)
            {
            }

            // Reached only after an exception, which is swallowed, so callers get the same null as
            // for a cancel.
            return null;
        }
    }
}
