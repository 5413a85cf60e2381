/*
 * A named table definition tied to a question. Fields holds its description as one string, and
 * IsValidated is a stored flag.
 */
using BelraRo.Core.Interfaces;
using SQLite;

namespace BelraRo.Core.Models
{
    public class QuestionTableList: BaseType, IIdentifiable
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Name { get; set; }
        public string Fields { get; set; }
        public int QuestionId { get; set; }
        public bool IsValidated { get; set; }
        public byte[] RwVersion { get; set; }
    }
}
