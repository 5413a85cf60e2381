using SQLite;

namespace BelraRo.Core.Models
{
    /// <summary>
    /// Server query of a question (FormCategoryQuestionsId); DefaultInd marks the query that gives
    /// the default value, the others give cascade values.
    /// </summary>
    public class FormCategoryQuestionsQuery
    {
        [PrimaryKey]
        public int FormCategoryQuestionQueryId { get; set; }
        public int FormCategoryQuestionsId { get; set; }
        public string FormCategoryQuestion { get; set; }
        public string Query { get; set; }
        public bool? DefaultInd { get; set; }
        public byte[] RwVersion { get; set; }
    }
}
