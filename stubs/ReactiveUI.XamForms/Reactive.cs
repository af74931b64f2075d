// Stand-in for ReactiveUI.XamForms: pages and views that carry a typed ViewModel kept equal to
// their BindingContext, and the activation fetcher that ReactiveUI loads from this assembly by name
// so that WhenActivated runs: a page is active between Appearing and Disappearing, a view while it
// has a parent. ReactiveUI's main-thread scheduler is set to the Xamarin.Forms main thread.
#pragma warning disable CA2255
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reflection;
using ReactiveUI;
using Xamarin.Forms;

namespace ReactiveUI.XamForms
{
    public class ReactiveContentPage<TViewModel> : ContentPage, IViewFor<TViewModel> where TViewModel : class
    {
        public static readonly BindableProperty ViewModelProperty = BindableProperty.Create(nameof(ViewModel),
            typeof(TViewModel), typeof(ReactiveContentPage<TViewModel>), propertyChanged: (b, o, n) => b.BindingContext = n);

        public TViewModel ViewModel
        {
            get => (TViewModel) GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (TViewModel) value;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            ViewModel = BindingContext as TViewModel;
        }
    }

    public class ReactiveContentView<TViewModel> : ContentView, IViewFor<TViewModel> where TViewModel : class
    {
        public static readonly BindableProperty ViewModelProperty = BindableProperty.Create(nameof(ViewModel),
            typeof(TViewModel), typeof(ReactiveContentView<TViewModel>), propertyChanged: (b, o, n) => b.BindingContext = n);

        public TViewModel ViewModel
        {
            get => (TViewModel) GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (TViewModel) value;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            ViewModel = BindingContext as TViewModel;
        }
    }

    public class ActivationForViewFetcher : IActivationForViewFetcher
    {
        public int GetAffinityForView(Type view) =>
            typeof(Page).GetTypeInfo().IsAssignableFrom(view.GetTypeInfo()) ||
            typeof(View).GetTypeInfo().IsAssignableFrom(view.GetTypeInfo()) ? 10 : 0;

        public IObservable<bool> GetActivationForView(IActivatableView view)
        {
            if (view is Page page)
            {
                return Observable.Merge(
                        Observable.FromEventPattern(h => page.Appearing += h, h => page.Appearing -= h).Select(_ => true),
                        Observable.FromEventPattern(h => page.Disappearing += h, h => page.Disappearing -= h).Select(_ => false))
                    .DistinctUntilChanged();
            }

            var element = (Element) view;
            return Observable.FromEventPattern<System.ComponentModel.PropertyChangedEventHandler, System.ComponentModel.PropertyChangedEventArgs>(
                    h => element.PropertyChanged += h, h => element.PropertyChanged -= h)
                .Where(e => e.EventArgs.PropertyName == nameof(Element.Parent))
                .Select(_ => element.Parent != null)
                .StartWith(element.Parent != null)
                .DistinctUntilChanged();
        }
    }

    // The Xamarin.Forms main thread as Rx's main-thread scheduler: work goes through
    // Device.BeginInvokeOnMainThread, after the due time by Device.StartTimer.
    public class XamarinDispatcherScheduler : LocalScheduler
    {
        public override IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            var work = new SingleAssignmentDisposable();
            void Run() => Device.BeginInvokeOnMainThread(() =>
            {
                if (!work.IsDisposed)
                    work.Disposable = action(this, state);
            });
            if (dueTime <= TimeSpan.Zero)
                Run();
            else
                Device.StartTimer(dueTime, () =>
                {
                    Run();
                    return false;
                });
            return work;
        }
    }

    // ReactiveUI keeps its registration interface internal, so the fetcher and the main-thread
    // scheduler are registered when this assembly loads. Not named Registrations: ReactiveUI
    // creates a type of that name in each platform assembly it finds.
    public static class ModuleRegistration
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        public static void Register()
        {
            Splat.Locator.CurrentMutable.Register(() => new ActivationForViewFetcher(), typeof(IActivationForViewFetcher));
            RxApp.MainThreadScheduler = new XamarinDispatcherScheduler();
        }
    }
}
