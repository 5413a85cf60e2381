/*
 * Records one stock entry for an item at a location as a SQLite-net row and a Newtonsoft JSON
 * object. The quantities are nullable doubles. Item and location references are plain ints with no
 * declared relation. The active flag uses a capitalised JSON key that differs from several sibling
 * models.
 */
using System;
using Newtonsoft.Json;
using SQLite;

namespace BelraRo.Core.Models
{
    public class InvMobile_Inventory
    {
        /// <summary>
        /// Local key filled in by SQLite-net on insert, distinct from INVInventoryId.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        [JsonProperty(PropertyName = "INV_InventoryId")]
        public int INVInventoryId { get; set; }
        /// <summary>
        /// INVItemId and INVLocationId are non-nullable. If the JSON omits either key, the value is
        /// 0 rather than null, which matches no real id.
        /// </summary>
        [JsonProperty(PropertyName = "INV_ItemId")]
        public int INVItemId { get; set; }
        [JsonProperty(PropertyName = "ItemDescription")]
        public string ItemDescription { get; set; }
        [JsonProperty(PropertyName = "INV_LocationId")]
        public int INVLocationId { get; set; }
        /// <summary>
        /// All quantity fields are nullable doubles, so null means "no value supplied" and is
        /// distinct from 0. Arithmetic on them must handle null first, since adding a null double?
        /// yields null (for example, 5 + null gives null).
        /// </summary>
        [JsonProperty(PropertyName = "MinQty")]
        public double? MinQty { get; set; }
        [JsonProperty(PropertyName = "MaxQty")]
        public double? MaxQty { get; set; }
        [JsonProperty(PropertyName = "QtyOnHand")]
        public double? QtyOnHand { get; set; }
        [JsonProperty(PropertyName = "QtyOnOrder")]
        public double? QtyOnOrder { get; set; }
        [JsonProperty(PropertyName = "QtyAllocated")]
        public double? QtyAllocated { get; set; }
        [JsonProperty(PropertyName = "YTDAllocated")]
        public double? YTDAllocated { get; set; }
        [JsonProperty(PropertyName = "INV_LocationAreaId")]
        public int? INVLocationAreaId { get; set; }
        [JsonProperty(PropertyName = "QtyReserve")]
        public double? QtyReserve { get; set; }
        /// <summary>
        /// A non-nullable bool, so an absent key reads as false.
        /// </summary>
        [JsonProperty(PropertyName = "InventoryInd")]
        public bool InventoryInd { get; set; }
        [JsonProperty(PropertyName = "LastCountComments")]
        public string LastCountComments { get; set; }
        [JsonProperty(PropertyName = "LastCountDate")]
        public DateTime? LastCountDate { get; set; }
        [JsonProperty(PropertyName = "AccountingDate")]
        public DateTime? AccountingDate { get; set; }
        [JsonProperty(PropertyName = "AuditDate")]
        public DateTime? AuditDate { get; set; }
        [JsonProperty(PropertyName = "AuditPersonnelKey")]
        public string AuditPersonnelKey { get; set; }
        [JsonProperty(PropertyName = "RwVersion")]
        public byte[] RwVersion { get; set; }
        /// <summary>
        /// Serialised with the capitalised key "IsActive", whereas several sibling models write
        /// "isActive". Output JSON therefore differs in casing between models even though
        /// Newtonsoft matches either casing when reading.
        /// </summary>
        [JsonProperty(PropertyName = "IsActive")]
        public bool IsActive { get; set; }
    }
}
