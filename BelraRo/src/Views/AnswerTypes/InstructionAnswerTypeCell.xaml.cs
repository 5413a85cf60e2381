/*
 * Cell for instruction answers: loads its compiled XAML layout, then copies a
 * FormSubmissionQuestion binding context into the inherited Question property. Exceptions are
 * logged, not rethrown.
 */
using BelraRo.Core;
using BelraRo.Core.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.Views.AnswerTypes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InstructionAnswerTypeCell : CustomViewCell
    {
        public InstructionAnswerTypeCell()
        {
            try
            {
                InitializeComponent();
            }
            catch (System.Exception ex)
            {

                DebugLog.WriteLine(ex.Message);
            }
        }

        protected override void OnBindingContextChanged()
        {
            try
            {
                base.OnBindingContextChanged();
                // Question is set in a queued main-thread callback, so it changes after this
                // method returns.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Any other context, null included, leaves Question as it was.
                    if (BindingContext is FormSubmissionQuestion question)
                    {
                        Question = question;
                    }
                });
            }
            catch (System.Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }
    }
}
