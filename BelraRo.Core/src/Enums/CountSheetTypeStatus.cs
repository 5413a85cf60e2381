/*
 * Count sheet statuses 11 to 13; InventoryCountSheetStatus reuses New and MobileSubmitted.
 */
namespace BelraRo.Core.Enums
{
    public enum CountSheetTypeStatus
    {
        New = 11,
        MobileSubmitted = 12,
        Delete = 13,
    }
}
