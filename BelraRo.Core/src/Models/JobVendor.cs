/*
 * Links a job to a vendor with an auto-increment Id. This model does not derive from BaseType.
 */
using BelraRo.Core.Interfaces;
using SQLite;

namespace BelraRo.Core.Models
{
    public class JobVendor: IIdentifiable
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int JobId { get; set; }
        public int VendorId { get; set; }
        public byte[] RwVersion { get; set; }
    }
}
