/*
 * Edits an answer made of a number plus an optional Yes/No choice, kept in the bound question's
 * answer as one string joined by "####". When the binding context changes, the stored string is
 * split into the two bindable properties. Each property setter joins both parts and writes them
 * back through FormAnswerandStoreInModel. On iOS tablets, the numeric entry's text handler puts
 * back the previous text when the new text is not a number.
 */
using System;
using System.Collections.Generic;
using BelraRo.Core;
using BelraRo.Core.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace BelraRo.Views.AnswerTypes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NumericalBooleanAnswerTypeCell : CustomViewCell
    {

        #region properties
        /// <summary>
        /// The index of an option in this list is what SelectedSegment holds, so "Yes" is 0 and
        /// "No" is 1.
        /// </summary>
        public List<string> OptionList
        {
            get { return new List<string> { "Yes", "No" }; }
        }

        string numericEntryAnswer;
        public string NumericEntryAnswer
        {
            get { return numericEntryAnswer; }
            set
            {
                // An unchanged value returns early, so re-binding the same text neither notifies
                // nor rewrites the model.
                if (string.Equals(numericEntryAnswer, value, StringComparison.Ordinal))
                    return;

                numericEntryAnswer = value;
                OnPropertyChanged("NumericEntryAnswer");
                FormAnswerandStoreInModel();
            }
        }

        /// <summary>
        /// -1 means no option is chosen; it is stored as an empty text after the separator.
        /// </summary>
        private int selectedSegment = -1;

        public int SelectedSegment
        {
            get { return selectedSegment; }
            set
            {
                if (selectedSegment == value)
                    return; ;

                selectedSegment = value;
                OnPropertyChanged("SelectedSegment");
                FormAnswerandStoreInModel();
            }
        }

        #endregion

        public NumericalBooleanAnswerTypeCell()
        {
            try { InitializeComponent(); } catch (Exception e) { DebugLog.WriteLine(e.Message); };
        }

        #region bindingcontext
        protected override void OnBindingContextChanged()
        {
            try
            {
                base.OnBindingContextChanged();
                var question = BindingContext as FormSubmissionQuestion;

                if (question != null)
                {
                    Question = question;

                    if (!string.IsNullOrEmpty(question.FormSubmissionAnswer.AnswerValue))
                    {
                        // With a limit of 2, only the first "####" splits: "12####No" gives ["12",
                        // "No"], and SelectedSegment becomes 1.
                        var seperatedAnswers = question.FormSubmissionAnswer.AnswerValue.Split(new[] { "####"}, 2, StringSplitOptions.None);

                        // A value with no separator, such as "12", leaves SelectedSegment as it
                        // was and fills only the number.
                        if (seperatedAnswers.Length > 1)
                        {
                            if (!string.IsNullOrEmpty(seperatedAnswers[1]))
                                SelectedSegment = OptionList.FindIndex(s => s.Equals(seperatedAnswers[1]));
                            else
                                SelectedSegment = -1;
                        }
                         
                        // The number is set after the segment, so the model's final write holds
                        // both parsed parts together.
                        NumericEntryAnswer = seperatedAnswers[0];

                    }
                    else
                    {
                        // No stored answer: show an empty cell without writing back to the model.
                        selectedSegment = -1;
                        OnPropertyChanged("SelectedSegment");
                        numericEntryAnswer = question.FormSubmissionAnswer.AnswerValue;
                        OnPropertyChanged("NumericEntryAnswer");
                    }
                }
            }
            catch (Exception e) { DebugLog.WriteLine(e.Message); };
        }
        #endregion

        #region form answer
        void FormAnswerandStoreInModel()
        {
            try
            {
                // For example, a number "5" with no choice is stored as "5####", and with "Yes" as
                // "5####Yes".
                Question.FormSubmissionAnswer.AnswerValue = NumericEntryAnswer + "####" + (SelectedSegment == -1 ? string.Empty : OptionList[SelectedSegment]);
            }
            catch (Exception e) { DebugLog.WriteLine(e.Message); };
        }
        #endregion

        #region ios tablet : keep non-numeric text out of the numeric entry

        private void NumericAnswer_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (DeviceInfo.Platform == DevicePlatform.iOS && DeviceInfo.Idiom == DeviceIdiom.Tablet)
                {
                    // Parsing uses double.TryParse, so "12a" reverts to the old "12", while
                    // numeric or empty text is only trimmed.
                    if (double.TryParse(e.NewTextValue, out double textvalueVal) || string.IsNullOrEmpty(e.NewTextValue))
                        ((CustomEntry)sender).Text = ((CustomEntry)sender).Text.Trim();
                    else
                        ((CustomEntry)sender).Text = e.OldTextValue;
                }
            }
            catch (Exception) { };
        }

        #endregion
    }
}
