/*
 * Assigns a form to a user by UserId. Id is not auto-increment, and EmailAddresses holds all the
 * addresses in one string.
 */
using BelraRo.Core.Interfaces;
using SQLite;

namespace BelraRo.Core.Models
{
    public class UserForm : BaseType, IIdentifiable
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string UserId { get; set; }
        public int FormId { get; set; }
        public bool? IsRoutable { get; set; }
        public string EmailAddresses { get; set; }
        public bool IsActive { get; set; }
        public byte[] RwVersion { get; set; }
    }
}
