using BelraRo.Core.Interfaces;
using SQLite;

namespace BelraRo.Core.Models
{
    /// <summary>
    /// Links a form to one of its categories.
    /// </summary>
    public class FormFormCategory : IIdentifiable
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int FormId { get; set; }
        public int CategoryId { get; set; }
    }
}
