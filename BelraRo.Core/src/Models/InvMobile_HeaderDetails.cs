using Newtonsoft.Json;
using System;
using System.Globalization;

namespace BelraRo.Core.Models
{
    /// <summary>
    /// Model that holds an InvMobile_HeaderDetails.
    /// </summary>
    public class InvMobile_HeaderDetails
    {
        /// <summary>
        /// The InvMobile_HeaderDetails Id.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("InvMobile_HeaderDetailsId")]
        [SQLite.PrimaryKey]
        public string InvMobileHeaderDetailsId { get; set; }

        /// <summary>
        /// The InvMobile_Header Id.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("InvMobile_HeaderId")]
        public string InvMobileHeaderId { get; set; }

        /// <summary>
        /// Item Id
        /// </summary>
        [Newtonsoft.Json.JsonProperty("INV_ItemId")]
        public int? InvItemId { get; set; }

        /// <summary>
        /// Item Uom Id
        /// </summary>
        [Newtonsoft.Json.JsonProperty("INV_ItemUomId")]
        public int? InvItemUomId { get; set; }

        /// <summary>
        /// Location Area Id
        /// </summary>
        [Newtonsoft.Json.JsonProperty("INV_LocationAreaId")]
        public int? InvLocationAreaId { get; set; }

        /// <summary>
        /// Location Area
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string Area { get; set; }

        /// <summary>
        /// InvMobile_HeaderDetailsStatus Id
        /// </summary>
        [Newtonsoft.Json.JsonProperty("InvMobile_HeaderDetailsStatusId")]
        public int? InvMobileHeaderDetailsStatusId { get; set; }

        /// <summary>
        /// Reference Id
        /// </summary>
        [Newtonsoft.Json.JsonProperty("Inv_ReferenceId")]
        public int? InvReferenceId { get; set; }

        /// <summary>
        /// Item Number
        /// </summary>
        [Newtonsoft.Json.JsonProperty("ItemNumber")]
        public string ItemNumber { get; set; }

        /// <summary>
        /// ItemName
        /// </summary>
        [Newtonsoft.Json.JsonProperty("ItemName")]
        public string ItemName { get; set; }

        /// <summary>
        /// Barcode
        /// </summary>
        [Newtonsoft.Json.JsonProperty("BarCode")]
        public string Barcode { get; set; }

        /// <summary>
        /// Quantity
        /// </summary>
        [Newtonsoft.Json.JsonProperty("QtyOnHand")]
        public double? QtyOnHand { get; set; }

        /// <summary>
        /// QtyRequested
        /// </summary>
        [Newtonsoft.Json.JsonProperty("QtyRequested")]
        public double? QtyRequested { get; set; }

        /// <summary>
        /// Qty Count
        /// </summary>
        [Newtonsoft.Json.JsonProperty("QtyCount")]
        public double? QtyCount { get; set; }

        /// <summary>
        /// Qty Confirmed
        /// </summary>
        [Newtonsoft.Json.JsonProperty("QtyConfirmed")]
        public double? QtyConfirmed { get; set; }

        /// <summary>
        /// Comments
        /// </summary>
        [Newtonsoft.Json.JsonProperty("Comments")]
        public string Comments { get; set; }

        /// <summary>
        /// Unit Cost
        /// </summary>
        [Newtonsoft.Json.JsonProperty("UnitCost")]
        public double? UnitCost { get; set; }
        /// <summary>
        /// TaxAmount
        /// </summary>
        [Newtonsoft.Json.JsonProperty("TaxAmount")]
        public double? TaxAmount { get; set; }
        /// <summary>
        /// Amount
        /// </summary>
        [Newtonsoft.Json.JsonProperty("Amount")]
        public double? Amount { get; set; }

        /// <summary>
        /// Boolean flag that shows if record is active.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("isActive")]
        public bool? IsActive { get; set; }

        /// <summary>
        /// Timestamp
        /// </summary>
        [Newtonsoft.Json.JsonProperty("RwVersion")]
        public byte[] RwVersion { get; set; }

        /// <summary>
        /// Date Created
        /// </summary>
        [Newtonsoft.Json.JsonProperty("DateCreated")]
        public DateTime DateCreated { get; set; }

        /// <summary>
        /// Date Created Local
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string DateCreatedLocal => DateCreated.ToLocalTime().ToString("MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture);

        /// <summary>
        /// Audit Date
        /// </summary>
        [Newtonsoft.Json.JsonProperty("AuditDate")]
        public DateTime? AuditDate { get; set; }

        /// <summary>
        /// Audit Date Local.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string AuditDateLocal => !AuditDate.HasValue ? string.Empty : AuditDate.Value.ToLocalTime().ToString("MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture);

        /// <summary>
        /// Audit Personnel Key
        /// </summary>
        [Newtonsoft.Json.JsonProperty("AuditPersonnelKey")]
        public string AuditPersonnelKey { get; set; }

        /// <summary>
        /// UOM
        /// </summary>
        [Newtonsoft.Json.JsonProperty("UOM")]
        public string Uom { get; set; }

        /// <summary>
        /// INV Destination Location Area Key.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("INV_LocationAreaId_Dest")]
        public int? INVLocationAreaIdDest { get; set; }

        /// <summary>
        /// Status Description.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string Status { get; set; }

        /// <summary>
        /// Status Text.
        /// </summary>
        [SQLite.Ignore]
        [Newtonsoft.Json.JsonIgnore]
        public string StatusText { get; set; }

        /// <summary>
        /// Is Header type pick ticket.
        /// </summary>
        [SQLite.Ignore]
        [Newtonsoft.Json.JsonIgnore]
        public bool IsHeaderTypePickTicket { get; set; }

        /// <summary>
        /// Is Editable?
        /// </summary>
        [SQLite.Ignore]
        [Newtonsoft.Json.JsonIgnore]
        public bool IsEditable { get; set; }

        /// <summary>
        /// Is Deletable?
        /// </summary>
        [SQLite.Ignore]
        [Newtonsoft.Json.JsonIgnore]
        public bool IsDeletable { get; set; }


        /// <summary>
        /// This class has no change notification. IsHeaderTypePickTicket, IsEditable, IsDeletable
        /// and this colour are plain settable values kept out of both SQLite and JSON, so after
        /// every load they start as false and default(Color). Whoever builds the line must set
        /// them, and a view bound to them will not see later changes. Unlike the header, the colour
        /// is held as a Xamarin.Forms Color rather than a hex string. Status and Area are likewise
        /// JSON-ignored but, lacking SQLite.Ignore, are still stored locally. DateCreated is not
        /// nullable, so DateCreatedLocal always yields text, never an empty string.
        /// </summary>
        [SQLite.Ignore]
        [Newtonsoft.Json.JsonIgnore]
        public Xamarin.Forms.Color StatusColor { get; set; }
    }
}
