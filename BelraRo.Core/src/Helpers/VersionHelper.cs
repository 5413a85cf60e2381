using System;
using BelraRo.Core.Enums;
using Xamarin.Essentials;

namespace BelraRo.Core.Helpers
{
    /// <summary>
    /// Feature checks against the server version stored by BaseApi.GetCurrentVersion; no stored
    /// version counts as older than every threshold.
    /// </summary>
    public static class VersionHelper
    {
        public static bool CanSupportDifferentialSync() => CompareWith(new Version(5, 0, 0)) >= 0;

        public static bool CanSupportTileOredering() => CompareWith(new Version(5, 1, 0)) >= 0;

        public static int VersionCompare_5_0_14() => CompareWith(new Version(5, 0, 14));

        private static int CompareWith(Version threshold)
        {
            var stored = Preferences.Get(AppPreferences.WebApiVersion.ToString(), "").Trim();
            if (!Version.TryParse(stored.Contains(".") ? stored : stored + ".0", out var version))
            {
                return -1;
            }
            return new Version(version.Major, version.Minor, Math.Max(version.Build, 0)).CompareTo(threshold);
        }
    }
}
