using System;
using System.Linq;
using System.Threading.Tasks;
using Evvoto.Mobile.Core.Interfaces;
using Evvoto.Mobile.Core.XamarinForms;
using Example;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Splat;
using Xamarin.CommunityToolkit.Initializer;
using Xamarin.Forms;
using Xamarin.Forms.Headless;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Evvoto.Mobile.Core.XamarinForms.Tests
{
    /// <summary>Joins the library as the example does: platform, services, app, shell.</summary>
    public class AppFixture
    {
        public AppFixture()
        {
            HeadlessPlatform.Init();
            App.Register(_ => { });
            new XCTInitCaller().CallInit();
            App = new App();
            HeadlessPlatform.Attach(App);
            Navigation = Locator.Current.GetService<INavigationService>();
            Navigation.Init(App, typeof(AppShell)).Wait();
        }

        public App App { get; }

        public INavigationService Navigation { get; }

        public Page Top => App.MainPage.Navigation.NavigationStack.LastOrDefault() ?? App.MainPage;

        public static T Find<T>(Element element, string name) => (T) element.FindByName(name);

        /// <summary>Lays the canvas out at w x h and reads the pixel it rendered.</summary>
        public static SKColor Pixel(SKCanvasView canvas, double w, double h, int x, int y)
        {
            canvas.Layout(new Rectangle(0, 0, w, h));
            return canvas.Snapshot.GetPixel(x, y);
        }

        /// <summary>Waits up to 2 s for what the UI does after an animation or a command.</summary>
        public static async Task WaitFor(Func<bool> condition)
        {
            for (var i = 0; i < 20 && !condition(); i++)
                await Task.Delay(100);
            Assert.True(condition());
        }
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}
