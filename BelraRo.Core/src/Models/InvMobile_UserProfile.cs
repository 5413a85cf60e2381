/*
 * A user profile kept as a SQLite row and filled from JSON through Newtonsoft attributes. Every
 * JsonProperty name matches its property name except ESignature. Fields missing from the JSON keep
 * their defaults: null strings, false flags, zero ints.
 */
using Newtonsoft.Json;
using SQLite;
using System;

namespace BelraRo.Core.Models
{
    /// <summary>
    /// Invenio Mobile User Profile
    /// </summary>
    public class InvMobile_UserProfile
    {
        /// <summary>
        /// SQLite assigns this on insert. It is separate from UserProfileId and UserId, which come
        /// from the server data.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [JsonProperty("UserId")]
        public string UserId { get; set; }

        [JsonProperty("ApplicationId")]
        public string ApplicationId { get; set; }

        [JsonProperty("FirstName")]
        public string FirstName { get; set; }

        [JsonProperty("LastName")]
        public string LastName { get; set; }

        [JsonProperty("Username")]
        public string Username { get; set; }

        [JsonProperty("CompanyId")]
        public int CompanyId { get; set; }

        [JsonProperty("Email")]
        public string Email { get; set; }

        /// <summary>
        /// This field is not nullable, unlike AuditDate, so an absent value stays DateTime.MinValue
        /// rather than null.
        /// </summary>
        [JsonProperty("LastUpdatedDate")]
        public DateTime LastUpdatedDate { get; set; }

        [JsonProperty("UserProfileId")]
        public int UserProfileId { get; set; }

        [JsonProperty("HomePhone")]
        public string HomePhone { get; set; }
        [JsonProperty("BusinessPhone")]
        public string BusinessPhone { get; set; }
        [JsonProperty("HomeAddress1")]
        public string HomeAddress1 { get; set; }
        [JsonProperty("HomeAddress2")]
        public string HomeAddress2 { get; set; }
        [JsonProperty("HomeCity")]
        public string HomeCity { get; set; }
        [JsonProperty("HomeState")]
        public string HomeState { get; set; }
        [JsonProperty("HomeCountry")]
        public string HomeCountry { get; set; }
        [JsonProperty("HomePostalCode")]
        public string HomePostalCode { get; set; }
        [JsonProperty("BusinessAddress1")]
        public string BusinessAddress1 { get; set; }
        [JsonProperty("BusinessAddress2")]
        public string BusinessAddress2 { get; set; }
        [JsonProperty("BusinessCity")]
        public string BusinessCity { get; set; }
        [JsonProperty("BusinessState")]
        public string BusinessState { get; set; }
        [JsonProperty("BusinessCountry")]
        public string BusinessCountry { get; set; }
        [JsonProperty("BusinessPostalCode")]
        public string BusinessPostalCode { get; set; }
        [JsonProperty("PrimaryRoleName")]
        public string PrimaryRoleName { get; set; }
        [JsonProperty("ClientCode")]
        public string ClientCode { get; set; }
        [JsonProperty("CCFormEmails")]
        public bool CCFormEmails { get; set; }
        [JsonProperty("EmployeeCode")]
        public string EmployeeCode { get; set; }
        [JsonProperty("HasResetPassword")]
        public bool HasResetPassword { get; set; }
        /// <summary>
        /// The JSON key contains a hyphen, which a C# identifier cannot, so the attribute maps it
        /// onto ESignature.
        /// </summary>
        [JsonProperty("E-Signature")]
        public string ESignature { get; set; }

        #region Invenio Mobile Extended User Profile Properties

        /// <summary>
        /// These flags default to false when the JSON leaves them out.
        /// </summary>
        [JsonProperty("AllJobs")]
        public bool AllJobs { get; set; }

        [JsonProperty("IsPurchaseChangeOrderViewByJobs")]
        public bool IsPurchaseChangeOrderViewByJobs { get; set; }

        [JsonProperty("IsReceivingViewByJobs")]
        public bool IsReceivingViewByJobs { get; set; }

        #endregion

        /// <summary>
        /// This is nullable, so an absent or null JSON value stays distinct from an explicit false.
        /// </summary>
        [JsonProperty("IsActive")]
        public bool? IsActive { get; set; }

        [JsonProperty("AuditDate")]
        public DateTime? AuditDate { get; set; }

        /// <summary>
        /// Newtonsoft reads a byte array from a base64 string, and the bytes are stored as they
        /// come.
        /// </summary>
        [JsonProperty("RwVersion")]
        public byte[] RwVersion { get; set; }
    }
}
