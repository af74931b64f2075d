using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Evvoto.Mobile.Core.ViewModel;
using Evvoto.Mobile.Core.XamarinForms.Controls;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xunit;
using static Evvoto.Mobile.Core.XamarinForms.Tests.AppFixture;

namespace Evvoto.Mobile.Core.XamarinForms.Tests
{
    /// <summary>
    /// Shares the one AppFixture of the App collection, so the headless platform, services and
    /// shell exist before these tests, which run one at a time.
    /// </summary>
    [Collection("App")]
    public class ControlTests
    {
        public ControlTests(AppFixture app)
        {
        }

        private static SKCanvasView Canvas(ContentView view) => (SKCanvasView) view.Content;

        /// <summary>
        /// Per-channel match within a tolerance, for gradients whose sampled pixels only approach
        /// the end colours; a red of 230 still passes against 255 at the default 60.
        /// </summary>
        private static bool Near(SKColor actual, SKColor expected, int tolerance = 60) =>
            Math.Abs(actual.Red - expected.Red) <= tolerance && Math.Abs(actual.Green - expected.Green) <= tolerance &&
            Math.Abs(actual.Blue - expected.Blue) <= tolerance && Math.Abs(actual.Alpha - expected.Alpha) <= tolerance;

        /// <summary>Answers focus requests as a platform would, so Focus/Unfocus change IsFocused.</summary>
        private static T GrantFocus<T>(T element) where T : VisualElement
        {
            // Without a renderer nothing answers FocusChangeRequested and IsFocused stays false;
            // the handler writes the read-only IsFocused through its key and reports the request
            // as granted.
            element.FocusChangeRequested += (sender, args) =>
            {
                ((IElementController) element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, args.Focus);
                args.Result = true;
            };
            return element;
        }

        /// <summary>Puts a reactive control under a parent, which activates its bindings.</summary>
        private static T Activate<T>(T view) where T : View
        {
            new ContentView { Content = view };
            return view;
        }

        /// <summary>Shows a message, then clears it and sets another during the fade-out: the new one must stay shown.</summary>
        private static async Task ReplaceTheMessageDuringItsFadeOut(Label label, Action<string> setMessage)
        {
            setMessage("Required");
            await WaitFor(() => label.Text == "Required" && label.Opacity == 1);
            // Clearing starts the fade-out and the new message arrives before it ends; the 300 ms
            // wait lets that fade finish, so the check catches a new message the fade hid.
            setMessage("");
            setMessage("Too short");
            await Task.Delay(300);
            await WaitFor(() => label.Text == "Too short" && label.Opacity == 1);
        }

        [Fact]
        public void IconTintsTheIconAndDrawsFillAndOutline()
        {
            var icon = new Icon { Source = Icons.Tick, Color = Color.Red, FillColor = Color.Blue, OutlineColor = Color.Lime, OutlineWidth = 2, Size = 20 };
            var canvas = Canvas(icon);

            // Pixel lays out 20 by 40 units, a 60 by 120 pixel surface at density 3, so (30, 30)
            // is on the centre column in the upper quarter; the fill, outline and empty checks
            // reuse that paint.
            Assert.Equal(SKColors.Red, Pixel(canvas, 20, 40, 30, 30));
            Assert.Equal(SKColors.Blue, canvas.Snapshot.GetPixel(30, 80));
            Assert.Equal(SKColors.Lime, canvas.Snapshot.GetPixel(30, 2));
            Assert.Equal(SKColor.Empty, canvas.Snapshot.GetPixel(2, 110));
            // With nothing set, the icon requests 16 by 16 units even when unconstrained.
            Assert.Equal(new Size(16, 16), new Icon().Measure(double.PositiveInfinity, double.PositiveInfinity).Request);
        }

        [Fact]
        public void ImageStretchesAlignsAndTintsTheAppPicture()
        {
            var image = new Controls.Image { Source = "logo.png", Color = "#0000FF", VerticalAlignment = ImageAlignment.End };
            var canvas = Canvas(image);

            // Bottom-aligned under the default stretch, the picture leaves the top of the 60 by
            // 120 surface transparent while (30, 90) is tinted blue.
            Assert.Equal(SKColor.Empty, Pixel(canvas, 20, 40, 30, 30));
            Assert.Equal(SKColors.Blue, canvas.Snapshot.GetPixel(30, 90));

            // No new layout: setting Aspect alone must repaint, and Fill covers the top point too.
            image.Aspect = Aspect.Fill;
            Assert.Equal(SKColors.Blue, canvas.Snapshot.GetPixel(30, 30));
        }

        [Fact]
        public async Task ImageRepaintsOnlyWhileItHasAParent()
        {
            var image = new Controls.Image { Source = "logo.png" };
            var canvas = Canvas(image);
            canvas.Layout(new Rectangle(0, 0, 20, 20));
            var host = new ContentView { Content = image };
            var paints = 0;
            // The counter is attached after the layout paint, so it counts only repaints the image
            // makes on its own.
            canvas.PaintSurface += (sender, args) => paints++;
            await WaitFor(() => paints > 0);

            host.Content = null;
            // This wait lets repaints already under way finish before the count restarts; the next
            // 200 ms must then bring none.
            await Task.Delay(300);
            paints = 0;
            await Task.Delay(200);
            Assert.Equal(0, paints);

            host.Content = image;
            await WaitFor(() => paints > 0);
        }

        [Fact]
        public void ImageWithAMissingResourceThrows()
        {
            // The missing resource name is expected in the exception's ParamName, not its message.
            var error = Assert.Throws<ArgumentNullException>(() => new Controls.Image { Source = "missing.png" });

            Assert.Contains("missing.png does not exists", error.ParamName);
        }

        [Fact]
        public void GradientViewDrawsItsDirectionAndCornersAndTracksTouches()
        {
            var gradient = new GradientView { StartColor = Color.Red, EndColor = Color.Blue };
            var canvas = Canvas(gradient);

            // On the 60 by 60 surface the default direction puts red near the lower left and blue
            // near the upper right; UpToDown then runs red at the top to blue at the bottom.
            Assert.True(Near(Pixel(canvas, 20, 20, 8, 52), SKColors.Red));
            Assert.True(Near(canvas.Snapshot.GetPixel(52, 8), SKColors.Blue));

            gradient.GradientDirection = GradientDirection.UpToDown;
            gradient.CornerRadius = new Thickness(8);
            // The corner radius must leave the outermost corner pixel transparent.
            Assert.Equal(SKColor.Empty, canvas.Snapshot.GetPixel(1, 1));
            Assert.True(Near(canvas.Snapshot.GetPixel(30, 2), SKColors.Red));
            Assert.True(Near(canvas.Snapshot.GetPixel(30, 57), SKColors.Blue));

            ((ISKCanvasViewController) canvas).OnTouch(new SKTouchEventArgs(1, SKTouchAction.Pressed, SKPoint.Empty, true));
            Assert.True(gradient.IsTouching);
            ((ISKCanvasViewController) canvas).OnTouch(new SKTouchEventArgs(1, SKTouchAction.Released, SKPoint.Empty, false));
            Assert.False(gradient.IsTouching);
            // A wheel event changes neither IsTouching nor Handled.
            var wheel = new SKTouchEventArgs(1, SKTouchAction.WheelChanged, SKPoint.Empty, false);
            ((ISKCanvasViewController) canvas).OnTouch(wheel);
            Assert.False(gradient.IsTouching);
            Assert.False(wheel.Handled);
        }

        [Fact]
        public void PageShadowFadesFromStartToEndColour()
        {
            var shadow = new PageShadow { StartColor = Color.Black, EndColor = Color.White };

            // The top row stays near the start colour and row 34 is well toward white.
            Assert.True(Near(Pixel(shadow.CanvasView, 20, shadow.HeightRequest, 30, 2), SKColors.Black));
            Assert.True(shadow.CanvasView.Snapshot.GetPixel(30, 34).Red > 200);
        }

        [Fact]
        public void AdaptiveContainerSizesItsTemplateToADisplayShare()
        {
            var container = new AdaptiveContainer { DataTemplate = new DataTemplate(typeof(BoxView)), HeightDisplayPercentage = 0.75, WidthDisplayPercentage = 0.5 };

            Assert.Equal(180, container.WidthRequest);
            Assert.Equal(135, container.HeightRequest);
            Assert.Equal(135, container.Content.HeightRequest);
        }

        [Fact]
        public void LoyaltyContainerDrawsCircleAndRingUnderItsTemplateAndRunsCommandOnTap()
        {
            object parameter = null;
            var loyalty = new LoyaltyContainer
            {
                MainColor = Color.Green, BorderColor = Color.Yellow, BorderWidth = 2,
                DataTemplate = new DataTemplate(typeof(Label)), Command = new Command(p => parameter = p), CommandParameter = "card"
            };
            var canvas = Find<SKCanvasView>(loyalty, "CanvasBackground");

            // On the 60 by 60 surface of CanvasBackground: green in the middle, yellow near the
            // top edge, a transparent corner.
            Assert.Equal(SKColors.Green, Pixel(canvas, 20, 20, 30, 30));
            Assert.Equal(SKColors.Yellow, canvas.Snapshot.GetPixel(30, 2));
            Assert.Equal(SKColor.Empty, canvas.Snapshot.GetPixel(1, 1));
            Assert.IsType<Label>(Find<Grid>(loyalty, "MainContainer").Children.Single());
            // Each template change replaces the one child of MainContainer, and a null template
            // leaves it empty.
            loyalty.DataTemplate = new DataTemplate(typeof(BoxView));
            Assert.IsType<BoxView>(Find<Grid>(loyalty, "MainContainer").Children.Single());
            loyalty.DataTemplate = null;
            Assert.Empty(Find<Grid>(loyalty, "MainContainer").Children);

            ((TapGestureRecognizer) loyalty.GestureRecognizers[0]).SendTapped(loyalty);
            // The command runs during the tap itself, with CommandParameter as its argument.
            Assert.Equal("card", parameter);
        }

        [Fact]
        public async Task MyAccountCircleDetailDrawsTheCircleShowsTheNameAndRunsCommandOnTap()
        {
            object parameter = null;
            var circle = new MyAccountCircleDetail { CircleColor = Color.Purple, Command = new Command(p => parameter = p), CommandParameter = 7, BindingContext = new { FormatedName = "AB" } };
            var canvas = Find<SKCanvasView>(circle, "Circle");

            // 40 by 20 units is 120 by 60 pixels: the centre is purple and the point 5 pixels from
            // the left edge stays clear; the label shows FormatedName from the anonymous binding
            // context.
            Assert.Equal(SKColors.Purple, Pixel(canvas, 40, 20, 60, 30));
            Assert.Equal(SKColor.Empty, canvas.Snapshot.GetPixel(5, 30));
            Assert.Equal("AB", ((Grid) circle.Content).Children.OfType<Label>().Single().Text);

            ((TapGestureRecognizer) circle.GestureRecognizers[0]).SendTapped(circle);
            // Unlike LoyaltyContainer, this command may run after the tap returns, so the test
            // polls.
            await WaitFor(() => Equals(parameter, 7));
        }

        [Fact]
        public void OfferProgressDrawsTheRingForFromOfTo()
        {
            var progress = new OfferProgress { FromCount = 3, ToCount = 6, BehindColor = Color.Black, FrontColor = Color.Red, FillColor = Color.White };
            var ring = Find<SKCanvasView>(progress, "Ring");

            // On the 120 by 120 ring, 3 of 6 makes the right-edge point front-coloured while the
            // left edge stays behind-coloured and the centre is filled.
            Assert.Equal(SKColors.Red, Pixel(ring, 40, 40, 115, 60));
            Assert.Equal(SKColors.Black, ring.Snapshot.GetPixel(5, 60));
            Assert.Equal(SKColors.White, ring.Snapshot.GetPixel(60, 60));
            Assert.Equal("3", Find<Span>(progress, "FromText").Text);

            // At 0 the same right-edge point falls back to the behind colour, repainted by the
            // property change alone.
            progress.FromCount = 0;
            Assert.Equal(SKColors.Black, ring.Snapshot.GetPixel(115, 60));
        }

        [Fact]
        public void MenuCalendarLaysOutMondayFirstAndDisablesPastDays()
        {
            var calendar = new MenuCalendar();
            var today = DateTime.Today;

            Assert.Equal(DateTime.DaysInMonth(today.Year, today.Month), calendar.Days.Count);
            foreach (var day in calendar.Days)
            {
                // Columns run Monday to Sunday: (DayOfWeek + 6) % 7 maps Monday 1 to 0 and Sunday
                // 0 to 6. The row counts Sundays before the day, so if the 1st is a Sunday it sits
                // in row 0, column 6, and the 2nd in row 1, column 0. Only today and later days
                // are enabled.
                Assert.Equal(((int) day.DateTime.DayOfWeek + 6) % 7, Grid.GetColumn(day));
                Assert.Equal(Enumerable.Range(1, day.Day - 1).Count(d => new DateTime(today.Year, today.Month, d).DayOfWeek == DayOfWeek.Sunday), Grid.GetRow(day));
                Assert.Equal(day.DateTime >= today, day.IsEnabled);
            }
            Assert.Equal(today, calendar.Selected);
            Assert.True(calendar.Days[today.Day - 1].IsSelected);
        }

        [Fact]
        public void MenuCalendarSelectsATappedDayAndShowsBackOnlyAfterTheCurrentMonth()
        {
            var calendar = new MenuCalendar();
            var back = Find<VisualElement>(calendar, "MonthBack");
            Assert.False(back.IsVisible);

            // Back is hidden in the current month and shown one month ahead, where Days[9] is the
            // 10th.
            calendar.AddMonth.Execute(null);
            Assert.True(back.IsVisible);
            var day = calendar.Days[9];
            ((TapGestureRecognizer) day.GestureRecognizers[0]).SendTapped(day);
            var next = DateTime.Today.AddMonths(1);
            Assert.Equal(new DateTime(next.Year, next.Month, 10), calendar.Selected);
            Assert.True(day.IsSelected);

            // Going back to the current month hides back again.
            calendar.SubtractMonth.Execute(null);
            Assert.False(back.IsVisible);
            Assert.Equal(DateTime.Today.Month, calendar.Month);
        }

        [Fact]
        public void CheckBoxWithTextFlipsOnTapRunsCommandAndShowsText()
        {
            var vm = new CheckboxWithTextViewModel { Text = "Keep me signed in" };
            var ran = false;
            var check = Activate(new CheckBoxWithText { ViewModel = vm, Command = new Command(() => ran = true) });

            ((TapGestureRecognizer) check.GestureRecognizers[0]).SendTapped(check);

            Assert.Equal("Keep me signed in", Find<Label>(check, "Text").Text);
            // One tap flips IsChecked on the view model and runs Command at once.
            Assert.True(vm.IsChecked);
            Assert.True(ran);
        }

        [Fact]
        public void LocationControlShowsTheSelectedSiteAndRunsCommandOnTap()
        {
            var vm = new LocationControlViewModel { Selected = "Leeds" };
            object parameter = null;
            var location = Activate(new LocationControl { ViewModel = vm, Command = new Command(p => parameter = p), CommandParameter = "site" });

            // Changed after activation, so the label shows the binding is live.
            vm.Selected = "York";
            ((TapGestureRecognizer) location.GestureRecognizers[0]).SendTapped(location);

            Assert.Equal("York", Find<Label>(location, "Selected").Text);
            Assert.Equal("site", parameter);
        }

        [Fact]
        public void EntryUnderlinedBindsTheViewModelAndFollowsFocus()
        {
            var vm = new EntryUnderlinedViewModel { Text = "ann@example.org", Placeholder = "Email address", Title = "Email" };
            var control = Activate(new EntryUnderlined { ViewModel = vm });
            var entry = GrantFocus(Find<Entry>(control, "Entry"));

            Assert.Equal("ann@example.org", entry.Text);
            Assert.Equal("Email address", entry.Placeholder);
            Assert.Equal("Email", Find<Label>(control, "TitleLabel").Text);
            entry.Text = "bob@example.org";
            Assert.Equal("bob@example.org", vm.Text);

            // The view model's State and the entry's focus follow each other both ways, and a tap
            // on the whole control focuses the entry.
            vm.State = EntryState.Focused;
            Assert.True(entry.IsFocused);
            entry.Unfocus();
            Assert.Equal(EntryState.Normal, vm.State);
            ((TapGestureRecognizer) control.GestureRecognizers[0]).SendTapped(control);
            Assert.Equal(EntryState.Focused, vm.State);
            Assert.True(entry.IsFocused);
        }

        [Fact]
        public async Task EntryUnderlinedShowsValidationFadesTheMessageAndMovesFocusOnCompletion()
        {
            var vm = new EntryUnderlinedViewModel();
            var control = Activate(new EntryUnderlined { ViewModel = vm });
            var badge = Find<VisualElement>(control, "ValidationContainer");
            var tick = Find<Icon>(control, "ValidationTick");

            // Error shows the badge with CloseSquared, Validated swaps in Tick, Normal hides the
            // badge.
            vm.Validation = EntryValidation.Error;
            Assert.True(badge.IsVisible);
            Assert.Equal(Icons.CloseSquared, tick.Source);
            vm.Validation = EntryValidation.Validated;
            Assert.Equal(Icons.Tick, tick.Source);
            vm.Validation = EntryValidation.Normal;
            Assert.False(badge.IsVisible);

            await ReplaceTheMessageDuringItsFadeOut(Find<Label>(control, "ValidationLabel"), message => control.ValidationText = message);

            // Completing the inner entry must focus the element given as Next; GrantFocus lets
            // that focus register.
            var next = GrantFocus(new Entry());
            control.Next = next;
            ((IEntryController) Find<Entry>(control, "Entry")).SendCompleted();
            Assert.True(next.IsFocused);
        }

        [Fact]
        public async Task EntryDateUnderlinedWritesThePickedDateClearsWithTheBinAndShowsValidation()
        {
            var vm = new EntryUnderlinedViewModel();
            var control = Activate(new EntryDateUnderlined { ViewModel = vm });
            var badge = Find<VisualElement>(control, "ValidationContainer");
            var tick = Find<Icon>(control, "ValidationTick");
            var picker = Find<DatePicker>(control, "DatePicker");

            var culture = CultureInfo.CurrentCulture;
            // German culture is current while the date is set and uses dots, so the expected
            // slashes show the text does not follow the current culture; the culture is put back
            // before any assert can fail and leave it set.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            picker.Date = new DateTime(2000, 2, 1);
            CultureInfo.CurrentCulture = culture;
            Assert.Equal("01/02/2000", vm.Text);
            Assert.True(badge.IsVisible);
            Assert.Equal(Icons.Bin, tick.Source);

            var entry = Find<Entry>(control, "Entry");
            // Tapping the bin recognizer clears the text and hides the badge.
            Find<TapGestureRecognizer>(control, "TapClean").SendTapped(entry);
            Assert.Equal("", vm.Text);
            Assert.False(badge.IsVisible);

            // Valid shows the badge with Tick.
            vm.Validation = EntryValidation.Valid;
            Assert.True(badge.IsVisible);
            Assert.Equal(Icons.Tick, tick.Source);

            await ReplaceTheMessageDuringItsFadeOut(Find<Label>(control, "ValidationLabel"), message => control.ValidationText = message);
        }
    }
}
