/*
 * Shows the view model's Url in a full-screen web view with a bound title and back command, and
 * keeps a loader overlay up while pages load. Bindings and the navigation event subscriptions are
 * created on activation and disposed through the activation scope. The source is set from the
 * binding context rather than bound.
 */
using System;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Evvoto.Mobile.Core.ViewModel;
using Evvoto.Mobile.Core.XamarinForms.Controls;
using ReactiveUI;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evvoto.Mobile.Core.XamarinForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FullScreenWeb
    {
        public FullScreenWeb()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                d(this.OneWayBind(ViewModel, vm => vm.Title, v => v.PageTitle.Text));
                d(this.BindCommand(ViewModel, vm => vm.Back, v => v.TapBack));

                // Each navigation start resets the loader to fully opaque and visible, undoing any
                // earlier fade, on the main thread because UI properties change.
                d(Observable
                    .FromEventPattern<WebNavigatingEventArgs>(x => WebView.Navigating += x,
                        x => WebView.Navigating -= x)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Do(x =>
                    {
                        Loader.Opacity = 1;
                        Loader.IsVisible = true;
                    })
                    .Subscribe());
                // Only successful loads hide the loader, and Throttle waits until 1000 ms pass
                // with no further success, so a chain of redirects fades it once. A failed
                // navigation leaves the loader showing.
                d(Observable
                    .FromEventPattern<WebNavigatedEventArgs>(x => WebView.Navigated += x,
                        x => WebView.Navigated -= x)
                    .Where(x => x.EventArgs.Result == WebNavigationResult.Success)
                    .Throttle(TimeSpan.FromMilliseconds(1000d))
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Do(async x =>
                    {
                        // Visibility is cleared only after the fade finishes.
                        await Loader.FadeTo(0);
                        Loader.IsVisible = false;
                    })
                    .Subscribe());
            });
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The binding context may be cleared or not yet a view model, so there is no Url to
            // load.
            if (ViewModel == null)
                return;

            // Set on each context change, so a new view model reloads the page.
            WebView.Source = ViewModel.Url;
        }
    }
}
