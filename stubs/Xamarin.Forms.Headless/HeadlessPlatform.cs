// Stand-in for the phone platform that Xamarin.Forms runs on (not a renderer): platform services
// (timers, main-thread calls, ticker for animations, system resources), the page lifecycle a
// platform drives (Appearing/Disappearing of the app's main page) and the answer to DisplayAlert.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Headless
{
    public static class HeadlessPlatform
    {
        /// <summary>What the user presses on every alert: true is the accept button.</summary>
        public static bool AlertAnswer { get; set; } = true;

        /// <summary>Titles of the alerts shown, in order.</summary>
        public static List<string> Alerts { get; } = new List<string>();

        private static bool _initialized;

        private static readonly PropertyInfo PlatformEnabled =
            typeof(VisualElement).GetProperty("IsPlatformEnabled");

        public static void Init()
        {
            if (_initialized)
                return;
            _initialized = true;
            Device.PlatformServices = new PlatformServices();
            Device.Info = new HeadlessDeviceInfo();
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(HeadlessPlatform), Page.AlertSignalName, (page, args) =>
            {
                Alerts.Add(args.Title);
                args.SetResult(AlertAnswer);
            });
        }

        /// <summary>
        /// Shows the app as a platform does: the page on top (modal, navigation or shell) gets
        /// Appearing and the one it covers gets Disappearing, after every navigation.
        /// </summary>
        public static void Attach(Application app)
        {
            Page shown = null;
            NavigationPage navigationPage = null;
            Shell shell = null;

            void Refresh()
            {
                var top = app.MainPage?.Navigation.ModalStack.LastOrDefault()
                          ?? (app.MainPage as NavigationPage)?.CurrentPage
                          ?? (app.MainPage as Shell)?.CurrentPage
                          ?? app.MainPage;
                if (top == shown)
                    return;
                shown?.SendDisappearing();
                shown = top;
                // A platform enables the page it shows; pending alerts of that page go out then.
                if (shown != null)
                    PlatformEnabled.SetValue(shown, true);
                shown?.SendAppearing();
            }

            void Follow()
            {
                if (navigationPage != null)
                {
                    navigationPage.Pushed -= OnNavigation;
                    navigationPage.Popped -= OnNavigation;
                }
                if (shell != null)
                    shell.Navigated -= OnShellNavigated;
                navigationPage = app.MainPage as NavigationPage;
                shell = app.MainPage as Shell;
                if (navigationPage != null)
                {
                    navigationPage.Pushed += OnNavigation;
                    navigationPage.Popped += OnNavigation;
                }
                if (shell != null)
                    shell.Navigated += OnShellNavigated;
                Refresh();
            }

            void OnNavigation(object sender, NavigationEventArgs e) => Refresh();
            void OnShellNavigated(object sender, ShellNavigatedEventArgs e) => Refresh();

            app.ModalPushed += (s, e) => Refresh();
            app.ModalPopped += (s, e) => Refresh();
            app.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    Follow();
            };
            Follow();
        }

        private class HeadlessDeviceInfo : Xamarin.Forms.Internals.DeviceInfo
        {
            /// <summary>
            /// Fixed values where a platform reports the real screen: 1080 by 1920 pixels at scale
            /// 3.
            /// </summary>
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        private class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        private class HeadlessTicker : Ticker
        {
            private Timer _timer;

            protected override void EnableTimer() => _timer = new Timer(_ => SendSignals(16), null, 16, 16);

            protected override void DisableTimer()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        private class PlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => false;
            public string RuntimePlatform => "Headless";
            /// <summary>
            /// Always the light theme, whatever the system uses.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            /// <summary>
            /// Runs the action at once on the calling thread instead of queueing it for a UI
            /// thread, so its effects are visible when the call returns.
            /// </summary>
            public void BeginInvokeOnMainThread(Action action) => action();
            public Ticker CreateTicker() => new HeadlessTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
            {
                using (var md5 = MD5.Create())
                    return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "");
            }

            /// <summary>
            /// Every named font size is 14 and every native size 40 by 20, where a platform
            /// measures each element.
            /// </summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
            public Color GetNamedColor(string name) => Color.Default;
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
                new SizeRequest(new Size(40, 20));
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
                new HttpClient().GetStreamAsync(uri);
            /// <summary>
            /// No isolated storage here; opening a link and quitting do nothing.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            public void OpenUriAction(Uri uri) { }
            public void QuitApplication() { }

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                // Timer callbacks run on thread-pool threads, not on a main thread as on a
                // platform.
                timer = new Timer(_ =>
                {
                    if (!callback())
                        timer.Dispose();
                }, null, interval, interval);
            }
        }
    }
}
