/*
 * Shows and edits the barcode answer of one form submission question inside a list cell. When the
 * binding context becomes a FormSubmissionQuestion, the cell copies the stored answer into
 * AnswerValue and uses the answer type to choose between the automatic and manual entry views. A
 * scan resolves services from the app container, checks camera permission and opens the barcode
 * scanning screen; a Saved result goes to UpdateValues. Manual entry writes the typed text into
 * the answer when editing ends and then takes the same UpdateValues path. The parent view models
 * are captured in OnAppearing, so they stay null until that has run.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using BelraRo.Core;
using BelraRo.Core.Models;
using BelraRo.Enum;
using BelraRo.Interfaces;
using BelraRo.Models;
using BelraRo.ViewModels;
using Plugin.Permissions.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class BarcodeAnswerTypeCell : CustomViewCell
    {
        /// <summary>
        /// Holds the parent's binding context when it is a NewFormViewModel, and is used to reload
        /// the form list after an answer changes. OnAppearing reassigns it each time, so it becomes
        /// null if the parent holds another type.
        /// </summary>
        private NewFormViewModel parentContext;
        /// <summary>
        /// Holds the parent's binding context when it is an inventory count sheet item view model.
        /// It is read only when the app is in inventory mode.
        /// </summary>
        private AddInventoryCountSheetItemViewModel addInventoryCountSheetItemVM;

        string _answerValue;
        public string AnswerValue
        {
            get { return _answerValue; }
            set
            {
                // The ordinal comparison skips the change notification when the value is
                // unchanged, including when both values are null.
                if (string.Equals(_answerValue, value, StringComparison.Ordinal)) return;
                _answerValue = value;
                OnPropertyChanged(nameof(AnswerValue));
            }
        }

        public BarcodeAnswerTypeCell()
        {
            try
            {
                // A failure here is only logged, so the cell can exist with its named XAML
                // elements unset.
                InitializeComponent();
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                if (Parent != null)
                {
                    parentContext = Parent.BindingContext as NewFormViewModel;
                }
                if (Parent != null && Parent.BindingContext is AddInventoryCountSheetItemViewModel)
                {
                    addInventoryCountSheetItemVM = Parent.BindingContext as AddInventoryCountSheetItemViewModel;
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        protected override void OnBindingContextChanged()
        {
            try
            {
                base.OnBindingContextChanged();

                var question = BindingContext as FormSubmissionQuestion;
                if (question != null)
                {
                    Question = question;
                    // This assumes FormSubmissionAnswer is present. A null answer throws here, the
                    // exception is logged below, and the entry visibility stays as declared in
                    // XAML.
                    AnswerValue = Question.FormSubmissionAnswer.AnswerValue;
                    var answerType = question.FormSubmissionAnswer.AnswerValueType;
                    // Any other answer type leaves visibility untouched. Only the manual case
                    // hides the placeholder.
                    switch (answerType)
                    {
                        case "BarcodeAuto":
                            BarcodeEntryAuto.IsVisible = true;
                            BarcodeEntryManual.IsVisible = false;
                            break;
                        case "BarcodeManual":
                            BarcodeEntryAuto.IsVisible = false;
                            BarcodeEntryPlaceHolder.IsVisible = false;
                            BarcodeEntryManual.IsVisible = true;
                            break;
                        default:
                            break;
                    }

                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }

        }


        async void ScanBarcodePressed(object sender, EventArgs e)
        {
            try
            {
                var question = BindingContext as FormSubmissionQuestion;
                if (question != null)
                {
                    Question = question;

                    // For a manual question this tap does nothing, because the value is typed into
                    // the entry instead.
                    if (question.FormSubmissionAnswer.AnswerValueType != "BarcodeManual")
                        await NavigateToBarcodeScanViewModel();
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        private async Task NavigateToBarcodeScanViewModel()
        {
            try
            {
                // If the current application is not an IApp, the method returns without navigating
                // or alerting.
                var _navigationService = (Application.Current as IApp)?.Container.Resolve<INavigationService>();
                if (_navigationService == null) return;

                var _permissionService = (Application.Current as IApp)?.Container.Resolve<IPermissionService>();
                // The method navigates only when camera permission is granted. Otherwise it shows
                // an alert and the answer stays unchanged.
                if (await _permissionService.GetPermission(Permission.Camera))
                {
                    AddEditResult<FormSubmissionQuestion> addResult =
                        await _navigationService.NavigateToAddEditModel<BarcodeScanningViewModel, FormSubmissionQuestion>(Question);

                    // Any status other than Saved, such as a cancelled scan, discards the result.
                    if (addResult.Status == Enums.AddEditResultStatus.Saved)
                    {
                        UpdateValues(addResult.Model);
                    }
                }
                else
                {
                    var dialogsService = (Application.Current as IApp)?.Container.Resolve<IDialogsService>();

                    await dialogsService.AlertAsync("Sorry! Permission not granted to camera.", "Camera Not Supported",
                        "OK");
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }
        public void UpdateValues(FormSubmissionQuestion result)
        {
            Question = result;
            // This notifies with the old value straight away. The new value is assigned in the
            // queued block below, whose setter notifies again only if the value differs.
            OnPropertyChanged(nameof(AnswerValue));
            // The block runs later on the UI thread, so the inventory branch below can run before
            // AnswerValue is updated. That branch therefore reads from Question directly.
            Device.BeginInvokeOnMainThread(() =>
            {
                AnswerValue = Question.FormSubmissionAnswer.AnswerValue;
                if (parentContext != null)
                {
                    parentContext.ReloadListData();
                }
            });

            // In inventory mode the scanned value is stored on the app before the count sheet view
            // model is given it to load its defaults.
            if ((Application.Current as IApp).ApplicationMode == AppMode.Inventory)
            {
                if (addInventoryCountSheetItemVM != null)
                {
                    if (Application.Current is IApp)
                    {
                        (Application.Current as IApp).ScannedBarcode = Question.FormSubmissionAnswer.AnswerValue;
                    }
                    addInventoryCountSheetItemVM.LoadDefaultValues(Question.FormSubmissionAnswer.AnswerValue);
                }
            }
        }

        /// <summary>
        /// Unlike ScanBarcodePressed, this handler opens the scanner whatever the answer type is.
        /// </summary>
        async void ScannButtonTapped(object sender, EventArgs e)
        {
            try
            {
                var question = BindingContext as FormSubmissionQuestion;
                if (question != null)
                {
                    Question = question;
                    await NavigateToBarcodeScanViewModel();
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Pressing return on the keyboard goes through OnEnded, so it commits the value in the
        /// same way as leaving the field.
        /// </summary>
        void OnCompleted(object sender, EventArgs e)
        {
            try
            {
                DebugLog.WriteLine($"");
                OnEnded(null, null);
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// This handler only logs the current text; nothing is saved until editing ends.
        /// </summary>
        void OnEditingChanged(object sender, EventArgs e)
        {
            try
            {
                DebugLog.WriteLine($"Value is | {BarcodeEntryManual.Text}");

            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// The entry text overwrites the bound question's answer, and UpdateValues then refreshes
        /// the cell and parent as for a scan result. If Question is null, the exception is only
        /// logged.
        /// </summary>
        void OnEnded(object sender, EventArgs e)
        {
            try
            {
                DebugLog.WriteLine($"Value is | {BarcodeEntryManual.Text}");
                Question.FormSubmissionAnswer.AnswerValue = BarcodeEntryManual.Text;
                UpdateValues(Question);

            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        void NumericEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {

                // Text changes are forwarded only on Android, and the forwarded call just logs the
                // value.
                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    DebugLog.WriteLine($"Value is | {BarcodeEntryManual.Text}");
                    OnEditingChanged(sender, e);
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }

        }
    }
}
