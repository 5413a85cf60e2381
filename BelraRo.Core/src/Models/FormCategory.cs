/*
 * SQLite row for a form category; Id is a plain primary key without auto-increment, so it keeps
 * whatever value is assigned before insert.
 */
using BelraRo.Core.Interfaces;
using SQLite;

namespace BelraRo.Core.Models
{
    /// <summary>
    /// Form category; Id is the server id.
    /// </summary>
    public class FormCategory : BaseType, IIdentifiable
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Name { get; set; }
        public int SortOrder { get; set; }
        public bool AllowDuplication { get; set; }
        public bool AllowIssues { get; set; }
        public bool IsActive { get; set; }
        public string Token { get; set; }
        public byte[] RwVersion { get; set; }
    }
}
