using SQLite;

namespace BelraRo.Core.Models
{
    /// <summary>
    /// Min and Max limits of a question, keyed by the question's server id.
    /// </summary>
    public class FormCategoryQuestionFieldMask
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int Min { get; set; }
        public int Max { get; set; }
        public int QuestionId { get; set; }
    }
}
