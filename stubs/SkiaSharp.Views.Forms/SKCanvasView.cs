// Stand-in for SkiaSharp.Views.Forms, in place of its platform renderer: InvalidateSurface raises
// PaintSurface on a real raster SKSurface sized from Width/Height times the display density, and
// keeps the drawn pixels in Snapshot; touches reach Touch through ISKCanvasViewController.
using System;
using SkiaSharp;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
    }

    public enum SKTouchAction
    {
        Entered,
        Pressed,
        Moved,
        Released,
        Cancelled,
        Exited,
        WheelChanged
    }

    public class SKTouchEventArgs : EventArgs
    {
        public SKTouchEventArgs(long id, SKTouchAction type, SKPoint location, bool inContact)
        {
            Id = id;
            ActionType = type;
            Location = location;
            InContact = inContact;
        }

        public long Id { get; }
        public SKTouchAction ActionType { get; }
        public SKPoint Location { get; }
        public bool InContact { get; }
        public bool Handled { get; set; }
    }

    public interface ISKCanvasViewController
    {
        void OnTouch(SKTouchEventArgs e);
    }

    public class SKCanvasView : View, ISKCanvasViewController
    {
        private readonly object _lock = new object();

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;
        public event EventHandler<SKTouchEventArgs> Touch;

        public bool EnableTouchEvents { get; set; }

        /// <summary>The pixels of the last paint, null until the view has a size.</summary>
        public SKBitmap Snapshot { get; private set; }

        /// <summary>
        /// Paints at once on the calling thread, where SkiaSharp's view only asks its renderer to
        /// repaint later; a view without a nonzero size draws nothing.
        /// </summary>
        public void InvalidateSurface()
        {
            var density = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Density;
            var width = (int) Math.Round(Width * density);
            var height = (int) Math.Round(Height * density);
            if (width <= 0 || height <= 0)
                return;
            lock (_lock)
            {
                var info = new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Premul);
                var bitmap = new SKBitmap(info);
                using (var surface = SKSurface.Create(info, bitmap.GetPixels(), info.RowBytes))
                {
                    PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
                    surface.Canvas.Flush();
                }
                // Snapshot has no counterpart in SkiaSharp; it keeps the last drawn pixels for
                // reading back.
                Snapshot = bitmap;
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            InvalidateSurface();
        }

        void ISKCanvasViewController.OnTouch(SKTouchEventArgs e)
        {
            if (EnableTouchEvents)
                Touch?.Invoke(this, e);
        }
    }

    public static class Extensions
    {
        public static SKColor ToSKColor(this Color color) => color.IsDefault ? SKColor.Empty :
            new SKColor((byte) (color.R * 255), (byte) (color.G * 255), (byte) (color.B * 255), (byte) (color.A * 255));
    }
}
