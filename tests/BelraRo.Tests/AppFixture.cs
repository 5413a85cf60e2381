using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Console;
using Xunit;

namespace BelraRo.Tests
{
    // Starts the stub server on a loopback port and the app the way the host does, on a main thread of its own.
    public class AppFixture : IDisposable
    {
        readonly Process server;
        readonly Thread main;

        public string Root { get; } = Path.Combine(Path.GetTempPath(), "belraro-tests-" + Guid.NewGuid().ToString("N"));
        public string ServerUrl { get; }
        public App App { get; private set; }
        public List<string> Dialogs { get; } = new List<string>();
        // Answers for the next dialogs, in order: a button's text, or a prompt's text; without one an alert and an action sheet are cancelled.
        public ConcurrentQueue<string> Answers { get; } = new ConcurrentQueue<string>();
        // The stub server's log lines (one "Request starting ..." line per request).
        public ConcurrentQueue<string> ServerLog { get; } = new ConcurrentQueue<string>();

        public AppFixture()
        {
            Directory.CreateDirectory(Path.Combine(Root, "home"));
            Environment.SetEnvironmentVariable("HOME", Path.Combine(Root, "home"));
            Environment.SetEnvironmentVariable("BELRARO_DATA_DIR", Path.Combine(Root, "data"));
            var port = FreePort();
            ServerUrl = "http://127.0.0.1:" + port;
            Environment.SetEnvironmentVariable("BELRARO_ACCESS_URL", ServerUrl);
            var output = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/'));
            var repo = output.Parent.Parent.Parent.Parent.Parent.FullName;
            var serverDll = Path.Combine(repo, "stubs", "Server", "bin", output.Parent.Name, output.Name, "BelraRo.Server.dll");
            server = Process.Start(new ProcessStartInfo("dotnet", $"\"{serverDll}\" --urls {ServerUrl} --db \"{Path.Combine(Root, "server.db")}\"")
            {
                RedirectStandardOutput = true,
                UseShellExecute = false
            });
            server.OutputDataReceived += (s, e) => ServerLog.Enqueue(e.Data ?? "");
            server.BeginOutputReadLine();
            WaitForServer();

            var started = new ManualResetEventSlim();
            main = new Thread(() =>
            {
                App = BelraRo.Host.Program.Start();
                ConsolePlatform.Loop.Idle += new ConsoleScreen(App, TextReader.Null, TextWriter.Null).KeepAppearance;
                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (p, a) =>
                {
                    var answer = Answer($"{a.Title}: {a.Message}");
                    a.SetResult(a.Accept != null && (answer == a.Accept || (answer == null && a.Cancel == null)));
                });
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (p, a) => a.SetResult(Answer(a.Title) ?? a.Cancel));
                MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (p, a) => a.SetResult(Answer($"{a.Title}: {a.Message}")));
                started.Set();
                ConsolePlatform.Loop.Run();
            }) { IsBackground = true };
            main.Start();
            started.Wait();
        }

        string Answer(string text)
        {
            lock (Dialogs)
            {
                Dialogs.Add(text);
            }
            return Answers.TryDequeue(out var answer) ? answer : null;
        }

        public T Resolve<T>() => App.Container.Resolve<T>();

        // Runs the work on the main thread and waits for it.
        public async Task<T> OnMain<T>(Func<Task<T>> work)
        {
            var done = new TaskCompletionSource<T>();
            ConsolePlatform.Loop.Post(async _ =>
            {
                try
                {
                    done.SetResult(await work());
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            }, null);
            return await done.Task.WaitAsync(TimeSpan.FromSeconds(60));
        }

        public Task OnMain(Func<Task> work) => OnMain(async () => { await work(); return true; });

        public Task<T> OnMain<T>(Func<T> work) => OnMain(() => Task.FromResult(work()));

        // The page the user sees: the top modal page, else the main page, through navigation and flyout pages.
        public Page Shown => OnMain(() =>
        {
            var page = App.MainPage?.Navigation.ModalStack.LastOrDefault() ?? App.MainPage;
            while (true)
            {
                if (page is NavigationPage navigation && navigation.CurrentPage != null)
                {
                    page = navigation.CurrentPage;
                }
                else if (page is FlyoutPage flyout && flyout.Detail != null)
                {
                    page = flyout.Detail;
                }
                else
                {
                    return page;
                }
            }
        }).Result;

        // Waits until the shown page's view model is of the given type, and returns it.
        public async Task<T> WaitForViewModel<T>(int seconds = 30)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < until)
            {
                if (Shown?.BindingContext is T viewModel)
                {
                    return viewModel;
                }
                await Task.Delay(100);
            }
            throw new TimeoutException($"{typeof(T).Name} was not shown; the page is {Shown?.GetType().Name}; dialogs: {string.Join(" | ", Dialogs)}");
        }

        // The login page, after logging out the way the app does when one is logged in.
        public async Task<BelraRo.ViewModels.LoginViewModel> ToLoginPage()
        {
            // The app's logout closes the company's database, so the next login opens its own;
            // like the app, it waits until no sync or submission is using it, and the work the
            // last page started has ended (a query on a closed connection crashes natively).
            await WaitFor(() => !App.IsSyncInProgress && !App.IsSubmissionInProgress, 120);
            await Task.Delay(1000);
            await OnMain(() => { Resolve<BelraRo.Core.Interfaces.IAppDatabase>().RemoveSQLiteConnection(); return true; });
            if (Shown?.BindingContext is BelraRo.ViewModels.LoginViewModel shown)
            {
                return shown;
            }
            await OnMain(() =>
            {
                BelraRo.Core.Helpers.AuthHelper.SaveAndResetPrefeences();
                Resolve<BelraRo.Interfaces.INavigationService>().SetMainViewModel<BelraRo.ViewModels.LoginViewModel>();
                return true;
            });
            return await WaitForViewModel<BelraRo.ViewModels.LoginViewModel>();
        }

        // Logs in from the login page as a user would, and waits for the dashboard.
        public async Task<BelraRo.ViewModels.DashboardViewModel> Login(string login = "DEMO/jane", string password = "jane1234")
        {
            var viewModel = await ToLoginPage();
            await OnMain(() =>
            {
                viewModel.UserName = login;
                viewModel.Password = password;
                viewModel.LoginCommand.Execute(null);
                return true;
            });
            return await WaitForViewModel<BelraRo.ViewModels.DashboardViewModel>();
        }

        public async Task WaitFor(Func<bool> condition, int seconds = 30)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (!await OnMain(condition))
            {
                if (DateTime.UtcNow > until)
                {
                    throw new TimeoutException("Condition not met; dialogs: " + string.Join(" | ", Dialogs));
                }
                await Task.Delay(100);
            }
        }

        public async Task<HttpStatusCode> PostToServer(string path, string json)
        {
            using var client = new HttpClient();
            var response = await client.PostAsync(ServerUrl + path, new StringContent(json, Encoding.UTF8, "application/json"));
            return response.StatusCode;
        }

        void WaitForServer()
        {
            using var client = new HttpClient();
            for (var i = 0; i < 300; i++)
            {
                try
                {
                    client.GetAsync(ServerUrl + "/").Wait();
                    return;
                }
                catch (AggregateException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException("The stub server did not start.");
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            try
            {
                server.Kill(true);
            }
            catch (InvalidOperationException)
            {
            }
        }
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}
