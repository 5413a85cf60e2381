using SQLite;

namespace BelraRo.Core.Models
{
    /// <summary>
    /// Copy of a question's field mask kept with the submission; QuestionId is the question's
    /// server id.
    /// </summary>
    public class FormSubmissionQuestionFieldMask
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int Min { get; set; }
        public int Max { get; set; }
        public int QuestionId { get; set; }
    }
}
