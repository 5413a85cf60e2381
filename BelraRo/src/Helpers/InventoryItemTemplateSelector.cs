/*
 * Chooses the list-cell template for a form question from the text of its answer's
 * AnswerValueType, and falls back to the long-text cell for any type that matches no test.
 */
using BelraRo.Core.Models;
using BelraRo.Views;
using BelraRo.Views.AnswerTypes;
using Xamarin.Forms;

namespace BelraRo.Helpers
{
    public class InventoryItemTemplateSelector : DataTemplateSelector
    {
        DataTemplate ShortTextTemplate { get; set; }
        DataTemplate LongTextTemplate { get; set; }
        DataTemplate TablelistTamplate { get; set; }
        DataTemplate BarcodeTemplate { get; set; }
        DataTemplate DateTemplate { get; set; }
        DataTemplate NumericalTemplate { get; set; }
        DataTemplate LockedTemplate { get; set; }

        /// <summary>
        /// Builds each template once here, and the same instances are reused for every item.
        /// </summary>
        public InventoryItemTemplateSelector()
        {
            ShortTextTemplate = new DataTemplate(typeof(TextAnswerTypeCell));
            LongTextTemplate = new DataTemplate(typeof(LongTextAnswerTypeCell));
            TablelistTamplate = new DataTemplate(typeof(TableListAnswerTypeCell));
            BarcodeTemplate = new DataTemplate(typeof(BarcodeAnswerTypeCell));
            DateTemplate = new DataTemplate(typeof(DateAnswerTypeCell));
            NumericalTemplate = new DataTemplate(typeof(NumericalAnswerTypeCell));
            LockedTemplate = new DataTemplate(typeof(LockedAnswerTypeCell));
        }

        /// <summary>
        /// Tests run in order and mix exact, case-sensitive Equals with substring Contains. A value
        /// such as "LockedTableList" gets the locked cell because "Locked" is tested first, and
        /// "text" falls through to the long-text cell. Items that are not a FormSubmissionQuestion
        /// get null.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            FormSubmissionQuestion question = item as FormSubmissionQuestion;
            if (question == null) return null;

            string answerValueType = question.FormSubmissionAnswer.AnswerValueType;

            if (answerValueType.Equals("Text"))
                return ShortTextTemplate;
            else if (answerValueType.Contains("Locked"))
                return LockedTemplate;
            else if (answerValueType.Contains("TableList"))
                return TablelistTamplate;
            else if (answerValueType.Equals("BarcodeManual") || answerValueType.Equals("BarcodeAuto"))
                 return BarcodeTemplate;
            else if (answerValueType.Equals("DateTime"))
                 return DateTemplate;
            else if (answerValueType.Equals("Numerical"))
                 return NumericalTemplate;

            return LongTextTemplate;
        }
    }
}
