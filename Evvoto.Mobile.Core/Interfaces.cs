/*
 * Declares the services the library looks up at run time. These cover navigation between view
 * model pages, report logging, the view model types whose pages hold off going back, and facts
 * about the running app. The app registers an implementation of each one. The interfaces hold no
 * behaviour themselves.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Evvoto.Mobile.Core.Models;
using Evvoto.Mobile.Core.ViewModel;

namespace Evvoto.Mobile.Core.Interfaces
{
    public interface INavigationService
    {
        Task Init(object currentApp, Type shell);
        Task SetMainPage<T>(bool navigation) where T : class, IViewModel;
        Task Push<T>(bool animated = false) where T : class, IViewModel;
        Task Push<T>(T viewModel, bool animated = false) where T : class, IViewModel;
        Task Push<T>(T viewModel, object page, bool animated = false) where T : class, IViewModel;
        Task SetShell(int index = 0);
        Task SetShellIndex(int index);
        Task Back(bool animated = false);
        Task Reload();
        /// <summary>
        /// Synchronous, and its constraint allows any IViewModel, unlike the push and modal
        /// methods, which also require a class.
        /// </summary>
        void RemoveFromStack<T>() where T : IViewModel;
        Task PushModal<T>(bool animated) where T : class, IViewModel;
        Task PopModal();
    }

    public interface IAppCenterService
    {
        void GenerateReport(AppCenterLogModel log);
    }

    /// <summary>View model types whose page may not be popped until they are ready to go back.</summary>
    public interface IForbiddenCanBack
    {
        IEnumerable<Type> Types { get; }
    }

    public interface IAppService
    {
        /// <summary>The app's assembly, which holds its embedded pictures.</summary>
        Assembly CurrentApp { get; }
        string AppDataDirectory { get; }
    }
}
