// Stand-in for Xamarin.Essentials AppInfo: the version and build of the app assembly (BelraRo, else the program itself); the system theme is light.
using System;
using System.Linq;
using System.Reflection;

namespace Xamarin.Essentials
{
    public enum AppTheme
    {
        Unspecified,
        Light,
        Dark
    }

    public static class AppInfo
    {
        static Version Version => (AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "BelraRo") ?? Assembly.GetEntryAssembly()).GetName().Version;

        public static string VersionString => Version.ToString(3);

        public static string BuildString => Version.Revision.ToString();

        public static AppTheme RequestedTheme => AppTheme.Light;
    }
}
