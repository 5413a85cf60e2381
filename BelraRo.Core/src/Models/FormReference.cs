using SQLite;

namespace BelraRo.Core.Models
{
    /// <summary>
    /// Reference tokens of a form, as "[Category-Question]" parts.
    /// </summary>
    public class FormReference
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int FormId { get; set; }
        public string ReferenceTokens { get; set; }
    }
}
