/*
 * Single member: a new pick ticket detail has status 20.
 */
namespace BelraRo.Core.Enums
{
    public enum PickticketDetailsStatus
    {
        New = 20,
    }
}
