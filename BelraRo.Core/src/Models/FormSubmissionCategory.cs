using System.Collections.Generic;
using BelraRo.Core.Interfaces;
using SQLite;

namespace BelraRo.Core.Models
{
    /// <summary>
    /// Category of a submission; OriginalCategoryId is the FormCategory server id. Mobile and
    /// WebCategoryId come from the server once the submission is posted.
    /// </summary>
    public class FormSubmissionCategory : IIdentifiable
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int FormSubmissionId { get; set; }
        public int OriginalCategoryId { get; set; }
        public string Name { get; set; }
        public int SortOrder { get; set; }
        public bool DuplicateEnabled { get; set; }
        public string Token { get; set; }
        public int MobileCategoryId { get; set; }
        public int WebCategoryId { get; set; }

        [Ignore]
        public List<FormSubmissionQuestion> FormSubmissionQuestions { get; set; }
    }
}
