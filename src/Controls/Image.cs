/*
 * Shows a picture that is embedded as a resource in the running app's assembly, with a chosen
 * stretch, alignment and optional single-colour tint. The app service, found through Splat's
 * locator, supplies the assembly used to look up resources. Source changes decode the resource
 * into Bitmap; Aspect changes are turned into an ImageStretch value; alignment and colour changes
 * only ask for a repaint. A timer started in the constructor also invalidates the canvas about
 * every 33 ms while the control has a parent, so the surface is repainted continuously whether or
 * not anything changed; it stops once the control is removed and starts again when it is put back.
 */
using System;
using System.IO;
using Evvoto.Mobile.Core.Interfaces;
using Evvoto.Mobile.Core.XamarinForms.Controls;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Splat;
using Xamarin.Forms;

namespace Evvoto.Mobile.Core.XamarinForms.Controls
{
    public class Image : ContentView
    {
        private readonly IAppService _appService;
        private readonly string _localPath;
        private SKBitmap Bitmap;

        private SKCanvasView Canvas;

        /// <summary>
        /// Set only by SetAspect from Aspect, and passed to DrawBitmap on every paint.
        /// </summary>
        private ImageStretch ImageStretch { get; set; }

        /// <summary>
        /// Shared across paints; its ColorFilter is replaced whenever a tint colour is set and the
        /// paint is used only while Color is non-empty.
        /// </summary>
        private SKPaint Paint = new SKPaint() { IsAntialias = true };

        /// <summary>
        /// True while the repaint timer runs.
        /// </summary>
        private bool _repainting = true;

        private static readonly TimeSpan RepaintInterval = TimeSpan.FromSeconds(1f / 30);

        public Image()
        {
            // Requires an IAppService registered in Splat before any Image is created, since its
            // members are read straight away.
            _appService = Splat.Locator.Current.GetService<IAppService>();
            _localPath = _appService.AppDataDirectory;
            Canvas = new SKCanvasView();
            Content = Canvas;
            
            // Source is still empty during construction; the lookup runs once it is set.
            if (Source != null)
                SetBitmap();
            
            Canvas.PaintSurface += CanvasOnPaintSurface;

            Device.StartTimer(RepaintInterval, Repaint);
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent != null && !_repainting)
            {
                _repainting = true;
                Device.StartTimer(RepaintInterval, Repaint);
            }
        }

        private bool Repaint()
        {
            Canvas.InvalidateSurface();
            // Returning true keeps the timer repeating; once the control has no parent it returns
            // false, so the timer stops and no longer holds the control.
            return _repainting = Parent != null;
        }

        public static readonly BindableProperty SourceProperty = BindableProperty.Create(
            nameof(Source), typeof(ImageSource),
            typeof(Image), default(ImageSource), BindingMode.TwoWay, propertyChanged: SourceChanged);

        public ImageSource Source
        {
            get => (ImageSource) GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public static readonly BindableProperty AspectProperty = BindableProperty.Create(nameof(Aspect), typeof(Aspect),
            typeof(Image), Aspect.AspectFit, BindingMode.TwoWay, propertyChanged: AspectChanged);

        public Aspect Aspect
        {
            get => (Aspect) GetValue(AspectProperty);
            set => SetValue(AspectProperty, value);
        }

        public static readonly BindableProperty HorizontalAlignmentProperty = BindableProperty.Create(
            nameof(HorizontalAlignment), typeof(ImageAlignment),
            typeof(Image), ImageAlignment.Start, BindingMode.TwoWay, propertyChanged: CustomPropertyChanged);

        public ImageAlignment HorizontalAlignment
        {
            get => (ImageAlignment) GetValue(HorizontalAlignmentProperty);
            set => SetValue(HorizontalAlignmentProperty, value);
        }

        public static readonly BindableProperty VerticalAlignmentProperty = BindableProperty.Create(
            nameof(VerticalAlignment), typeof(ImageAlignment),
            typeof(Image), ImageAlignment.Start, BindingMode.TwoWay,
            propertyChanged: CustomPropertyChanged);

        public ImageAlignment VerticalAlignment
        {
            get => (ImageAlignment) GetValue(VerticalAlignmentProperty);
            set => SetValue(VerticalAlignmentProperty, value);
        }

        /// <summary>
        /// A hex colour string parsed by Color.FromHex at paint time; null or empty means draw
        /// without a tint.
        /// </summary>
        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(string), typeof(Image), default(string), BindingMode.TwoWay,
                propertyChanged: CustomPropertyChanged);

        public string Color
        {
            get => (string) GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        private static void SourceChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            ((Image) bindable).SetBitmap();
        }

        /// <summary>
        /// The resource name is the app assembly's simple name, ".Resources." and the name taken
        /// from Source, e.g. assembly "MyApp" and "logo.png" give "MyApp.Resources.logo.png".
        /// </summary>
        private void SetBitmap()
        {

            var assembly = _appService.CurrentApp;
            var assemblyname = assembly.GetName().Name;
            var name = $"{assemblyname}.Resources.{Source.GetName()}";

            using (var stream = assembly
                .GetManifestResourceStream(name))
            {
                // A missing resource throws here rather than leaving an empty bitmap.
                if (stream == null)
                {
                    throw new ArgumentNullException(
                        $"{Source.GetName()} does not exists on current App or is not an EmbeddedResource");
                }
                 
                Bitmap?.Dispose();
                Bitmap = SKBitmap.Decode(stream);
            }

            Canvas.InvalidateSurface();
        }

        private static void AspectChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            ((Image) bindable).SetAspect();
        }

        private static void CustomPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            ((Image) bindable).Canvas.InvalidateSurface();
        }

        /// <summary>
        /// Maps the Forms Aspect to the stretch mode: AspectFit to Uniform, AspectFill to
        /// UniformToFill, Fill to Fill; any other value throws.
        /// </summary>
        private void SetAspect()
        {
            switch (Aspect)
            {
                case Aspect.AspectFit:
                    ImageStretch = ImageStretch.Uniform;
                    break;
                case Aspect.AspectFill:
                    ImageStretch = ImageStretch.UniformToFill;
                    break;
                case Aspect.Fill:
                    ImageStretch = ImageStretch.Fill;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            Canvas.InvalidateSurface();
        }

        private void CanvasOnPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            if (Bitmap == null)
            {
                return;
            }

            var info = e.Info;
            var canvas = e.Surface.Canvas;
            
            canvas.Clear();
            
            var canvasRect = new SKRect(0, 0, info.Width, info.Height);

            if (!string.IsNullOrEmpty(Color))
            {
                // Each table maps every input to one channel of the parsed colour while alpha is
                // left unchanged, so the picture's opaque shape is painted in that single colour.
                var color = Xamarin.Forms.Color.FromHex(Color).ToSKColor();
                var redTable = new byte[256];
                var greenTable = new byte[256];
                var blueTable = new byte[256];
                
                for (var index = 0; index < 256; index++)
                {
                    redTable[index] = color.Red;
                    blueTable[index] = color.Blue;
                    greenTable[index] = color.Green;
                }

                Paint.ColorFilter = SKColorFilter.CreateTable(null, redTable, greenTable, blueTable);
            }
           
            
            // The tinted paint is passed only when Color is set; otherwise null is passed and the
            // bitmap is drawn with its own colours.
            canvas.DrawBitmap(Bitmap, canvasRect, ImageStretch, HorizontalAlignment, VerticalAlignment, string.IsNullOrEmpty(Color) ? null : Paint);
    
        }
    }
}
