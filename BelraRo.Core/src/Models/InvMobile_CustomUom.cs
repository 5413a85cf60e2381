/*
 * A unit-of-measure record read from server JSON and stored as a SQLite row; the JsonProperty
 * names map the server's fields onto these properties.
 */
using System;
using Newtonsoft.Json;
using SQLite;

namespace BelraRo.Core.Models
{
    public class InvMobile_CustomUom
    {
        /// <summary>
        /// Local key; InvMobile_ItemUom.INVCustomUomId points at INVCustomUomId.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        /// <summary>
        /// The JSON field has an underscore that the property name lacks, so this mapping is what
        /// lets the server id be read.
        /// </summary>
        [JsonProperty(PropertyName = "INV_CustomUomId")]
        public int INVCustomUomId { get; set; }
        [JsonProperty(PropertyName = "UOM")]
        public string UOM { get; set; }
        /// <summary>
        /// Nullable, so a missing JSON value stays null rather than becoming false.
        /// </summary>
        [JsonProperty(PropertyName = "IsActive")]
        public bool? IsActive { get; set; }
        [JsonProperty(PropertyName = "RwVersion")]
        public byte[] RwVersion { get; set; }
        [JsonProperty(PropertyName = "AuditPersonnelKey")]
        public string AuditPersonnelKey { get; set; }
        [JsonProperty(PropertyName = "AuditDate")]
        public DateTime? AuditDate { get; set; }
    }
}
