using System;

namespace BelraRo.Enum
{
    /// <summary>
    /// Declared in BelraRo.Enum, not a ViewModels namespace; import BelraRo.Enum to use it.
    /// </summary>
    public enum ViewModelNotificationType
    {
        Refresh,
        Update,
        RoutingUpdate
    }
}
