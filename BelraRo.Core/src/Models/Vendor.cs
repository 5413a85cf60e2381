/*
 * A vendor with its company name and contact id, stored in SQLite under an auto-increment key.
 */
using BelraRo.Core.Interfaces;
using SQLite;

namespace BelraRo.Core.Models
{
    public class Vendor : BaseType, IIdentifiable
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string CompanyName { get; set; }
        public byte[] RwVersion { get; set; }
        public int ContactId { get; set; }
    }
}
