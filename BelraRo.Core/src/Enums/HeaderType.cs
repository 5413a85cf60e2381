/*
 * Two header kinds: count sheet is 1, pick ticket is 2.
 */
namespace BelraRo.Core.Enums
{
    public enum HeaderType
    {
         CountSheet = 1,
         PickTicket= 2
    }
}
