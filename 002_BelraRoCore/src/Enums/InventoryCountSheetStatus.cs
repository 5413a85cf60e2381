namespace BelraRo.Core.Enums
{
    /// <summary>
    /// New is zero, so a freshly created sheet with no status set reads as New.
    /// </summary>
    public enum InventoryCountSheetStatus
    {
        New=0,
        Submitted=1
    }
}
