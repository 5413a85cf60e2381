/*
 * Picks the cell layout for each question in a form list from the question's answer-type string.
 * The constructor builds one DataTemplate per cell type and keeps it. OnSelectTemplate returns one
 * of these stored instances, so two questions of the same type get the same template object. Two
 * answer types are shown with their real cell only when VersionHelper.CanSupportDifferentialSync
 * is true; otherwise they get a warning cell.
 */
using System;
using BelraRo.Core;
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Models;
using BelraRo.ViewModels;
using BelraRo.Views;
using BelraRo.Views.AnswerTypes;
using Xamarin.Forms;

namespace BelraRo.Helpers
{
    public class FormItemTemplateSelector : DataTemplateSelector
    {
        private DataTemplate ShortTextTemplate {get;set;}
        private DataTemplate LongTextTemplate {get;set;}
        private DataTemplate ReadOnlyTextTemplate {get;set;}
        private DataTemplate DateTemplate {get;set;}
        private DataTemplate TimeTemplate {get;set;}
        private DataTemplate TwoButtonGroup {get;set;}
        private DataTemplate BarcodeTemplate {get;set;}
        private DataTemplate SelectImageTemplate {get;set;}
        private DataTemplate SignatureTemplate {get;set;}
        private DataTemplate NumericalTemplate {get;set;}
        private DataTemplate TemperatureAnswerTypeCell {get;set;}
        private DataTemplate InstructionTamplate { get; set; }
        private DataTemplate AutoIncrementTamplate { get; set; }
        private DataTemplate BooleanNormalCriticalUrgentTamplate { get; set; }
        private DataTemplate ThreeButtonGroupTamplate { get; set; }
        private DataTemplate NumericalBooleanTamplate { get; set; }
        private DataTemplate TablelistTamplate { get; set; }
        private DataTemplate NumercalSliderTemplate { get; set; }
        private DataTemplate ListTableTemplate { get; set; }
        private DataTemplate WarningTemplate { get; set; }
        private DataTemplate HoursTemplate { get; set; }
        private DataTemplate FileUploadTemplate { get; set; }
        /// <summary>
        /// Each template is built once here and reused on every selection. The list can then
        /// recognise repeated templates by reference instead of getting a new template object per
        /// item.
        /// </summary>
        public FormItemTemplateSelector()
        {
            ShortTextTemplate = new DataTemplate(typeof(TextAnswerTypeCell));
            LongTextTemplate = new DataTemplate(typeof(LongTextAnswerTypeCell));
            ReadOnlyTextTemplate = new DataTemplate(typeof(ReadOnlyAnswerTypeCell));
            DateTemplate = new DataTemplate(typeof(DateAnswerTypeCell));
            TimeTemplate = new DataTemplate(typeof(TimeAnswerTypeCell));
            TwoButtonGroup = new DataTemplate(typeof(TwoButtonGroupAnswerTypeCell));
            BarcodeTemplate = new DataTemplate(typeof(BarcodeAnswerTypeCell));
            SelectImageTemplate = new DataTemplate(typeof(SelectImageAnswerTypeCell));
            SignatureTemplate = new DataTemplate(typeof(SignatureAnswerTypeCell));
            NumericalTemplate = new DataTemplate(typeof(NumericalAnswerTypeCell));
            TemperatureAnswerTypeCell = new DataTemplate(typeof(TemperatureAnswerTypeCell));
            InstructionTamplate = new DataTemplate(typeof(InstructionAnswerTypeCell));
            AutoIncrementTamplate = new DataTemplate(typeof(AutoIncrementAnswerTypeCell));
            BooleanNormalCriticalUrgentTamplate = new DataTemplate(typeof(BooleanNormalCriticalUrgentAnswerTypeCell));
            ThreeButtonGroupTamplate = new DataTemplate(typeof(ThreeButtonGroupAnswerTypeCell));
            NumericalBooleanTamplate = new DataTemplate(typeof(NumericalBooleanAnswerTypeCell));
            TablelistTamplate = new DataTemplate(typeof(TableListAnswerTypeCell));
            NumercalSliderTemplate = new DataTemplate(typeof(NumericalSliderAnswerTypeCell));
            ListTableTemplate = new DataTemplate(typeof(ListTableAnswerTypeCell));
            WarningTemplate = new DataTemplate(typeof(WarningCell));
            HoursTemplate = new DataTemplate(typeof(HoursAnswerTypeCell));
            FileUploadTemplate = new DataTemplate(typeof(PDFAnswerTypeCell));
        }

        /// <summary>
        /// Checks the answer type against fixed strings, one if after another, and returns on the
        /// first match. Each string appears in only one branch, so the order of the checks does not
        /// change the result.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Items that are not FormSubmissionQuestion get no template (null).
            var question = item as FormSubmissionQuestion;

            if (question == null)
            {
                return null;
            }

            // FormSubmissionAnswer and its AnswerValueType must be non-null, because Equals is
            // called on the type string. The comparison is exact and case-sensitive, so "text"
            // would not match "Text".
            var answerType = question.FormSubmissionAnswer.AnswerValueType;

            // Writes a log line for every item each time a template is chosen.
            DebugLog.WriteLine(answerType +" "+question.OriginalFormCategoryQuestionServerId);
            if (answerType.Equals("TextReadOnly"))
            {
                return ReadOnlyTextTemplate;

            }
            if (answerType.Equals("AutoIncrement"))
            {
                return AutoIncrementTamplate;

            }
            // "Text" maps to the long-text cell. ShortTextTemplate is used only by the fallback at
            // the end.
            if (answerType.Equals("Text"))
            {
                return LongTextTemplate;

            }
            if (answerType.Equals("DateTime"))
            {
                return DateTemplate;

            }
            if (answerType.Equals("Temperature"))
            {
                return TemperatureAnswerTypeCell;

            }
            // Currency answers share the numeric cell.
            if (answerType.Equals("Numerical") || answerType.Equals("Currency"))
            {
                return NumericalTemplate;

            }
            // All three time-picker variants share one time cell.
            if (answerType.Equals("TimePicker") || answerType.Equals("TimePicker5") || answerType.Equals("TimePicker15"))
            {
                return TimeTemplate;

            }
            if (answerType.Equals("ListTable"))
            {
                return ListTableTemplate;

            }
            if (answerType.Equals("TableList"))
            {
                return TablelistTamplate;

            }
            // Manual and automatic barcode types share one cell.
            if (answerType.Equals("BarcodeManual") || answerType.Equals("BarcodeAuto"))
            {
                return BarcodeTemplate;
            }
            if (answerType.Equals("ImageUpload"))
            {
                return SelectImageTemplate;
            }
            if (answerType.Equals("FileUpload"))
            {
                return FileUploadTemplate;
            }
            if (answerType.Equals("Signature"))
            {
                return SignatureTemplate;
            }
            // Whether a routed signature can be shown depends on this version check: if it passes,
            // the normal signature cell is used, and if not, WarningCell is shown.
            if (answerType.Equals("RoutedSignature"))
            {
                if (VersionHelper.CanSupportDifferentialSync())
                {
                    return SignatureTemplate;
                }
                else
                {
                    return WarningTemplate;
                }
            }
            // YesNoNA and NormalCriticalUrgent share the three-button cell.
            // BooleanNormalCriticalUrgent has its own template below.
            if (answerType.Equals("YesNoNAButtonGroup") || answerType.Equals("NormalCriticalUrgent"))
            {
                return ThreeButtonGroupTamplate;
            }
            // Boolean and YesNoButtonGroup share the two-button cell.
            if (answerType.Equals("Boolean") || answerType.Equals("YesNoButtonGroup"))
            {
                return TwoButtonGroup;
            }
            if (answerType.Equals("BooleanNormalCriticalUrgent"))
            {
                return BooleanNormalCriticalUrgentTamplate;

            }
            if (answerType.Equals("NumericalBool") || answerType.Equals("NumericalBoolSlider"))
            {
                return NumericalBooleanTamplate;

            }
            if (answerType.Equals("Instruction"))
            {
                return InstructionTamplate;

            }
            // "Slider" and "NumericalSlider" share the slider cell.
            if (answerType.Equals("NumericalSlider") || answerType.Equals("Slider"))
            {
                return NumercalSliderTemplate;

            }
            // Uses the same version check as RoutedSignature: the hours cell when it passes,
            // WarningCell when it does not.
            if (answerType.Equals("Hours"))
            {
                if (VersionHelper.CanSupportDifferentialSync())
                {
                    return HoursTemplate;
                }
                else
                {
                    return WarningTemplate;
                }
            }

            // Any type not listed above falls back to the short-text cell, for example "ShortText"
            // or a type added later.
            return ShortTextTemplate;
        }
    }
}
