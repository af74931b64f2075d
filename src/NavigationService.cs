/*
 * Drives page changes through the Xamarin.Forms Application's MainPage. Init stores the app and a
 * Shell type; SetMainPage, SetShell, Push, PushModal, Back and RemoveFromStack then build pages
 * from view models and swap or stack them. Most calls refresh the navigator from the current
 * MainPage through EnsureApp, so they must follow Init. View models of root and pushed pages are
 * kept in DisposableStack, newest last. Replacing the root disposes them all, while Back and
 * RemoveFromStack dispose one. Most steps are logged through the app center service. Each newly
 * built shell gets a handler that can cancel a pop for view model types listed by
 * IForbiddenCanBack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Evvoto.Mobile.Core.Interfaces;
using Evvoto.Mobile.Core.Models;
using Evvoto.Mobile.Core.ViewModel;
using ReactiveUI;
using Splat;
using Xamarin.Forms;

namespace Evvoto.Mobile.Core.XamarinForms
{
    /// <summary>
    /// Implementation for <see cref="INavigationService"/>
    /// </summary>
    public class NavigationService : INavigationService
    {
        #region Private Members

        /// <summary>
        /// Provides access on the app center service
        /// </summary>
        private readonly IAppCenterService _appCenter;

        /// <summary>
        /// Provides access on the navigation
        /// </summary>
        private INavigation _navigator;

        #endregion

        #region Properties

        /// <summary>
        /// Stores the current app
        /// </summary>
        private Application CurrentApp { get; set; }

        /// <summary>
        /// Stores the home
        /// </summary>
        private Type Home { get; set; }

        /// <summary>
        /// Current <see cref="Shell"/>
        /// </summary>
        private Shell _shell { get; set; }

        /// <summary>
        /// Stores the dispose view models list
        /// </summary>
        private List<BaseViewModel> DisposableStack { get; set; }

        #endregion
        
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationService"/>
        /// </summary>
        public NavigationService()
        {
            // Holds view models of pages shown since the last root change, in push order; the last
            // entry is treated as the current page's.
            DisposableStack = new List<BaseViewModel>();
            // Resolved once from Splat's locator and used without a null check, so the service
            // must be registered before this constructor runs.
            _appCenter = Locator.Current.GetService<IAppCenterService>();
        }

        #endregion
        
        #region Public Methods

        /// <summary>
        /// Inits the navigation service with a current app
        /// </summary>
        /// <param name="currentApp">Current app</param>
        /// <param name="shell">Initial shell</param>
        public Task Init(object currentApp, Type shell)
        {
            if (currentApp == null)
            {
                throw new ArgumentNullException("Use a not null app to init this service");
            }

            // The cast throws InvalidCastException if the object is not a Xamarin.Forms
            // Application.
            CurrentApp = (Application)currentApp;
            
            // Stored for SetShell, which creates an instance of this type, so it must be a Shell
            // subtype.
            Home = shell;
            
            _appCenter.GenerateReport(new AppCenterLogModel(Severity.Info,$"Init app: {DateTime.Now:F}"));
            
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public Task SetMainPage<T>(bool navigation) where T : class, IViewModel
        {
            From();
            
            // The navigator is read from the old MainPage here; it is read again from the new root
            // by the next call that runs EnsureApp.
            EnsureApp();
            
            var view = GetView<T>();

            _appCenter.GenerateReport(new AppCenterLogModel(Severity.Info,$"Navigate to: {view.BindingContext.GetType().Name}"));
            
            // With navigation true the page is wrapped in a NavigationPage, so later Push calls
            // have a stack to push onto. Otherwise the page becomes the root as is.
            CurrentApp.MainPage = !navigation ? view : new NavigationPage(view);
            
            // Disposes every recorded view model, including the previous root's, before the new
            // one is added. Adding first would dispose the page just shown.
            DisposeViewModels();
            
            // Entries are cast with as, so the view model is expected to derive from
            // BaseViewModel.
            DisposableStack.Add(view.BindingContext as BaseViewModel);
            
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public Task Push<T>(bool animated = false) where T : class, IViewModel
        {
            From();
            
            EnsureApp();
            
            var view = GetView<T>();
            
            // PushAsync is not awaited, so the returned task is already complete while the push
            // may still be running. The view model is recorded and logged right away.
            _navigator.PushAsync(view, animated);
            
            DisposableStack.Add(view.BindingContext as BaseViewModel);
            
            _appCenter.GenerateReport(new AppCenterLogModel(Severity.Info,$"Navigate to: {view.BindingContext.GetType().Name}"));
            
            return Task.CompletedTask;
        }
        
        /// <inheritdoc />
        public Task Push<T>(T viewModel, bool animated = false) where T : class, IViewModel
        {
            From();
            
            EnsureApp();
            
            // Uses the caller's instance as is instead of building one through reflection.
            var view = viewModel.GetView();

            _navigator.PushAsync(view, animated);
            
            DisposableStack.Add(view.BindingContext as BaseViewModel);

            _appCenter.GenerateReport(new AppCenterLogModel(Severity.Info,$"Navigate to: {view.BindingContext.GetType().Name}"));
            
            return Task.CompletedTask;
        }
        
        /// <inheritdoc />
        public Task Push<T>(T viewModel, object page, bool animated = false) where T : class, IViewModel
        {
            From();
            
            EnsureApp();
            
            // The page has to be a ContentPage or the cast throws; the given view model becomes
            // its BindingContext and is the one recorded.
            var contentPage = (ContentPage)page;
            
            contentPage.BindingContext = viewModel;
            
            _navigator.PushAsync(contentPage, animated);
            
            DisposableStack.Add(contentPage.BindingContext as BaseViewModel);

            _appCenter.GenerateReport(new AppCenterLogModel(Severity.Info,$"Navigate to: {contentPage.BindingContext.GetType().Name}"));
            
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public Task SetShell(int index = 0)
        {
            if (_shell != null) _shell = null;
            
            // Builds an array of nulls sized to the first declared constructor's parameter count,
            // so each constructor argument is passed as null. A parameterless constructor gets an
            // empty array.
            object[] parameters = new object[Home.GetTypeInfo().DeclaredConstructors.First().GetParameters().Count()];
            
            var shell = (Shell) Activator.CreateInstance(Home, parameters);
            
            _shell = shell;
            
            _appCenter.GenerateReport(new AppCenterLogModel(Severity.Info,$"Navigate to: Home"));
            
            // Index 0 keeps the shell's default section. A larger index selects that section of
            // the current item, for example 2 picks the third tab; an index past Items throws.
            if (index > 0)
                _shell.CurrentItem.CurrentItem = _shell.CurrentItem.Items[index];

            CurrentApp.MainPage = shell;
            
            // The handlers are attached to the new shell instance only, so each SetShell wires
            // them once for the shell it creates.
            ConfigureBackInterceptor();
            
            // The shell replaces every earlier page, so all recorded view models are disposed.
            // View models of the shell's own tabs are not added to the list.
            DisposeViewModels();
            
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public Task SetShellIndex(int index)
        {
            // Needs a prior SetShell, since _shell is only assigned there.
            _shell.CurrentItem.CurrentItem = _shell.CurrentItem.Items[index];
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public async Task Back(bool animated = false)
        {
            _appCenter.GenerateReport(new AppCenterLogModel(Severity.Info,$"Navigating back"));
            
            EnsureApp();

            // When the current MainPage's navigation stack holds no pages, Back rebuilds the shell
            // instead of popping.
            Page popped = null;
            if (_navigator.NavigationStack.Count == 0)
            {
                await SetShell();
            }
            else
            {
                popped = await _navigator.PopAsync(animated);
            }

            // The newest recorded view model is disposed and removed only when a page was popped.
            // After SetShell the list has just been cleared, and a root page that could not be
            // popped keeps its view model.
            if (popped != null && DisposableStack.Any())
            {
                var vm = DisposableStack.Last();
                vm.Dispose();
                DisposableStack.Remove(vm);
            }
        }

        /// <inheritdoc />
        public Task Reload()
        {
            EnsureApp();
            
            // The current section's Route is parsed as an integer index. A route that is not
            // numeric leaves itemIndex at 0, so the first section is used.
            int.TryParse(_shell.CurrentItem.CurrentItem.Route, out var itemIndex);

            // Takes the view model bound to the first logical child of that section's current
            // content.
            var vm = _shell.CurrentItem.Items[itemIndex].CurrentItem.LogicalChildren[0].BindingContext as BaseViewModel;
            
            if (DisposableStack.Any())
            {
                // A recorded pushed view model takes precedence over the shell tab's, so the page
                // on top is the one reloaded.
                vm = DisposableStack.Last();
            }

            // Sends a single Unit into the view model's Recovered command through ReactiveUI's
            // InvokeCommand.
            Observable.Return(Unit.Default).InvokeCommand(vm?.Recovered);

            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public void RemoveFromStack<T>() where T : IViewModel
        {
            EnsureApp();
            
            //we enumerate over the pages
            foreach (var current in _navigator.NavigationStack.ToList())
            {
                // The pages come from a copy of NavigationStack, so removing one inside the loop
                // does not disturb the enumeration.
                if (current != null)
                {
                    var vm = current.BindingContext;
                    
                    //if we find in stack page the same type as requested we remove it from the navigation stack
                    if (vm is T)
                    {
                        // Only the first page whose view model is a T is handled: it is removed
                        // from navigation, disposed and dropped from the list. The cast expects T
                        // to derive from BaseViewModel.
                        var bvm = (BaseViewModel)vm;
                        _navigator.RemovePage(current);
                        bvm.Dispose();
                        DisposableStack.Remove(bvm);
                        return;
                    }
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Gets the current view
        /// </summary>
        /// <returns>Returns the view</returns>
        private Page GetView<T>() where T : class, IViewModel
        {
            //we initialize the view model
            object[] parameters = new object[typeof(T).GetTypeInfo().DeclaredConstructors.First().GetParameters().Count()];
            // Same null-argument construction as SetShell. The view model then builds and binds
            // its own page through GetView.
            var viewModel = (T) Activator.CreateInstance(typeof(T), parameters);
            
            //get the current view
            return viewModel.GetView();
        }
        
        /// <summary>
        /// Ensure the current app before make some navigation stuff
        /// </summary>
        private void EnsureApp()
        {
            // Every navigation step except SetShell and SetShellIndex runs this first, so Init
            // must have been called.
            if (CurrentApp == null) {
                throw new Exception("Set current app before start navigation");
            }
        
            // Reads Navigation from whatever MainPage is set now, so _navigator follows root
            // changes; MainPage must already be assigned.
            _navigator = CurrentApp.MainPage.Navigation;
        }

        /// <summary>
        /// Dispose current view models on stack
        /// </summary>
        /// <returns></returns>
        private Task DisposeViewModels()
        {
            DisposableStack.ForEach(vm =>
            {
                vm.Dispose();
            });
            // Clearing after disposal keeps Back and Reload from touching view models that are
            // already disposed.
            DisposableStack.Clear();
            return Task.CompletedTask;
        }
        
        /// <summary>
        /// Attaches Navigating handlers to the current shell. A pop is cancelled while the top
        /// page's view model has a type listed by IForbiddenCanBack and is a BaseUserViewModel that
        /// is not yet ReadyToGoBack.
        /// </summary>
        private void ConfigureBackInterceptor()
        {
            _shell.Navigating += (sender, args) =>
            {
                if(args.Source == ShellNavigationSource.Pop)
                {
                    var lastView = _shell.Navigation.NavigationStack.Last();

                    // A null top entry lets the pop go ahead without any check.
                    if (lastView == null) return;
                    
                    var viewModel = lastView.BindingContext;
                    
                    // IForbiddenCanBack is resolved from the locator on every pop. Matching is by
                    // exact runtime type, so subclasses of a listed type are not blocked.
                    var isForbidden = Locator.Current.GetService<IForbiddenCanBack>().Types.Any(t => t == viewModel.GetType());
                    
                    if(viewModel is BaseUserViewModel userViewModel)
                    {
                        if(isForbidden && !userViewModel.ReadyToGoBack)
                        {
                            args.Cancel();
                        }
                    }
                }
            };

            _shell.Navigating += (sender, args) =>
            {
                if (args.Source == ShellNavigationSource.ShellSectionChanged)
                {
                    var index = _shell.CurrentItem.CurrentItem;
                }
            }; 
        }

        /// <summary>
        /// Appcenter log exit from current view model
        /// </summary>
        private void From()
        {
            // Logs the type of the newest recorded view model as the page being left; nothing is
            // logged when the list is empty.
            if (DisposableStack.Any())
            {
                _appCenter.GenerateReport(new AppCenterLogModel(Severity.Info,$"Navigating from: {DisposableStack.Last().GetType().Name}"));
            }
        }

        public Task PushModal<T>(bool animated) where T : class, IViewModel
        {
            From();
            
            EnsureApp();
            
            var view = GetView<T>();
            
            // Modal pages are not added to DisposableStack, so PopModal and Back do not dispose
            // their view models.
            _navigator.PushModalAsync(view, animated);
            
            _appCenter.GenerateReport(new AppCenterLogModel(Severity.Info,$"Navigate modal to: {view.BindingContext.GetType().Name}"));
            
            return Task.CompletedTask;
        }

        public async Task PopModal()
        {
            _appCenter.GenerateReport(new AppCenterLogModel(Severity.Info,$"Navigating modal back"));
            
            EnsureApp();
            
            // Awaited, unlike the pushes, so the returned task completes once the modal page is
            // removed.
            await _navigator.PopModalAsync();
        }

        #endregion
    }
}
