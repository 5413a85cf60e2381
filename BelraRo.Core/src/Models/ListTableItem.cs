/*
 * One value of a list, linked through ListTableId. SQLite neither stores nor fills the ListTable
 * property, and a null SortOrder means no order is set.
 */
using BelraRo.Core.Interfaces;
using SQLite;

namespace BelraRo.Core.Models
{
    public class ListTableItem: BaseType, IIdentifiable
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public string Value { get; set; }

        public int ListTableId { get; set; }

        public int? SortOrder { get; set; }

        [Ignore]
        public ListTable ListTable { get; set; }

        public byte[] RwVersion { get; set; }
    }
}
