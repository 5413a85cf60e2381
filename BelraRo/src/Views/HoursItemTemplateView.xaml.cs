using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BelraRo.Core;
using BelraRo.Core.Models;

namespace BelraRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HoursItemTemplateView : ContentView
    {
        
        public HoursItemTemplateView()
        {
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
        /// Empty text is accepted and stored as an empty segment, which keeps the slot count
        /// intact.
        /// </summary>
        private void CustomEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (sender is CustomEntry customEntry)
                {
                    // Validate the input to ensure it's a valid number
                    if (!double.TryParse(e.NewTextValue, out _) && !string.IsNullOrEmpty(e.NewTextValue))
                    {
                        
                        // Assigning Text raises TextChanged again with the previous value, so that
                        // nested call writes the previous value into the slot, and this call then
                        // stores the same value.
                        customEntry.Text = e.OldTextValue;
                    }

                    // Get the index of the current HoursItemTemplateView
                    if (Parent is StackLayout stackLayout)
                    {
                        // The row's position among its parent's children is its slot in the
                        // answer, so rows must be added in the same order as the pipe-separated
                        // values.
                        int index = stackLayout.Children.IndexOf(this);
                        if (index != -1)
                        {
                            // Get the FormSubmissionQuestion object from the binding context
                            if (Parent.BindingContext is FormSubmissionQuestion question)
                            {
                                // Split the AnswerValue string into an array
                                if (!string.IsNullOrEmpty(question?.FormSubmissionAnswer?.AnswerValue))
                                {
                                    // An empty answer is never written to. If the answer has fewer
                                    // segments than this row's position, the assignment throws,
                                    // the exception is logged, and the answer is left unchanged.
                                    var answerValues = question.FormSubmissionAnswer.AnswerValue.Split('|');

                                    // Update the value at the current index
                                    answerValues[index] = customEntry.Text;

                                    // Join the array back into a string
                                    question.FormSubmissionAnswer.AnswerValue = string.Join("|", answerValues);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }
    }
}
