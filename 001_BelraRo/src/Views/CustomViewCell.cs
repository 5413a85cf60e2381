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
        FormSubmissionQuestion question;

        public FormSubmissionQuestion Question
        {
            get => question;
            set
            {
                question = value;
                OnPropertyChanged();
            }
        }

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
