/*
 * Holds one item type as a SQLite-net row and a Newtonsoft JSON object. It carries default
 * accounting codes, kit and freight flags, and two free reference strings.
 */
using System;
using Newtonsoft.Json;
using SQLite;

namespace BelraRo.Core.Models
{
    public class InvMobile_ItemType
    {
        /// <summary>
        /// Local key from SQLite-net, separate from INVItemTypeId. InvMobile_Item refers to item
        /// types through the INV_ItemTypeId value, not this Id.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        [JsonProperty(PropertyName = "INV_ItemTypeId")]
        public int INVItemTypeId { get; set; }
        [JsonProperty(PropertyName = "ItemType")]
        public string ItemType { get; set; }
        /// <summary>
        /// Accounting codes are kept as strings, so leading zeros and any non-digit characters
        /// survive a round trip unchanged.
        /// </summary>
        [JsonProperty(PropertyName = "DefaultGLCode")]
        public string DefaultGLCode { get; set; }
        [JsonProperty(PropertyName = "DefaultWIPCode")]
        public string DefaultWIPCode { get; set; }
        [JsonProperty(PropertyName = "DefaultCGSoldCode")]
        public string DefaultCGSoldCode { get; set; }
        [JsonProperty(PropertyName = "isActive")]
        public bool? IsActive { get; set; }
        [JsonProperty(PropertyName = "FreightInd")]
        public bool? FreightInd { get; set; }
        /// <summary>
        /// IsKit and FreightInd are nullable, giving three states. Code testing them must treat
        /// null explicitly, for example with == true.
        /// </summary>
        [JsonProperty(PropertyName = "IsKit")]
        public bool? IsKit { get; set; }
        [JsonProperty(PropertyName = "Reference1")]
        public string Reference1 { get; set; }
        [JsonProperty(PropertyName = "Reference2")]
        public string Reference2 { get; set; }
        /// <summary>
        /// Opaque bytes written as base64 in JSON and as a blob in SQLite; nothing in this class
        /// reads or compares them.
        /// </summary>
        [JsonProperty(PropertyName = "RwVersion")]
        public byte[] RwVersion { get; set; }
        [JsonProperty(PropertyName = "AuditDate")]
        public DateTime? AuditDate { get; set; }
        [JsonProperty(PropertyName = "AuditPersonnelKey")]
        public string AuditPersonnelKey { get; set; }
    }
}
