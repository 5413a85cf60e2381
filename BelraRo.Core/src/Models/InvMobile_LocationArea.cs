/*
 * Represents one area inside a location as a SQLite-net row and a Newtonsoft JSON object. It
 * carries its own id, a location id, a name and audit fields.
 */
using System;
using Newtonsoft.Json;
using SQLite;

namespace BelraRo.Core.Models
{
    public class InvMobile_LocationArea
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        [JsonProperty(PropertyName = "INV_LocationAreaId")]
        public int INVLocationAreaId { get; set; }
        /// <summary>
        /// Non-nullable and unindexed, so an area read without this key gets 0. Listing a
        /// location's areas scans the whole table.
        /// </summary>
        [JsonProperty(PropertyName = "INV_LocationId")]
        public int INVLocationId { get; set; }
        [JsonProperty(PropertyName = "Name")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "IsActive")]
        public bool? IsActive { get; set; }
        [JsonProperty(PropertyName = "RwVersion")]
        public byte[] RwVersion { get; set; }
        [JsonProperty(PropertyName = "AuditDate")]
        public DateTime? AuditDate { get; set; }
        [JsonProperty(PropertyName = "AuditPersonnelKey")]
        public string AuditPersonnelKey { get; set; }
    }
}
