/*
 * Handles the image-answer cell's photo list: capturing a new picture, deleting one after
 * confirmation, editing one in the editor page, and rebuilding the list from stored answer ids.
 * SelectedImages holds the displayed file paths, while Question.FormSubmissionAnswer.AnswerValue
 * holds a comma-separated list of FormAnswerImage record ids, and capture and delete update both
 * together with the image repository. After changing the list, the methods raise change
 * notifications for SelectedImages, ListViewHeight and MoreImagesText. When the list becomes empty
 * or gains its first image, they ask the row to resize, through ForceUpdateSize on Android or the
 * parent EnhancedListView elsewhere. Errors are caught and written to DebugLog rather than
 * surfaced.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using BelraRo.Base;
using BelraRo.Controls;
using BelraRo.Core;
using BelraRo.Core.Interfaces.Helpers;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Interfaces.Services;
using BelraRo.Core.Models;
using BelraRo.Interfaces;
using BelraRo.Models;
using BelraRo.ViewModels;
using Plugin.Media.Abstractions;
using Syncfusion.SfImageEditor.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Plugin.Media.Abstractions.MediaStorageOptions;

namespace BelraRo.Views
{
    public partial class SelectImageAnswerTypeCell : CustomViewCell
    {
        /// <summary>
        /// Works on a copy of SelectedImages and assigns a fresh collection at the end, so the
        /// bound collection is not changed item by item across the awaits.
        /// </summary>
        private async void DeleteSelectedImage(object selectedImagePath)
        {
            var selectedImagesCollection = SelectedImages.ToList();
            var result = await (Xamarin.Forms.Application.Current as IApp).Container.Resolve<IDialogsService>().QuestionAsync("Delete this image", null, "Delete", "Cancel");
            // If the user cancels, the list, the repository and AnswerValue are all left
            // untouched; a null path or one not among the selected images also changes nothing.
            if (result)
            {
                try
                {
                    if (selectedImagePath != null)
                    {
                        if (selectedImagesCollection.Contains(selectedImagePath.ToString()))
                        {
                            if (selectedImagesCollection.IndexOf(selectedImagePath.ToString()) != -1)
                            {
                                // List.Remove takes out only the first matching entry, so if the
                                // same path was listed twice, one copy stays.
                                selectedImagesCollection.Remove(selectedImagePath.ToString());
                            }


                            var allImagesRecords = await _formAnswerImageRepository.AllAsync();
                            if (allImagesRecords != null && allImagesRecords.Count > 0)
                            {
                                // The record is matched by exact equality with the displayed path;
                                // if no record matches, the image still leaves the list, but the
                                // database and AnswerValue are not changed.
                                var deleteImageToAdnsewrDb = allImagesRecords.FirstOrDefault(x => x.Path == selectedImagePath.ToString());
                                if (deleteImageToAdnsewrDb != null)
                                {
                                    await _formAnswerImageRepository.DeleteAsync(deleteImageToAdnsewrDb);
                                    // Drops the deleted record's id from the comma-separated
                                    // answer, comparing trimmed parts: deleting id 7 from "3,
                                    // 7,12" splits into "3", " 7", "12" and joins back as "3,12".
                                    // A null AnswerValue is treated as empty.
                                    Question.FormSubmissionAnswer.AnswerValue = string.Join(",", (Question.FormSubmissionAnswer.AnswerValue ?? string.Empty)
                                        .Split(',').Where(x => x.Trim() != deleteImageToAdnsewrDb.Id.ToString()));
                                }
                            }
                            try
                            {
                                //Clear all and apply from temp to remove indexing issues.
                                SelectedImages = new ObservableCollection<string>(selectedImagesCollection);
                            }
                            catch
                            {

                            }
                            // This only raises change notifications; the deleted attachment's id
                            // was removed from AnswerValue above.
                            ReloadAnswerValue();

                            // Notifications are posted to the main thread so bindings update
                            // there; exceptions from handlers are only logged.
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
                            // Resizing is requested only when this deletion leaves no images.
                            if (SelectedImages.Count == 0)
                            {
                                if (DeviceInfo.Platform == DevicePlatform.Android)
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        ForceUpdateSize();
                                    });
                                }
                                else
                                {
                                    // enhancedListView is a cached field: when the parent is not
                                    // an EnhancedListView, the earlier value is kept, and if that
                                    // is null, the ?. call below does nothing.
                                    if (This.Parent is EnhancedListView)
                                        enhancedListView = (This.Parent as EnhancedListView);
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        enhancedListView?.ForceNativeTableUpdate(true);
                                    });
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    DebugLog.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// Captures a photo through IMediaPickerService, moves it into the temp directory and saves
        /// a new FormAnswerImage record for it. It then appends the path to SelectedImages and the
        /// record id to AnswerValue. A cancelled capture (null file) or an empty moved path ends
        /// the handler with no changes.
        /// </summary>
        private async void SelectPhotoPressed(object sender, EventArgs e)
        {
            try
            {
                MediaFile file = await (Xamarin.Forms.Application.Current as IApp).Container.Resolve<IMediaPickerService>().TakePicture();
                if (file != null)
                {

                    var fileNameImage = (Xamarin.Forms.Application.Current as IApp).Container.Resolve<IImageContainer>().GetFileName(file.Path);
                    DebugLog.WriteLine("Name : " + fileNameImage);
                    DebugLog.WriteLine("Image Path : " + file.Path);


                    // Only the moved path is stored and shown; the original capture path is used
                    // just for the file name, logging and the move.
                    var updatedImagePath = (Xamarin.Forms.Application.Current as IApp).Container.Resolve<IImageContainer>().MoveImageToTempDirectory(file.Path, false);
                    DebugLog.WriteLine("Updated Image Path : " + updatedImagePath);

                    if (!string.IsNullOrEmpty(updatedImagePath))
                    {
                        var viewModel = ((Xamarin.Forms.Application.Current.MainPage as FlyoutPage).Detail as BaseNavigationPage)
                                                       .CurrentPage.BindingContext;

                        var model = new FormAnswerImage
                        {
                            Path = updatedImagePath,
                            IsNew = true,
                            FormAnswerType = Question.FormSubmissionAnswer.AnswerValueType
                        };
                        // The save is awaited before model.Id is read below, so the answer
                        // receives the id as it stands after saving.
                        await (Xamarin.Forms.Application.Current as IApp).Container.Resolve<IFormAnswerImageService>().Save(model);
                        // The count is taken before the add so the resize step below can tell
                        // whether this is the first image.
                        var previousSelectedImages = SelectedImages.Count;
                        SelectedImages.Add(updatedImagePath);


                        // Builds the id list: with an empty answer and new id 5 the value becomes
                        // "5"; with "3" it becomes "3,5".
                        if (string.IsNullOrEmpty(Question.FormSubmissionAnswer.AnswerValue))
                        {
                            Question.FormSubmissionAnswer.AnswerValue = model.Id.ToString();
                        }
                        else
                        {

                            Question.FormSubmissionAnswer.AnswerValue += "," + model.Id;
                        }

                        // The tab label is set only when the parent's BindingContext is a
                        // NewFormViewModel: TabNumber 2 gives "Tab-2", and no selected tab falls
                        // back to "Tab-1".
                        if (this.Parent.BindingContext is NewFormViewModel newFormViewModel)
                        {
                            if (newFormViewModel.SelectedTab != null)
                            {
                                Question.FormSubmissionAnswer.TabName = $"Tab-{((this.Parent.BindingContext as NewFormViewModel)?.SelectedTab?.TabNumber.ToString())}";
                            }
                            else
                            {
                                Question.FormSubmissionAnswer.TabName = $"Tab-1";
                            }
                        }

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
                        // Resize only when the list went from zero images to one.
                        if (previousSelectedImages == 0)
                        {
                            if (DeviceInfo.Platform == DevicePlatform.Android)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ForceUpdateSize();
                                });
                            }
                            else
                            {
                                if (This.Parent is EnhancedListView)
                                    enhancedListView = (This.Parent as EnhancedListView);
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    enhancedListView?.ForceNativeTableUpdate(true);
                                });
                            }
                        }
                        // On Android, once the count exceeds CurrentImageThreshold, the collection
                        // is rebuilt after a 100 ms pause; ReLoadCollectionView is async void, so
                        // this handler does not wait for it to finish.
                        if (SelectedImages.Count > CurrentImageThreshold && DeviceInfo.Platform == DevicePlatform.Android)
                        {
                            await Task.Delay(100);
                            ReLoadCollectionView();
                        }
                        updatedImagePath = null;
                        model = null;
                    }
                }
            }
            catch (Exception ex)
            {

                DebugLog.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds SelectedImages from ImagesAnsewerValue, treating each non-empty entry as a
        /// FormAnswerImage id and resolving its stored path through IImageContainer.GetImagePath.
        /// Ids with no record, or with an empty path, are skipped. int.Parse throws FormatException
        /// on a non-numeric entry.
        /// </summary>
        async void OnChangeData()
        {
            ObservableCollection<string> tempList = new ObservableCollection<string>();
            foreach (var item in ImagesAnsewerValue)
            {
                if (!string.IsNullOrEmpty(item))
                {
                    var currentItemId = int.Parse(item);
                    var imageData = await this._formAnswerImageRepository.FirstOrDefaultAsync(x => x.Id == currentItemId);
                    if (imageData != null)
                    {
                        if (!string.IsNullOrEmpty(imageData.Path))
                        {

                            var imgPath = imageData.Path;
                            // Only the part after the last "/" is passed to GetImagePath, so
                            // "a/b/photo.jpg" becomes "photo.jpg"; a path with no "/" is used
                            // unchanged.
                            int lastImagePathIndex = imageData.Path.LastIndexOf("/");
                            if (lastImagePathIndex != -1)
                            {
                                var currentImageName = imageData.Path.Substring(lastImagePathIndex + 1);

                                DebugLog.WriteLine("Image name : " + currentImageName);
                                imgPath = (Xamarin.Forms.Application.Current as IApp).Container.Resolve<IImageContainer>().GetImagePath(currentImageName);
                            }
                            tempList.Add(imgPath);
                        }
                    }
                }
            }
            // The list is assigned once after all lookups, so the view sees one replacement rather
            // than one change per image.
            SelectedImages = new ObservableCollection<string>(tempList);
            // Unlike the other methods, these notifications are raised directly on the current
            // thread instead of being posted to the main thread.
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
            // On Android the row is resized after every rebuild, whatever the image count.
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ForceUpdateSize();
                });
            }
        }

        /// <summary>
        /// Opens the image editor for one image and, when it reports success, points the matching
        /// repository record and the displayed list at the edited file's path. AnswerValue is not
        /// changed, because the record keeps its id.
        /// </summary>
        private async Task EditImageActionHandler(string imgpath)
        {
            try
            {
                var imageName = (Xamarin.Forms.Application.Current as IApp).Container.Resolve<IImageContainer>().GetFileName(imgpath);
                // The incoming path is normalised to GetImagePath(file name) so that the editor
                // and the later replacement use the same form of the path.
                imgpath = (Xamarin.Forms.Application.Current as IApp).Container.Resolve<IImageContainer>().GetImagePath(imageName);
                DebugLog.WriteLine("Name : " + imageName);
                DebugLog.WriteLine("Image Path : " + imgpath);

                var editorPageParams = new EditorPageParams
                {
                    FileName = imageName,
                    FilePath = imgpath,
                    MediaFile = null,
                    BeginEdit = true
                };




                // Navigation goes through the BaseViewModel bound to the current page of the
                // flyout's detail navigation page and awaits the editor's PictureModel result.
                var result = await ((((Xamarin.Forms.Application.Current.MainPage as FlyoutPage).Detail as BaseNavigationPage).CurrentPage)
                    .BindingContext as BaseViewModel).Navigation.NavigateToAddEditModel<EditorViewModel, PictureModel>(editorPageParams);

                if (result.Status == AddEditModelStatus.Success)
                {
                    var allImages = await _formAnswerImageRepository.AllAsync();
                    if (allImages != null && allImages.Count > 0)
                    {
                        // Matches the first record whose stored path contains the file name as a
                        // substring, and updates only that record.
                        var imageToUpdate = allImages.Where(x => x.Path.Contains(imageName)).FirstOrDefault();
                        if (imageToUpdate != null)
                        {
                            imageToUpdate.Path = result.Model.Path;
                            await _formAnswerImageRepository.UpdateAsync(imageToUpdate);
                        }
                    }

                    var index = SelectedImages.IndexOf(imgpath);
                    // In every entry, each occurrence of the normalised path is replaced with the
                    // new one via string.Replace; entries without it stay as they are, and a new
                    // collection is assigned.
                    SelectedImages = new ObservableCollection<string>(SelectedImages.Select((x) =>
                    {
                        return x.Replace(imgpath, result.Model.Path);
                    }));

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
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Copies the items, then clears the current collection, which raises a reset on the old
        /// instance. It then assigns a new collection holding the same items, so anything bound to
        /// the list sees it emptied and then replaced.
        /// </summary>
        async void ReLoadCollectionView()
        {
            try
            {

                ObservableCollection<string> tempList = new ObservableCollection<string>(SelectedImages);
                SelectedImages.Clear();
                SelectedImages = null;
                SelectedImages = new ObservableCollection<string>(tempList);
                await Task.Delay(100);

            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Raises the three list-related notifications on the calling thread; any exception from a
        /// handler is only logged.
        /// </summary>
        void ReloadAnswerValue()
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

        }
    }
}
