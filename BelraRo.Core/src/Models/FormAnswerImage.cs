/*
 * Image record for a form answer, keyed by an auto-incremented Id, with its path and new and
 * published flags.
 */
using BelraRo.Core.Interfaces;
using SQLite;

namespace BelraRo.Core.Models
{
    public class FormAnswerImage : IIdentifiable
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Path { get; set; }

        public bool IsNew { get; set; }

        public bool IsPublished { get; set; }

        public string FormAnswerType { get; set; }
    }
}
