using System.Linq;
using System.Windows.Input;
using BelraRo.Core.Models;
using BelraRo.ViewModels;
using Xamarin.Forms;

namespace BelraRo.Views
{
    /// <summary>
    /// Base of the answer cells. Question follows the BindingContext while it is a
    /// FormSubmissionQuestion; any other context leaves the last question in place. The members
    /// below Question feed the cells' shared control template (ControlTemplateResources).
    /// </summary>
    public class CustomViewCell : ViewCell
    {
        FormSubmissionQuestion _question;

        public FormSubmissionQuestion Question
        {
            get => _question;
            set
            {
                _question = value;
                OnPropertyChanged(nameof(Question));
                OnPropertyChanged(nameof(IsQuestionVisible));
                OnPropertyChanged(nameof(DeleteIconIsVisible));
            }
        }

        NewFormViewModel FormViewModel => Parent?.BindingContext as NewFormViewModel;

        // The instruction cell shows its text itself.
        public bool IsQuestionVisible => Question?.FormSubmissionAnswer?.AnswerValueType != "Instruction";

        public bool CopyIconIsVisible => true;

        // Only a copy of a question can be deleted: an earlier question of the same batch has its server id.
        public bool DeleteIconIsVisible => Question != null && FormViewModel?.CurrentFormSubmissionQuestions != null
            && FormViewModel.CurrentFormSubmissionQuestions.Any(q => q != Question && q.BatchNumber == Question.BatchNumber
                && q.OriginalFormCategoryQuestionServerId == Question.OriginalFormCategoryQuestionServerId && q.SortOrder < Question.SortOrder);

        public ICommand DuplicateCommand => new Command<FormSubmissionQuestion>(q => FormViewModel?.UpdateDuplicateTab(q));

        public ICommand DeleteCommand => new Command<FormSubmissionQuestion>(q => FormViewModel?.QuestionDeleteCommand.Execute(q));

        // Empties the answer and binds the cell again, so it shows the empty answer.
        public ICommand ClearCommand => new Command(() =>
        {
            var question = BindingContext as FormSubmissionQuestion;
            if (question?.FormSubmissionAnswer == null)
            {
                return;
            }
            question.FormSubmissionAnswer.AnswerValue = string.Empty;
            question.IsClear = false;
            BindingContext = null;
            BindingContext = question;
        });

        protected override void OnParentSet()
        {
            base.OnParentSet();
            OnPropertyChanged(nameof(DeleteIconIsVisible));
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
