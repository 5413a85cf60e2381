using BelraRo.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Console;

namespace BelraRo.Host
{
    public static class Program
    {
        public static void Main()
        {
            var app = Start();
            new ConsoleScreen(app).Run();
        }

        // The Android head's part, on the calling thread, which becomes the main thread: the platform, the head's services, the app and its start.
        // Tests start the app the same way on a thread of their own, then run ConsolePlatform.Loop there.
        public static App Start()
        {
            ConsolePlatform.Init();
            DependencyService.Register<IBiometricAuthenticateService, BiometricAuthenticateService>();
            DependencyService.Register<IFileHelperService, FileHelperService>();
            var app = new App();
            Application.Current = app;
            ConsolePlatform.Attach(app);
            app.SendStart();
            return app;
        }
    }
}
