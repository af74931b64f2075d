/*
 * Draws an embedded picture as a single-colour round icon, with an optional filled circle behind
 * it and an optional elliptical outline around it. Setting Source decodes the named resource from
 * the assembly that holds this control and keeps it in Bitmap. Every colour and width property,
 * and a new bitmap, invalidate the canvas, and CanvasOnPaintSurface rebuilds the whole image from
 * the current values. Size sets both requested dimensions, so the drawn area is square and the
 * fill and outline come out as circles.
 */
using System.Reflection;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace Evvoto.Mobile.Core.XamarinForms.Controls
{
    public class Icon : ContentView
    {
        /// <summary>
        /// Decoded picture; stays null until a non-empty Source is loaded, and painting does
        /// nothing while it is null.
        /// </summary>
        private SKBitmap Bitmap;
        private SKCanvasView Canvas;

        public Icon()
        {
            Canvas = new SKCanvasView();
            Content = Canvas;
            Canvas.PaintSurface += CanvasOnPaintSurface;
            // The Size callback runs only on a change, so the default size is requested here.
            HeightRequest = Size;
            WidthRequest = Size;
        }

        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(string),
            typeof(Icon), null, BindingMode.TwoWay, propertyChanged: SourceChanged);

        public string Source
        {
            get => (string) GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color),
            typeof(Icon), Color.White, BindingMode.TwoWay, propertyChanged: AnyPropertyChanged);

        public Color Color
        {
            get => (Color) GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public static readonly BindableProperty OutlineColorProperty = BindableProperty.Create(nameof(OutlineColor),
            typeof(Color),
            typeof(Icon), Color.Transparent, BindingMode.TwoWay, propertyChanged: AnyPropertyChanged);

        public Color OutlineColor
        {
            get => (Color) GetValue(OutlineColorProperty);
            set => SetValue(OutlineColorProperty, value);
        }

        public static readonly BindableProperty OutlineWidthProperty = BindableProperty.Create(nameof(OutlineWidth),
            typeof(float),
            typeof(Icon), 1.25f, BindingMode.TwoWay, propertyChanged: AnyPropertyChanged);

        public float OutlineWidth
        {
            get => (float) GetValue(OutlineWidthProperty);
            set => SetValue(OutlineWidthProperty, value);
        }

        public static readonly BindableProperty FillColorProperty = BindableProperty.Create(nameof(FillColor),
            typeof(Color),
            typeof(Icon), Color.Transparent, BindingMode.TwoWay, propertyChanged: AnyPropertyChanged);

        public Color FillColor
        {
            get => (Color) GetValue(FillColorProperty);
            set => SetValue(FillColorProperty, value);
        }

        /// <summary>
        /// Negative sizes are ignored; otherwise width and height requests both receive the same
        /// value so the icon stays square.
        /// </summary>
        private static void Sizechanged(BindableObject bindable, object oldvalue, object newvalue)
        {
           
            if ((double) newvalue < 0)
            {
                return;
            }
            
            var icon = (Icon) bindable;
            
            icon.HeightRequest = (double) newvalue;
            icon.WidthRequest = (double) newvalue;

            icon.Canvas.InvalidateSurface();
        }

        public static readonly BindableProperty SizeProperty = BindableProperty.Create(nameof(Size), typeof(double),
            typeof(Icon), 16d, BindingMode.TwoWay, propertyChanged: Sizechanged);

        public double Size
        {
            get => (double) GetValue(SizeProperty);
            set => SetValue(SizeProperty, value);
        }

        /// <summary>
        /// A null or empty Source is ignored, so the previously loaded bitmap keeps being drawn.
        /// </summary>
        private static void SourceChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (string.IsNullOrEmpty(newvalue as string))
            {
                return;
            }

            ((Icon) bindable).Load(newvalue + "");
        }

        private static void AnyPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
           ((Icon) bindable).Canvas.InvalidateSurface();
        }

        /// <summary>
        /// Resource names are built as the fixed namespace prefix plus the Source value, e.g.
        /// Source "star.png" reads "Evvoto.Mobile.Core.XamarinForms.Resources.star.png".
        /// </summary>
        private void Load(string newvalue)
        {
            var assembly = GetType().GetTypeInfo().Assembly;
            var name = "Evvoto.Mobile.Core.XamarinForms.Resources." + newvalue;
            using (var stream = assembly.GetManifestResourceStream(name))
            {
                Bitmap?.Dispose();
                Bitmap = SKBitmap.Decode(stream);
                Canvas.InvalidateSurface();
            }
        }

        private void CanvasOnPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            if (Bitmap == null)
            {
                return;
            }

            var info = e.Info;
            var canvas = e.Surface.Canvas;
            
            var imageRect = SKRect.Create(info.Size);
            
            canvas.Clear();
            
            using (var paint = new SKPaint())
            {
                // The Src blend mode replaces every pixel with transparent instead of blending
                // onto what is there.
                canvas.DrawColor(SKColors.Transparent, SKBlendMode.Src);
                if (FillColor != Color.Transparent)
                {
                    using (var fillPaint = new SKPaint())
                    {
                        fillPaint.Style = SKPaintStyle.Fill;
                        fillPaint.IsAntialias = true;
                        fillPaint.Color = FillColor.ToSKColor();
                        // Circle centred in the surface with radius half the width, so it touches
                        // the edges of a square surface.
                        canvas.DrawCircle(info.Width / 2f, info.Height / 2f, info.Width / 2f, fillPaint);
                    }
                }

                var color = Color.ToSKColor();
                // Every input value maps to the same channel value of Color, so each pixel takes
                // that colour outright while the null alpha table keeps its original transparency;
                // the picture's shape is kept and its colours are discarded.
                var redTable = new byte[256];
                var greenTable = new byte[256];
                var blueTable = new byte[256];
                
                for (var index = 0; index < 256; index++)
                {
                    redTable[index] = color.Red;
                    greenTable[index] = color.Green;
                    blueTable[index] = color.Blue;
                }

                paint.ColorFilter = SKColorFilter.CreateTable(null, redTable, greenTable, blueTable);
                paint.IsAntialias = true;
                
                var canvasRect = new SKRect(0, 0, info.Width, info.Height);
                // The bitmap is stretched uniformly and anchored at the top-left of the surface.
                canvas.DrawBitmap(Bitmap, canvasRect, ImageStretch.Uniform, ImageAlignment.Start, ImageAlignment.Start, paint);

                if (OutlineColor != Color.Transparent)
                {
                    using (var outlinePaint = new SKPaint())
                    {
                        outlinePaint.Style = SKPaintStyle.Stroke;
                        outlinePaint.IsAntialias = true;
                        outlinePaint.Color = OutlineColor.ToSKColor();
                        // The width is given in device-independent units and converted to pixels,
                        // e.g. 1.25 at density 2 gives 2.5 px.
                        outlinePaint.StrokeWidth = (float) (OutlineWidth * Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Density);

                        // A stroke is centred on its path, so the rectangle is shrunk by half the
                        // stroke width on each side to keep the whole line inside the surface
                        // (1.25 px for a 2.5 px stroke).
                        var offset = outlinePaint.StrokeWidth / 2;
                        
                        imageRect.Inflate(-offset, -offset);

                        // Radii of half the width and height turn the rounded rectangle into an
                        // ellipse, a circle when the surface is square.
                        canvas.DrawRoundRect(imageRect, info.Width / 2f, info.Height / 2f, outlinePaint);
                    }
                }
            }
        }
    }
}
