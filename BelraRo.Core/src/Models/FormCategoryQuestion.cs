using BelraRo.Core.Interfaces;
using SQLite;

namespace BelraRo.Core.Models
{
    /// <summary>
    /// Question of a category; Id is the server id. The field mask comes with the server row and
    /// is stored in its own table.
    /// </summary>
    public class FormCategoryQuestion : BaseType, IIdentifiable
    {
        [PrimaryKey]
        public int Id { get; set; }
        public int FormCategoryId { get; set; }
        public int FormAnswerTypeId { get; set; }
        public string Description { get; set; }
        public bool DisplayDescription { get; set; }
        public bool DisplayVendors { get; set; }
        public bool AllowDuplicate { get; set; }
        public int SortOrder { get; set; }
        public bool IsActive { get; set; }
        public string Token { get; set; }
        public bool IsRequired { get; set; }
        public bool IsRequiredOnSubmit { get; set; }
        public string EntryType { get; set; }
        public byte[] RwVersion { get; set; }

        [Ignore]
        public FormCategoryQuestionFieldMask FormCategoryQuestionFieldMask { get; set; }
    }
}
