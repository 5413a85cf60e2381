// Stand-in for Xamarin.Essentials MainThread, Browser and FileSystem: the main thread is the platform stand-in's loop, the browser prints the address, app data lives under the user's local app data (or BELRARO_DATA_DIR).
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        internal static SynchronizationContext Context { get; set; }

        public static bool IsMainThread => Context != null && SynchronizationContext.Current == Context;

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread || Context == null)
            {
                action();
            }
            else
            {
                Context.Post(_ => action(), null);
            }
        }
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred,
        External
    }

    public static class Browser
    {
        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode)
        {
            Console.WriteLine("Browser opens " + uri);
            return Task.CompletedTask;
        }
    }

    public static class FileSystem
    {
        public static string AppDataDirectory => Directory.CreateDirectory(Environment.GetEnvironmentVariable("BELRARO_DATA_DIR")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BelraRo")).FullName;
    }
}
