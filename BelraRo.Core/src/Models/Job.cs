/*
 * A job stored as a SQLite row. Id is a primary key without auto-increment, so it must be set
 * before insert.
 */
using BelraRo.Core.Interfaces;
using SQLite;

namespace BelraRo.Core.Models
{
    public class Job : BaseType, IIdentifiable
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Name { get; set; }
        public string JobNumber { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public int ContactId { get; set; }
        public bool IsActive { get; set; }
        public byte[] RwVersion { get; set; }

        /// <summary>
        /// SQLite ignores this property, so the form count exists only in memory.
        /// </summary>
        [Ignore]
        public string JobFormCount { get; set; }
    }
}
