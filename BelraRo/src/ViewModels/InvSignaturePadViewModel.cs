/*
 * Captures a handwritten signature for a form question, saves it as a PNG file and hands it back
 * to the caller through the add-edit result. Init stores the FormSubmissionQuestion, creates the
 * pad if needed and colours it for the light or dark theme, and colours it again when a
 * "ChangeTheme" message arrives. Clear wipes the pad. Save renders the pad to PNG, writes it to a
 * temp folder under the documents directory, reads the file back as bytes, sets the file name as
 * the question's answer, completes ResultTask and pops the page. Init must receive a question
 * before Save runs.
 */
using BelraRo.Base;
using BelraRo.Core.Interfaces.Helpers;
using BelraRo.Core.Models;
using BelraRo.Enums;
using BelraRo.Enum;
using BelraRo.Interfaces;
using SignaturePad.Forms;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using BelraRo.Core;

namespace BelraRo.ViewModels
{
    public class InvSignaturePadViewModel : AddEditViewModel<FormSubmissionQuestion>
    {
        /// <summary>
        /// Set only by Init; Save writes the answer into it, so a null here makes Save fail inside
        /// its catch block.
        /// </summary>
        FormSubmissionQuestion Question;
        SignaturePadView signaturePad;
        readonly IImageContainer imageContainer;
        /// <summary>
        /// The view binds to this pad instance, so the view model can clear it and render it to an
        /// image without touching the page.
        /// </summary>
        public SignaturePadView SignaturePad
        {
            get => signaturePad;
            set
            {
                if (Equals(signaturePad, value))
                    return;

                signaturePad = value;
                OnPropertyChanged();
            }
        }

        public ICommand ClearCommand { get; }

        public ICommand SaveCommand { get; }

        #region Constructor
        public InvSignaturePadViewModel(IApp app, IDialogsService dialogsService, INavigationService navigationService, IInsightsService insightsService, IImageContainer imageContainer) : base(app, dialogsService, navigationService, insightsService)
        {
            this.Title = "Signature";
            this.imageContainer = imageContainer;
            ClearCommand = new Command(() =>
            {
                ClearCommandActionHandler();
            });

            SaveCommand = new Command(async () =>
            {
                await SaveCommandActionHandler();
            });

         
        }
        #endregion Constructor

        #region Methods
        /// <summary>
        /// Only a FormSubmissionQuestion argument is kept; any other argument leaves Question as it
        /// was.
        /// </summary>
        public override void Init(object args)
        {
            base.Init(args);

            if (args is FormSubmissionQuestion question)
            {
                this.Question = question;
            }


            // Keeps a pad that already exists, so the colours below are simply applied again to
            // the same instance.
            if (SignaturePad == null)
                this.SignaturePad = new SignaturePadView();
            var theme = AppInfo.RequestedTheme;
            // Compares the enum names as text, so the dark branch runs only when the requested
            // theme's name equals the name of ThemeType.Dark.
            if (string.Equals(theme.ToString(), ThemeType.Dark.ToString()))
            {
                  SignaturePad.SignatureLineColor = SignaturePad.CaptionTextColor= SignaturePad.ClearTextColor = SignaturePad.PromptTextColor = (Color)Application.Current.Resources["BrandColor"];
                SignaturePad.StrokeColor = Color.White;
                SignaturePad.BackgroundColor = Color.Black;
            }
            else
            {
               
                SignaturePad.SignatureLineColor = SignaturePad.CaptionTextColor = SignaturePad.ClearTextColor = SignaturePad.PromptTextColor = (Color)Application.Current.Resources["BrandColor"];
                SignaturePad.StrokeColor = Color.Black;
                SignaturePad.BackgroundColor = Color.White;
            }


            // Repeats the theme check when the app sends "ChangeTheme", then removes this
            // subscription from inside the handler.
            MessagingCenter.Subscribe(this, "ChangeTheme", (App sender, string arg) =>
            {
                var insTheme = AppInfo.RequestedTheme;
                if (string.Equals(insTheme.ToString(), ThemeType.Dark.ToString()))
                {
                    SignaturePad.SignatureLineColor = SignaturePad.CaptionTextColor = SignaturePad.ClearTextColor = SignaturePad.PromptTextColor = (Color)Application.Current.Resources["BrandColor"];
                    SignaturePad.StrokeColor = Color.White;
                    SignaturePad.BackgroundColor = Color.Black;
                }
                else
                {

                    SignaturePad.SignatureLineColor = SignaturePad.CaptionTextColor= SignaturePad.ClearTextColor = SignaturePad.PromptTextColor = (Color)Application.Current.Resources["BrandColor"];
                    SignaturePad.StrokeColor = Color.Black;
                    SignaturePad.BackgroundColor = Color.White;
                }
                MessagingCenter.Unsubscribe<App>(this, "ChangeTheme");
            });
        }
      
        public  void ClearCommandActionHandler()
        {
            DebugLog.WriteLine("Clear Tapped!");
            SignaturePad.Clear();
        }
        /// <summary>
        /// Any failure is logged and reported without changing Result, so the caller's task is left
        /// pending and the page stays open.
        /// </summary>
        public async Task SaveCommandActionHandler()
        {
            try
            {
                // Shows and hides the loading dialog on the main thread, since this handler can
                // resume on another thread after an await.
                Device.BeginInvokeOnMainThread(() => { Dialogs.ShowLoading(""); });
                var img = await SignaturePad.GetImageStreamAsync(SignatureImageFormat.Png);
                // Unix milliseconds make the name unique per save; for example, a value of 1000
                // gives the file name IMG_1000_O.png.
                var ticks = Math.Abs(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
                var fileName = $"IMG_{ticks}_O.png";
                DebugLog.WriteLine($"Signature FileName |=> {fileName}");
                string picDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "temp", fileName);
                // File.Create replaces any file with the same name. When the pad returns no
                // stream, an empty file is still created.
                using (var fs = File.Create(picDir))
                {
                    if (img != null)
                    {
                        // Rewinds the stream so the copy starts from its first byte.
                        img.Seek(0, SeekOrigin.Begin);
                        img.CopyTo(fs);
                    }
                }
                ReadFully(img);
                var TestFile = picDir;
                DebugLog.WriteLine($"Actual Original SignaturePath : {TestFile}");
                
                // The bytes are read back from the saved file rather than taken from the stream.
                byte[] fileData = imageContainer.ImageToByteArray(TestFile);

                // Only the file name is stored as the answer, not the full path; the image bytes
                // travel separately in Result.ImageData.
                Question.FormSubmissionAnswer = new FormSubmissionAnswer { AnswerValue = fileName };

                Result.Status = AddEditResultStatus.Saved;
                Result.ImageData = fileData;
                Result.Model = Question;
                // TrySetResult does nothing if ResultTask has already been completed, so a second
                // save cannot complete it again.
                ResultTask.TrySetResult(Result);
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                Insights.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
            finally
            {
                Device.BeginInvokeOnMainThread(() => { Dialogs.HideLoading(); });
            }

        }
        
        /// <summary>
        /// Copies from the stream's current position to its end in 16 KB chunks and returns the
        /// bytes. A stream already at its end gives an empty array.
        /// </summary>
        public static byte[] ReadFully(Stream input)
        {
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }
        #endregion Methods
    }
}
