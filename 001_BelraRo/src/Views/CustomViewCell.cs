using BelraRo.Core.Models;
using Xamarin.Forms;

namespace BelraRo.Views
{
    /// <summary>
    /// Base of the answer cells. Question follows the BindingContext while it is a
    /// FormSubmissionQuestion; any other context leaves the last question in place.
    /// </summary>
    public class CustomViewCell : ViewCell
    {
        public FormSubmissionQuestion Question { get; set; }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext is FormSubmissionQuestion question)
            {
                Question = question;
            }
        }
    }
}
