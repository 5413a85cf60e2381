/*
 * A named table definition whose properties are held as one string, with an active flag and a raw
 * row version.
 */
using BelraRo.Core.Interfaces;
using SQLite;

namespace BelraRo.Core.Models
{
    public class TableList: BaseType, IIdentifiable
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public string Name { get; set; }

        public string Properties { get; set; }

        public bool IsActive { get; set; }

        public byte[] RwVersion { get; set; }
    }

}
