/*
 * Manual is 0; every other member's value equals its spelled-out number.
 */
namespace BelraRo.Core.Enums
{
    public enum SyncTime
    {
        Manual = 0,
        One = 1,
        Two = 2,
        Four = 4,
        Eight = 8,
    }
}
