/*
 * Two modes, Normal (zero, the default) and Inventory, held by IApp.ApplicationMode.
 */
namespace BelraRo.Enum
{
    public enum AppMode
    {
        Normal,
        Inventory   
    }
}
