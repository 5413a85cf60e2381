/*
 * Shows a form question as two segmented button controls, a Yes/No choice and a
 * Normal/Critical/Urgent priority, and keeps them in sync with the question's single answer
 * string. When the cell is bound to a FormSubmissionQuestion, the stored text is split on "####"
 * to preselect both controls. Each selection change rebuilds the whole string from both controls,
 * as "Yes####Urgent", and writes it back to the answer. Exceptions are caught and logged
 * throughout instead of being rethrown.
 */
using BelraRo.Core;
using BelraRo.Core.Models;
using BelraRo.Enum;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SelectionChangedEventArgs = Syncfusion.XForms.Buttons.SelectionChangedEventArgs;

namespace BelraRo.Views.AnswerTypes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BooleanNormalCriticalUrgentAnswerTypeCell : CustomViewCell
    {
        /// <summary>
        /// A new list is built on every read; its order matches GetTwoSegmentState, where index 0
        /// means Yes.
        /// </summary>
        public List<string> OptionList => new List<string> { "Yes", "No" };

        /// <summary>
        /// GetThreeSegmentState indexes this list by the selected segment, so Normal, Critical and
        /// Urgent must stay at positions 0, 1 and 2, as the switch in OnBindingContextChanged
        /// assumes.
        /// </summary>
        public List<string> ThreeOptionList => new List<string> { Enum.Priority.Normal.ToString(), Enum.Priority.Critical.ToString(), Enum.Priority.Urgent.ToString() };

        public BooleanNormalCriticalUrgentAnswerTypeCell()
        {
            // A failure while loading the XAML is only logged, so the cell is still constructed.
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Either handler rebuilds the answer from both controls, so the unchanged half is written
        /// back as it stands.
        /// </summary>
        private void TwoButtonsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                setAnswer();
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        private void ThreeButtonSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                setAnswer();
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

                if (BindingContext is FormSubmissionQuestion question)
                {
                    Question = question;
                    // Retrive selected answer
                    if (!string.IsNullOrEmpty(question.FormSubmissionAnswer.AnswerValue))
                    {
                        // The "####" separator becomes "&" before the split, so "No####Critical"
                        // gives ["No", "Critical"], and "####" alone gives two empty parts.
                        string[] answerArray = question.FormSubmissionAnswer.AnswerValue.Replace("####", "&").Split('&');

                        #region Two button segement control
                        if (string.IsNullOrEmpty(answerArray[0]))
                        {
                            // An index of -1 shows no segment as selected.
                            TwoButtonSegment.SelectedIndex = -1;
                        }
                        else
                        {
                            // Any text other than Yes or No leaves the current selection
                            // unchanged.
                            switch (answerArray[0])
                            {
                                case "Yes":
                                    TwoButtonSegment.SelectedIndex = 0;
                                    break;
                                case "No":
                                    TwoButtonSegment.SelectedIndex = 1;
                                    break;
                            }
                        }
                        #endregion

                        #region Three button segement control
                        if (string.IsNullOrEmpty(answerArray[1]))
                        {
                            ThreeButtonSegment.SelectedIndex = -1;
                        }
                        else
                        {
                            switch (answerArray[1])
                            {
                                case "Normal":
                                    ThreeButtonSegment.SelectedIndex = 0;
                                    break;
                                case "Critical":
                                    ThreeButtonSegment.SelectedIndex = 1;
                                    break;
                                case "Urgent":
                                    ThreeButtonSegment.SelectedIndex = 2;
                                    break;
                                default:
                                    break;
                            }
                        }
                        #endregion Three button segement control
                    }
                    else
                    {
                        // With no stored answer, both controls are cleared, so a reused cell does
                        // not keep the previous question's selection.
                        ThreeButtonSegment.SelectedIndex = TwoButtonSegment.SelectedIndex = -1;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        private string GetTwoSegmentState()
        {
            string state = null;
            if (TwoButtonSegment.SelectedIndex > -1)
            {
                // Any selected index other than 0 maps to "No".
                state = TwoButtonSegment.SelectedIndex == 0 ? "Yes" : "No";
            }
            // The empty string keeps its half of the stored answer blank when nothing is selected.
            return state ?? string.Empty;
        }

        private string GetThreeSegmentState()
        {
            string state = null;
            if (ThreeButtonSegment.SelectedIndex > -1)
            {
                state = ThreeOptionList[ThreeButtonSegment.SelectedIndex];
            }
            return state ?? string.Empty;
        }

        private void setAnswer()
        {
            try
            {
                if (BindingContext is FormSubmissionQuestion question)
                {
                    // With Yes selected and no priority, this stores "Yes####", which
                    // OnBindingContextChanged splits back into "Yes" and an empty part.
                    question.FormSubmissionAnswer.AnswerValue = $"{GetTwoSegmentState()}####{GetThreeSegmentState()}";
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }
    }
}
