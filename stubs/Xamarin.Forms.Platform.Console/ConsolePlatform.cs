// Stands in for Xamarin.Forms' Android platform set-up (Forms.Init): device services, screen info and system resources for a console "device".
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Console
{
    public static class ConsolePlatform
    {
        public static MainLoop Loop { get; private set; }

        // Call on the thread that is to be the main thread, before the app is created.
        public static void Init()
        {
            Loop = new MainLoop();
            // A phone always has its documents folder; the app keeps its databases and files there.
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create);
            Essentials.MainThread.Context = Loop;
            Device.PlatformServices = new PlatformServices();
            Device.Info = new ScreenInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            // DependencyService looks for implementations once, in the loaded assemblies; XAML's resource loader lives in Xamarin.Forms.Xaml.
            _ = typeof(Xaml.Extensions).Assembly;
        }

        // Call once the app is created: the platform keeps its modal pages, as the Android head's does.
        public static void Attach(Application app) => ModalNavigation.Attach(app);

        class PlatformServices : IPlatformServices
        {
            static readonly HttpClient http = new HttpClient();

            public bool IsInvokeRequired => !Loop.IsMainThread;

            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action) => Loop.Post(_ => action(), null);

            public void StartTimer(TimeSpan interval, Func<bool> callback) => Loop.StartTimer(interval, callback);

            public void QuitApplication() => Loop.Quit();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
            {
                using (var md5 = MD5.Create())
                {
                    return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
                }
            }

            // Android's text sizes in device-independent units.
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    case NamedSize.Body: return 16;
                    case NamedSize.Caption: return 12;
                    case NamedSize.Header: return 96;
                    case NamedSize.Title: return 24;
                    case NamedSize.Subtitle: return 16;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name) => Color.Default;

            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                var response = await http.GetAsync(uri, cancellationToken);
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStreamAsync();
            }

            public void OpenUriAction(Uri uri) => System.Console.WriteLine("Opens " + uri);

            // Nothing is drawn, so nothing has a size of its own.
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();

            public Ticker CreateTicker() => throw new NotSupportedException("The console screen has no animations.");

            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("The console screen keeps no image cache.");
        }

        // A phone screen of 360 x 640 device-independent units at 3x.
        class ScreenInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);

            public override Size ScaledScreenSize => new Size(360, 640);

            public override double ScalingFactor => 3;
        }

        class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }
    }
}
