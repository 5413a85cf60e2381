/*
 * Associates a code string with a question by QuestionId. Id is an auto-increment SQLite key.
 */
using BelraRo.Core.Interfaces;
using SQLite;

namespace BelraRo.Core.Models
{
    public class QuestionAutoIncrement: BaseType, IIdentifiable
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int QuestionId { get; set; }
        public string Code { get; set; }
        public byte[] RwVersion { get; set; }
    }
}
