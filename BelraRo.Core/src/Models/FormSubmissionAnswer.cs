using BelraRo.Core.Interfaces;
using SQLite;

namespace BelraRo.Core.Models
{
    /// <summary>
    /// Answer of a submission question; AnswerValueType holds a FormAnswerValueType name. Image
    /// answers hold comma separated FormAnswerImage ids.
    /// </summary>
    public class FormSubmissionAnswer : IPublishable
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int FormSubmissionQuestionId { get; set; }
        public string AnswerValue { get; set; }
        public string AnswerValueType { get; set; }
        public string TextAnswer { get; set; }
        public int? SubContractorId { get; set; }
        public string TabName { get; set; }
        public bool IsPublished { get; set; }

        [Ignore]
        public FormSubmissionQuestion FormSubmissionQuestion { get; set; }
    }
}
