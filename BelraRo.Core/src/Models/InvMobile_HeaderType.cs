/*
 * Each instance is both a SQLite-net table row and a Newtonsoft JSON object. SQLite-net stores
 * every public property as a column of a table named after the class. Newtonsoft reads and writes
 * each property under the key given in its JsonProperty attribute.
 */
using System;
using Newtonsoft.Json;
using SQLite;

namespace BelraRo.Core.Models
{
    public class InvMobile_HeaderType
    {
        /// <summary>
        /// Local row key that SQLite-net assigns on insert. It is separate from the JSON-supplied
        /// InvMobileHeaderTypeId below, so the two can differ for the same record.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        [JsonProperty(PropertyName = "InvMobile_HeaderTypeId")]
        public int InvMobileHeaderTypeId { get; set; }
        [JsonProperty(PropertyName = "Name")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "ActionEnumeration")]
        public int? ActionEnumeration { get; set; }
        [JsonProperty(PropertyName = "isActive")]
        public bool? IsActive { get; set; }
        [JsonProperty(PropertyName = "RwVersion")]
        public byte[] RwVersion { get; set; }
        [JsonProperty(PropertyName = "AuditDate")]
        public DateTime? AuditDate { get; set; }
        [JsonProperty(PropertyName = "AuditPersonnelKey")]
        public string AuditPersonnelKey { get; set; }
        [JsonProperty(PropertyName = "CreateOnMobileInd")]
        public int? CreateOnMobileInd { get; set; }
    }
}
