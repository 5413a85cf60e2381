/*
 * Stores one image record as a SQLite-net row and a Newtonsoft JSON object. The full image and its
 * thumbnail are carried as byte arrays. The record is tied to an item and to header and
 * header-detail records through id fields, most of them strings.
 */
using Newtonsoft.Json;
using SQLite;
using System;

namespace BelraRo.Core.Models
{
    public class InvMobile_Images
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        /// <summary>
        /// The JSON id here is a string, unlike the int ids in most sibling models, so comparisons
        /// against it must be string comparisons.
        /// </summary>
        [JsonProperty(PropertyName = "InvMobile_ImagesId")]
        public string InvMobileImagesId { get; set; }
        [JsonProperty(PropertyName = "INV_ItemId")]
        public int? INVItemId { get; set; }
        [JsonProperty(PropertyName = "InvMobile_HeaderId")]
        public string InvMobileHeaderId { get; set; }
        [JsonProperty(PropertyName = "InvMobile_HeaderDetailsId")]
        public string InvMobileHeaderDetailsId { get; set; }
        [JsonProperty(PropertyName = "Name")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "ImageFileName")]
        public string ImageFileName { get; set; }
        /// <summary>
        /// Newtonsoft writes byte arrays as base64 strings in JSON, and SQLite-net stores them as
        /// blobs. A large image therefore grows by about a third in the JSON payload.
        /// </summary>
        [JsonProperty(PropertyName = "ImageData")]
        public byte[] ImageData { get; set; }
        [JsonProperty(PropertyName = "ImageDataThumbNail")]
        public byte[] ImageDataThumbNail { get; set; }
        /// <summary>
        /// The JSON key string sets the wire name, so editing its spelling changes which key is
        /// read and written. Renaming only the property does not.
        /// </summary>
        [JsonProperty(PropertyName = "isSiganture")]
        public int? IsSiganture { get; set; }
        /// <summary>
        /// Declared as a non-nullable bool, so a record whose JSON omits this key arrives as false.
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
