/*
 * Holds the app version string and a minimum app version number as writable static fields.
 */
using System;
namespace BelraRo.Core
{
    public static class EnterfaceAppVersion
    {
        public static string Version = "2.0";
        public static int MinimumAppVersion = 32000;
    }
}
