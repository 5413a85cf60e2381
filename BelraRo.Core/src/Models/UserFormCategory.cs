/*
 * Join row linking a user form to a form category, with an auto-increment Id.
 */
using BelraRo.Core.Interfaces;
using SQLite;

namespace BelraRo.Core.Models
{
    public class UserFormCategory: BaseType, IIdentifiable
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int UserFormId { get; set; }
        public int FormCategoryId { get; set; }
    }
}
