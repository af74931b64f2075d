/*
 * Draws a soft shadow strip as a vertical linear gradient from StartColor to EndColor on a
 * SkiaSharp canvas, softened by an inner blur. Bindable properties hold the settings, and the
 * paint handler reads them on each redraw. Changing Sigma or Division invalidates the surface so
 * the handler runs again, while colour changes show on the next repaint.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
namespace Evvoto.Mobile.Core.XamarinForms.Controls
{
    public class PageShadow : ContentView
    {
        /// <summary>
        /// One canvas per control; the static property callbacks reach it through the cast
        /// bindable.
        /// </summary>
        public SKCanvasView CanvasView = new SKCanvasView();
        public PageShadow()
        {
            Content = CanvasView;
            // The gradient spans the canvas height, so this value sets the strip's thickness.
            HeightRequest = 12;
            CanvasView.PaintSurface += CanvasViewOnPaintSurface;
        }

        public static readonly BindableProperty StartColorProperty = BindableProperty.Create(nameof(StartColor),
            typeof(Color), typeof(PageShadow), Color.FromHex("#F0F0F0"), BindingMode.OneWay);

        public Color StartColor
        {
            get { return (Color)GetValue(StartColorProperty); }
            set { SetValue(StartColorProperty, value); }
            
        }
        public static readonly BindableProperty EndColorProperty = BindableProperty.Create(nameof(EndColor),
            typeof(Color), typeof(PageShadow), Color.FromHex("#FFFFFF"), BindingMode.OneWay);

        public Color EndColor
        {
            get { return (Color)GetValue(EndColorProperty); }
            set { SetValue(EndColorProperty, value); }

        }
        public static readonly BindableProperty SigmaProperty = BindableProperty.Create(nameof(Sigma),
            typeof(float), typeof(PageShadow), 1f, BindingMode.OneWay,
            propertyChanged: SigmaChanged);

        /// <summary>
        /// Invalidating queues a new PaintSurface pass that reads the new Sigma.
        /// </summary>
        private static void SigmaChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            ((PageShadow)bindable).CanvasView.InvalidateSurface();
        }

        public float Sigma
        {
            get { return (float)GetValue(SigmaProperty); }
            set { SetValue(SigmaProperty, value); }

        }

        /// <summary>
        /// Stop position of StartColor from 0 (top) to 1 (bottom). With 0.5 on a 24-pixel surface,
        /// rows 0 to 12 are solid StartColor, then the colour blends to EndColor at row 24.
        /// </summary>
        public static readonly BindableProperty DivisionProperty = BindableProperty.Create(nameof(Division),
            typeof(float), typeof(PageShadow), 0.5f, BindingMode.OneWay,
            propertyChanged: DivisionChanged);

        private static void DivisionChanged(BindableObject bindable, object oldvalue, object newvalue)
        {

           ((PageShadow)bindable).CanvasView.InvalidateSurface();
        }
   

        public float Division
        {
            get { return (float)GetValue(DivisionProperty); }
            set { SetValue(DivisionProperty, value); }

        }

        void CanvasViewOnPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            var info = e.Info;
            var surface = e.Surface;
            var canvas = surface.Canvas;
            canvas.Clear();
             using (var paint = new SKPaint())
            {
                paint.Style = SKPaintStyle.Fill;
                paint.IsAntialias = true;
                paint.Color = SKColor.Parse("#F0F0F0");
                var colors = new [] { StartColor.ToSKColor(), EndColor.ToSKColor()};
                var gradientStart = new SKPoint(0, 0);
                // Uses the surface's pixel height, not layout units.
                var gradientEnd = new SKPoint(0, info.Height);
                // Clamp fills the area above the Division stop with StartColor.
                using var shader = SKShader.CreateLinearGradient(gradientStart, gradientEnd, colors, new []{Division,1}, SKShaderTileMode.Clamp);
                paint.Shader = shader;

                // The inner blur softens the rectangle's edges inward, and a larger Sigma gives a
                // wider fade.
                using var blur = SKMaskFilter.CreateBlur(SKBlurStyle.Inner, Sigma);
                paint.MaskFilter = blur;
                canvas.DrawRect(info.Rect,paint);
                }
        }
    }
}
