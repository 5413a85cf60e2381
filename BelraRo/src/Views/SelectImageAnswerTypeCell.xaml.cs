/*
 * Shows and manages the image answer to one form question inside a list cell. The answer is kept
 * as a comma-separated string of image record ids in Question.FormSubmissionAnswer.AnswerValue.
 * When the binding context changes, OnChangeData turns those ids into display paths through the
 * image repository and the image container, and stores them in SelectedImages. Taking a photo
 * saves a new image record and appends its id, editing swaps one shown path for the editor's
 * result, and the gallery page can replace the whole set. After a change the cell raises
 * SelectedImages, ListViewHeight and MoreImagesText, and in several cases asks Android to resize
 * the cell or the iOS parent EnhancedListView to refresh its native table.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Autofac;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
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
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;

namespace BelraRo.Views
{
    public partial class SelectImageAnswerTypeCell : CustomViewCell
    {
        /// <summary>
        /// Paths shown by the cell. ListViewHeight and MoreImagesText both depend on its count.
        /// </summary>
        private ObservableCollection<string> _selectedImages;
        /// <summary>
        /// Raw id strings split from the answer value, one entry for each comma-separated part.
        /// </summary>
        private ObservableCollection<string> _imagesAnsewerValue;
        /// <summary>
        /// Starts true, so the cross shows until MoreImagesText decides otherwise.
        /// </summary>
        private bool isCrossVisible = true;
        /// <summary>
        /// Parent list view, looked up on iOS and used only to force a native table refresh.
        /// </summary>
        private EnhancedListView enhancedListView;
        /// <summary>
        /// Resolved once in the constructor. It stays null if that resolution throws, because the
        /// exception is only logged.
        /// </summary>
        private readonly IFormAnswerImageRepository _formAnswerImageRepository;

        public ObservableCollection<string> SelectedImages
        {
            get
            {
                return _selectedImages;
            }

            set
            {
                if (Equals(SelectedImages, value))
                {
                    return;
                }

                // Add and Clear on the collection bypass this setter, so callers that mutate the
                // list raise the property changes themselves.
                _selectedImages = value;
                // Both derived properties read the count of the new collection, so they are raised
                // together with it.
                this.OnPropertyChanged("MoreImagesText");
                this.OnPropertyChanged("ListViewHeight");
                this.OnPropertyChanged();
            }
        }

        public ObservableCollection<string> ImagesAnsewerValue
        {
            get
            {
                return _imagesAnsewerValue;
            }

            set
            {
                if (Equals(ImagesAnsewerValue, value))
                {
                    return;
                }

                _imagesAnsewerValue = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Overflow badge text: the number of images beyond CurrentImageThreshold with a plus sign.
        /// For example, 5 images with threshold 2 give "+3". At or below the threshold the text is
        /// empty.
        /// </summary>
        public string MoreImagesText
        {
            get
            {
                // This getter also sets the badge and cross visibility flags and
                // App.ImageBadgeCount, so reading it changes state. At the threshold or below the
                // flags go back to a hidden badge and a visible cross.
                if (SelectedImages != null && SelectedImages.Count > CurrentImageThreshold)
                {
                    App.ImageBadgeCount = "+" + (SelectedImages.Count - CurrentImageThreshold);
                    // On iOS, an overflow of exactly "+1" leaves the badge hidden and the cross
                    // shown. Any other overflow count shows the badge and hides the cross.
                    if (DeviceInfo.Platform == DevicePlatform.iOS)
                    {
                        if (App.ImageBadgeCount != "+1" || App.ImageBadgeCount == "")
                        {
                            IsBadgeVisible = true;
                            IsCrossVisible = false;
                        } 
                        else
                        {
                            IsBadgeVisible = false;
                            IsCrossVisible = true;
                        }
                    }
                    else
                    {
                        // On other platforms, any overflow shows the badge and hides the cross.
                        IsBadgeVisible = true;
                        IsCrossVisible = false;
                    }
                    return "+" + (SelectedImages.Count - CurrentImageThreshold);
                }
                IsBadgeVisible = false;
                IsCrossVisible = true;
                return string.Empty;
            }
        }
        bool isBadgeVisible;
        public bool IsBadgeVisible
        {
            get
            { return isBadgeVisible; }
            set
            {
                if (isBadgeVisible == value)
                    return;
                isBadgeVisible = value;
                OnPropertyChanged(nameof(IsBadgeVisible));
            }
        }

        public bool IsCrossVisible
        {
            get
            { return isCrossVisible; }
            set
            {
                if (isCrossVisible == value)
                    return;
                isCrossVisible = value;
                OnPropertyChanged(nameof(IsCrossVisible));
            }
        }

        /// <summary>
        /// Fixed at 2. SelectPhotoPressed and ReLoadCollectionView compare against it as well.
        /// </summary>
        public int CurrentImageThreshold
        {
            get
            {
                return 2;
            }
        }

        /// <summary>
        /// 150 with at least one image and 0 otherwise, including when SelectedImages is null. It
        /// is derived, so it is raised whenever the image list changes.
        /// </summary>
        public int ListViewHeight
        {
            get
            {
                if (SelectedImages != null && SelectedImages.Count > 0)
                {
                    return 150;
                }
                else
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// A failure anywhere in setup, including in InitializeComponent, is only logged, so the
        /// cell can exist without its repository.
        /// </summary>
        public SelectImageAnswerTypeCell()
        {
            try
            {
                InitializeComponent();
                _formAnswerImageRepository = ((App)App.Current).Container.Resolve<IFormAnswerImageRepository>();

                // Both lists start as the same empty instance, so bindings see an empty list
                // rather than null before a question is bound.
                SelectedImages = ImagesAnsewerValue = new ObservableCollection<string>();
            }
            catch(Exception e)
            {
                DebugLog.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// On iOS, finds the EnhancedListView parent and, after a 100 ms delay, asks it on the main
        /// thread to update its native table.
        /// </summary>
        protected async override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                // The as-cast yields null for any other parent type, and the null-conditional call
                // below then skips the update.
                this.enhancedListView = this.Parent as EnhancedListView;


                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    if (this.This.Parent is EnhancedListView)
                    {
                        this.enhancedListView = this.This.Parent as EnhancedListView;
                    }

                    await Task.Delay(100);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.enhancedListView?.ForceNativeTableUpdate(true);
                    });
                }
            }
            catch(Exception e)
            {
                DebugLog.WriteLine(e.Message);
            }
        }

        protected override void OnBindingContextChanged()
        {
            try
            {
                base.OnBindingContextChanged();
                // Each new binding context reloads the shown images through OnChangeData.
                OnChangeData();
            }
            catch(Exception e)
            {
                DebugLog.WriteLine(e.Message);
            }
        }

        private void OnChangeData()
        {
            try
            {
                // Does nothing unless BindingContext is a FormSubmissionQuestion.
                var questionModel = BindingContext as FormSubmissionQuestion;

                if (questionModel != null)
                {
                    // Clears the previous question's images first, so nothing from the old context
                    // stays on screen while the lookups below run.
                    SelectedImages = ImagesAnsewerValue = new ObservableCollection<string>();
                    this.Question = questionModel;
                    // For example, AnswerValue "12,15" gives ["12","15"]. A null or empty value
                    // gives an empty list and takes the else branch.
                    ImagesAnsewerValue = string.IsNullOrEmpty(Question.FormSubmissionAnswer.AnswerValue) ? new ObservableCollection<string>() : new ObservableCollection<string>(Question.FormSubmissionAnswer.AnswerValue.Split(',').ToList());

                    if (ImagesAnsewerValue.Count > 0)
                    {
                        // Builds the display paths one id at a time on the main thread, awaiting
                        // each repository lookup in answer order.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            var tempList = new ObservableCollection<string>();

                            // Empty parts, such as the one after the trailing comma in "12,", are
                            // skipped. Each remaining part is parsed as an int record id.
                            foreach (var imageAnswerId in ImagesAnsewerValue.Where(x => !string.IsNullOrEmpty(x)))
                            {
                                var currentItemId = int.Parse(imageAnswerId);

                                var img = await _formAnswerImageRepository.FirstOrDefaultAsync(x => x.Id == currentItemId);
                                // Ids with no record, or with an empty path, are dropped, so the
                                // shown list can be shorter than the id list.
                                if (img == null || string.IsNullOrEmpty(img.Path))
                                    continue;

                                var tempUrl = img.Path;

                                // Keeps only the file name after the last slash and asks the image
                                // container for its path. For example, "a/b/photo.jpg" has its
                                // slash at index 3, giving length 13 - 3 - 1 = 9 and the name
                                // "photo.jpg". A path with no slash is used as stored.
                                var indexImgPath = img.Path.LastIndexOf("/");
                                if (indexImgPath != -1)
                                {
                                    var lastIndexLength = img.Path.Length - indexImgPath - 1;
                                    string imageName = img.Path.Substring(indexImgPath + 1, lastIndexLength);
                                    DebugLog.WriteLine("Image name : " + imageName);
                                    tempUrl = ((App)App.Current).Container.Resolve<IImageContainer>().GetImagePath(imageName);
                                }

                                tempList.Add(tempUrl);
                            }

                            // If the binding context changed while the lookups were awaited, the
                            // results belong to another question and are discarded.
                            if (!ReferenceEquals(BindingContext, questionModel))
                                return;

                            SelectedImages = new ObservableCollection<string>(tempList);
                            try
                            {
                                this.OnPropertyChanged("SelectedImages");
                                this.OnPropertyChanged("ListViewHeight");
                                this.OnPropertyChanged("MoreImagesText");
                            }
                            catch(Exception e)
                            {
                                DebugLog.WriteLine(e.Message);
                            }
                            
                            // On Android the cell size is recalculated once the list is filled,
                            // since ListViewHeight has gone from 0 to 150.
                            if (DeviceInfo.Platform == DevicePlatform.Android)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ForceUpdateSize();
                                });
                            }
                        });
                    }
                    else
                    {
                        // With no ids, the three properties are still raised, so bound views show
                        // the empty state: height 0 and no badge text.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                this.OnPropertyChanged("SelectedImages");
                                this.OnPropertyChanged("ListViewHeight");
                                this.OnPropertyChanged("MoreImagesText");
                            }
                            catch(Exception e)
                            {
                                DebugLog.WriteLine(e.Message);
                            }
                        });
                    }
                }
            }
            catch(Exception e)
            {
                DebugLog.WriteLine(e.Message);
            }
        }

        //To refetch image ids.
        private void ReloadAnswerValue()
        {
            try
            {
                if (SelectedImages.Count == 0)
                {
                    Question.FormSubmissionAnswer.AnswerValue = string.Empty;
                }

                else
                {
                    Task.Run(async () =>
                    {
                        // The shown paths are rebuilt from the file names, so records are matched
                        // by file name.
                        var imageContainer = ((App)App.Current).Container.Resolve<IImageContainer>();
                        var names = SelectedImages.Select(imageContainer.GetFileName).ToList();
                        foreach (var img in SelectedImages)
                        {
                            var fileIds = (await _formAnswerImageRepository.FindAsync(x => x.FormAnswerType == Question.FormSubmissionAnswer.AnswerValueType)).Where(x => !string.IsNullOrEmpty(x.Path) && names.Contains(imageContainer.GetFileName(x.Path))).Select(x => x.Id).ToList();

                            Question.FormSubmissionAnswer.AnswerValue = string.Join(",", fileIds);
                        }
                    });
                }
            }
            catch (Exception e)
            {
                DebugLog.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Takes a picture, moves it to the temporary image directory, saves a new FormAnswerImage
        /// record for it and appends the record's id to the answer value. A cancelled picture (null
        /// file) or an empty moved path ends the method without any change.
        /// </summary>
        public async void SelectPhotoPressed(object sender, EventArgs e)
        {
            try
            {
                var mediaPickers = ((App)App.Current).Container.Resolve<IMediaPickerService>();
                MediaFile file = await mediaPickers.TakePicture();

                if (file != null)
                {
                    var photoName = ((App)App.Current).Container.Resolve<IImageContainer>().GetFileName(file.Path);
                    DebugLog.WriteLine("Name : " + photoName);
                    DebugLog.WriteLine("Image Path : " + file.Path);
                    var updatedPath = ((App)App.Current).Container.Resolve<IImageContainer>().MoveImageToTempDirectory(file.Path, false);
                    DebugLog.WriteLine("Updated Image Path : " + updatedPath);

                    if (string.IsNullOrEmpty(updatedPath))
                        return;

                    _ = ((BelraRo.Base.BaseNavigationPage)((FlyoutPage)Xamarin.Forms.Application.Current.MainPage).Detail).CurrentPage.BindingContext;

                    // The record carries the question's answer value type, which ReloadAnswerValue
                    // also filters on.
                    var answerImage = new FormAnswerImage
                    {
                        Path = updatedPath,
                        IsNew = true,
                        FormAnswerType = Question.FormSubmissionAnswer.AnswerValueType
                    };
                    await ((App)App.Current).Container.Resolve<IFormAnswerImageService>().Save(answerImage);
                    // Count before the add. A value of 0 means the cell goes from height 0 to 150
                    // and needs a relayout below.
                    var firstImage = SelectedImages.Count;
                    // Add mutates the collection without passing through the setter, so the
                    // property changes are raised by hand below.
                    SelectedImages.Add(updatedPath);

                    // The id is read after Save has been awaited. For example, "12" plus new id 15
                    // gives "12,15", and an empty value gives just "15".
                    if (string.IsNullOrEmpty(Question.FormSubmissionAnswer.AnswerValue))
                    {
                        Question.FormSubmissionAnswer.AnswerValue = answerImage.Id.ToString();
                    }
                    else
                    {
                        Question.FormSubmissionAnswer.AnswerValue = Question.FormSubmissionAnswer.AnswerValue + "," + answerImage.Id.ToString();
                    }

                    // The tab name is set only when the parent's context is a NewFormViewModel. It
                    // is "Tab-" plus the selected tab's number, or "Tab-1" when no tab is
                    // selected.
                    if (this.Parent.BindingContext is NewFormViewModel)
                    {
                        if ((this.Parent.BindingContext as NewFormViewModel).SelectedTab != null)
                        {
                            Question.FormSubmissionAnswer.TabName = "Tab-" + (this.Parent.BindingContext as NewFormViewModel).SelectedTab.TabNumber;
                        }
                        else
                        {
                            Question.FormSubmissionAnswer.TabName = "Tab-1";
                        }
                    }

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            this.OnPropertyChanged("SelectedImages");
                            this.OnPropertyChanged("ListViewHeight");
                            this.OnPropertyChanged("MoreImagesText");
                        }
                        catch (Exception exception)
                        {
                            DebugLog.WriteLine(exception.Message);
                        }
                    });

                    // Only the first image changes the cell height. Android resizes the cell,
                    // while iOS refreshes the parent's native table.
                    if (firstImage == 0)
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
                            if (this.This.Parent is EnhancedListView)
                            {
                                this.enhancedListView = this.This.Parent as EnhancedListView;
                            }

                            Device.BeginInvokeOnMainThread(() =>
                            {
                                this.enhancedListView?.ForceNativeTableUpdate(true);
                            });
                        }
                    }
                    // On Android, once there are three or more images, the cell waits 100 ms and
                    // then reloads the collection view.
                    if (SelectedImages.Count > CurrentImageThreshold &&
                        DeviceInfo.Platform == DevicePlatform.Android
                        )
                    {
                        await Task.Delay(100);

                        ReLoadCollectionView();
                    }
                }
            }
            catch(Exception exception)
            {
                DebugLog.WriteLine(exception.Message);
            }
        }

        /// <summary>
        /// Rebuilds the collection only when the count is exactly two over the threshold, that is 4
        /// images with threshold 2. It copies the list, clears the old instance, sets null and then
        /// a new copy. Passing through null is harmless because MoreImagesText and ListViewHeight
        /// both check for null. For every count it then raises the three properties on the main
        /// thread.
        /// </summary>
        private void ReLoadCollectionView()
        {
            try
            {
                if(SelectedImages.Count - CurrentImageThreshold == 2)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            ObservableCollection<string> ss = new ObservableCollection<string>(SelectedImages);
                            SelectedImages.Clear();
                            SelectedImages = null;
                            SelectedImages = new ObservableCollection<string>(ss);

                            await Task.Delay(100);
                        }
                        catch(Exception exception)
                        {
                            DebugLog.WriteLine(exception.Message);
                        }
                    });
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        this.OnPropertyChanged("SelectedImages");
                        this.OnPropertyChanged("ListViewHeight");
                        this.OnPropertyChanged("MoreImagesText");
                    }
                    catch (Exception e)
                    {
                        DebugLog.WriteLine(e.Message);
                    }
                });
            }
            catch(Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Opens the picture editor for one shown image. If the edit is saved, it points the
        /// matching record and the shown list at the edited file.
        /// </summary>
        public async Task EditImageActionHandler(string imgpath)
        {
            try
            {
                // Normalizes the given path to the container path for its file name, the same form
                // OnChangeData builds, so the Replace below can match it.
                var imageName = ((App)App.Current).Container.Resolve<IImageContainer>().GetFileName(imgpath);
                imgpath = ((App)App.Current).Container.Resolve<IImageContainer>().GetImagePath(imageName);

                DebugLog.WriteLine("Name : " + imageName);
                DebugLog.WriteLine("Image Path : " + imgpath);

                var editPageParams = new EditorPageParams();
                editPageParams.FileName = imageName;
                editPageParams.FilePath = imgpath;
                editPageParams.MediaFile = null;
                editPageParams.BeginEdit = true;
                // The current page's view model performs the navigation, and the result's Model
                // carries the edited file's Path.
                AddEditResult<PictureModel> result = await (((BelraRo.Base.BaseNavigationPage)((FlyoutPage)Xamarin.Forms.Application.Current.MainPage).Detail).CurrentPage.BindingContext as BelraRo.Base.BaseViewModel).Navigation.NavigateToAddEditModel<EditorViewModel,PictureModel>(editPageParams);

                if (result.Status == Enums.AddEditResultStatus.Saved)
                {
                    var images = await this._formAnswerImageRepository.AllAsync();
                    if(images != null && images.Count > 0)
                    {
                        // Takes the first record whose path contains the file name. If none
                        // matches, the repository is left unchanged, but the shown list is still
                        // updated.
                        var currentImage = images.Where(x => x.Path.Contains(imageName)).FirstOrDefault();
                        if(currentImage != null)
                        {
                            currentImage.Path = result.Model.Path;
                            await this._formAnswerImageRepository.UpdateAsync(currentImage);
                        }
                    }
                    // Replace works on substrings. Each shown path containing the normalized old
                    // path has that part swapped for the result path. Assigning a new collection
                    // raises the dependent properties.
                    SelectedImages = new ObservableCollection<string>(SelectedImages.Select(x => x.Replace(imgpath, result.Model.Path)));
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            this.OnPropertyChanged("SelectedImages");
                            this.OnPropertyChanged("ListViewHeight");
                            this.OnPropertyChanged("MoreImagesText");
                        }
                        catch (Exception e)
                        {
                            DebugLog.WriteLine(e.Message);
                        }
                    });
                }
            }
            catch(Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Opens the photo gallery for the whole question. If it returns Saved, the returned
        /// question becomes current and SelectedImages is rebuilt from its answer ids.
        /// </summary>
        public async Task ShowAllImageActionHandler()
        {
            try
            {
                AddEditResult<FormSubmissionQuestion> result = await ((App)App.Current).Container.Resolve<INavigationService>().NavigateToAddEditModel<PhotoGalleryViewModel, FormSubmissionQuestion>(Question);

                if (result.Status == Enums.AddEditResultStatus.Saved)
                {
                    try
                    {
                        this.Question = result.Model;
                        // A null AnswerValue makes Split throw. The inner catch logs it, and
                        // SelectedImages keeps its previous value.
                        this.ImagesAnsewerValue = new ObservableCollection<string>(Question.FormSubmissionAnswer.AnswerValue.Split(',').ToList());
                        // Keeps records whose id, as a string, equals any answer part, in the
                        // order AllAsync returns them. Their stored paths are used as they are,
                        // without the container lookup that OnChangeData does.
                        var images = (await _formAnswerImageRepository.AllAsync()).Where(s => ImagesAnsewerValue.Any(l => l.Equals(s.Id.ToString()))).Select(x => x.Path);
                        var loadImages = new List<string>();
                        foreach (var img in images)
                        {
                            if (string.IsNullOrEmpty(img))
                                continue;
                            loadImages.Add(img);
                        }
                        await Task.Delay(100);
                        SelectedImages = new ObservableCollection<string>(loadImages);
                    }
                    catch (Exception e)
                    {
                        DebugLog.WriteLine(e.Message);
                    }

                    // Only an empty result triggers a relayout here. Android resizes the cell and
                    // returns, while iOS looks up the EnhancedListView parent and refreshes its
                    // native table.
                    if (SelectedImages.Count == 0)
                    {
                        if (DeviceInfo.Platform == DevicePlatform.Android)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ForceUpdateSize();
                            });
                            return;
                        }

                        if (this.This.Parent is EnhancedListView)
                        {
                            this.enhancedListView = this.This.Parent as EnhancedListView;
                        }

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.enhancedListView?.ForceNativeTableUpdate(true);
                        });
                    }
                }
            }
            catch(Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Builds a new Command on each read of the property. It takes the image path as its
        /// parameter and runs the edit only while the current page's view model is not busy. The
        /// model is marked busy during the edit, so a second tap is ignored.
        /// </summary>
        public ICommand EditImageCommand => new Command<string>(async imgpath =>
        {
            try
            {
                // This lookup expects MainPage to be a FlyoutPage whose Detail is a
                // BaseNavigationPage with a BaseViewModel context. Any other shape throws an
                // InvalidCastException into the catch.
                var navigationPage = (FlyoutPage)Xamarin.Forms.Application.Current.MainPage;
                var currentNavigationPage = (BaseNavigationPage)navigationPage.Detail;
                var currentPage = currentNavigationPage.CurrentPage;
                var viewmodel = (BaseViewModel)currentPage.BindingContext;
                if (!viewmodel.IsBusy)
                {
                    viewmodel.IsBusy = true;
                    await this.EditImageActionHandler(imgpath);
                    viewmodel.IsBusy = false;
                }
            }
            catch(Exception ex)
            {
                await this.EditImageActionHandler(imgpath);
                DebugLog.WriteLine(ex.Message);
            }
        });
    }
}
