/*
 * Plain holder of one question's title, type, answer text, token and required flag.
 */
namespace BelraRo.Core.Models
{
    public class InvQuestionItem
    {
        public string QuestionTitle { get; set; }

        public string QuestionType { get; set; }

        public string AnswerValue { get; set; }

        public string Token { get; set; }

        public bool IsRequired { get; set; }
    }
}
