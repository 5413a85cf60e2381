// Stand-in for Xamarin.Essentials VersionTracking: the versions and builds this app has run as, kept apart from the app's own preferences.
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Essentials
{
    public static class VersionTracking
    {
        const string SharedName = "versiontracking";
        static readonly List<string> versions = Record("versions", AppInfo.VersionString, out firstForVersion);
        static readonly List<string> builds = Record("builds", AppInfo.BuildString, out firstForBuild);
        static readonly bool firstForVersion;
        static readonly bool firstForBuild;

        public static void Track()
        {
        }

        public static bool IsFirstLaunchEver => firstForVersion && versions.Count == 1;

        public static bool IsFirstLaunchForCurrentVersion => firstForVersion;

        public static bool IsFirstLaunchForCurrentBuild => firstForBuild;

        public static string CurrentVersion => AppInfo.VersionString;

        public static string CurrentBuild => AppInfo.BuildString;

        public static string PreviousVersion => Previous(versions, CurrentVersion);

        public static string PreviousBuild => Previous(builds, CurrentBuild);

        public static string FirstInstalledVersion => versions.FirstOrDefault();

        public static string FirstInstalledBuild => builds.FirstOrDefault();

        public static IEnumerable<string> VersionHistory => versions.ToArray();

        public static IEnumerable<string> BuildHistory => builds.ToArray();

        static List<string> Record(string key, string current, out bool first)
        {
            var history = Preferences.Get(key, "", SharedName).Split('|').Where(v => v.Length > 0).ToList();
            first = !history.Contains(current);
            if (first)
            {
                history.Add(current);
                Preferences.Set(key, string.Join("|", history), SharedName);
            }
            return history;
        }

        /// <summary>
        /// History is kept in first-run order. With 1.0|2.0|3.0 recorded and 2.0 running again,
        /// LastIndexOf gives 1, so this returns 1.0. Xamarin.Essentials returns the next-to-last
        /// entry, 2.0, whichever version is running. With only the current entry recorded, index 0
        /// gives null in both.
        /// </summary>
        static string Previous(List<string> history, string current)
        {
            var index = history.LastIndexOf(current);
            return index > 0 ? history[index - 1] : null;
        }
    }
}
