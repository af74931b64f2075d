// The app's part: the application with the library's resources, its shell and its services.
using System;
using System.Collections.Generic;
using System.Reflection;
using Evvoto.Mobile.Core.Interfaces;
using Evvoto.Mobile.Core.Models;
using Evvoto.Mobile.Core.ViewModel;
using Evvoto.Mobile.Core.XamarinForms;
using Evvoto.Mobile.Core.XamarinForms.Views;
using ReactiveUI;
using Splat;
using Xamarin.Forms;

namespace Example
{
    public class App : Application
    {
        public App()
        {
            // Merged in the constructor, before the navigation service builds any page, so pages
            // created later can resolve resources from it.
            Resources.MergedDictionaries.Add(new LibraryResources());
            // Splash page shown until the navigation service sets the first screen.
            MainPage = new ContentPage();
        }

        /// <summary>Registers the services and views the library looks up.</summary>
        public static void Register(Action<string> log)
        {
            // The constants and the lazy navigation singleton are shared by every lookup. Each
            // view registration builds a new page on every resolution, so a view model shown twice
            // gets two pages.
            var locator = Locator.CurrentMutable;
            locator.RegisterConstant<IAppCenterService>(new ConsoleAppCenter(log));
            locator.RegisterConstant<IAppService>(new AppService());
            locator.RegisterConstant<IForbiddenCanBack>(new ForbiddenCanBack());
            // Lazy: the navigation service is built only on its first lookup, after the constants
            // above are in place.
            locator.RegisterLazySingleton<INavigationService>(() => new NavigationService());
            // Each IViewFor<T> registration is what ReactiveUI's default ViewLocator finds for
            // BaseViewModel.GetView. A view model type without one makes GetView throw.
            locator.Register(() => new Web(), typeof(IViewFor<WebViewModel>));
            locator.Register(() => new FullScreenWeb(), typeof(IViewFor<FullScreenWebViewModel>));
            locator.Register(() => new JudoWeb(), typeof(IViewFor<JudoWebViewModel>));
            locator.Register(() => new Video(), typeof(IViewFor<VideoModel>));
            locator.Register(() => new PublicOurMenu(), typeof(IViewFor<PublicOurMenuViewModel>));
            locator.Register(() => new PublicProductDetail(), typeof(IViewFor<PublicProductDetailViewModel>));
            locator.Register(() => new ProfileView(), typeof(IViewFor<ProfileViewModel>));
        }
    }

    public class AppShell : Shell
    {
        public AppShell()
        {
            // Builds one tab bar with three sections. Each page gets its own plain BaseViewModel
            // as its binding context. Each Route is the item count taken before the add, so the
            // routes are 0, 1 and 2.
            var tabs = new TabBar();
            foreach (var name in new[] { "Home", "Offers", "Account" })
            {
                var page = new ContentPage { Title = name, BindingContext = new BaseViewModel() };
                tabs.Items.Add(new ShellSection
                {
                    Title = name,
                    Route = tabs.Items.Count.ToString(),
                    Items = { new ShellContent { Content = page } }
                });
            }
            Items.Add(tabs);
        }
    }

    /// <summary>A signed-in screen that may only be left once it says so.</summary>
    public class ProfileViewModel : BaseUserViewModel
    {
    }

    public class ProfileView : BaseView<ProfileViewModel>
    {
    }

    /// <summary>
    /// Writes report text to the given log action, indented and tagged with the report's severity.
    /// </summary>
    public class ConsoleAppCenter : IAppCenterService
    {
        private readonly Action<string> _log;

        public ConsoleAppCenter(Action<string> log) => _log = log;

        public void GenerateReport(AppCenterLogModel log) => _log($"  [report {log.Severity}] {log.Message}");
    }

    public class AppService : IAppService
    {
        public Assembly CurrentApp => typeof(App).Assembly;
        /// <summary>
        /// The system temp folder serves as the app data folder.
        /// </summary>
        public string AppDataDirectory => System.IO.Path.GetTempPath();
    }

    public class ForbiddenCanBack : IForbiddenCanBack
    {
        /// <summary>
        /// Only ProfileViewModel is listed, so under the IForbiddenCanBack contract only its pages
        /// wait for ReadyToGoBack before Back pops them.
        /// </summary>
        public IEnumerable<Type> Types => new[] { typeof(ProfileViewModel) };
    }
}
