/*
 * A form list-view cell that shows a signature image for the bound question, lets the user capture
 * a new signature through a signature pad, and lets them erase it. The question's answer value
 * holds the integer id of a stored image record, and GetImagePath turns that id into a displayable
 * path through the image repository and the image container. Capturing, erasing and the first load
 * each end by making the row re-measure: ForceUpdateSize on Android, and ForceNativeTableUpdate on
 * the parent EnhancedListView on other platforms. OnAppearing fills newFormViewModel and
 * enhancedListView from the parent, and SignatureCommand and LoadData both read them afterwards.
 */
using System;
using Autofac;
using BelraRo.Controls;
using BelraRo.Core;
using BelraRo.Core.Interfaces.Helpers;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;
using BelraRo.Enum;
using BelraRo.Interfaces;
using BelraRo.Models;
using BelraRo.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.Views.AnswerTypes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignatureAnswerTypeCell : CustomViewCell
    {
        /// <summary>
        /// Taken from the parent's binding context in OnAppearing and null before that;
        /// SignatureCommand calls it without a null check, so a failure there is caught and
        /// reported.
        /// </summary>
        private NewFormViewModel newFormViewModel;
        /// <summary>
        /// Control to update list view
        /// </summary>
        private EnhancedListView enhancedListView;
        /// <summary>
        /// Signature Image
        /// </summary>
        private string signatureImage;
        /// <summary>
        /// Property for signature Image
        /// </summary>
        public string SignatureImage
        {
            get
            {
                return signatureImage;
            }

            set
            {
                // An ordinal match means the value is unchanged, so no property change is raised.
                if (string.Equals(signatureImage, value, StringComparison.Ordinal))
                    return;

                signatureImage = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public SignatureAnswerTypeCell()
        {
            try
            {
                InitializeComponent();
                // InitializeComponent must run first because later code sets LblErase; the
                // repository must be resolved before GetImagePath or the erase handler use it.
                SignatureImage = string.Empty;
                _formAnswerImageRepository = (Application.Current as IApp).Container.Resolve<IFormAnswerImageRepository>();
                // LoadData is async void and not awaited, so the constructor returns at once and
                // any error inside it is caught by LoadData's own handler.
                LoadData();
            }
            catch (Exception ex)
            {

                // A failure is only logged; the cell is still created, possibly without the
                // repository.
                DebugLog.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Override appearing event
        /// </summary>
        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                // The as-casts yield null when the parent is some other type, but a null Parent
                // throws, and the catch below logs it.
                newFormViewModel = Parent.BindingContext as NewFormViewModel;
                enhancedListView = Parent as BelraRo.Controls.EnhancedListView;
                // Raising ImageViewHeight makes bindings re-read the row height after the cell
                // appears.
                OnPropertyChanged("ImageViewHeight");
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Image view height
        /// </summary>
        public int ImageViewHeight
        {
            get
            {
                // The height is fixed at 150 whether or not a signature is present.
                return 150;
            }
        }

        /// <summary>
        /// Force update of list view
        /// </summary>
        public async void LoadData()
        {
            try
            {
                // The delay comes before the null check, so LoadData only does work if OnAppearing
                // has set newFormViewModel within these 100 ms.
                await System.Threading.Tasks.Task.Delay(100);

                if (newFormViewModel == null) return;
                // Android re-measures the cell itself, while other platforms ask the parent list
                // view to refresh its native table.
                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ForceUpdateSize();
                    });
                }
                else
                {
                    // The cached list view is replaced only when the current parent is an
                    // EnhancedListView; otherwise the value from OnAppearing is kept, and the
                    // null-conditional call below skips the refresh if it is null.
                    if (This.Parent is EnhancedListView)
                        enhancedListView = This.Parent as EnhancedListView;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        enhancedListView?.ForceNativeTableUpdate(true);
                    });
                }

            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Get Signature Command
        /// </summary>
        public System.Windows.Input.ICommand SignatureCommand
        {
            get
            {
                // Each read of the property builds a new Command instance.
                return new Command(async () =>
                {
                    var navigationService = (Application.Current as IApp)?.Container.Resolve<INavigationService>();
                    var dialogService = (Application.Current as IApp)?.Container.Resolve<IDialogsService>();

                    try
                    {
                        // Location permission must be granted before the signature pad opens; a
                        // refusal ends the command quietly.
                        var result = await newFormViewModel.GetLocationPermission();
                        if (!result) return;

                        if (!(BindingContext is FormSubmissionQuestion question)) return;
                        // Opens the signature pad with the bound question and waits for its
                        // add/edit result; only a Saved status goes on.
                        var addresult = await navigationService?.NavigateToAddEditModel<SignaturePadViewModel, FormSubmissionQuestion>(question);
                        if (addresult.Status != Enums.AddEditResultStatus.Saved) return;

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            dialogService.ShowLoading("");
                        });

                        // The model returned by the pad replaces Question, and the erase label is
                        // shown only when its answer value is non-empty.
                        Question = addresult.Model;
                        LblErase.IsVisible = Question != null && !string.IsNullOrEmpty(Question.FormSubmissionAnswer.AnswerValue);
                        if (!string.IsNullOrEmpty(Question.FormSubmissionAnswer.AnswerValue))
                        {
                            // The image path is reloaded only when the saved answer holds an image
                            // id.
                            SignatureImage = await GetImagePath();
                            OnPropertyChanged("SignatureImage");
                            OnPropertyChanged("ImageViewHeight");
                            await System.Threading.Tasks.Task.Delay(100);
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
                                    enhancedListView = This.Parent as EnhancedListView;
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    enhancedListView?.ForceNativeTableUpdate(true);
                                });
                            }

                        }

                    }
                    catch (Exception ex)
                    {
                        (Application.Current as IApp)?.Container.Resolve<IInsightsService>()?.ReportException(ex);
                    }
                    finally
                    {
                        // HideLoading runs on every exit, including the early returns that happen
                        // before ShowLoading was called.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            dialogService.HideLoading();
                        });
                    }
                });
            }
        }
        /// <summary>
        /// Loads the signature for a newly bound question; for any binding context that is not a
        /// FormSubmissionQuestion, Question keeps its previous value. Errors, including a failed
        /// image lookup, are only logged.
        /// </summary>
        protected override async void OnBindingContextChanged()
        {
            try
            {
                DebugLog.WriteLine("");
                base.OnBindingContextChanged();
                if (BindingContext is FormSubmissionQuestion question)
                {
                    Question = question;
                    SignatureImage = await GetImagePath();
                }
                OnPropertyChanged("ImageViewHeight");
                // With no question, or an empty answer, the erase label is hidden.
                LblErase.IsVisible = Question != null && !string.IsNullOrEmpty(Question.FormSubmissionAnswer.AnswerValue);

            }
            catch (Exception ex)
            {
                BelraRo.Core.DebugLog.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Asks for confirmation, then deletes the stored image record that the answer points to,
        /// clears the answer and the shown image, hides the erase label and re-measures the row.
        /// </summary>
        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            var dialogService = (Application.Current as IApp)?.Container.Resolve<IDialogsService>();
            try
            {
                var result = await dialogService.QuestionAsync("Are you sure you want to clear the signature?", Resources.AppResources.Alert, Resources.AppResources.Yes, Resources.AppResources.No);
                if (!result) return;
                Device.BeginInvokeOnMainThread(() =>
                {
                    dialogService.ShowLoading("");
                });

                await System.Threading.Tasks.Task.Delay(100);

                // An empty answer skips all clearing, but the loading dialog is still hidden in
                // finally.
                if (!string.IsNullOrEmpty(Question.FormSubmissionAnswer.AnswerValue))
                {
                    // A non-numeric answer value makes int.Parse throw; the exception is logged
                    // and nothing is cleared.
                    int answer = int.Parse(Question.FormSubmissionAnswer.AnswerValue);
                    var image = await _formAnswerImageRepository.FirstOrDefaultAsync(x => x.Id == answer);
                    if (image != null)
                    {
                        await _formAnswerImageRepository.DeleteAsync(image);
                    }


                    await System.Threading.Tasks.Task.Delay(50);
                    // The chained assignment sets SignatureImage to empty first, which raises its
                    // change, then clears the answer value; this happens even when no image record
                    // matched the id.
                    Question.FormSubmissionAnswer.AnswerValue = SignatureImage = string.Empty;
                    LblErase.IsVisible = false;
                    OnPropertyChanged("ImageViewHeight");
                    await System.Threading.Tasks.Task.Delay(100);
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
                            enhancedListView = This.Parent as EnhancedListView;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            enhancedListView?.ForceNativeTableUpdate(true);
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            finally
            {

                Device.BeginInvokeOnMainThread(() =>
                {
                    dialogService.HideLoading();
                });
            }

        }

        /// <summary>
        /// Service to handle storaage of images
        /// </summary>
        private IFormAnswerImageRepository _formAnswerImageRepository;

        /// <summary>
        /// Get Image path
        /// </summary>
        private async System.Threading.Tasks.Task<string> GetImagePath()
        {
            // For example, an answer value of "42" looks up the image record with Id 42; an empty
            // answer returns an empty string without touching the repository.
            if (!string.IsNullOrEmpty(Question.FormSubmissionAnswer.AnswerValue))
            {
                int answer = int.Parse(Question.FormSubmissionAnswer.AnswerValue);
                var image = await _formAnswerImageRepository.FirstOrDefaultAsync(x => x.Id == answer);
                if (image != null)
                {
                    string path = image.Path;

                    // For example, the stored path "files/sig_B.png" has its last '/' at index 5,
                    // so imageName becomes "sig_B.png".
                    int positionOfSeparator = image.Path.LastIndexOf("/");
                    // A path with no '/' is returned as stored, without the theme swap or the
                    // container lookup.
                    if (positionOfSeparator != -1)
                    {
                        string imageName = image.Path.Substring(positionOfSeparator + 1, image.Path.Length - positionOfSeparator - 1);

                        // The theme is compared through the names of the two enums; under a dark
                        // theme "sig_B.png" becomes "sig_O.png", and any other theme maps "_O"
                        // back to "_B". Replace changes every occurrence in the name.
                        if (AppInfo.RequestedTheme.ToString() == ThemeType.Dark.ToString())
                        {
                            imageName = imageName.Replace("_B", "_O");
                        }
                        else
                        {
                            imageName = imageName.Replace("_O", "_B");
                        }
                        DebugLog.WriteLine("Image name : " + imageName);
                        // The container turns the adjusted file name into the path that is shown,
                        // instead of the path held in the record.
                        path = (Application.Current as IApp).Container.Resolve<IImageContainer>().GetImagePath(imageName);
                    }
                    return path;

                }

            }
            // Reached when the answer is empty or no record has that id, which leaves the image
            // blank.
            return string.Empty;
        }
    }
}
