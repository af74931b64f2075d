/*
 * Draws a pie-style progress ring on a SkiaSharp canvas and exposes eight bindable properties that
 * set its counts, colours, text size and ring width. A change to any of them goes through
 * AnyPropertyChanged to Setup, which recomputes the sweep angle and invalidates the canvas.
 * RingOnPaintSurface then redraws everything in three layers: a background disc, a wedge for the
 * progress, and an inner disc that hides the wedge's centre so only a ring shows. The count text
 * is bound in XAML straight to these properties, so the code here only repaints the ring.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SkiaSharp;
using SkiaSharp.Views.Forms;

namespace Evvoto.Mobile.Core.XamarinForms.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OfferProgress : ContentView
	{
		/// <summary>
		/// Every property registers the same change callback, so any change, even to a text colour
		/// or font size, triggers a full repaint of the ring.
		/// </summary>
		public static readonly BindableProperty FromCountProperty = BindableProperty.Create(
            nameof(FromCount), typeof(double), typeof(OfferProgress), 0.0, BindingMode.OneWay, null, AnyPropertyChanged);

        /// <summary>
        /// ToCount defaults to 9, so a control left unset shows progress out of 9.
        /// </summary>
        public static readonly BindableProperty ToCountProperty = BindableProperty.Create(
            nameof(ToCount), typeof(double), typeof(OfferProgress), 9.0, BindingMode.OneWay, null, AnyPropertyChanged);

	    public static readonly BindableProperty BehindColorProperty = BindableProperty.Create(
            nameof(BehindColor), typeof(Color), typeof(OfferProgress), Color.FromHex("#000000"), BindingMode.OneWay, null, AnyPropertyChanged);

	    public static readonly BindableProperty FrontColorProperty = BindableProperty.Create(
            nameof(FrontColor), typeof(Color), typeof(OfferProgress), Color.FromHex("#FFFFFF"), BindingMode.OneWay, null, AnyPropertyChanged);

        public static readonly BindableProperty FillColorProperty = BindableProperty.Create(
            nameof(FillColor), typeof(Color), typeof(OfferProgress), Color.FromHex("#FFFFFF"), BindingMode.OneWay, null, AnyPropertyChanged);

        public static readonly BindableProperty DisplayTextColorProperty = BindableProperty.Create(
            nameof(DisplayTextColor), typeof(Color), typeof(OfferProgress), Color.FromHex("#000000"), BindingMode.OneWay, null, AnyPropertyChanged);

	    public static readonly BindableProperty DisplayTextFontSizeProperty = BindableProperty.Create(
            nameof(DisplayTextFontSize), typeof(double), typeof(OfferProgress), 28.0, BindingMode.OneWay, null, AnyPropertyChanged);

	    public static readonly BindableProperty RingWidthProperty = BindableProperty.Create(
            nameof(RingWidth), typeof(double), typeof(OfferProgress), 3.0, BindingMode.OneWay, null, AnyPropertyChanged);

	    /// <summary>
	    /// Sweep angle of the progress wedge in degrees, from 0 to 360; RingOnPaintSurface reads it
	    /// when it draws.
	    /// </summary>
	    private float _sweepAngle = 0.0f;

		public OfferProgress()
		{
            InitializeComponent();
			// This has to come after InitializeComponent, because Ring is only created there.
			Ring.PaintSurface += this.RingOnPaintSurface;
		}

        public double FromCount
        {
            get
            {
                return (double)this.GetValue(FromCountProperty);
            }
            set
            {
                this.SetValue(FromCountProperty, value);
            }
        }

        public double ToCount
	    {
            get
            {
                return (double)this.GetValue(ToCountProperty);
            }
            set
            {
                this.SetValue(ToCountProperty, value);
            }
        }

        public Color BehindColor
        {
            get
            {
                return (Color)this.GetValue(BehindColorProperty);
            }
            set
            {
                this.SetValue(BehindColorProperty, value);
            }
        }

        public Color FrontColor
        {
            get
            {
                return (Color)this.GetValue(FrontColorProperty);
            }
            set
            {
                this.SetValue(FrontColorProperty, value);
            }
        }

        public Color FillColor
        {
            get
            {
                return (Color)this.GetValue(FillColorProperty);
            }
            set
            {
                this.SetValue(FillColorProperty, value);
            }
        }

        public Color DisplayTextColor
        {
            get
            {
                return (Color)this.GetValue(DisplayTextColorProperty);
            }
            set
            {
                this.SetValue(DisplayTextColorProperty, value);
            }
        }

        public double DisplayTextFontSize
        {
            get
            {
                return (double)this.GetValue(DisplayTextFontSizeProperty);
            }
            set
            {
                this.SetValue(DisplayTextFontSizeProperty, value);
            }
        }

        public double RingWidth
        {
            get
            {
                return (double)this.GetValue(RingWidthProperty);
            }
            set
            {
                this.SetValue(RingWidthProperty, value);
            }
        }

        private void Setup()
        {
            // The angle is recomputed while FromCount is positive and is 0 otherwise. For
            // example, FromCount 3 of ToCount 9 gives 360 / 9 * 3 = 120 degrees.
            // If ToCount is 0, the result is infinite and the clamp in the paint handler limits
            // it.
            if (FromCount > 0)
            {
                _sweepAngle = (float)(360.0 / ToCount * FromCount);
            }
            else
            {
                _sweepAngle = 0f;
            }

            // Invalidating schedules a PaintSurface event, and that is where the new angle is
            // drawn.
            Ring.InvalidateSurface();
        }

        private void RingOnPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            SKImageInfo info = e.Info;
            SKCanvas canvas = e.Surface.Canvas;

            // The canvas is redrawn from scratch on every paint, so old wedges must be cleared
            // first.
            canvas.Clear();

            // The shorter side sets the diameter so the circle fits and is centred in a non-square
            // canvas.
            var minLength = Math.Min(info.Height, info.Width);
            var radius = minLength / 2f;
            var center =
                new SKPoint(info.Width / 2f, info.Height / 2f);

            using (SKPaint behindPaint = new SKPaint())
            {
                behindPaint.Style = SKPaintStyle.Fill;
                behindPaint.Color = BehindColor.ToSKColor();
                behindPaint.IsAntialias = true;

                canvas.DrawCircle(center, radius, behindPaint);
            }

            using SKPaint paint = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                Color = FrontColor.ToSKColor(),
                IsAntialias = true
            };

            // These give the square that bounds the circle. For a 300 by 200 canvas, minLength is
            // 200 and radius is 100, so the rect runs from (50, 0) to (250, 200).
            var left = (info.Width - minLength) / 2f;
            var top = (info.Height - minLength) / 2f;
            var right = (info.Width / 2f) + radius;
            var bottom = (info.Height / 2f) + radius;

            SKRect rect = new SKRect(left, top, right, bottom);
            using (SKPath path = new SKPath())
            {
                path.MoveTo(center);
                // The path starts at the centre and the arc begins at -90 degrees, which is 12
                // o'clock, then sweeps clockwise; Close adds the line back to the centre to form a
                // wedge. The sweep is capped just below a full turn.
                path.ArcTo(rect, -90, _sweepAngle > 359.99 ? 359.99f : _sweepAngle, false);
                path.Close();

                canvas.DrawPath(path, paint);
            }

            // RingWidth is scaled by display density to get pixels; for example, 3 at density 2
            // leaves a ring 6 pixels wide between this disc and the outer edge.
            var fillCircleRadius = (radius - (float)(RingWidth * DeviceDisplay.MainDisplayInfo.Density));
            using (SKPaint fillPaint = new SKPaint())
            {
                fillPaint.Style = SKPaintStyle.Fill;
                fillPaint.Color = FillColor.ToSKColor();
                fillPaint.IsAntialias = true;

                canvas.DrawCircle(center, fillCircleRadius, fillPaint);
            }
        }

        /// <summary>
        /// A shared static callback: it casts the changed object back to the control and recomputes
        /// it.
        /// </summary>
        private static void AnyPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            ((OfferProgress)bindable).Setup();
        }
    }
}
