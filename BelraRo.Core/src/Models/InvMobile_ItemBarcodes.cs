/*
 * Stores one barcode entry as a SQLite-net row and a Newtonsoft JSON object. It links a barcode
 * string to an item, a vendor and a unit-of-measure id through nullable ints.
 */
using System;
using Newtonsoft.Json;
using SQLite;

namespace BelraRo.Core.Models
{
    public class InvMobile_ItemBarcodes
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        /// <summary>
        /// A string id, so lookups by it compare text rather than numbers.
        /// </summary>
        [JsonProperty(PropertyName = "INV_ItemBarcodesId")]
        public string INVItemBarcodesId { get; set; }
        [JsonProperty(PropertyName = "INV_ItemId")]
        public int? INVItemId { get; set; }
        [JsonProperty(PropertyName = "INV_VendorId")]
        public int? INVVendorId { get; set; }
        [JsonProperty(PropertyName = "INV_ItemUomId")]
        public int? INVItemUomId { get; set; }
        /// <summary>
        /// No SQLite-net Unique or Indexed attribute is declared. The local table therefore accepts
        /// duplicate barcodes, and searching by barcode scans every row.
        /// </summary>
        [JsonProperty(PropertyName = "BarCode")]
        public string BarCode { get; set; }
        [JsonProperty(PropertyName = "ManufacturerName")]
        public string ManufacturerName { get; set; }
        [JsonProperty(PropertyName = "IsActive")]
        public bool? IsActive { get; set; }
        [JsonProperty(PropertyName = "RwVersion")]
        public byte[] RwVersion { get; set; }
        [JsonProperty(PropertyName = "AuditDate")]
        public DateTime? AuditDate { get; set; }
        [JsonProperty(PropertyName = "AuditPersonnelKey")]
        public string AuditPersonnelKey { get; set; }
    }
}
