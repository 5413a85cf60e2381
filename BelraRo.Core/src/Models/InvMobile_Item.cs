/*
 * Holds one item master record as a SQLite-net row and a Newtonsoft JSON object. It covers
 * identifying text, several cost figures, vendor and unit-of-measure references, and accounting
 * codes. Most fields are nullable, so absent JSON values stay null. The item id and active flag
 * are the exceptions and default to 0 and false.
 */
using System;
using Newtonsoft.Json;
using SQLite;

namespace BelraRo.Core.Models
{
    public class InvMobile_Item
    {
        /// <summary>
        /// SQLite-net assigns this on insert. It is not INVItemId, which other models such as
        /// InvMobile_Inventory and InvMobile_ItemUom carry under the INV_ItemId key.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        /// <summary>
        /// Non-nullable, so an item deserialised without this key gets 0.
        /// </summary>
        [JsonProperty(PropertyName = "INV_ItemId")]
        public int INVItemId { get; set; }
        [JsonProperty(PropertyName = "Name")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "INV_ItemTypeId")]
        public int? INVItemTypeId { get; set; }
        [JsonProperty(PropertyName = "ItemNumber")]
        public string ItemNumber { get; set; }
        /// <summary>
        /// Cost fields are nullable doubles. Binary floating point means values such as 0.1 are
        /// stored inexactly, so sums of costs can show small rounding differences.
        /// </summary>
        [JsonProperty(PropertyName = "UnitCost")]
        public double? UnitCost { get; set; }
        [JsonProperty(PropertyName = "Default_INV_VendorId")]
        public int? DefaultINVVendorId { get; set; }
        [JsonProperty(PropertyName = "GLCode")]
        public string GLCode { get; set; }
        [JsonProperty(PropertyName = "Default_CostCode")]
        public string DefaultCostCode { get; set; }
        [JsonProperty(PropertyName = "Default_CostCodeCategory")]
        public string DefaultCostCodeCategory { get; set; }
        [JsonProperty(PropertyName = "TaxInd")]
        public bool? TaxInd { get; set; }
        /// <summary>
        /// The JSON key here is Inventory_INV_ItemUomId, not INV_ItemUomId. Nothing in this class
        /// checks the value against InvMobile_ItemUom rows.
        /// </summary>
        [JsonProperty(PropertyName = "Inventory_INV_ItemUomId")]
        public int? InventoryINVItemUomId { get; set; }
        [JsonProperty(PropertyName = "LastPurchasedUnitCost")]
        public double? LastPurchasedUnitCost { get; set; }
        [JsonProperty(PropertyName = "NonInventoryInd")]
        public bool? NonInventoryInd { get; set; }
        [JsonProperty(PropertyName = "AvgCost")]
        public double? AvgCost { get; set; }
        [JsonProperty(PropertyName = "ItemDescription")]
        public string ItemDescription { get; set; }
        [JsonProperty(PropertyName = "Standard_Cost")]
        public double? StandardCost { get; set; }
        [JsonProperty(PropertyName = "Landed_Cost")]
        public double? LandedCost { get; set; }
        [JsonProperty(PropertyName = "HistoryRecalcNeeded")]
        public bool? HistoryRecalcNeeded { get; set; }
        [JsonProperty(PropertyName = "Manufacture")]
        public string Manufacture { get; set; }
        /// <summary>
        /// Unlike the other flags on this class, this is a non-nullable bool, so a missing key
        /// reads as false.
        /// </summary>
        [JsonProperty(PropertyName = "isActive")]
        public bool IsActive { get; set; }
        [JsonProperty(PropertyName = "RwVersion")]
        public byte[] RwVersion { get; set; }
        [JsonProperty(PropertyName = "AuditDate")]
        public DateTime? AuditDate { get; set; }
        [JsonProperty(PropertyName = "AuditPersonnelKey")]
        public string AuditPersonnelKey { get; set; }
    }
}
