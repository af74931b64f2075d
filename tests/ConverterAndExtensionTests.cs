/*
 * Checks the value converters, markup extensions, view helpers and the book card template by
 * calling them directly, with no navigation involved. Each converter goes through the Convert
 * helper, so only the input value decides the output. The expected strings, colours and numbers
 * are literals, so any change to formatting, rounding or fallbacks shows up here. The constructor
 * ignores the fixture it receives; taking it puts the class in the "App" collection, which xUnit
 * runs one class at a time.
 */
using System;
using System.Linq;
using Evvoto.Mobile.Core.Models.Api;
using Evvoto.Mobile.Core.XamarinForms.Converters;
using Evvoto.Mobile.Core.XamarinForms.DataTemplates;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.CommunityToolkit.Initializer;
using Xamarin.Forms;
using Xunit;

namespace Evvoto.Mobile.Core.XamarinForms.Tests
{
    [Collection("App")]
    public class ConverterAndExtensionTests
    {
        public ConverterAndExtensionTests(AppFixture app)
        {
        }

        /// <summary>
        /// Target type, parameter and culture are all null, so converter behaviour that depends on
        /// them is not covered here.
        /// </summary>
        private static object Convert(IValueConverter converter, object value) => converter.Convert(value, null, null, null);

        /// <summary>
        /// Start and end are "HH:mm" strings, the same form the status cases build from the clock.
        /// </summary>
        private static ApiSiteTime Times(string start, string end) => new ApiSiteTime { startTime = start, endTime = end };

        [Fact]
        public void OpeningTimesAreShownOrADashWithoutTimes()
        {
            // A null site gives "-" rather than an empty string or an exception.
            Assert.Equal("-", Convert(new SiteToOpeningTimeDisplay(), null));
            // The display converter joins the times with a bare dash, while the daily converter
            // below puts spaces around it.
            Assert.Equal("08:00-17:30", Convert(new SiteToOpeningTimeDisplay(), Times("08:00", "17:30")));
            Assert.Equal("08:00 - 17:30", Convert(new SiteToDailyOpeningTimesConverter(), Times("08:00", "17:30")));
        }

        [Fact]
        public void StatusIsOpenAndGreenOnlyStrictlyInsideTheTimes()
        {
            // The current minute, used to build a window that starts and ends at the same moment.
            var now = DateTime.Now.ToString("HH:mm");
            // Status and colour must agree in every case: "Open" goes with green and "Closed" with
            // red. The 22:00–02:00 window must be closed at any hour the test runs, so a window is
            // not read as wrapping past midnight. The now–now window is closed, so a time equal to
            // a bound counts as outside.
            var cases = new[]
            {
                (times: (ApiSiteTime) null, status: "Closed", colour: "#FF0000"),
                (times: Times("00:00", "23:59"), status: "Open", colour: "#00FF00"),
                (times: Times("22:00", "02:00"), status: "Closed", colour: "#FF0000"),
                (times: Times(now, now), status: "Closed", colour: "#FF0000")
            };

            foreach (var (times, status, colour) in cases)
            {
                Assert.Equal(status, Convert(new SiteToOpeningStatusDisplayConverter(), times));
                Assert.Equal(colour, Convert(new SiteToOpeningStatusColourConverter(), times));
            }
        }

        [Fact]
        public void DistanceIsHiddenAtZeroAndOtherwiseShownInMiles()
        {
            // Zero gives empty text and a hidden label, while 1.234 is rounded to two decimals
            // with " mi" added and is shown.
            Assert.Equal("", Convert(new NoDistanceToStringConverter(), 0d));
            Assert.Equal(false, Convert(new NoDistanceToStringVisibilityConverter(), 0d));
            Assert.Equal("1.23 mi", Convert(new NoDistanceToStringConverter(), 1.234));
            Assert.Equal(true, Convert(new NoDistanceToStringVisibilityConverter(), 1.234));
        }

        [Fact]
        public void FavouriteAndIndexConvertersPickTheIconAndColour()
        {
            // True maps to Icons.Heart and false to Icons.HeartFilled.
            Assert.Equal(Icons.Heart, Convert(new IsFavouritedConverter(), true));
            Assert.Equal(Icons.HeartFilled, Convert(new IsFavouritedConverter(), false));

            // Ints 0 to 3 get four different colours. The int 4, the long 2 and null all fall back
            // to white, so a boxed long does not match even when its value is in range.
            var colours = new object[] { 0, 1, 2, 3, 4, 2L, null }.Select(i => Convert(new JallazoIndexToColourConverter(), i));
            Assert.Equal(new[] { "#179F93", "#F2B21F", "#93C100", "#2DA2EE", "#FFFFFF", "#FFFFFF", "#FFFFFF" }, colours);
        }

        [Fact]
        public void DisplayPercentageTakesAFractionOrAWholePercentage()
        {
            // A fraction of 0.5 gives 180, which puts the width being scaled at 360 in this test
            // setup.
            Assert.Equal(180, new DisplayPercentageExtension { WidthPercentage = 0.5 }.ProvideValue(null));

            // 50 is read as a whole percentage: it gives the same 180, and the property reads back
            // as 0.5, so values above 1 are stored as fractions.
            var percent = new DisplayPercentageExtension { WidthPercentage = 50 };
            Assert.Equal(180, percent.ProvideValue(null));
            Assert.Equal(0.5, percent.WidthPercentage);
        }

        [Fact]
        public void ViewHeightPercentageTakesAShareOfTheReferenceWidthAndNeedsAReference()
        {
            var reference = new BoxView();
            // Layout gives the box a 300 × 40 bounds without placing it on a page.
            reference.Layout(new Rectangle(0, 0, 300, 40));

            // 0.5 × 300 = 150, so the result comes from the reference's width and not its height
            // of 40.
            Assert.Equal(150, new ViewHeightPercentageExtension { Reference = reference, Percentage = 0.5 }.ProvideValue(null));
            // With no Reference set, ProvideValue throws ArgumentException instead of returning a
            // default.
            Assert.Throws<ArgumentException>(() => new ViewHeightPercentageExtension { Percentage = 0.5 }.ProvideValue(null));
        }

        [Fact]
        public void GetParentScrollFindsTheEnclosingScrollViewOrNull()
        {
            var label = new Label();
            var scroll = new ScrollView { Content = new StackLayout { Children = { label } } };

            // The lookup climbs past the StackLayout to the ScrollView, and a label with no parent
            // gives null.
            Assert.Same(scroll, label.GetParentScroll());
            Assert.Null(new Label().GetParentScroll());
        }

        [Fact]
        public void BookTemplateIsABoundCardAndXctInitRuns()
        {
            // Only the property names of this anonymous object matter to the template's bindings.
            var card = new BookTemplate { BindingContext = new { Build = "Leeds", CheckinText = "Check in 12:00", ReservationText = "Table for 2" } };

            var frame = Assert.IsType<Frame>(card.Content);
            // The reservation text must reach one of the labels inside the frame's grid.
            Assert.Contains("Table for 2", ((Grid) frame.Content).Children.OfType<Label>().Select(l => l.Text));

            new XCTInitCaller().CallInit();
            Assert.True(XCT.IsInitialized);
        }
    }
}
