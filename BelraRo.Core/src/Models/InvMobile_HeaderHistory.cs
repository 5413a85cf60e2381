/*
 * Holds one history entry, filled from JSON by Newtonsoft through the attribute names and kept as
 * a row in a local SQLite table under its own auto-numbered Id.
 */
using Newtonsoft.Json;
using SQLite;
using System;

namespace BelraRo.Core.Models
{
    public class InvMobile_HeaderHistory
    {
        [AutoIncrement, PrimaryKey]
        public int Id { get; set; }
        /// <summary>
        /// Unlike the integer feed key in the details-status class, this key is a string.
        /// </summary>
        [JsonProperty("InvMobile_HeaderHistoryId")]
        public string InvMobileHeaderHistoryId { get; set; }
        [JsonProperty("Name")]
        public string Name { get; set; }
        [JsonProperty("ActionEnumeration")]
        public int? ActionEnumeration { get; set; }
        [JsonProperty("isActive")]
        public bool? IsActive {get;set;}
        [JsonProperty("RwVersion")]
        public byte[] RwVersion { get; set; }
        [JsonProperty("AuditDate")]
        public DateTime? AuditDate { get; set; }
        [JsonProperty("AuditPersonnelKey")]
        public string AuditPersonnelKey { get; set; }
        [JsonProperty("CreateOnMobileInd")]
        public int? CreateOnMobileInd { get; set; }
        [JsonProperty("UserId")]
        public string UserId { get; set; }
        /// <summary>
        /// These two values point to other records by stored value only; nothing here declares a
        /// relation for SQLite to check.
        /// </summary>
        [JsonProperty("InvMobile_HeaderTypeStatusId")]
        public int? InvMobileHeaderTypeStatusId { get; set; }
        [JsonProperty("InvMobile_HeaderId")]
        public string InvMobileHeaderId { get; set; }
    }
}
