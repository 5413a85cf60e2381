/*
 * A named list stored in SQLite. ListTableItems is ignored by SQLite, so the items live only in
 * memory.
 */
using BelraRo.Core.Interfaces;
using SQLite;
using System.Collections.Generic;

namespace BelraRo.Core.Models
{
    public class ListTable: BaseType, IIdentifiable
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Name { get; set; }

        [Ignore]
        public List<ListTableItem> ListTableItems { get; set; }

        public byte[] RwVersion { get; set; }
    }
}
