/*
 * Stores one question of a form submission as a SQLite row, linked to its category and answer only
 * through the integer id columns. Every property marked Ignore stays out of the table: the answer,
 * mask and category objects must be loaded separately, and the error and screen flags come back as
 * false or null whenever the row is read again.
 */
using BelraRo.Core.Interfaces;
using SQLite;

namespace BelraRo.Core.Models
{
    /// <summary>
    /// Question of a submission, copied from its FormCategoryQuestion
    /// (OriginalFormCategoryQuestionServerId). BatchNumber is the tab of a duplicated question
    /// set. The answer, mask and category are kept in their own tables; the ignored flags are
    /// screen state.
    /// </summary>
    public class FormSubmissionQuestion : IPublishable
    {
        /// <summary>
        /// Local key assigned by SQLite on insert; it is distinct from
        /// OriginalFormCategoryQuestionServerId, which holds the server's id.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int FormSubmissionCategoryId { get; set; }
        public int FormSubmissionAnswerId { get; set; }
        public int OriginalFormCategoryQuestionServerId { get; set; }
        public string Question { get; set; }
        public int SortOrder { get; set; }
        public string Token { get; set; }
        public bool AllowDescription { get; set; }
        public bool AllowDuplication { get; set; }
        public bool AllowVendor { get; set; }
        public bool IsRequired { get; set; }
        public bool IsRequiredOnSubmit { get; set; }
        public string EntryType { get; set; }
        public string QuestionActionEvent { get; set; }
        public int BatchNumber { get; set; }
        public bool FinalizeQuestionImages { get; set; }
        public int FileCount { get; set; }
        public bool IsPublished { get; set; }

        /// <summary>
        /// Filled by the caller from FormSubmissionAnswerId; saving this row does not save the
        /// answer object.
        /// </summary>
        [Ignore]
        public FormSubmissionAnswer FormSubmissionAnswer { get; set; }
        [Ignore]
        public FormSubmissionQuestionFieldMask FormSubmissionQuestionFieldMask { get; set; }
        [Ignore]
        public FormSubmissionCategory FormSubmissionCategory { get; set; }
        [Ignore]
        public bool HasError { get; set; }
        [Ignore]
        public string ErrorMessage { get; set; }
        [Ignore]
        public bool ToBeDeleted { get; set; }
        [Ignore]
        public bool IsClear { get; set; }
        [Ignore]
        public bool IsSearchByCurrentJob { get; set; }
        [Ignore]
        public bool HasLocked { get; set; }
    }
}
