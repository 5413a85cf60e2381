/*
 * Links a job to a form as a SQLite row. The caller sets Id, and IsRoutable may be null.
 */
using BelraRo.Core.Interfaces;
using SQLite;

namespace BelraRo.Core.Models
{
    public class JobForm : BaseType, IIdentifiable
    {
        [PrimaryKey]
        public int Id { get; set; }
        public int JobId { get; set; }
        public int FormId { get; set; }
        public bool? IsRoutable { get; set; }
        public bool IsActive { get; set; }
        public string EmailAddress { get; set; }
        public byte[] RwVersion { get; set; }
    }
}
