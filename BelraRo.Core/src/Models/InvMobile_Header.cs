/*
 * Holds one inventory header record, a count sheet or a pick ticket as the enum checks show, as a
 * bindable model whose stored properties all write through SetProperty, so PropertyChanged fires
 * only when a value really changes. The type id and status id setters also raise change events for
 * the computed IsSubmitted, IsEditable, IsDeletable and StatusColor, because each of those reads
 * both ids. Each date setter does the same for its formatted local-time string. JSON attributes
 * map properties to the service's field names, and SQLite.Ignore keeps display-only values out of
 * the local table. StatusColor can read the BrandColor resource, so it needs a running
 * Xamarin.Forms Application.
 */
using BelraRo.Core.Enums;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace BelraRo.Core.Models
{
    /// <summary>
    /// Model that holds an InvMobile_Header.
    /// </summary>
    public class InvMobile_Header : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields, written only through SetProperty from the property setters, so every
        /// change raises PropertyChanged for the matching property.
        /// </summary>
        private string mobileHeaderId;
        private string userIdCreated;
        private string userIdAssignedTo;
        private string userIdCurrentUser;
        private string userIdRequester;
        private int? mobileHeaderTypeStatusId;
        private int? mobileHeaderTypeId;
        private int? invLocationId;
        private int? invReferenceId;
        private string name;
        private int? itemCount;
        private string comments;
        private string rejectionComments;
        private bool? isActive;
        /// <summary>
        /// Arrays compare by reference in object.Equals, so assigning a new array with identical
        /// bytes still counts as a change and raises the event.
        /// </summary>
        private byte[] rwVersion;
        private DateTime? auditDate;
        private string auditPersonnelKey;
        private DateTime? dateCreated;
        private DateTime? dateSubmitted;
        private DateTime? dateProcessed;
        private bool? processInd;
        private int? invlocationIdDest;
        private int? invlocationAreaIdDest;
        private string pT_Name;
        private string location;
        private string destinationLocation;
        private string requesterDisplayName;
        private string status;
        [Newtonsoft.Json.JsonIgnore]
        private string updatedDate;
        /// <summary>
        /// Selection state for a list; the property has JsonIgnore but no SQLite.Ignore, so
        /// sqlite-net still maps it to a column.
        /// </summary>
        private bool _isSelected;

        /// <summary>
        /// The InvMobile_Header Id.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("InvMobile_HeaderId")]
        [SQLite.PrimaryKey]
        public string InvMobileHeaderId
        {
            // String primary key of the local SQLite table; records with the same id replace or
            // collide with each other there.
            get => mobileHeaderId;
            // SetProperty returns false and raises nothing when the new id equals the stored one.
            set => SetProperty(ref mobileHeaderId, value, nameof(InvMobileHeaderId));
        }

        /// <summary>
        /// User Created Key.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("UserIdCreated")]
        public string UserIdCreated
        {
            get => userIdCreated;
            set => SetProperty(ref userIdCreated, value, nameof(UserIdCreated));
        }

        /// <summary>
        /// User Assigned Key.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("UserIdAssignedTo")]
        public string UserIdAssignedTo
        {
            get => userIdAssignedTo;
            set => SetProperty(ref userIdAssignedTo, value, nameof(UserIdAssignedTo));
        }

        /// <summary>
        /// Current User Key.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("UserIdCurrentUser")]
        public string UserIdCurrentUser
        {
            get => userIdCurrentUser;
            set => SetProperty(ref userIdCurrentUser, value, nameof(UserIdCurrentUser));
        }

        /// <summary>
        /// Requester User Key.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("UserIdRequester")]
        public string UserIdRequester
        {
            get => userIdRequester;
            set => SetProperty(ref userIdRequester, value, nameof(UserIdRequester));
        }

        /// <summary>
        /// InvMobile_HeaderTypeStatus Id
        /// </summary>
        [Newtonsoft.Json.JsonProperty("InvMobile_HeaderTypeStatusId")]
        public int? InvMobileHeaderTypeStatusId
        {
            get => mobileHeaderTypeStatusId;
            set
            {
                // The dependent notifications run only when the id really changed; without them,
                // bound views would keep the old flags and color because those properties have no
                // backing field.
                if (SetProperty(ref mobileHeaderTypeStatusId, value, nameof(InvMobileHeaderTypeStatusId)))
                {
                    OnPropertyChanged(nameof(IsSubmitted));
                    OnPropertyChanged(nameof(IsEditable));
                    OnPropertyChanged(nameof(IsDeletable));
                    OnPropertyChanged(nameof(StatusColor));
                }
            }
        }

        /// <summary>
        /// InvMobile_HeaderType Id
        /// </summary>
        [Newtonsoft.Json.JsonProperty("InvMobile_HeaderTypeId")]
        public int? InvMobileHeaderTypeId
        {
            get => mobileHeaderTypeId;
            set
            {
                // Each computed property branches on the type id first, so a type change can flip
                // them even when the status id stays the same.
                if (SetProperty(ref mobileHeaderTypeId, value, nameof(InvMobileHeaderTypeId)))
                {
                    OnPropertyChanged(nameof(IsSubmitted));
                    OnPropertyChanged(nameof(IsEditable));
                    OnPropertyChanged(nameof(IsDeletable));
                    OnPropertyChanged(nameof(StatusColor));
                }
            }
        }

        /// <summary>
        /// Inventory Location Key.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("INV_LocationId")]
        public int? InvLocationId
        {
            get => invLocationId;
            set => SetProperty(ref invLocationId, value, nameof(InvLocationId));
        }

        /// <summary>
        /// Inventory Reference Key.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("Inv_ReferenceId")]
        public int? InvReferenceId
        {
            get => invReferenceId;
            set => SetProperty(ref invReferenceId, value, nameof(InvReferenceId));
        }

        /// <summary>
        /// Name
        /// </summary>
        [Newtonsoft.Json.JsonProperty("Name")]
        public string Name
        {
            get => name;
            set => SetProperty(ref name, value, nameof(Name));
        }

        /// <summary>
        /// Item Count.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("ItemCount")]
        public int? ItemCount
        {
            get => itemCount;
            set => SetProperty(ref itemCount, value, nameof(ItemCount));
        }

        /// <summary>
        /// Comments
        /// </summary>
        [Newtonsoft.Json.JsonProperty("Comments")]
        public string Comments
        {
            get => comments;
            set => SetProperty(ref comments, value, nameof(Comments));
        }

        /// <summary>
        /// Rejection Comments
        /// </summary>
        [Newtonsoft.Json.JsonProperty("RejectionComments")]
        public string RejectionComments
        {
            get => rejectionComments;
            set => SetProperty(ref rejectionComments, value, nameof(RejectionComments));
        }

        /// <summary>
        /// Boolean flag that shows if record is active.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("isActive")]
        public bool? IsActive
        {
            get => isActive;
            set => SetProperty(ref isActive, value, nameof(IsActive));
        }

        /// <summary>
        /// Timestamp
        /// </summary>
        [Newtonsoft.Json.JsonProperty("RwVersion")]
        public byte[] RwVersion
        {
            get => rwVersion;
            // The setter fires whenever the reference differs, even when the bytes are the same.
            set => SetProperty(ref rwVersion, value, nameof(RwVersion));
        }

        /// <summary>
        /// Audit Date
        /// </summary>
        [Newtonsoft.Json.JsonProperty("AuditDate")]
        public DateTime? AuditDate
        {
            get => auditDate;
            set
            {
                // AuditDateLocal is computed on read, so it needs its own event. It converts to
                // local time (a value whose Kind is Unspecified is treated as UTC) and formats as
                // month/day/year with a 12-hour clock and AM/PM. The invariant culture keeps that
                // layout on every device.
                if (SetProperty(ref auditDate, value, nameof(AuditDate)))
                {
                    OnPropertyChanged(nameof(AuditDateLocal));
                }
            }
        }

        /// <summary>
        /// Audit Date Local.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string AuditDateLocal => !AuditDate.HasValue ? string.Empty : AuditDate.Value.ToLocalTime().ToString("MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture);

        /// <summary>
        /// Audit Personnel Key
        /// </summary>
        [Newtonsoft.Json.JsonProperty("AuditPersonnelKey")]
        public string AuditPersonnelKey
        {
            get => auditPersonnelKey;
            set => SetProperty(ref auditPersonnelKey, value, nameof(AuditPersonnelKey));
        }

        /// <summary>
        /// Date Created.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("DateCreated")]
        public DateTime? DateCreated
        {
            get => dateCreated;
            set
            {
                // Same pattern as AuditDate: a changed value also signals DateCreatedLocal, which
                // is empty while the date is null.
                if (SetProperty(ref dateCreated, value, nameof(DateCreated)))
                {
                    OnPropertyChanged(nameof(DateCreatedLocal));
                }
            }
        }

        /// <summary>
        /// Date Created Local.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string DateCreatedLocal => !DateCreated.HasValue ? string.Empty : DateCreated.Value.ToLocalTime().ToString("MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture);

        /// <summary>
        /// Date Submitted.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("DateSubmitted")]
        public DateTime? DateSubmitted
        {
            get => dateSubmitted;
            set
            {
                // Signals DateSubmittedLocal, which returns an empty string for null and otherwise
                // the same local-time format as the other dates.
                if (SetProperty(ref dateSubmitted, value, nameof(DateSubmitted)))
                {
                    OnPropertyChanged(nameof(DateSubmittedLocal));
                }
            }
        }

        /// <summary>
        /// Date Submitted Local.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string DateSubmittedLocal => DateSubmitted == null ? string.Empty : DateSubmitted?.ToLocalTime().ToString("MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture);

        /// <summary>
        /// Date Processed.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("DateProcessed")]
        public DateTime? DateProcessed
        {
            get => dateProcessed;
            set
            {
                // Signals DateProcessedLocal, empty when null.
                if (SetProperty(ref dateProcessed, value, nameof(DateProcessed)))
                {
                    OnPropertyChanged(nameof(DateProcessedLocal));
                }
            }
        }

        /// <summary>
        /// Date Processed Local.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string DateProcessedLocal => !DateProcessed.HasValue ? string.Empty : DateProcessed.Value.ToLocalTime().ToString("MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture);

        /// <summary>
        /// Process Indication.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("ProcessInd")]
        public bool? ProcessInd
        {
            get => processInd;
            set => SetProperty(ref processInd, value, nameof(ProcessInd));
        }

        /// <summary>
        /// INV Destination Location Key.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("INV_LocationId_Dest")]
        public int? INVLocationIdDest
        {
            get => invlocationIdDest;
            set => SetProperty(ref invlocationIdDest, value, nameof(INVLocationIdDest));
        }

        /// <summary>
        /// INV Destination Location Area Key.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("INV_LocationAreaId_Dest")]
        public int? INVLocationAreaIdDest
        {
            get => invlocationAreaIdDest;
            set => SetProperty(ref invlocationAreaIdDest, value, nameof(INVLocationAreaIdDest));
        }

        /// <summary>
        /// Pick Ticket Name.
        /// </summary>
        [SQLite.Ignore]
        [Newtonsoft.Json.JsonIgnore]
        public string PickTicketName
        {
            // Display-only: excluded from both the SQLite table and JSON, so it is empty after
            // loading until the app fills it again.
            get => pT_Name;
            set => SetProperty(ref pT_Name, value, nameof(PickTicketName));
        }

        /// <summary>
        /// Display text for the source location, neither stored locally nor serialized.
        /// </summary>
        [SQLite.Ignore]
        [Newtonsoft.Json.JsonIgnore]
        public string Location
        {
            get => location;
            set => SetProperty(ref location, value, nameof(Location));
        }

        /// <summary>
        /// Display text for the destination location, neither stored locally nor serialized.
        /// </summary>
        [SQLite.Ignore]
        [Newtonsoft.Json.JsonIgnore]
        public string DestinationLocation
        {
            get => destinationLocation;
            set => SetProperty(ref destinationLocation, value, nameof(DestinationLocation));
        }

        /// <summary>
        /// Display name of the requester, neither stored locally nor serialized.
        /// </summary>
        [SQLite.Ignore]
        [Newtonsoft.Json.JsonIgnore]
        public string RequesterDisplayName
        {
            get => requesterDisplayName;
            set => SetProperty(ref requesterDisplayName, value, nameof(RequesterDisplayName));
        }

        /// <summary>
        /// Header Type Status Description.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string Status
        {
            // Status text is left out of JSON but has no SQLite.Ignore, so it persists locally.
            // UpdateHeaderTypeStatus sets it; setting the status id directly leaves it unchanged.
            get => status;
            set => SetProperty(ref status, value, nameof(Status));
        }

        /// <summary>
        /// Returns boolean indicating IsSubmitted.
        /// </summary>
        [SQLite.Ignore]
        [Newtonsoft.Json.JsonIgnore]
        public bool IsSubmitted
        {
            get
            {
                // A null type id never equals the enum value, so headers without a type fall
                // through to the pick-ticket checks. For count sheets only MobileSubmitted counts
                // as submitted.
                if (InvMobileHeaderTypeId == (int)HeaderType.CountSheet)
                    return InvMobileHeaderTypeStatusId == (int)CountSheetTypeStatus.MobileSubmitted;
                else if (InvMobileHeaderTypeStatusId == (int)PickTicketTypeStatus.Submitted || InvMobileHeaderTypeStatusId == (int)PickTicketTypeStatus.MobileSubmitted)
                    return true;
                // Reached by any non-count-sheet header whose status is null or some other
                // pick-ticket status.
                return false;
            }
        }

        /// <summary>
        /// Updated Date.
        /// </summary>
        public string UpdatedDate
        {
            // This property has neither JsonIgnore nor SQLite.Ignore, so Json.NET writes it under
            // its own name and sqlite-net stores it.
            get => updatedDate;
            set => SetProperty(ref updatedDate, value, nameof(UpdatedDate));
        }

        /// <summary>
        /// Returns boolean indicating IsEditable.
        /// </summary>
        [SQLite.Ignore]
        [Newtonsoft.Json.JsonIgnore]
        public bool IsEditable
        {
            get
            {
                // Only count sheets can be edited, and only before MobileSubmitted. A count sheet
                // with a null status is editable, because null compares unequal to the enum value.
                if (InvMobileHeaderTypeId == (int)HeaderType.CountSheet && InvMobileHeaderTypeStatusId != (int)CountSheetTypeStatus.MobileSubmitted)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Returns boolean indicating IsDeletable.
        /// </summary>
        [SQLite.Ignore]
        [Newtonsoft.Json.JsonIgnore]
        public bool IsDeletable
        {
            get
            {
                // Count sheets can be deleted while New or MobileSubmitted. Every other header
                // follows the same rule as IsSubmitted: deletable only when Submitted or
                // MobileSubmitted.
                if (InvMobileHeaderTypeId == (int)HeaderType.CountSheet)
                    return InvMobileHeaderTypeStatusId == (int)CountSheetTypeStatus.New || InvMobileHeaderTypeStatusId == (int)CountSheetTypeStatus.MobileSubmitted;
                else if (InvMobileHeaderTypeStatusId == (int)PickTicketTypeStatus.Submitted || InvMobileHeaderTypeStatusId == (int)PickTicketTypeStatus.MobileSubmitted)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Returns the status color as hex.
        /// </summary>
        [SQLite.Ignore]
        [Newtonsoft.Json.JsonIgnore]
        public string StatusColor
        {
            get
            {
                // Checks run in order and the first match wins. Count sheets get the brand color
                // once MobileSubmitted and the amber hex in every other state, so they never reach
                // the pick-ticket checks below.
                if (InvMobileHeaderTypeId == (int)HeaderType.CountSheet)
                    return InvMobileHeaderTypeStatusId == (int)CountSheetTypeStatus.MobileSubmitted ? BrandColorHex() : "#DF9326";
                // Submitted pick tickets share the brand color with submitted count sheets.
                if (InvMobileHeaderTypeStatusId == (int)PickTicketTypeStatus.MobileSubmitted || InvMobileHeaderTypeStatusId == (int)PickTicketTypeStatus.Submitted)
                    return BrandColorHex();
                if (InvMobileHeaderTypeStatusId == (int)PickTicketTypeStatus.ToPick)
                    return "#DF9326";
                if (InvMobileHeaderTypeStatusId == (int)PickTicketTypeStatus.ToRecall)
                    return "#9269a5";
                if (InvMobileHeaderTypeStatusId == (int)PickTicketTypeStatus.ReadyForPickup)
                    return "#3D9DCE";

                // Fallback for a null status id or any pick-ticket status not listed above.
                return Xamarin.Forms.Color.OrangeRed.ToHex();
            }
        }

        /// <summary>
        /// Left out of JSON, so selection never reaches the service.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value, nameof(IsSelected));
        }

        /// <summary>
        /// Called each time StatusColor is read, so a changed BrandColor resource shows up on the
        /// next read.
        /// </summary>
        private static string BrandColorHex()
        {
            // Needs Application.Current to be set and its resources to hold a Xamarin.Forms.Color
            // under BrandColor; a missing key, a null application or another value type makes the
            // lookup or the cast throw.
            return ((Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["BrandColor"]).ToHex();
        }

        /// <summary>
        /// Sets the header type status id, and the status description to the name of that pick
        /// ticket or count sheet status.
        /// </summary>
        public void UpdateHeaderTypeStatus(int statusId, bool isPickTicket = true)
        {
            // The setter raises the events for the status-dependent properties before Status is
            // updated, so handlers run at that moment still see the old Status text.
            InvMobileHeaderTypeStatusId = statusId;
            // Casts the id to the chosen enum and takes its member name. An id with no named
            // member gives its digits as text. The flag only picks which enum names the value; it
            // does not check or change the type id.
            Status = isPickTicket ? ((Enums.PickTicketTypeStatus)statusId).ToString() : ((Enums.CountSheetTypeStatus)statusId).ToString();
        }

        /// <summary>
        /// Object.Equals handles null on either side and compares boxed value types by value. The
        /// boolean result lets setters raise notifications for dependent properties only after a
        /// real change.
        /// </summary>
        private bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(storage, value))
                return false;

            // The field is stored before the event is raised, so handlers that read the property
            // get the new value.
            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Raised on the calling thread. When no handler is attached, nothing happens. A call
        /// without an argument uses the caller's member name.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
