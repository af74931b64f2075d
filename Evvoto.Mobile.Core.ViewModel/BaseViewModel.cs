using System;
using System.Reactive;
using System.Reactive.Disposables;
using Evvoto.Mobile.Core.Interactions;
using Evvoto.Mobile.Core.Interfaces;
using ReactiveUI;
using Splat;
using Xamarin.Forms;

namespace Evvoto.Mobile.Core.ViewModel
{
    public class BaseViewModel : ReactiveObject, IViewModel, IDisposable
    {
        protected readonly CompositeDisposable Disposables = new CompositeDisposable();

        public BaseViewModel()
        {
            UserInteraction = new Interaction<InteractionRequest, bool>();
            Recovered = ReactiveCommand.Create(() => { }).DisposeWith(Disposables);
        }

        /// <summary>Questions to the user, answered by the view.</summary>
        public Interaction<InteractionRequest, bool> UserInteraction { get; }

        /// <summary>Run when the app asks the current screen to reload.</summary>
        public ReactiveCommand<Unit, Unit> Recovered { get; }

        public bool IsDisposed => Disposables.IsDisposed;

        protected static INavigationService Navigation => Locator.Current.GetService<INavigationService>();

        /// <summary>Builds the view registered for this view model type and binds it.</summary>
        public Page GetView()
        {
            var view = ViewLocator.Current.ResolveView(this)
                       ?? throw new InvalidOperationException($"No view registered for {GetType().Name}");
            view.ViewModel = this;
            return (Page) view;
        }

        public void Dispose() => Disposables.Dispose();

        protected ReactiveCommand<Unit, Unit> BackCommand() =>
            ReactiveCommand.CreateFromTask(() => Navigation.Back()).DisposeWith(Disposables);
    }

    public class BaseUserViewModel : BaseViewModel
    {
        private bool _readyToGoBack;

        /// <summary>Until true, a page of a type listed by IForbiddenCanBack is not popped.</summary>
        public bool ReadyToGoBack
        {
            get => _readyToGoBack;
            set => this.RaiseAndSetIfChanged(ref _readyToGoBack, value);
        }
    }
}
