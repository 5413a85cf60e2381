/*
 * Describes one record that Newtonsoft reads from JSON by the attribute names and sqlite-net
 * stores as a row in a local table, so one shape serves both the feed and the device store.
 */
using Newtonsoft.Json;
using SQLite;
using System;

namespace BelraRo.Core.Models
{
    public class InvMobile_HeaderDetailsStatus
    {
        /// <summary>
        /// Numbered by SQLite on insert; the record's own key from the feed is held separately
        /// below.
        /// </summary>
        [AutoIncrement, PrimaryKey]
        public int Id { get; set; }
        [JsonProperty("InvMobile_HeaderDetailsStatusId")]
        public int InvMobileHeaderDetailsStatusId { get; set; }
        [JsonProperty("InvMobile_HeaderTypeId")]
        public int? InvMobileHeaderTypeId { get; set; }
        [JsonProperty("Name")]
        public string Name { get; set; }
        [JsonProperty("ActionEnumeration")]
        public int? ActionEnumeration { get; set; }
        /// <summary>
        /// Maps the lowercase JSON key isActive, and because it is nullable, an absent key leaves
        /// null rather than false.
        /// </summary>
        [JsonProperty("isActive")]
        public bool? IsActive { get; set; }
        [JsonProperty("RwVersion")]
        public byte[] RwVersion { get; set; }
        [JsonProperty("AuditDate")]
        public DateTime? AuditDate { get; set; }
        [JsonProperty("AuditPersonnelKey")]
        public string AuditPersonnelKey { get; set; }
        [JsonProperty("CreateOnMobileInd")]
        public int? CreateOnMobileInd { get; set; }
        [JsonProperty("StatusProcessOrder")]
        public int? StatusProcessOrder { get; set; }
        [JsonProperty("SignatureRequiredInd")]
        public int? SignatureRequiredInd { get; set; }
    }
}
