/*
 * Join row linking a question to a list table, with its row version kept as raw bytes.
 */
using BelraRo.Core.Interfaces;
using SQLite;

namespace BelraRo.Core.Models
{
    public class QuestionListTable: BaseType, IIdentifiable
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int ListTableId { get; set; }
        public int QuestionId { get; set; }
        public byte[] RwVersion { get; set; }
    }
}
