/*
 * Holds the type, title and placeholder text of one question in a form submission.
 */
namespace BelraRo.Models
{
    public class FormSubmissionQuestionModel
    {
        public string QuestionType { get; set; }
        public string QuestionTitle { get; set; }
        public string PlaceHolderText { get; set; }    
    }
}
