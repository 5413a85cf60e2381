/*
 * Stores an insert query as text, along with total and remaining counts, as a SQLite row.
 */
using BelraRo.Core.Interfaces;
using SQLite;

namespace BelraRo.Core.Models
{
    public class TableEntryModel : BaseType, IIdentifiable
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int Total { get; set; }
        public int Remaining { get; set; }
        public string InsertQuery { get; set; }
        
    }
}
