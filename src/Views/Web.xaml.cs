/*
 * Shows a view model's URL in an embedded web view beneath a title bar whose text and back tap are
 * bound to that view model. The page loads whenever the binding context changes. While the page is
 * active, on Android any navigation to a link containing ".pdf" is redirected to Google's online
 * document viewer with the link appended.
 */
using System;
using System.Linq.Expressions;
using System.Reactive.Linq;
using Evvoto.Mobile.Core.ViewModel;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace Evvoto.Mobile.Core.XamarinForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Web : BaseView<WebViewModel>
    {
        public Web()
        {
            InitializeComponent();

            // This configures Application.Current, so the resize mode applies to the whole app and
            // not only this page.
            Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);

            // Bindings and the subscription are disposed through d when the page deactivates.
            this.WhenActivated(d =>
            {
                d(this.OneWayBind(ViewModel, vm => vm.Title, v => v.PageTitle.Text));
                d(this.BindCommand(ViewModel, vm => vm.Back, v => v.TapBack));
                d(
                    Observable
                        .FromEventPattern<WebNavigatingEventArgs>(x => WebView.Navigating += x,
                            x => WebView.Navigating -= x)
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Do(x =>
                        {
                            var url = x.EventArgs.Url;
                            // The viewer URL still contains ".pdf", so excluding docs.google.com
                            // stops it being wrapped again on the next Navigating event. The match
                            // is case-sensitive, so ".PDF" is not caught.
                            if (url.Contains(".pdf") && !url.Contains("docs.google.com"))
                            {
                                if (DeviceInfo.Platform.Equals(DevicePlatform.Android))
                                {
                                    WebView.Source = "https://docs.google.com/gview?embedded=true&url=" + url;
                                }
                            }
                        })
                        .Subscribe());
            });
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (ViewModel == null)
            {
                return;
            }

            // Each new view model reloads the web view from its Url.
            WebView.Source = ViewModel.Url;
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}
