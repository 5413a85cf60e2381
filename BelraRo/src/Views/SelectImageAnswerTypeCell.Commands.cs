/*
 * Supplies two commands for an image answer cell. The delete command asks for confirmation, then
 * removes the tapped path from a copy of SelectedImages and deletes the first stored image record
 * whose file name matches. It then swaps in a new collection and raises change notifications on
 * the main thread. If no images remain, it also forces the row to resize. The show command marks
 * the current page's view model busy while ShowAllImages picks the gallery or the editor.
 */
using BelraRo.Core;
using BelraRo.Base;
using BelraRo.Interfaces;
using BelraRo.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BelraRo.Core.Models;
using BelraRo.Core.Interfaces.Repository;
using FFImageLoading;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Windows.Input;
using Syncfusion.SfPdfViewer.XForms;
using Syncfusion.SfImageEditor.XForms;
using Syncfusion.Pdf.Graphics;
using BelraRo.Controls;
using Autofac;

namespace BelraRo.Views
{
    using Plugin.Media;
    using Plugin.Media.Abstractions;

    public partial class SelectImageAnswerTypeCell : CustomViewCell
    {
        /// <summary>
        /// The command parameter is the tapped image path, compared through ToString; a new Command
        /// instance is built on every get.
        /// </summary>
        public ICommand DeleteAnImage
        {
            get
            {
                return new Command(
                    async (selectedImagePath) =>
                        {
                            // Edits happen on a copy, so the bound collection only changes once,
                            // when it is replaced below.
                            var selectedImagesCollection = SelectedImages.ToList();
                            var dialogService = (Application.Current as IApp)?.Container.Resolve<IDialogsService>();
                            // Only the Delete answer continues; Cancel leaves the list and the
                            // repository untouched.
                            if (await dialogService.QuestionAsync("Delete this image", null, "Delete", "Cancel"))
                            {
                                try
                                {
                                    // The path must equal an entry exactly; Remove drops only the
                                    // first occurrence, so a duplicated path keeps one copy.
                                    if (selectedImagePath != null && selectedImagesCollection.Contains(selectedImagePath.ToString()))
                                    {
                                        if (selectedImagesCollection.IndexOf(selectedImagePath.ToString()) != -1)
                                        {
                                            selectedImagesCollection.Remove(selectedImagePath.ToString());
                                        }

                                        // The stored record is found by file name, since the shown
                                        // path is rebuilt from it; if none matches, only the
                                        // in-memory list changes.
                                        var formAnswerImages = await _formAnswerImageRepository.AllAsync();
                                        if (formAnswerImages != null && formAnswerImages.Count > 0)
                                        {
                                            var imageContainer = (Application.Current as IApp).Container.Resolve<BelraRo.Core.Interfaces.Helpers.IImageContainer>();
                                            // Records with an empty Path are skipped, and only the
                                            // first record whose GetFileName result matches is
                                            // deleted.
                                            var deleteImage = formAnswerImages.FirstOrDefault(x => !string.IsNullOrEmpty(x.Path) && imageContainer.GetFileName(x.Path) == imageContainer.GetFileName(selectedImagePath.ToString()));
                                            if (deleteImage != null)
                                            {
                                                await _formAnswerImageRepository.DeleteAsync(deleteImage);
                                            }
                                        }

                                        try
                                        {
                                            // A new collection instance is assigned rather than
                                            // edited in place; the notifications below are raised
                                            // explicitly for it and for the values that depend on
                                            // its count.
                                            SelectedImages = new ObservableCollection<string>(selectedImagesCollection);
                                        }
                                        catch { }

                                        ReloadAnswerValue();
                                        // The property change events are posted to the main thread
                                        // because this code runs after several awaits.
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            try
                                            {
                                                OnPropertyChanged("SelectedImages");
                                                OnPropertyChanged("ListViewHeight");
                                                OnPropertyChanged("MoreImagesText");
                                            }
                                            catch (Exception ex)
                                            {
                                                DebugLog.WriteLine(ex.Message);
                                            }
                                        });
                                        // A resize is needed only when the last image is gone.
                                        // Android remeasures the cell itself, while other
                                        // platforms ask the parent list to rebuild its native
                                        // table.
                                        if (SelectedImages.Count == 0)
                                        {
                                            if (DeviceInfo.Platform == DevicePlatform.Android)
                                            {
                                                Device.BeginInvokeOnMainThread(() =>
                                                {
                                                    this.ForceUpdateSize();
                                                });
                                            }
                                            else
                                            {
                                                // enhancedListView is a field, so it keeps any
                                                // earlier value when Parent is not an
                                                // EnhancedListView; if it is null, no refresh
                                                // happens.
                                                if (This.Parent is EnhancedListView)
                                                {
                                                    enhancedListView = This.Parent as EnhancedListView;
                                                }
                                                Device.BeginInvokeOnMainThread(() =>
                                                {
                                                    if (enhancedListView != null)
                                                    {
                                                        enhancedListView.ForceNativeTableUpdate(true);
                                                    }
                                                });
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Any failure after confirmation is only logged, and a
                                    // repository delete that already ran is not undone.
                                    DebugLog.WriteLine(ex.Message);
                                }
                            }
                        });
            }
        }


        /// <summary>
        /// Gets the show all images command.
        /// </summary>
        /// <value>The show all images command.</value>
        public ICommand ShowAllImagesCommand
        {
            get
            {

                return new Command(
                    async (_imgpath) =>
                        {
                        try
                        {
                            try
                            {
                                var mainPage = Xamarin.Forms.Application.Current.MainPage as FlyoutPage;
                                BaseNavigationPage baseNavigationPage = mainPage.Detail as BaseNavigationPage;
                                BaseViewModel viewModel = baseNavigationPage.CurrentPage.BindingContext as BaseViewModel;
                                // While the view model is busy, a tap does nothing, so overlapping
                                // opens cannot start.
                                if (!viewModel.IsBusy)
                                {
                                    viewModel.IsBusy = true;
                                    await ShowAllImages(_imgpath as string);
                                    // ShowAllImages catches its own exceptions, so this reset is
                                    // reached once the call returns.
                                    viewModel.IsBusy = false;
                                }
                            }
                            catch (Exception ex)
                            {
                                // If the FlyoutPage, navigation page or view model cast yields
                                // null, the dereference throws. This fallback still opens the
                                // images, without the busy guard.
                                await ShowAllImages(_imgpath as string);
                                DebugLog.WriteLine(ex.Message);
                            }
                        }
                        catch (Exception ex)
                        {
                            DebugLog.WriteLine(ex.Message);
                        }
                        });
            }
        }

        /// <summary>
        /// Chooses the action for a tapped image path; only iOS can route to the editor.
        /// </summary>
        public async Task ShowAllImages(string imgpath)
        {
            try
            {
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    // On iOS, a badge value of "+1" opens the editor on imgpath, and any other
                    // value opens the gallery.
                    if (App.ImageBadgeCount != "+1" || App.ImageBadgeCount == "")
                {
                    await ShowAllImageActionHandler();                    
                    }
                    else
                    {
                        await EditImageActionHandler(imgpath);

                    }

                }
                else
                {
                    await ShowAllImageActionHandler();
                }
            }
            catch (Exception ex)
            {
                // Errors from either handler are logged and not rethrown, which lets the caller
                // clear its busy flag.
                DebugLog.WriteLine(ex.Message);
            }
        }
    }
}
