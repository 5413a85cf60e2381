/*
 * Yes/No answer cell for a form question shown as a two-segment control. When the binding context
 * changes, the stored answer is turned into the selected segment. When the user picks a segment,
 * its text is written back to the answer. Both directions run on the main thread, and exceptions
 * are logged rather than thrown.
 */
using BelraRo.Core;
using BelraRo.Core.Models;
using System;
using System.Collections.Generic;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)] 
    public partial class TwoButtonGroupAnswerTypeCell : CustomViewCell
    {
        /// <summary>
        /// A new list is built on each access; index 0 is "Yes" and 1 is "No", matching the segment
        /// order both handlers rely on.
        /// </summary>
        public List<string> OptionList => new List<string> { "Yes", "No" };
        public TwoButtonGroupAnswerTypeCell()
        {
            // A failure to build the XAML is logged and swallowed, so the cell is still
            // constructed.
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Queued to the main thread because it touches SegmentControl; it runs after this
            // override has returned.
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    if (BindingContext is FormSubmissionQuestion question)
                    {
                        Question = question;
                        // A null or empty answer clears the selection with -1; any text other than
                        // "Yes" or "No" leaves the current selection as it is.
                        if (!string.IsNullOrEmpty(question.FormSubmissionAnswer.AnswerValue))
                            switch (question.FormSubmissionAnswer.AnswerValue)
                            {
                                case "Yes": SegmentControl.SelectedIndex = 0; break;
                                case "No": SegmentControl.SelectedIndex = 1; break;
                            }
                        else
                            SegmentControl.SelectedIndex = -1;
                    }
                }
                catch (Exception ex)
                {
                    DebugLog.WriteLine(ex.Message);
                }
            });
        }

        void SelectionChanged(object sender, Syncfusion.XForms.Buttons.SelectionChangedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    if (sender is SfSegmentedControl)
                    {
                        // Question is set only by the binding handler above, so selections before
                        // a question is bound are ignored, as is index -1 (nothing selected).
                        if (Question == null || e.Index == -1)
                            return;

                        // Selecting index 1, for example, stores "No"; an index outside 0–1 throws
                        // inside OptionList and is only logged.
                        Question.FormSubmissionAnswer.AnswerValue = OptionList[e.Index];

                        // The binding context can differ from Question if it changed after
                        // Question was set, so both receive the same text.
                        if (BindingContext is FormSubmissionQuestion bindingContextQuestion)
                            switch (e.Index)
                            {
                                case 0: bindingContextQuestion.FormSubmissionAnswer.AnswerValue = "Yes"; break;
                                case 1: bindingContextQuestion.FormSubmissionAnswer.AnswerValue = "No"; break;
                            }
                    }
                }
                catch (Exception ex)
                {
                    DebugLog.WriteLine(ex.Message);
                }
            });
        }
    }
}
