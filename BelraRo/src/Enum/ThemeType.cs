/*
 * Theme choices; Dark is zero, so an unset ThemeType reads as Dark.
 */
using System;

namespace BelraRo.Enum
{
    public enum ThemeType
    {
		Dark,
		Light,
		DashboardPage
    }
}
