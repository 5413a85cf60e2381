/*
 * Holds one location as a SQLite-net row and a Newtonsoft JSON object, and implements
 * IIdentifiable. It carries address and contact strings, a set of nullable indicator flags,
 * accounting and tax codes, job references, and a nullable parent reference under
 * Parent_INV_LocationId.
 */
using System;
using Newtonsoft.Json;
using SQLite;
using BelraRo.Core.Interfaces;

namespace BelraRo.Core.Models
{
    /// <summary>
    /// Implementing IIdentifiable lets a location be passed wherever that interface is expected.
    /// </summary>
    public class InvMobile_Location : IIdentifiable
    {
        /// <summary>
        /// SQLite-net assigns this key on insert. It is independent of INVLocationId, which other
        /// models such as InvMobile_Inventory and InvMobile_LocationArea carry under
        /// INV_LocationId.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        /// <summary>
        /// Non-nullable, so a location deserialised without this key gets 0.
        /// </summary>
        [JsonProperty(PropertyName = "INV_LocationId")]
        public int INVLocationId { get; set; }
        [JsonProperty(PropertyName = "Name")]
        public string Name { get; set; }
        /// <summary>
        /// Address, contact and email fields are plain strings with no format checks here. Any of
        /// them may be null when the JSON omits it.
        /// </summary>
        [JsonProperty(PropertyName = "Address1")]
        public string Address1 { get; set; }
        [JsonProperty(PropertyName = "Address2")]
        public string Address2 { get; set; }
        [JsonProperty(PropertyName = "City")]
        public string City { get; set; }
        [JsonProperty(PropertyName = "ZipCode")]
        public string ZipCode { get; set; }
        [JsonProperty(PropertyName = "WorksheetSaveEmail")]
        public string WorksheetSaveEmail { get; set; }
        [JsonProperty(PropertyName = "Email")]
        public string Email { get; set; }
        [JsonProperty(PropertyName = "Attention")]
        public string Attention { get; set; }
        [JsonProperty(PropertyName = "Phone1")]
        public string Phone1 { get; set; }
        [JsonProperty(PropertyName = "Phone2")]
        public string Phone2 { get; set; }
        [JsonProperty(PropertyName = "Extension")]
        public string Extension { get; set; }
        /// <summary>
        /// ActiveInd and IsActive are separate nullable fields with separate JSON keys. Nothing in
        /// this class keeps them in step, so each can be true, false or null independently.
        /// </summary>
        [JsonProperty(PropertyName = "ActiveInd")]
        public bool? ActiveInd { get; set; }
        [JsonProperty(PropertyName = "PurchaseInd")]
        public bool? PurchaseInd { get; set; }
        [JsonProperty(PropertyName = "StateId")]
        public int? StateId { get; set; }
        /// <summary>
        /// Nullable, with no SQLite-net relation or index declared. Finding a parent or children
        /// means matching values in code or scanning the table.
        /// </summary>
        [JsonProperty(PropertyName = "Parent_INV_LocationId")]
        public int? ParentINVLocationId { get; set; }
        [JsonProperty(PropertyName = "DamagedInventoryInd")]
        public bool? DamagedInventoryInd { get; set; }
        [JsonProperty(PropertyName = "WarrantyInd")]
        public bool? WarrantyInd { get; set; }
        [JsonProperty(PropertyName = "DefaultGLCode")]
        public string DefaultGLCode { get; set; }
        [JsonProperty(PropertyName = "Tax_Group")]
        public string TaxGroup { get; set; }
        [JsonProperty(PropertyName = "CreateNewItemInd")]
        public bool? CreateNewItemInd { get; set; }
        [JsonProperty(PropertyName = "EquipBillInd")]
        public bool? EquipBillInd { get; set; }
        /// <summary>
        /// The three job fields are read from keys containing underscores. The C# names drop those
        /// underscores, so the JsonProperty strings, not the property names, decide what matches.
        /// </summary>
        [JsonProperty(PropertyName = "JOB_EXTRA_KEY")]
        public string JOBEXTRAKEY { get; set; }
        [JsonProperty(PropertyName = "JOB_KEY")]
        public string JOBKEY { get; set; }
        [JsonProperty(PropertyName = "JOB_NUMBER")]
        public string JOBNUMBER { get; set; }
        [JsonProperty(PropertyName = "COAddress")]
        public string COAddress { get; set; }
        [JsonProperty(PropertyName = "isActive")]
        public bool? IsActive { get; set; }
        [JsonProperty(PropertyName = "RwVersion")]
        public byte[] RwVersion { get; set; }
        [JsonProperty(PropertyName = "AuditPersonnelKey")]
        public string AuditPersonnelKey { get; set; }
        [JsonProperty(PropertyName = "AuditDate")]
        public DateTime? AuditDate { get; set; }
        /// <summary>
        /// Both flags are nullable, so a location can be marked as neither, either or both. Null
        /// must be handled separately from false.
        /// </summary>
        [JsonProperty(PropertyName = "IsServiceLocation")]
        public bool? IsServiceLocation { get; set; }
        [JsonProperty(PropertyName = "IsStockingLocation")]
        public bool? IsStockingLocation { get; set; }
    }
}
