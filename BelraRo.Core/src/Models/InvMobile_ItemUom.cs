/*
 * Describes one unit of measure for an item as a SQLite-net row and a Newtonsoft JSON object. It
 * holds a quantity, optional vendor cost, default flags and a custom unit reference.
 */
using System;
using Newtonsoft.Json;
using SQLite;

namespace BelraRo.Core.Models
{
    public class InvMobile_ItemUom
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        [JsonProperty(PropertyName = "INV_ItemUomId")]
        public int INVItemUomId { get; set; }
        [JsonProperty(PropertyName = "INV_ItemId")]
        public int INVItemId { get; set; }
        [JsonProperty(PropertyName = "UOM")]
        public string UOM { get; set; }
        /// <summary>
        /// A non-nullable double, so a record without a Qty key gets 0. Code that divides by this
        /// quantity must guard against that zero.
        /// </summary>
        [JsonProperty(PropertyName = "Qty")]
        public double Qty { get; set; }
        [JsonProperty(PropertyName = "DefaultPurchaseInd")]
        public bool? DefaultPurchaseInd { get; set; }
        [JsonProperty(PropertyName = "VendorCost")]
        public double? VendorCost { get; set; }
        [JsonProperty(PropertyName = "DefaultVendorInd")]
        public bool? DefaultVendorInd { get; set; }
        /// <summary>
        /// Non-nullable, unlike most references in these models, so an absent key reads as 0 rather
        /// than null.
        /// </summary>
        [JsonProperty(PropertyName = "INV_CustomUomId")]
        public int INVCustomUomId { get; set; }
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
