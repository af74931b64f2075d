// Plays the app's part: starts the platform stand-in, registers the services, then drives each
// navigation job and opens each page and control of the library, printing what resulted.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Evvoto.Mobile.Core.Interfaces;
using Evvoto.Mobile.Core.Models.Api;
using Evvoto.Mobile.Core.ViewModel;
using Evvoto.Mobile.Core.XamarinForms;
using Evvoto.Mobile.Core.XamarinForms.Controls;
using Evvoto.Mobile.Core.XamarinForms.Converters;
using Evvoto.Mobile.Core.XamarinForms.DataTemplates;
using Evvoto.Mobile.Core.XamarinForms.Views;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Splat;
using Xamarin.CommunityToolkit.Initializer;
using Xamarin.Forms;
using Xamarin.Forms.Headless;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Assigned in Main only after the first navigation call. Top and Depth read it, so they
        /// must not run before that assignment.
        /// </summary>
        private static App _app;

        /// <summary>
        /// The newest page on the main page's navigation stack, or the main page itself when that
        /// stack is empty.
        /// </summary>
        private static Page Top => _app.MainPage.Navigation.NavigationStack.LastOrDefault() ?? _app.MainPage;

        /// <summary>
        /// FindByName looks up an x:Name in the element's name scope. A missing name gives null for
        /// these reference types, and an element of another type makes the cast throw.
        /// </summary>
        private static T Find<T>(Element page, string name) => (T) page.FindByName(name);

        public static async Task Main()
        {
            // The platform is initialised before any Xamarin.Forms element is built. Registration
            // runs before the first service lookup below.
            HeadlessPlatform.Init();
            App.Register(Console.WriteLine);
            // Runs the community toolkit's initialiser before any page that may use its controls
            // is built.
            new XCTInitCaller().CallInit();
            var nav = Locator.Current.GetService<INavigationService>();

            Console.WriteLine("== Navigation before Init");
            // SetMainPage is called before Init has been given an application, and the exception
            // message the service raises is printed. The run continues either way.
            try
            {
                await nav.SetMainPage<WebViewModel>(false);
            }
            catch (Exception e)
            {
                Console.WriteLine($"  refused: {e.Message}");
            }

            // The application is created and attached only after the refused call, then handed to
            // Init together with the shell type.
            _app = new App();
            HeadlessPlatform.Attach(_app);
            await nav.Init(_app, typeof(AppShell));

            Console.WriteLine("== SetMainPage");
            // The first view model is kept so the next step can print whether replacing the main
            // page disposed it.
            await nav.SetMainPage<WebViewModel>(false);
            var first = (BaseViewModel) _app.MainPage.BindingContext;
            Console.WriteLine($"  without navigation: {_app.MainPage.GetType().Name}");
            // With navigation true, the printed main page type and the Top page show how the new
            // page was wrapped.
            await nav.SetMainPage<VideoModel>(true);
            Console.WriteLine($"  with navigation: {_app.MainPage.GetType().Name} around {Top.GetType().Name}; previous view model disposed: {first.IsDisposed}");

            Console.WriteLine("== Push and Back");
            // Uses the three Push overloads in turn: by type, with a prepared view model, and with
            // a view model plus a page supplied by the caller.
            await nav.Push<WebViewModel>();
            var pushed = new VideoModel { Title = "Intro" };
            await nav.Push(pushed);
            await nav.Push(new WebViewModel { Title = "Own page" }, new Web());
            Console.WriteLine($"  stack after three pushes: {Depth()} ({string.Join(", ", _app.MainPage.Navigation.NavigationStack.Select(p => p.GetType().Name))})");
            // Taken before Back, so the print shows whether popping disposed the popped page's
            // view model.
            var newest = (BaseViewModel) Top.BindingContext;
            await nav.Back();
            Console.WriteLine($"  after Back: {Depth()}, popped view model disposed: {newest.IsDisposed}");

            Console.WriteLine("== PushModal / PopModal");
            // Modal pages sit on ModalStack, separate from NavigationStack, so the count is
            // printed before and after PopModal.
            await nav.PushModal<WebViewModel>(false);
            Console.WriteLine($"  modal stack: {_app.MainPage.Navigation.ModalStack.Count}");
            await nav.PopModal();
            Console.WriteLine($"  modal stack after pop: {_app.MainPage.Navigation.ModalStack.Count}");

            Console.WriteLine("== RemoveFromStack<VideoModel>");
            // The root page's view model, a VideoModel from the earlier
            // SetMainPage<VideoModel>(true). The print compares its disposal with the VideoModel
            // pushed later.
            var first2 = (BaseViewModel) _app.MainPage.Navigation.NavigationStack[0].BindingContext;
            nav.RemoveFromStack<VideoModel>();
            Console.WriteLine($"  stack: {string.Join(", ", _app.MainPage.Navigation.NavigationStack.Select(p => p.GetType().Name))}; first video model (the root) disposed: {first2.IsDisposed}, pushed one kept: {!pushed.IsDisposed}");

            Console.WriteLine("== Shell");
            // The cast below requires SetShell to leave a Shell as the main page.
            await nav.SetShell(1);
            var shell = (Shell) _app.MainPage;
            // The shell's CurrentItem is the tab bar, and that item's CurrentItem is the selected
            // section. Its Title is Home, Offers or Account, as built in AppShell.
            Console.WriteLine($"  MainPage: {shell.GetType().Name}, section {shell.CurrentItem.CurrentItem.Title}");
            await nav.SetShellIndex(2);
            Console.WriteLine($"  after SetShellIndex(2): section {shell.CurrentItem.CurrentItem.Title}");

            Console.WriteLine("== Reload");
            var recovered = false;
            // Reaches the third section's page through its ShellContent's logical child and takes
            // the BaseViewModel that AppShell set there. Recovered is watched to see whether
            // Reload runs it.
            var sectionVm = (BaseViewModel) shell.CurrentItem.Items[2].CurrentItem.LogicalChildren[0].BindingContext;
            sectionVm.Recovered.Subscribe(_ => recovered = true);
            await nav.Reload();
            Console.WriteLine($"  Recovered ran on the section's view model: {recovered}");

            Console.WriteLine("== Back blocked by IForbiddenCanBack");
            // ProfileViewModel is the type listed by ForbiddenCanBack, and ReadyToGoBack starts
            // false. The first Back therefore tests the block, and the second runs after the flag
            // is set.
            var profile = new ProfileViewModel();
            await nav.Push<WebViewModel>();
            await nav.Push(profile);
            await nav.Back();
            Console.WriteLine($"  ReadyToGoBack false: top is {shell.Navigation.NavigationStack.Last()?.GetType().Name}");
            profile.ReadyToGoBack = true;
            await nav.Back();
            Console.WriteLine($"  ReadyToGoBack true: top is {shell.Navigation.NavigationStack.Last()?.GetType().Name}");

            Console.WriteLine("== Back on an empty stack");
            // A new main page set without navigation gives the following Back an empty stack to
            // work on.
            await nav.SetMainPage<WebViewModel>(false);
            await nav.Back();
            Console.WriteLine($"  MainPage: {_app.MainPage.GetType().Name}");

            await Pages(nav);
            Controls();
            Converters();
        }

        /// <summary>
        /// Counts the pages on the main page's navigation stack.
        /// </summary>
        private static int Depth() => _app.MainPage.Navigation.NavigationStack.Count;

        private static async Task Pages(INavigationService nav)
        {
            // The pages below are pushed, so the main page is set with navigation first.
            await nav.SetMainPage<VideoModel>(true);

            Console.WriteLine("== Web");
            // The reported platform is set to Android before the page gets a pdf link, so the
            // printed source shows what the page does on that platform.
            Xamarin.Essentials.DeviceInfo.Platform = Xamarin.Essentials.DevicePlatform.Android;
            await nav.Push(new WebViewModel { Title = "Terms", Url = "https://example.org/terms" });
            var web = Top;
            var webView = Find<WebView>(web, "WebView");
            Console.WriteLine($"  title '{Find<Label>(web, "PageTitle").Text}', source {((UrlWebViewSource) webView.Source).Url}");
            ((IWebViewController) webView).SendNavigating(new WebNavigatingEventArgs(WebNavigationEvent.NewPage, null, "https://example.org/menu.pdf"));
            Console.WriteLine($"  on Android a pdf link opens {((UrlWebViewSource) webView.Source).Url}");
            await nav.Back();

            Console.WriteLine("== FullScreenWeb");
            await nav.Push(new FullScreenWebViewModel { Title = "Allergens", Url = "https://example.org/allergens" });
            var popup = Top;
            // Loader and WebView are found by x:Name. The navigating and navigated events are
            // raised by hand through IWebViewController, because no renderer fires them here.
            var loader = Find<VisualElement>(popup, "Loader");
            var popupWeb = Find<WebView>(popup, "WebView");
            ((IWebViewController) popupWeb).SendNavigating(new WebNavigatingEventArgs(WebNavigationEvent.NewPage, null, "https://example.org/allergens"));
            Console.WriteLine($"  title '{Find<Label>(popup, "PageTitle").Text}', source {((UrlWebViewSource) popupWeb.Source).Url}, loader shown while navigating: {loader.IsVisible}");
            ((IWebViewController) popupWeb).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, null, "https://example.org/allergens", WebNavigationResult.Success));
            // The pause lets any timed work the page starts after the navigated event finish
            // before the loader is read again.
            await Task.Delay(1600);
            Console.WriteLine($"  loader after the page loaded: {loader.IsVisible}");
            // UserInteraction.Handle completes when a handler registered by the view answers; with
            // no handler, ReactiveUI throws UnhandledInteractionException. The answer is printed
            // with the last alert the platform recorded.
            var popupAnswer = await ((FullScreenWebViewModel) popup.BindingContext).UserInteraction.Handle(new Evvoto.Mobile.Core.Interactions.InteractionRequest
            {
                InteractionType = Evvoto.Mobile.Core.Interactions.InteractionType.Alert, Title = "Allergens updated", Cancel = "OK"
            });
            Console.WriteLine($"  popup alert answered {popupAnswer}; alert shown: {HeadlessPlatform.Alerts.Last()}");
            await nav.Back();

            Console.WriteLine("== JudoWeb");
            // Subscribed before the push, so a reply the page passes to PaymentResponse reaches
            // response.
            var payment = new JudoWebViewModel { Source = "https://pay.example.org/session/42" };
            string response = null;
            payment.PaymentResponse.Subscribe(data => response = data);
            await nav.Push(payment);
            var judo = Top;
            var control = Find<PaymentWebView>(judo, "JudoWebViewControl");
            Console.WriteLine($"  source {((UrlWebViewSource) control.Source).Url}, loading shown: {Find<VisualElement>(judo, "Loading").IsVisible}");
            // InvokeAction feeds a JSON reply into the control. The prints before and after show
            // whether it reached PaymentResponse and whether Loading was turned off.
            control.InvokeAction("{\"result\":\"Success\"}");
            Console.WriteLine($"  PaymentResponse got {response}, loading shown: {Find<VisualElement>(judo, "Loading").IsVisible}");
            await nav.Back();

            Console.WriteLine("== Video");
            await nav.Push(new VideoModel { Title = "Our story", Url = "https://example.org/story.mp4" });
            Console.WriteLine($"  title '{Find<Label>(Top, "PageTitle").Text}', player source {Find<Xamarin.CommunityToolkit.UI.Views.MediaElement>(Top, "VideoPlayer").Source}");
            await nav.Back();

            Console.WriteLine("== PublicOurMenu");
            // Only AppName and SelectedSite are set. Load is not called here, so the categories
            // read after the push come from whatever the page itself loads.
            var menu = new PublicOurMenuViewModel { AppName = "Evvoto", SelectedSite = "Leeds, Briggate" };
            await nav.Push(menu);
            var menuPage = Top;
            Console.WriteLine($"  site '{Find<Label>(menuPage, "SelectedSite").Text}', categories: {string.Join(", ", menu.Categories.Select(c => c.Description))}");
            // The page's Products collection is read through its ItemsSource, which is the current
            // category's list with prices already formatted by Load.
            Console.WriteLine($"  products of {menu.SelectedCategory.Description}: {string.Join(", ", ((IEnumerable<MenuProductViewModel>) Find<CollectionView>(menuPage, "Products").ItemsSource).Select(p => p.Description + " " + p.Price))}");
            // Selecting the second category in the page's collection is read back through
            // menu.SelectedCategory and menu.Products, showing what the binding passed on. This
            // needs at least two categories.
            Find<CollectionView>(menuPage, "Categories").SelectedItem = menu.Categories[1];
            Console.WriteLine($"  after choosing {menu.SelectedCategory.Description}: {string.Join(", ", menu.Products.Select(p => p.Description))}");
            // Choosing a product makes the menu view model push a PublicProductDetailViewModel,
            // whose page Top then holds.
            Find<CollectionView>(menuPage, "Products").SelectedItem = menu.Products[0];

            Console.WriteLine("== PublicProductDetail");
            var detail = (PublicProductDetailViewModel) Top.BindingContext;
            var signedUp = false;
            detail.SignUp.Subscribe(_ => signedUp = true);
            // Taps are simulated by running each gesture recognizer's Command directly.
            Find<TapGestureRecognizer>(Top, "TapSignUp").Command.Execute(null);
            Console.WriteLine($"  opened {Top.GetType().Name} for {detail.Product.Description}, price label '{Find<Label>(Top, "Price").Text}', sign up ran: {signedUp}");
            Find<TapGestureRecognizer>(Top, "TapBack").Command.Execute(null);
            // The back command starts asynchronously and is not awaited, so a short pause lets the
            // pop finish before Top is read.
            await Task.Delay(100);
            Console.WriteLine($"  back: top is {Top.GetType().Name}");

            Console.WriteLine("== User interactions");
            // Asks the menu view model a Confirm question that the view's handler answers. Then
            // every alert recorded so far is listed.
            var menuAnswer = await menu.UserInteraction.Handle(new Evvoto.Mobile.Core.Interactions.InteractionRequest
            {
                InteractionType = Evvoto.Mobile.Core.Interactions.InteractionType.Confirm, Title = "Order?", Ok = "Yes", Cancel = "No"
            });
            Console.WriteLine($"  confirm answered {menuAnswer}; alerts shown: {string.Join(", ", HeadlessPlatform.Alerts)}");
        }

        /// <summary>
        /// Lays out the control's drawing canvas at its requested size, or 40 by 40 when no size is
        /// set, and reads one pixel from the snapshot. A ContentView is unwrapped to the canvas it
        /// holds.
        /// </summary>
        private static SKColor Pixel(View control, int x, int y)
        {
            // Headless: no renderer lays the control out, so its canvas is given the control's size.
            var canvas = control as SKCanvasView ?? (SKCanvasView) ((ContentView) control).Content;
            canvas.Layout(new Rectangle(0, 0, control.WidthRequest > 0 ? control.WidthRequest : 40, control.HeightRequest > 0 ? control.HeightRequest : 40));
            return canvas.Snapshot.GetPixel(x, y);
        }

        private static void Controls()
        {
            Console.WriteLine("== Drawn controls (pixel colours)");
            // Each drawn control is given colours, sampled at fixed pixels, and the colours found
            // there are printed.
            var icon = new Icon { Source = Evvoto.Mobile.Core.Icons.Tick, Color = Color.Red, Size = 20 };
            Console.WriteLine($"  Icon tinted red: {Pixel(icon, 30, 30)}");
            var image = new Evvoto.Mobile.Core.XamarinForms.Controls.Image { Source = "logo.png", Color = "#0000FF", WidthRequest = 20, HeightRequest = 20 };
            Console.WriteLine($"  Image tinted blue: {Pixel(image, 30, 30)}");
            // Building an Image with a resource name the app does not embed is caught as
            // ArgumentNullException, and its parameter name is printed.
            try
            {
                new Evvoto.Mobile.Core.XamarinForms.Controls.Image { Source = "missing.png" };
            }
            catch (ArgumentNullException e)
            {
                Console.WriteLine($"  Image with a missing resource: {e.ParamName}");
            }
            var gradient = new GradientView { StartColor = Color.Red, EndColor = Color.Blue, GradientDirection = GradientDirection.UpToDown, HeightRequest = 20 };
            Console.WriteLine($"  GradientView top {Pixel(gradient, 30, 1)}, bottom {Pixel(gradient, 30, 58)}");
            ((ISKCanvasViewController) gradient.Content).OnTouch(new SKTouchEventArgs(1, SKTouchAction.Pressed, SKPoint.Empty, true));
            // A single press is sent through the canvas controller, then IsTouching is read to
            // show whether the view tracked it.
            Console.WriteLine($"  GradientView IsTouching after a press: {gradient.IsTouching}");
            var shadow = new PageShadow { StartColor = Color.Black, EndColor = Color.White, WidthRequest = 20 };
            Console.WriteLine($"  PageShadow top {Pixel(shadow, 30, 2)}, bottom {Pixel(shadow, 30, 34)}");
            var loyalty = new LoyaltyContainer { MainColor = Color.Green, BorderColor = Color.Yellow, BorderWidth = 2, WidthRequest = 20, HeightRequest = 20 };
            var loyaltyCanvas = Find<SKCanvasView>(loyalty, "CanvasBackground");
            loyaltyCanvas.Layout(new Rectangle(0, 0, 20, 20));
            Console.WriteLine($"  LoyaltyContainer centre {loyaltyCanvas.Snapshot.GetPixel(30, 30)}, ring {loyaltyCanvas.Snapshot.GetPixel(30, 2)}");
            // FromCount 3 of ToCount 6 is half the count. The ring is sampled on its right side,
            // left side and centre to show which parts are drawn in which colour.
            var progress = new OfferProgress { FromCount = 3, ToCount = 6, BehindColor = Color.Black, FrontColor = Color.Red, FillColor = Color.White, WidthRequest = 40, HeightRequest = 40 };
            var ring = Find<SKCanvasView>(progress, "Ring");
            ring.Layout(new Rectangle(0, 0, 40, 40));
            Console.WriteLine($"  OfferProgress 3/6: right side {ring.Snapshot.GetPixel(115, 60)}, left side {ring.Snapshot.GetPixel(5, 60)}, centre {ring.Snapshot.GetPixel(60, 60)}");
            var circle = new MyAccountCircleDetail { CircleColor = Color.Purple };
            var circleCanvas = Find<SKCanvasView>(circle, "Circle");
            circleCanvas.Layout(new Rectangle(0, 0, 20, 20));
            Console.WriteLine($"  MyAccountCircleDetail centre {circleCanvas.Snapshot.GetPixel(30, 30)}");

            Console.WriteLine("== Other controls");
            // The display percentages 0.75 and 0.5 are printed as the width and height requests
            // the control derives from them.
            var adaptive = new AdaptiveContainer { HeightDisplayPercentage = 0.75, WidthDisplayPercentage = 0.5 };
            Console.WriteLine($"  AdaptiveContainer: {adaptive.WidthRequest} x {adaptive.HeightRequest}");
            var calendar = new MenuCalendar();
            Console.WriteLine($"  MenuCalendar: selected {calendar.Selected:d}, back shown {Find<VisualElement>(calendar, "MonthBack").IsVisible}");
            // AddMonth moves the calendar forward a month. The tenth day cell is then tapped
            // through its gesture recognizer, and the selected date and back-arrow visibility are
            // printed.
            calendar.AddMonth.Execute(null);
            var day = calendar.Days[9];
            ((TapGestureRecognizer) day.GestureRecognizers[0]).SendTapped(day);
            Console.WriteLine($"  next month: back shown {Find<VisualElement>(calendar, "MonthBack").IsVisible}, tapped day 10 -> selected {calendar.Selected:d}");
            // Each control is set as holder's content in turn, replacing the previous one, before
            // it is read.
            var holder = new ContentView();
            var checkVm = new CheckboxWithTextViewModel { Text = "Keep me signed in" };
            var check = new CheckBoxWithText { ViewModel = checkVm };
            holder.Content = check;
            ((TapGestureRecognizer) check.GestureRecognizers[0]).SendTapped(check);
            Console.WriteLine($"  CheckBoxWithText '{Find<Label>(check, "Text").Text}' checked after a tap: {checkVm.IsChecked}");
            var location = new LocationControl { ViewModel = new LocationControlViewModel { Selected = "Leeds" } };
            holder.Content = location;
            Console.WriteLine($"  LocationControl shows '{Find<Label>(location, "Selected").Text}'");
            var entryVm = new EntryUnderlinedViewModel { Text = "ann@example.org", Title = "Email", Instructions = "Your sign-in email" };
            var entry = new EntryUnderlined { ViewModel = entryVm };
            holder.Content = entry;
            // Validation is changed after the entry is built, so the printed badge visibility
            // reflects a change notification, not the starting value.
            entryVm.Validation = EntryValidation.Validated;
            Console.WriteLine($"  EntryUnderlined text '{Find<Entry>(entry, "Entry").Text}', title '{Find<Label>(entry, "TitleLabel").Text}', badge shown {Find<VisualElement>(entry, "ValidationContainer").IsVisible}");
            var dateVm = new EntryUnderlinedViewModel { Text = "01/02/2000" };
            var date = new EntryDateUnderlined { ViewModel = dateVm };
            holder.Content = date;
            Console.WriteLine($"  EntryDateUnderlined text '{Find<Entry>(date, "Entry").Text}'");
            // ProvideValue is called with no service provider.
            Console.WriteLine($"  DisplayPercentage 50: {new DisplayPercentageExtension { WidthPercentage = 50 }.ProvideValue(null)}");
            var scroll = new ScrollView { Content = new StackLayout { Children = { new Label() } } };
            // Checks that GetParentScroll, called on a label nested in a StackLayout, returns the
            // enclosing ScrollView.
            Console.WriteLine($"  GetParentScroll found: {((StackLayout) scroll.Content).Children[0].GetParentScroll() == scroll}");
            Console.WriteLine($"  BookTemplate card: {new BookTemplate().Content.GetType().Name}");
        }

        private static void Converters()
        {
            Console.WriteLine("== Converters");
            var allDay = new ApiSiteTime { startTime = "00:00", endTime = "23:59" };
            // Hours from 00:00 to 23:59 are passed to each site converter, with null target type,
            // parameter and culture.
            Console.WriteLine($"  opening time: {new SiteToOpeningTimeDisplay().Convert(allDay, null, null, null)}, daily: {new SiteToDailyOpeningTimesConverter().Convert(allDay, null, null, null)}");
            Console.WriteLine($"  status: {new SiteToOpeningStatusDisplayConverter().Convert(allDay, null, null, null)} {new SiteToOpeningStatusColourConverter().Convert(allDay, null, null, null)}");
            // The distance converters get the same double, so the text and its visibility can be
            // compared side by side.
            Console.WriteLine($"  distance: '{new NoDistanceToStringConverter().Convert(1.234, null, null, null)}', shown {new NoDistanceToStringVisibilityConverter().Convert(1.234, null, null, null)}");
            Console.WriteLine($"  favourite icon: {new IsFavouritedConverter().Convert(true, null, null, null)}, index colour: {new JallazoIndexToColourConverter().Convert(2, null, null, null)}");
        }
    }
}
