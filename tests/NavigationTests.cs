/*
 * Drives the navigation service held by the shared app fixture and checks the resulting page
 * stacks, shell sections, modal stack and view-model disposal. Because every test uses the same
 * app, each one first sets a main page or shell before it navigates. The assertions tie view
 * models to views: WebViewModel to Web, VideoModel to Video, ProfileViewModel to ProfileView. The
 * dialog tests use HeadlessPlatform, whose Alerts list records the titles that were shown and
 * whose AlertAnswer is the reply a confirm gets.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Evvoto.Mobile.Core.Interactions;
using Evvoto.Mobile.Core.Interfaces;
using Evvoto.Mobile.Core.ViewModel;
using Evvoto.Mobile.Core.XamarinForms.Views;
using Example;
using Xamarin.Forms;
using Xamarin.Forms.Headless;
using Xunit;

namespace Evvoto.Mobile.Core.XamarinForms.Tests
{
    [Collection("App")]
    public class NavigationTests
    {
        private readonly AppFixture _app;

        public NavigationTests(AppFixture app) => _app = app;

        private INavigationService Nav => _app.Navigation;

        /// <summary>
        /// Reads the stack of whatever page is the main page at that moment, so it follows each
        /// SetMainPage.
        /// </summary>
        private int Depth => _app.App.MainPage.Navigation.NavigationStack.Count;

        [Fact]
        public async Task SetMainPageShowsThePageOrANavigationPageAndDisposesThePrevious()
        {
            // False shows the view itself as the main page, with no NavigationPage around it.
            await Nav.SetMainPage<WebViewModel>(false);
            var previous = (BaseViewModel) _app.App.MainPage.BindingContext;
            Assert.IsType<Web>(_app.App.MainPage);

            // True wraps the new view in a NavigationPage.
            await Nav.SetMainPage<VideoModel>(true);

            var root = Assert.IsType<NavigationPage>(_app.App.MainPage);
            Assert.IsType<Video>(root.CurrentPage);
            // Replacing the main page disposes the view model of the page it replaces.
            Assert.True(previous.IsDisposed);
        }

        [Fact]
        public async Task NavigationBeforeInitFails()
        {
            // This service never gets Init, so it has no app to navigate in.
            var fresh = new NavigationService();

            // Any push before Init throws a plain Exception carrying this exact message.
            var error = await Assert.ThrowsAsync<Exception>(() => fresh.Push<WebViewModel>());

            Assert.Equal("Set current app before start navigation", error.Message);
            // Init rejects a null app with ArgumentNullException.
            await Assert.ThrowsAsync<ArgumentNullException>(() => fresh.Init(null, typeof(AppShell)));
        }

        [Fact]
        public async Task PushFormsGrowTheStackAndBackDisposesTheNewest()
        {
            await Nav.SetMainPage<VideoModel>(true);
            // The three Push forms are by type, by a view model instance whose view is resolved,
            // and by a view model together with a given page, which receives it as BindingContext.
            await Nav.Push<WebViewModel>();
            var given = new VideoModel();
            await Nav.Push(given);
            var own = new WebViewModel();
            var page = new Web();
            await Nav.Push(own, page);

            // The root plus three pushes gives 4.
            Assert.Equal(4, Depth);
            Assert.Same(given, _app.App.MainPage.Navigation.NavigationStack[2].BindingContext);
            Assert.Same(own, page.BindingContext);

            // Back pops only the top page and disposes only its view model, leaving the one below
            // alive.
            await Nav.Back();

            Assert.Equal(3, Depth);
            Assert.True(own.IsDisposed);
            Assert.False(given.IsDisposed);

            // From depth 3 the first two Backs pop down to the root. The third finds only the
            // root, and afterwards the depth is 1 and the root's view model is not disposed.
            var root = (BaseViewModel) _app.App.MainPage.Navigation.NavigationStack[0].BindingContext;
            await Nav.Back();
            await Nav.Back();
            await Nav.Back();
            Assert.Equal(1, Depth);
            Assert.False(root.IsDisposed);
        }

        [Fact]
        public async Task BackOnAnEmptyStackRebuildsTheShell()
        {
            // False gives a main page with no NavigationPage, so there is nothing to pop.
            await Nav.SetMainPage<WebViewModel>(false);

            // With nothing to pop, Back replaces the main page with a new AppShell.
            await Nav.Back();

            Assert.IsType<AppShell>(_app.App.MainPage);
        }

        [Fact]
        public async Task SetShellAndSetShellIndexSelectTheSection()
        {
            // Indexes pick a section within the shell's current item: 1 is "Offers" and 2 is
            // "Account". SetShellIndex switches sections on the existing shell without building a
            // new one.
            await Nav.SetShell(1);
            var shell = (Shell) _app.App.MainPage;
            Assert.Equal("Offers", shell.CurrentItem.CurrentItem.Title);

            await Nav.SetShellIndex(2);

            Assert.Equal("Account", shell.CurrentItem.CurrentItem.Title);
        }

        [Fact]
        public async Task PopIsBlockedForAForbiddenViewModelUntilReadyToGoBack()
        {
            await Nav.SetShell();
            var shell = (Shell) _app.App.MainPage;
            await Nav.Push<WebViewModel>();
            var profile = new ProfileViewModel();
            await Nav.Push(profile);

            // While ReadyToGoBack is false, Back leaves ProfileView on top and does not dispose
            // its view model.
            await Nav.Back();
            Assert.IsType<ProfileView>(shell.Navigation.NavigationStack.Last());
            Assert.False(profile.IsDisposed);

            // Once the flag is set, the same Back pops down to Web.
            profile.ReadyToGoBack = true;
            await Nav.Back();
            Assert.IsType<Web>(shell.Navigation.NavigationStack.Last());
        }

        [Fact]
        public async Task PushModalAndPopModal()
        {
            await Nav.SetMainPage<VideoModel>(true);

            // The modal page goes on the main page's modal stack, not its navigation stack.
            await Nav.PushModal<WebViewModel>(false);
            Assert.IsType<Web>(_app.App.MainPage.Navigation.ModalStack.Single());

            await Nav.PopModal();
            Assert.Empty(_app.App.MainPage.Navigation.ModalStack);
        }

        [Fact]
        public async Task RemoveFromStackRemovesAndDisposesOnlyTheFirstMatch()
        {
            await Nav.SetMainPage<VideoModel>(true);
            var root = (BaseViewModel) _app.App.MainPage.Navigation.NavigationStack[0].BindingContext;
            await Nav.Push<WebViewModel>();
            var pushed = new VideoModel();
            await Nav.Push(pushed);

            // The search starts at the bottom, so the root Video is the first match. It is removed
            // and disposed, while the Video pushed later stays.
            Nav.RemoveFromStack<VideoModel>();

            Assert.Equal(new[] { typeof(Web), typeof(Video) }, _app.App.MainPage.Navigation.NavigationStack.Select(p => p.GetType()));
            Assert.True(root.IsDisposed);
            Assert.False(pushed.IsDisposed);
        }

        [Fact]
        public async Task ReloadRecoversTheSectionOrThePushedViewModel()
        {
            await Nav.SetShell(2);
            var shell = (Shell) _app.App.MainPage;
            // Goes from the shell's current item to the third section, then to its first logical
            // child, whose BindingContext is that section's view model.
            var section = (BaseViewModel) shell.CurrentItem.Items[2].CurrentItem.LogicalChildren[0].BindingContext;
            var sectionRecovered = false;
            section.Recovered.Subscribe(_ => sectionRecovered = true);

            // With only the shell showing, Reload recovers the selected section's view model.
            await Nav.Reload();
            Assert.True(sectionRecovered);

            var pushed = new WebViewModel();
            var pushedRecovered = false;
            pushed.Recovered.Subscribe(_ => pushedRecovered = true);
            await Nav.Push(pushed);
            // Once a page is pushed, Reload recovers the pushed view model.
            await Nav.Reload();
            Assert.True(pushedRecovered);
        }

        [Fact]
        public async Task BaseViewAnswersMessageAndConfirmWithAlertsAndOthersWithTrue()
        {
            await Nav.SetMainPage<VideoModel>(true);
            var vm = new ProfileViewModel();
            await Nav.Push(vm);
            // The shared Alerts list is cleared so only this test's alerts are counted.
            HeadlessPlatform.Alerts.Clear();

            // The page's handler shows Message and Confirm as alerts. Confirm returns AlertAnswer,
            // and Alert shows nothing and returns true.
            Assert.True(await vm.UserInteraction.Handle(new InteractionRequest { InteractionType = InteractionType.Message, Title = "Saved", Ok = "Yes", Cancel = "No" }));
            HeadlessPlatform.AlertAnswer = false;
            var confirmed = await vm.UserInteraction.Handle(new InteractionRequest { InteractionType = InteractionType.Confirm, Title = "Leave?", Ok = "Yes", Cancel = "No" });
            // The answer is set back to true before asserting, so a failed assert can't leave
            // false for the next test.
            HeadlessPlatform.AlertAnswer = true;
            Assert.False(confirmed);
            Assert.True(await vm.UserInteraction.Handle(new InteractionRequest { InteractionType = InteractionType.Alert, Title = "Unseen", Ok = "Yes", Cancel = "No" }));

            Assert.Equal(new[] { "Saved", "Leave?" }, HeadlessPlatform.Alerts);
        }

        [Fact]
        public async Task BasePopUpViewAnswersAlertAndConfirmWithAlertsAndOthersWithTrue()
        {
            await Nav.SetMainPage<VideoModel>(true);
            var vm = new FullScreenWebViewModel();
            await Nav.Push(vm);
            HeadlessPlatform.Alerts.Clear();

            // The pop-up handler is the reverse of the page's: Alert and Confirm are shown, and
            // Message is not shown and returns true.
            Assert.True(await vm.UserInteraction.Handle(new InteractionRequest { InteractionType = InteractionType.Alert, Title = "Updated", Ok = "Yes", Cancel = "No" }));
            HeadlessPlatform.AlertAnswer = false;
            var confirmed = await vm.UserInteraction.Handle(new InteractionRequest { InteractionType = InteractionType.Confirm, Title = "Close?", Ok = "Yes", Cancel = "No" });
            HeadlessPlatform.AlertAnswer = true;
            Assert.False(confirmed);
            Assert.True(await vm.UserInteraction.Handle(new InteractionRequest { InteractionType = InteractionType.Message, Title = "Unseen", Ok = "Yes", Cancel = "No" }));

            Assert.Equal(new[] { "Updated", "Close?" }, HeadlessPlatform.Alerts);
        }
    }
}
