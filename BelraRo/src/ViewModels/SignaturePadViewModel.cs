/*
 * Captures a signature for a form question and stores it as image files linked to that question's
 * answer. Init takes the question, creates the pad if needed and colours it for the current light
 * or dark theme, and a ChangeTheme message recolours it. SaveCommand writes the drawing twice: an
 * "_O" file in the current stroke colour and a "_B" file with black strokes. It records each path
 * through SaveSigature, then completes the add/edit result and pops the page.
 */
using Autofac;
using BelraRo.Base;
using BelraRo.Core;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Interfaces.Services;
using BelraRo.Core.Models;
using BelraRo.Enum;
using BelraRo.Enums;
using SignaturePad.Forms;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using IApp = BelraRo.IApp;
using IDialogsService = BelraRo.Interfaces.IDialogsService;
using IInsightsService = BelraRo.Interfaces.IInsightsService;
using INavigationService = BelraRo.Interfaces.INavigationService;

namespace BelraRo.ViewModels
{
    public class SignaturePadViewModel : AddEditViewModel<FormSubmissionQuestion>
    {
        /// <summary>
        /// Set by Init from the navigation argument. SaveSigature reads and updates its
        /// FormSubmissionAnswer, so Init must receive a FormSubmissionQuestion before any save.
        /// </summary>
        FormSubmissionQuestion Question;
        SignaturePadView _S_signaturePad;
        /// <summary>
        /// Resolved from the app's Autofac container in the constructor rather than passed in.
        /// </summary>
        IFormAnswerImageRepository _formAnswerImageRepository;

        /// <summary>
        /// Created in Init if not already set; the page shows this instance, so Clear and Save act
        /// on what the user drew.
        /// </summary>
        public SignaturePadView SignaturePad
        {
            get => _S_signaturePad;
            set
            {
                if (Equals(_S_signaturePad, value)) return;
                _S_signaturePad = value;
                OnPropertyChanged();
            }
        }

        public ICommand ClearCommand { get; }

        public ICommand SaveCommand { get; }

        public SignaturePadViewModel(IApp app, IDialogsService dialogsService,
            INavigationService navigationService,
            IInsightsService insightsService )
       : base(app, dialogsService, navigationService, insightsService)
        {
            Title = "Signature";
            _formAnswerImageRepository = (Xamarin.Forms.Application.Current as IApp).Container.Resolve<IFormAnswerImageRepository>();
            ClearCommand = new Xamarin.Forms.Command(() =>
            { ClearCommandActionHandler(); });

            SaveCommand = new Xamarin.Forms.Command(async () =>
            { await SaveCommandActionHandler(); });
        }

       


        public override void Init(object args)
        {
            base.Init(args);
            // Any other argument leaves Question unchanged, which is null on a fresh view model.
            if (args is FormSubmissionQuestion obj)
            {
                Question = obj;
            }

            if (SignaturePad == null)
                SignaturePad = new SignaturePadView();

            // Dark theme gives white strokes on black; any other theme gives black on white. Line,
            // prompt, clear and caption text use the BrandColor resource either way, and the
            // resource indexer throws if that key is missing.
            var appTheme = AppInfo.RequestedTheme;
            if (appTheme.ToString() == Enum.ThemeType.Dark.ToString())
            {
                SignaturePad.SignatureLineColor= SignaturePad.PromptTextColor= SignaturePad.ClearTextColor = SignaturePad.CaptionTextColor = (Color)Application.Current.Resources["BrandColor"];
                SignaturePad.StrokeColor = Color.White;
                SignaturePad.BackgroundColor = Color.Black;
            }
            else
            {
                SignaturePad.SignatureLineColor = SignaturePad.PromptTextColor = SignaturePad.ClearTextColor = SignaturePad.CaptionTextColor = (Color)Application.Current.Resources["BrandColor"];
                SignaturePad.StrokeColor = Color.Black;
                SignaturePad.BackgroundColor = Color.White;
            }

            // Repeats the same colouring when the app sends ChangeTheme, reading
            // AppInfo.RequestedTheme again at that moment.
            MessagingCenter.Subscribe<App, string>(this, "ChangeTheme", (sender, arg) =>
            {
                if (AppInfo.RequestedTheme.ToString() == Enum.ThemeType.Dark.ToString())
                {
                    SignaturePad.SignatureLineColor = SignaturePad.PromptTextColor = SignaturePad.ClearTextColor = SignaturePad.CaptionTextColor = (Color)Application.Current.Resources["BrandColor"];
                    SignaturePad.StrokeColor = Color.White;
                    SignaturePad.BackgroundColor = Color.Black;
                }
                else
                {
                    SignaturePad.SignatureLineColor = SignaturePad.PromptTextColor = SignaturePad.ClearTextColor = SignaturePad.CaptionTextColor = (Color)Application.Current.Resources["BrandColor"];
                    SignaturePad.StrokeColor = Color.Black;
                    SignaturePad.BackgroundColor = Color.White;
                }
                MessagingCenter.Unsubscribe<App>(this, "ChangeTheme");
            });


        }

        public void ClearCommandActionHandler()
        {
            DebugLog.WriteLine("Clear Tapped!",file: "/Users/runner/work/1/s/BelraRo/BelraRo/ViewModels/SignaturePadViewModel.cs",member: "ClearCommandActionHandler",line: 109);
            SignaturePad.Clear();
        }

        /// <summary>
        /// Exceptions from rendering, file writes or storage are logged and reported. The finally
        /// always hides the loading indicator, but after a failure the page stays open and no
        /// result is set.
        /// </summary>
        public async Task SaveCommandActionHandler()
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Dialogs.ShowLoading("");
                });
                var stream = await SignaturePad.GetImageStreamAsync(SignatureImageFormat.Png, true, true);

                // The file name comes from a millisecond timestamp. For example, 12345 gives
                // IMG_12345_O.png, and the second file below becomes IMG_12345_B.png.
                long milisecond = Math.Abs(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
                var signatureName = $"IMG_{milisecond}_O.png";
                DebugLog.WriteLine("Signature FileName |=> " + signatureName,file: "/Users/runner/work/1/s/BelraRo/BelraRo/ViewModels/SignaturePadViewModel.cs",member: "SaveCommandActionHandler",line: 133);
                // Files go to a temp folder under MyDocuments, and File.Create needs that folder
                // to exist already.
                string path = System.IO.Path.Combine(
                                   Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "temp", signatureName);
                using (FileStream fileStream = File.Create(path))
                {
                    // Rewinds before copying; a null stream leaves an empty file.
                    stream?.Seek(0, SeekOrigin.Begin);
                    stream?.CopyTo(fileStream);
                }
                await Task.Delay(100);

                // When no answer is stored yet, this first call creates the image record and
                // writes its Id into AnswerValue. The second call below then takes the update
                // branch, so the record ends up pointing at the _B file.
                await SaveSigature(path);

                // Forces black strokes for the second image whatever the theme; the pad keeps this
                // colour afterwards.
                SignaturePad.StrokeColor = Color.Black;
                var strokeBlack = await SignaturePad.GetImageStreamAsync(SignatureImageFormat.Png, true, true);

                signatureName = signatureName.Replace("_O", "_B");
                DebugLog.WriteLine("Signature FileName |=> " + signatureName,file: "/Users/runner/work/1/s/BelraRo/BelraRo/ViewModels/SignaturePadViewModel.cs",member: "SaveCommandActionHandler",line: 160);
                string pathblack = System.IO.Path.Combine(
                                   Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "temp", signatureName);
                using (FileStream fileStream = File.Create(pathblack))
                {
                    strokeBlack?.Seek(0, SeekOrigin.Begin);
                    strokeBlack?.CopyTo(fileStream);
                }
                await Task.Delay(100);
                await SaveSigature(pathblack);

                await Task.Delay(100);

                // Completing ResultTask with Saved and the question hands the updated answer back
                // to whatever awaits it, before the page is popped.
                Result.Status = AddEditResultStatus.Saved;
                Result.Model = Question;
                ResultTask.TrySetResult(Result);
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message,file: "/Users/runner/work/1/s/BelraRo/BelraRo/ViewModels/SignaturePadViewModel.cs",member: "SaveCommandActionHandler",line: 188);
                Insights.ReportException(ex, DebugLog.ReturnData(ex.Message,file: "/Users/runner/work/1/s/BelraRo/BelraRo/ViewModels/SignaturePadViewModel.cs",member: "SaveCommandActionHandler",line: 189));
            }
            finally
            {
                Device.BeginInvokeOnMainThread(() =>
               Dialogs.HideLoading());
            }

        }

        /// <summary>
        /// Links a saved image file to the question's answer. If an answer Id is already set, that
        /// record's Path is replaced; otherwise a record with the same Path is reused, or a new one
        /// is saved and its Id stored as the answer.
        /// </summary>
        private async Task SaveSigature(string path)
        {


            FormAnswerImage answerSign = null;
            if (!string.IsNullOrEmpty((Question.FormSubmissionAnswer.AnswerValue)))
            {
                // AnswerValue must hold a numeric record Id here. Int32.Parse throws otherwise,
                // and SaveCommandActionHandler catches that.
                var signId = Int32.Parse(Question.FormSubmissionAnswer.AnswerValue);
                answerSign = await _formAnswerImageRepository.FirstOrDefaultAsync(x => x.Id == signId);
                answerSign.Path = path;
                await _formAnswerImageRepository.UpdateAsync(answerSign);
            }
            else if (string.IsNullOrEmpty((Question.FormSubmissionAnswer.AnswerValue)) && !string.IsNullOrEmpty(path))
            {
                answerSign = await _formAnswerImageRepository.FirstOrDefaultAsync(x => x.Path.Equals(path));
                if (answerSign == null)
                {
                    answerSign = new FormAnswerImage()
                    {
                        Path = path,
                        IsNew = true,
                        FormAnswerType = Question.FormSubmissionAnswer.AnswerValueType
                    };
                    // New records are saved through IFormAnswerImageService rather than the
                    // repository; the Id written back afterwards is what later saves look up.
                    await (Application.Current as IApp).Container.Resolve<IFormAnswerImageService>().Save(answerSign);
                    Question.FormSubmissionAnswer.AnswerValue = answerSign.Id.ToString();
                }
                else if (answerSign != null)
                {
                    answerSign.Path = path;
                   await _formAnswerImageRepository.UpdateAsync(answerSign);
                }
               

            }
            
        }
    }
}
