/*
 * Backs an image-editing screen. Init loads the picture from a path or from an EditorPageParams,
 * and GobackAsync reports the outcome. pathAfterSaving decides that outcome: Cancelled when it is
 * empty and Saved otherwise. The path is wrapped in a new PictureModel and handed back through
 * ResultTask. CanClose sends a close request through GobackAsync, so the result is published
 * whether the user closes the screen or the code forces a pop.
 */
using System.Threading.Tasks;
using Xamarin.Forms;
using BelraRo.Enums;
using BelraRo.Interfaces;
using BelraRo.Base;

namespace BelraRo.ViewModels
{
    public class EditorViewModel : AddEditViewModel<PictureModel>, ICanCancelClosing
    {
        private ImageSource _ImgSource;
        private string _FileName;
        /// <summary>
        /// Read only by GobackAsync; null or empty here means the edit is reported as cancelled.
        /// </summary>
        public string pathAfterSaving;
        private bool _beginEdit;
        private bool _isModalPopping;

        public ImageSource ImgSource
        {
            get => _ImgSource;
            set
            {
                if (Equals(_ImgSource, value))
                {
                    return;
                }

                _ImgSource = value;
                OnPropertyChanged("ImgSource");
            }
        }
        public string FileName
        {
            get => _FileName;
            set
            {
                // The comparison is ordinal, so a change in letter case alone still raises
                // FileName.
                if (string.Equals(_FileName, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _FileName = value;
                OnPropertyChanged("FileName");
            }
        }

        public bool BeginEdit
        {
            get => _beginEdit;
            set
            {
                if (_beginEdit == value)
                {
                    return;
                }

                _beginEdit = value;
                OnPropertyChanged("BeginEdit");
            }
        }
        public bool IsModalPopping
        {
            get => _isModalPopping;
            set
            {
                if (_isModalPopping == value)
                {
                    return;
                }

                _isModalPopping = value;
                OnPropertyChanged("IsModalPopping");
            }
        }

        public EditorViewModel(IApp app,
                              IDialogsService dialogsService,
                              INavigationService navigationService,
                              IInsightsService insightsService)
                              : base(app, dialogsService, navigationService, insightsService)
        {
            this.Title = "Edit Image";
        }

        public string CancelTitle => "Cancel";

        public bool IsHideCancel => false;

        public override void Init(object args)
        {
            base.Init(args);
            // Any other argument type, including null, leaves this class's properties untouched.
            switch (args)
            {
                case string path:
                    {
                        ImgSource = ImageSource.FromFile(path);
                        break;
                    }
                case EditorPageParams model:
                    {
                        FileName = model.FileName;
                        BeginEdit = model.BeginEdit;
                        // A stream takes priority over FilePath; with neither, ImgSource keeps its
                        // previous value.
                        if (model.MediaFile != null)
                        {
                            // The factory returns the caller's own stream object rather than a
                            // copy.
                            ImgSource = ImageSource.FromStream(() => model.MediaFile);
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(model.FilePath))
                            {
                                ImgSource = ImageSource.FromFile(model.FilePath);
                            }
                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// Always allows closing; because no force flag is passed, the result is set but no page is
        /// popped here.
        /// </summary>
        public async Task<bool> CanClose()
        {
            await GobackAsync();

            return true;
        }

        public async Task GobackAsync(bool IsForceBack = false)
        {
            // Example: pathAfterSaving "" gives Cancelled with Path "", while "a.png" gives Saved
            // with Path "a.png".
            Result.Status = string.IsNullOrEmpty(pathAfterSaving) ? AddEditResultStatus.Cancelled : AddEditResultStatus.Saved;
            Result.Model = new PictureModel()
            {
                Path = pathAfterSaving
            };
            // Both CanClose and a forced back reach this line, so the result may be offered more
            // than once.
            this.ResultTask.TrySetResult(Result);
            // Only a forced back pops the navigation stack itself.
            if (IsForceBack)
            {
                await this.Navigation.PopAsync();
            }
        }
    }
}
