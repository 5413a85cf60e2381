/*
 * Holds one status row in the same dual SQLite-net/JSON form as InvMobile_HeaderType. It adds a
 * processing-order field and a signature indicator, and keeps a nullable reference field keyed by
 * the header type's id name.
 */
using System;
using Newtonsoft.Json;
using SQLite;

namespace BelraRo.Core.Models
{
    public class InvMobile_HeaderTypeStatus
    {
        /// <summary>
        /// Assigned by SQLite-net on insert and independent of InvMobileHeaderTypeStatusId, which
        /// comes from JSON.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        [JsonProperty(PropertyName = "InvMobile_HeaderTypeStatusId")]
        public int InvMobileHeaderTypeStatusId { get; set; }
        /// <summary>
        /// Uses the same JSON key that InvMobile_HeaderType uses for its own id, but no SQLite-net
        /// relation or index is declared. Matching rows must be done by callers, and a null leaves
        /// the status unattached.
        /// </summary>
        [JsonProperty(PropertyName = "InvMobile_HeaderTypeId")]
        public int? InvMobileHeaderTypeId { get; set; }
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
        /// <summary>
        /// Nullable, so a missing JSON value stays null rather than 0. Any sort on this field must
        /// decide where nulls fall.
        /// </summary>
        [JsonProperty(PropertyName = "StatusProcessOrder")]
        public int? StatusProcessOrder { get; set; }
        [JsonProperty(PropertyName = "SignatureRequiredInd")]
        public int? SignatureRequiredInd { get; set; }
    }
}
