/*
 * Shows the images attached to one form answer and lets the user delete or edit them. The answer
 * stores its images as a comma-separated list of record ids in AnswerValue. Init resolves the
 * image repository, then OnChangeData turns those ids into file paths in ImagesCSV. Deleting
 * rewrites the id list and rebuilds the paths, and editing replaces one path in the stored record
 * and in ImagesCSV. GobackAsync compares the final id count with the count recorded on load to
 * report Saved or Cancelled to the caller.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using BelraRo.Base;
using BelraRo.Core;
using BelraRo.Core.Interfaces.Helpers;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;
using BelraRo.Enums;
using BelraRo.Interfaces;
using BelraRo.Models;
using BelraRo.Resources;
using Xamarin.Forms;

namespace BelraRo.ViewModels
{
    public class PhotoGalleryViewModel : AddEditViewModel<FormSubmissionQuestion>, ICanCancelClosing
    {
        public PhotoGalleryViewModel(IApp app, IDialogsService dialogsService, INavigationService navigationService, IInsightsService insightsService) : base(app, dialogsService, navigationService, insightsService)
        {
            _navigationService = navigationService;
            // The command passes the tapped image path straight to EditImageCommandMethod.
            EditImageCommand = new Command<string>(async (path) =>
            {
                await EditImageCommandMethod(path);
            });
        }

        /// <summary>
        /// This is resolved from the application container in Init, so Init must run before
        /// OnChangeData or any command uses it.
        /// </summary>
        private IFormAnswerImageRepository _formAnswerImageRepository;
        private readonly INavigationService _navigationService;

        #region Properties
        /// <summary>
        /// Holds the image paths for display, joined by commas. The setter raises no change
        /// notification when the text is the same.
        /// </summary>
        string imagesCSV;
        public string ImagesCSV
        {
            get => imagesCSV;
            set
            {
                if (string.Equals(imagesCSV, value, System.StringComparison.Ordinal))
                    return;

                imagesCSV = value;
                OnPropertyChanged(nameof(ImagesCSV));
            }
        }

        /// <summary>
        /// The number of non-empty ids when the page loaded. GobackAsync compares it with the
        /// current id count to decide whether anything changed.
        /// </summary>
        private int _totalSelectedImages = 0;
        public int totalSelectedImages
        {
            get { return _totalSelectedImages; }
            set
            {
                if (_totalSelectedImages == value)
                    return;

                _totalSelectedImages = value;
                OnPropertyChanged(nameof(totalSelectedImages));
            }
        }

        /// <summary>
        /// Set as soon as an edit starts and never cleared here. Once true, GobackAsync reports
        /// Saved even if the id list is unchanged.
        /// </summary>
        bool _imageEditInitiated;
        public bool imageEditInitiated
        {
            get => _imageEditInitiated;
            set
            {
                if (_imageEditInitiated == value)
                    return;

                _imageEditInitiated = value;
                OnPropertyChanged(nameof(imageEditInitiated));
            }
        }
        private FormSubmissionQuestion _Question;
        public FormSubmissionQuestion Question
        {
            get => _Question;
            set
            {
                if (Equals(_Question, value))
                    return;

                _Question = value;
                OnPropertyChanged("Question");
            }
        }
        /// <summary>
        /// The answer's id strings as loaded by OnChangeData, after one empty entry has been
        /// dropped.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<string> _ImagesAnsewerValue;
        public System.Collections.ObjectModel.ObservableCollection<string> ImagesAnsewerValue
        {
            get => _ImagesAnsewerValue;
            set
            {
                if (Equals(this.ImagesAnsewerValue, value))
                    return;

                _ImagesAnsewerValue = value;
                OnPropertyChanged(nameof(ImagesAnsewerValue));
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Each read of this property builds a new command. A path is matched to its record by
        /// comparing file names, so two records with the same file name resolve to the first one
        /// found.
        /// </summary>
        public ICommand DeleteAnImage
        {
            get
            {
                return new Command<Object>(async (imagePath) =>
                {
                    bool ActionResult = await Dialogs.QuestionAsync("Delete this image", null, "Delete", "Cancel");
                    if (!ActionResult)
                        return;
                    // For example, "4,7," splits into "4", "7" and "". Deleting record 7 leaves
                    // "4" and "", the empty entry is then removed, and AnswerValue becomes "4".
                    // Only one empty entry is removed.
                    var ImageListIds = Question.FormSubmissionAnswer.AnswerValue.Split(',').ToList();

                    // Only the answer's id list changes. The image record itself stays in the
                    // repository.
                    var formAnswerImages = (await _formAnswerImageRepository.AllAsync()).Where(x => ImageListIds.Contains(x.Id.ToString())).ToList();
                    var imageContainer = (Xamarin.Forms.Application.Current as IApp).Container.Resolve<IImageContainer>();
                    var selectedImageData = formAnswerImages.Find(x => !string.IsNullOrEmpty(x.Path) && imageContainer.GetFileName(x.Path) == imageContainer.GetFileName(imagePath.ToString()));
                    if (selectedImageData != null)
                    {
                        formAnswerImages.Remove(selectedImageData);
                        ImageListIds.Remove(selectedImageData.Id.ToString());
                        if (ImageListIds.IndexOf("") != -1)
                        {
                            ImageListIds.Remove("");
                        }
                        Question.FormSubmissionAnswer.AnswerValue = string.Join(",", ImageListIds);
                        await Task.Delay(50);
                        var List = formAnswerImages.Select(x => x.Path).ToList();
                        // The rebuilt list uses each record's stored Path as it is, not the path
                        // rebuilt through GetImagePath that OnChangeData uses.
                        ImagesCSV = string.Join(",", List);
                        if (string.IsNullOrEmpty(ImagesCSV))
                        {
                            // When the last image is removed, the result is reported and the page
                            // is closed.
                            await GobackAsync(true);
                        }
                    }
                });
            }
        }
        public ICommand EditImageCommand { get; }


        #endregion


        /// <summary>
        /// The repository has to be resolved before OnChangeData runs, because OnChangeData queries
        /// it. If args is not a FormSubmissionQuestion, Question stays unset.
        /// </summary>
        public override void Init(object args)
        {
            base.Init(args);
            Title = "Selected Images";
            _formAnswerImageRepository = (Xamarin.Forms.Application.Current as IApp).Container.Resolve<IFormAnswerImageRepository>();
            if (args is FormSubmissionQuestion question)
            {
                Question = question;
                OnChangeData();
            }
            CreateToolbarItems();
        }

        public void CreateToolbarItems()
        {
            ToolbarItems.Clear();
        }

        /// <summary>
        /// Records the starting count at once. The path lookup runs later on the main thread, so
        /// ImagesCSV is filled after this method returns.
        /// </summary>
        void OnChangeData()
        {
            if (!string.IsNullOrEmpty(Question.FormSubmissionAnswer.AnswerValue))
            {
                ImagesAnsewerValue = new System.Collections.ObjectModel.ObservableCollection<string>(Question.FormSubmissionAnswer.AnswerValue.Split(',').ToList());
            }
            else
            {
                ImagesAnsewerValue = new System.Collections.ObjectModel.ObservableCollection<string>();
            }
            if (ImagesAnsewerValue.Count > 0)
            {

                if (ImagesAnsewerValue.IndexOf("") != -1)
                {
                    ImagesAnsewerValue.Remove("");
                }

                // For example, "3,5" gives a baseline of 2.
                totalSelectedImages = ImagesAnsewerValue.Count;

                Device.BeginInvokeOnMainThread(async () =>
                {
                    var imageList = new System.Collections.Generic.List<string>();

                    foreach (var item in ImagesAnsewerValue)
                    {
                        if (!string.IsNullOrEmpty(item))
                        {
                            // Each id is parsed as an integer to query the repository.
                            var currentItemId = int.Parse(item);
                            var selectedImageData = await _formAnswerImageRepository.FirstOrDefaultAsync(x => x.Id == currentItemId);
                            // Ids with no record or no path are skipped. ImagesCSV can therefore
                            // hold fewer entries than totalSelectedImages.
                            if (selectedImageData != null && !string.IsNullOrEmpty(selectedImageData.Path))
                            {
                                var imageName = (Xamarin.Forms.Application.Current as IApp).Container.Resolve<IImageContainer>().GetFileName(selectedImageData.Path);
                                // The path is rebuilt from the file name alone, through the image
                                // container.
                                var singleData = (Xamarin.Forms.Application.Current as IApp).Container.Resolve<IImageContainer>().GetImagePath(imageName);
                                imageList.Add(singleData);
                            }
                        }
                    }
                    ImagesCSV = string.Join(",", imageList);
                });

            }
        }

        /// <summary>
        /// Returns early on an empty path. The editor is opened with the file name and the
        /// normalised path, and nothing is stored unless the editor result is Saved.
        /// </summary>
        public async Task EditImageCommandMethod(string path)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    return;
                }

                imageEditInitiated = true;
                var imageName = (Xamarin.Forms.Application.Current as IApp).Container.Resolve<IImageContainer>().GetFileName(path);
                // The path is normalised the same way as in OnChangeData; the lookups below match
                // the stored record and the list entry by file name.
                path = (Xamarin.Forms.Application.Current as IApp).Container.Resolve<IImageContainer>().GetImagePath(imageName);

                DebugLog.WriteLine($"Name : {imageName}");
                DebugLog.WriteLine($"Image Path : {path}");

                EditorPageParams editorPageParameters = new EditorPageParams()
                {
                    FileName = imageName,
                    FilePath = path,
                    MediaFile = null,
                    BeginEdit = true
                };

                AddEditResult<PictureModel> result = await _navigationService.NavigateToAddEditModel<EditorViewModel, PictureModel>(editorPageParameters);
                if (result.Status == AddEditResultStatus.Saved)
                {
                    var imageContainer = (Xamarin.Forms.Application.Current as IApp).Container.Resolve<IImageContainer>();
                    var answerIds = Question.FormSubmissionAnswer.AnswerValue.Split(',');
                    // The record must belong to this answer and have the same file name as the
                    // edited image. Its Path is then replaced with the editor's new path and
                    // saved.
                    var formAnswerImage = (await _formAnswerImageRepository.AllAsync()).FirstOrDefault(x => answerIds.Contains(x.Id.ToString()) && !string.IsNullOrEmpty(x.Path) && imageContainer.GetFileName(x.Path) == imageName);
                    if (formAnswerImage != null)
                    {
                        formAnswerImage.Path = result.Model.Path;
                        await _formAnswerImageRepository.UpdateAsync(formAnswerImage);
                    }
                    var ImageList = ImagesCSV.Split(',').ToList();
                    // The edited image keeps its position in the list. If the path is not found,
                    // index is -1 and RemoveAt throws; the catch below only logs and reports the
                    // error.
                    var index = ImageList.FindIndex(x => !string.IsNullOrEmpty(x) && imageContainer.GetFileName(x) == imageName);
                    ImageList.RemoveAt(index);
                    ImageList.Insert(index, result.Model.Path);
                    ImagesCSV = string.Join(",", ImageList);
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                Insights.ReportException(ex);
            }

        }

        #region Cancel
        public string CancelTitle => AppResources.Cancel;

        public bool IsHideCancel => false;
        public bool IsModalPopping => false;
        /// <summary>
        /// Reports the result without popping the page itself and always returns true. This holds
        /// even when GobackAsync throws, because the exception is only reported.
        /// </summary>
        public async Task<bool> CanClose()
        {
            try
            {
                await GobackAsync();
            }
            catch (Exception ex)
            {
                Insights.ReportException(ex);
            }
            return true;
        }

        /// <summary>
        /// For example, with a baseline of 2, deleting one image leaves 1 id, so the status is
        /// Saved. An unchanged count gives Cancelled unless an edit was started. TrySetResult has
        /// no effect once the result task is already completed, so only the first report counts.
        /// Pass close as true to also pop the page.
        /// </summary>
        private async Task GobackAsync(bool close = false)
        {
            var ImageListIds = Question.FormSubmissionAnswer.AnswerValue.Split(',').ToList();
            if (ImageListIds.IndexOf("") != -1)
            {
                ImageListIds.Remove("");
            }

            AddEditResultStatus resultStatus = ImageListIds.Count == totalSelectedImages ? AddEditResultStatus.Cancelled : AddEditResultStatus.Saved;

            if (imageEditInitiated)
            {
                resultStatus = AddEditResultStatus.Saved;
            }

            Result.Status = resultStatus;
            Result.Model = Question;
            ResultTask.TrySetResult(Result);

            if (close)
                await Navigation.PopAsync();
        }

        #endregion
    }
}
