/*
 * Shows a three-segment button group for a FormSubmissionQuestion and keeps its selection in sync
 * with the question's stored answer string. When the binding context changes, the cell fills the
 * segments based on the answer's AnswerValueType and then selects the segment matching the saved
 * AnswerValue. When the user picks a segment, SelectionChanged calls SaveAnswer, which turns the
 * selected index back into a string. Both directions use the same index order (0, 1, 2) for each
 * answer type, so the item lists and the two mappings must be changed together. Exceptions are
 * written to DebugLog and never rethrown.
 */
using System;
using BelraRo.Core;
using BelraRo.Core.Models;
using BelraRo.Enum;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.XForms.Buttons;
using System.Collections.Generic;

namespace BelraRo.Views.AnswerTypes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ThreeButtonGroupAnswerTypeCell : CustomViewCell
	{
        /// <summary>
        /// Any failure while loading the XAML is only logged, so the cell is still created even if
        /// SegmentControl was never assigned.
        /// </summary>
        public ThreeButtonGroupAnswerTypeCell ()
		{
            try
			{
                InitializeComponent();
			}
			catch (Exception Ex)
			{
                DebugLog.WriteLine(Ex.Message);
			}
		}

        #region Control methods
        private void SelectionChanged(object sender, Syncfusion.XForms.Buttons.SelectionChangedEventArgs e)
        {
            try
            {
                // Nothing is saved before a question is bound, and an index of -1 (no segment
                // selected) leaves the stored answer as it is.
                if (Question == null || e.Index == -1)
                    return;

                SaveAnswer();
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Rebuilds the segments and the selection each time the cell gets a new binding context,
        /// for example when a list reuses the cell for another question.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            try
            {
                base.OnBindingContextChanged();

                if (BindingContext is FormSubmissionQuestion ques)
                {
                    // Question is set before LoadAnswers runs, because LoadAnswers reads the
                    // answer type and value through Question.
                    Question = ques;

                    // For any other AnswerValueType, ItemsSource is left unchanged and no segment
                    // mapping applies.
                    switch (Question.FormSubmissionAnswer.AnswerValueType)
                    {
                        case "NormalCriticalUrgent":
                            SegmentControl.ItemsSource = new List<string>
                            {
                                Priority.Normal.ToString(),
                                Priority.Critical.ToString(),
                                Priority.Urgent.ToString()
                            };
                            break;
                        case "YesNoNAButtonGroup":
                            SegmentControl.ItemsSource = new List<string>
                            {
                                "Yes",
                                "No",
                                "N/A"
                            };
                            break;
                    }

                    // This runs after ItemsSource is set, so the index chosen here points at the
                    // new items.
                    LoadAnswers();
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Maps SegmentControl.SelectedIndex to the answer string for the bound question's type.
        /// Any index other than 0 to 2, or any unknown type, leaves AnswerValue unchanged.
        /// </summary>
        private void SaveAnswer()
        {
            try
            {
                if (BindingContext is FormSubmissionQuestion ques)
                {
                    switch (ques.FormSubmissionAnswer.AnswerValueType)
                    {
                        case "NormalCriticalUrgent":
                            switch (SegmentControl.SelectedIndex)
                            {
                                case 0:
                                    // Enum ToString returns the member name, so this stores
                                    // "Normal", which is the value LoadAnswers matches.
                                    ques.FormSubmissionAnswer.AnswerValue = Priority.Normal.ToString();
                                    break;
                                case 1:
                                    ques.FormSubmissionAnswer.AnswerValue = Priority.Critical.ToString();
                                    break;
                                case 2:
                                    ques.FormSubmissionAnswer.AnswerValue = Priority.Urgent.ToString();
                                    break;
                            }
                            break;
                        case "YesNoNAButtonGroup":
                            switch (SegmentControl.SelectedIndex)
                            {
                                case 0:
                                    ques.FormSubmissionAnswer.AnswerValue = "Yes";
                                    break;
                                case 1:
                                    ques.FormSubmissionAnswer.AnswerValue = "No";
                                    break;
                                case 2:
                                    // The segment shows "N/A" but the value stored is "NA", which
                                    // is the spelling LoadAnswers expects.
                                    ques.FormSubmissionAnswer.AnswerValue = "NA";
                                    break;
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Reverse of SaveAnswer: it turns the stored string into a segment index.
        /// </summary>
        private void LoadAnswers()
        {
            try
            {
                if (BindingContext is FormSubmissionQuestion ques)
                {
                    if (string.IsNullOrEmpty(ques.FormSubmissionAnswer.AnswerValue))
                    {
                        // A null or empty answer clears the selection, so a reused cell does not
                        // keep showing the previous question's choice.
                        SegmentControl.SelectedIndex = -1;
                        return;
                    }

                    switch (Question.FormSubmissionAnswer.AnswerValueType)
                    {
                        case "NormalCriticalUrgent":
                            // For example, a stored "Critical" selects index 1, the second item
                            // added in OnBindingContextChanged. A value that matches no case
                            // leaves SelectedIndex as it was.
                            switch (Question.FormSubmissionAnswer.AnswerValue)
                            {
                                case "Normal":
                                    SegmentControl.SelectedIndex = 0;
                                    break;
                                case "Critical":
                                    SegmentControl.SelectedIndex = 1;
                                    break;
                                case "Urgent":
                                    SegmentControl.SelectedIndex = 2;
                                    break;
                            }
                            break;
                        case "YesNoNAButtonGroup":
                            switch (ques.FormSubmissionAnswer.AnswerValue)
                            {
                                case "Yes":
                                    SegmentControl.SelectedIndex = 0;
                                    break;
                                case "No":
                                    SegmentControl.SelectedIndex = 1;
                                    break;
                                case "NA":
                                    SegmentControl.SelectedIndex = 2;
                                    break;
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }
        #endregion
    }
}
