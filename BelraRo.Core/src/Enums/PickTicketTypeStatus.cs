/*
 * Pick ticket statuses run from 21 to 36 without gaps, a range that overlaps neither count sheet
 * statuses 11 to 13 nor details status 20.
 */
namespace BelraRo.Core.Enums
{
    public enum PickTicketTypeStatus
    {
        New = 21,
        ToPick = 22,
        Recalled = 23,
        ReadyForPickup = 24,
        Rejected = 25,
        Submitted = 26,
        MobileSubmitted = 27,
        Picked = 28,
        ToRecall = 29,
        PendingApproval = 30,
        PartialPicked = 31,
        PartialPick = 32,
        ApprovedPicked = 33,
        ApprovedPickSubmitted = 34,
        SubmitSucceed = 35,
        Complete = 36
    }
}
