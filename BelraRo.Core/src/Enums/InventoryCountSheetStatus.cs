namespace BelraRo.Core.Enums
{
    /// <summary>
    /// New is zero, so a freshly created sheet with no status set reads as New.
    /// </summary>
    public enum InventoryCountSheetStatus
    {
        New=0,
        Submitted=1,
        SubmittedSuccessFully = 2,
        // Header status ids of a count sheet: a failed submit leaves it New, a sent one is MobileSubmitted.
        SubmittedFailed = (int)CountSheetTypeStatus.New,
        SubmittedPending = (int)CountSheetTypeStatus.MobileSubmitted,
        SubmitSucceed = (int)CountSheetTypeStatus.MobileSubmitted
    }
}
