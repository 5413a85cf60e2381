/*
 * Join row linking a job form to a form category, with an auto-increment Id.
 */
using BelraRo.Core.Interfaces;
using SQLite;

namespace BelraRo.Core.Models
{
    public class JobFormCategory : BaseType, IIdentifiable
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int FormCategoryId { get; set; }
        public int JobFormId { get; set; }
    }
}
