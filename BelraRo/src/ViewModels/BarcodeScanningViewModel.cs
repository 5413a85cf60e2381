/*
 * Runs the barcode scanning page for one form question. Init takes the question passed as the
 * navigation argument, keeps its server id, turns scanning on and sets the title from the matching
 * question in the current category. When the scanner reports a result, scanning stops, and on the
 * main thread the scanned text goes into the question's answer, the question is handed back
 * through the base class's result task as Saved, and the page is popped. The close command pops
 * the modal page without completing that result task. Exceptions in each path are logged instead
 * of rethrown.
 */
using System.Windows.Input;
using BelraRo.Base;
using BelraRo.Core;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Models;
using BelraRo.Enums;
using BelraRo.Interfaces;
using Newtonsoft.Json;
using Xamarin.Forms;
using ZXing;

namespace BelraRo.ViewModels
{
    public class BarcodeScanningViewModel : BaseFormsSubmissionViewModel
    {
        /// <summary>
        /// Server id of the question being answered, copied in Init and used there to find the same
        /// question in the current category; stays 0 if no argument is given.
        /// </summary>
        int QuestionId;

        bool _isScanning;
        public bool IsScanning
        {
            get => _isScanning;
            set
            {
                // Notifies bindings only on a real change; set true in Init and false as soon as a
                // result arrives.
                if (_isScanning == value)
                    return;

                _isScanning = value;
                OnPropertyChanged(nameof(IsScanning));
            }
        }

        FormSubmissionQuestion _question;
        public FormSubmissionQuestion Question
        {
            get => _question;
            set
            {
                // Static Equals accepts null on either side, so clearing the question does not
                // throw.
                if (Equals(_question, value))
                    return;

                _question = value;
                OnPropertyChanged(nameof(Question));
            }
        }

        readonly IInsightsService _insightsService;
        public ICommand QRScanResultCommand { get; }
        public ICommand CloseCommand { get; }

        public BarcodeScanningViewModel(
            IApp app,
            IDialogsService dialogsService,
            INavigationService navigationService,
            IInsightsService insightsService,
            IFormSubmissionService formSubmissionService) : base(app, dialogsService, navigationService, insightsService, formSubmissionService)
        {
            CloseCommand = new Command(CloseCommandMethod);
            QRScanResultCommand = new Command<Result>(QRScanResultCommandMethod);
            _insightsService = insightsService;
        }

        public override void Init(object args)
        {
            base.Init(args);
            // Any exception here is only logged, so a failed lookup leaves the title at "Scan
            // Barcode" or at whatever was already set.
            try
            {
                if (args != null)
                {
                    Question = args as FormSubmissionQuestion;
                    QuestionId = Question.OriginalFormCategoryQuestionServerId;
                }

                IsScanning = true;
                Title = "Scan Barcode";

                if (CurrentFormSubmissionCategory != null)
                {
                    // Prefers the category's own copy of the question; a question text "Serial
                    // No:" becomes the title "Serial No".
                    var question = CurrentFormSubmissionCategory.FormSubmissionQuestions.Find(x => x.OriginalFormCategoryQuestionServerId == QuestionId);
                    if (question != null)
                    {
                        Title = question.Question.Replace(":", "");
                    }
                }
            }
            catch(System.Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }

        }

        void QRScanResultCommandMethod(Result obj)
        {
            try
            {
                DebugLog.WriteLine("SCANNED ITEM || " + JsonConvert.SerializeObject(obj));
                // Scanning is switched off before the UI work is queued.
                IsScanning = false;
                var type = obj.BarcodeFormat.ToString();
                // Answer update, task completion and navigation run on the main thread because
                // they touch bound objects and the page stack.
                Device.BeginInvokeOnMainThread(() =>
                {

                    if (Question != null)
                    {
                        // With no answer object, the question is still returned as Saved, only
                        // without the scanned text.
                        if (Question.FormSubmissionAnswer != null)
                        {
                            Question.FormSubmissionAnswer.AnswerValue = obj.Text;
                        }
                    }
                    Result.Status = AddEditResultStatus.Saved;
                    Result.Model = Question;
                    // TrySetResult returns false instead of throwing if the caller's task was
                    // already completed.
                    ResultTask.TrySetResult(Result);
                    Navigation.PopAsync();
                });

            }
            catch (System.Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        void CloseCommandMethod(object obj)
        {
            try
            {
                // Each link is null-checked, so with no current page this does nothing; failures
                // are logged and also reported to the insights service.
                Navigation?.CurrentPage?.Navigation?.PopModalAsync();
            }
            catch (System.Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                _insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }

        }
    }
}
