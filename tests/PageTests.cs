/*
 * Pushes each page with a prepared view model, then checks what its named controls show and how
 * they react to taps and web-view events. Controls are found by name through the fixture's Find,
 * the visible page is read from _app.Top, and WaitFor waits for changes that land asynchronously.
 * Web navigation is raised through IWebViewController, as a platform renderer would, so the page
 * handlers run without a browser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evvoto.Mobile.Core.Interfaces;
using Evvoto.Mobile.Core.ViewModel;
using Evvoto.Mobile.Core.XamarinForms.Controls;
using Evvoto.Mobile.Core.XamarinForms.Views;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using static Evvoto.Mobile.Core.XamarinForms.Tests.AppFixture;

namespace Evvoto.Mobile.Core.XamarinForms.Tests
{
    [Collection("App")]
    public class PageTests
    {
        private readonly AppFixture _app;

        public PageTests(AppFixture app) => _app = app;

        private INavigationService Nav => _app.Navigation;

        /// <summary>
        /// Casts the source, so it works only for a view whose Source is a UrlWebViewSource.
        /// </summary>
        private static string Url(WebView view) => ((UrlWebViewSource) view.Source).Url;

        /// <summary>Runs the page's back tap and checks that the navigation went back.</summary>
        private async Task TapBack(Page page)
        {
            // Runs the back recognizer's command with no parameter, then waits until the page is
            // no longer on top, so a back tap that does not navigate makes the test fail.
            Find<TapGestureRecognizer>(page, "TapBack").Command.Execute(null);
            await WaitFor(() => _app.Top != page);
        }

        [Fact]
        public async Task WebShowsTitleAndUrlAndGoesBack()
        {
            await Nav.SetMainPage<VideoModel>(true);
            await Nav.Push(new WebViewModel { Title = "Terms", Url = "https://example.org/terms" });
            var page = _app.Top;

            Assert.Equal("Terms", Find<Label>(page, "PageTitle").Text);
            Assert.Equal("https://example.org/terms", Url(Find<WebView>(page, "WebView")));
            await TapBack(page);
        }

        [Theory]
        [InlineData("Android", "https://docs.google.com/gview?embedded=true&url=https://example.org/menu.pdf")]
        [InlineData("iOS", "https://example.org/terms")]
        public async Task WebWrapsPdfLinksInTheViewerOnAndroidOnly(string platform, string expected)
        {
            // The page's navigating handler checks this platform value.
            DeviceInfo.Platform = platform == "Android" ? DevicePlatform.Android : DevicePlatform.iOS;
            await Nav.SetMainPage<VideoModel>(true);
            await Nav.Push(new WebViewModel { Url = "https://example.org/terms" });
            var view = Find<WebView>(_app.Top, "WebView");

            ((IWebViewController) view).SendNavigating(new WebNavigatingEventArgs(WebNavigationEvent.NewPage, null, "https://example.org/menu.pdf"));

            // On Android the .pdf link is sent to the Google Docs viewer, with the PDF's URL after
            // "url=". On iOS the source keeps the page's own URL.
            Assert.Equal(expected, Url(view));
        }

        [Fact]
        public async Task FullScreenWebShowsTheLoaderUntilASuccessfulNavigation()
        {
            await Nav.SetMainPage<VideoModel>(true);
            await Nav.Push(new FullScreenWebViewModel { Title = "Allergens", Url = "https://example.org/allergens" });
            var page = _app.Top;
            var view = Find<WebView>(page, "WebView");
            var loader = Find<VisualElement>(page, "Loader");
            Assert.Equal("Allergens", Find<Label>(page, "PageTitle").Text);
            Assert.Equal("https://example.org/allergens", Url(view));

            ((IWebViewController) view).SendNavigating(new WebNavigatingEventArgs(WebNavigationEvent.NewPage, null, Url(view)));
            // Navigating alone makes the loader visible.
            Assert.True(loader.IsVisible);
            ((IWebViewController) view).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, null, Url(view), WebNavigationResult.Failure));
            // The delay gives any asynchronous hide a chance to run, so the assert below shows
            // that a failed load keeps the loader visible.
            await Task.Delay(300);
            Assert.True(loader.IsVisible);
            ((IWebViewController) view).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, null, Url(view), WebNavigationResult.Success));
            // Only a successful navigation hides it.
            await WaitFor(() => !loader.IsVisible);

            await TapBack(page);
        }

        [Fact]
        public async Task JudoWebHandsTheSourceToTheControlAndItsDataToPaymentResponse()
        {
            await Nav.SetMainPage<VideoModel>(true);
            var vm = new JudoWebViewModel { Source = "https://pay.example.org/session/42" };
            string response = null;
            vm.PaymentResponse.Subscribe(data => response = data);
            await Nav.Push(vm);
            var control = Find<PaymentWebView>(_app.Top, "JudoWebViewControl");
            var loading = Find<VisualElement>(_app.Top, "Loading");
            // The view model's Source string becomes the payment control's URL, and the loading
            // view is visible until the control reports back.
            Assert.Equal("https://pay.example.org/session/42", Url(control));
            Assert.True(loading.IsVisible);

            // The control's action passes the JSON text unchanged to PaymentResponse and hides the
            // loading view.
            control.InvokeAction("{\"result\":\"Success\"}");

            Assert.Equal("{\"result\":\"Success\"}", response);
            Assert.False(loading.IsVisible);
        }

        [Fact]
        public async Task VideoShowsTitleAndPlaysTheUrl()
        {
            await Nav.SetMainPage<WebViewModel>(true);
            await Nav.Push(new VideoModel { Title = "Our story", Url = "https://example.org/story.mp4" });
            var page = _app.Top;

            Assert.Equal("Our story", Find<Label>(page, "PageTitle").Text);
            Assert.Equal("https://example.org/story.mp4", Find<MediaElement>(page, "VideoPlayer").Source.ToString());
            await TapBack(page);
        }

        [Fact]
        public async Task PublicOurMenuLoadsTheEmbeddedMenuAndOpensTheChosenProduct()
        {
            await Nav.SetMainPage<VideoModel>(true);
            // AppName chooses which embedded menu is loaded, and SelectedSite is bound to the
            // label.
            var vm = new PublicOurMenuViewModel { AppName = "Evvoto", SelectedSite = "Leeds" };
            await Nav.Push(vm);
            var page = _app.Top;
            var products = Find<CollectionView>(page, "Products");

            Assert.Equal("Leeds", Find<Label>(page, "SelectedSite").Text);
            Assert.Equal(new[] { "BREAKFAST", "DRINKS" }, vm.Categories.Select(c => c.Description));
            // At first the product list holds the two products of the first category.
            Assert.Equal(new[] { "Full English", "Porridge" }, ((IEnumerable<MenuProductViewModel>) products.ItemsSource).Select(p => p.Description));

            Find<CollectionView>(page, "Categories").SelectedItem = vm.Categories[1];
            // Selecting the second category narrows the list to its one product, priced £3.10.
            Assert.Equal("£3.10", ((IEnumerable<MenuProductViewModel>) products.ItemsSource).Single().Price);

            // Selecting a product pushes the detail page, whose view model holds the same product
            // instance.
            products.SelectedItem = vm.Products[0];
            var detail = Assert.IsType<PublicProductDetail>(_app.Top);
            Assert.Same(vm.Products[0], ((PublicProductDetailViewModel) detail.BindingContext).Product);
        }

        [Fact]
        public void PublicOurMenuWithoutItsMenuFileFails()
        {
            // The page is never pushed, and SendAppearing runs its appearing handler directly.
            var page = new PublicOurMenu { ViewModel = new PublicOurMenuViewModel { AppName = "Nowhere" } };

            var error = Assert.Throws<ArgumentNullException>(() => page.SendAppearing());

            // With no menu file for this AppName, appearing throws ArgumentNullException for a
            // null "stream".
            Assert.Equal("stream", error.ParamName);
        }

        [Fact]
        public async Task PublicProductDetailShowsTheProductAndRunsSignUpAndBack()
        {
            await Nav.SetMainPage<VideoModel>(true);
            var vm = new PublicProductDetailViewModel { Product = new MenuProductViewModel { Description = "Porridge", Price = "£4.25" } };
            var signedUp = false;
            vm.SignUp.Subscribe(_ => signedUp = true);
            await Nav.Push(vm);
            var page = _app.Top;

            // The price string is bound to the Price label as given.
            Assert.Equal("£4.25", Find<Label>(page, "Price").Text);
            // The sign-up tap publishes on the SignUp observable before the back tap is checked.
            Find<TapGestureRecognizer>(page, "TapSignUp").Command.Execute(null);
            Assert.True(signedUp);
            await TapBack(page);
        }
    }
}
