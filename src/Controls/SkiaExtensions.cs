/*
 * Placement helpers for the SkiaSharp-drawn controls: how a bitmap is scaled into a rectangle
 * (ImageStretch) and where it sits when it does not fill it (ImageAlignment), the direction of a
 * GradientView, and the resource name held by an ImageSource.
 */
using System;
using SkiaSharp;
using Xamarin.Forms;

namespace Evvoto.Mobile.Core.XamarinForms.Controls
{
    public enum ImageStretch
    {
        /// <summary>Whole bitmap shown, aspect kept.</summary>
        Uniform,
        /// <summary>Rectangle covered, aspect kept, overflow clipped.</summary>
        UniformToFill,
        /// <summary>Bitmap stretched to the rectangle.</summary>
        Fill
    }

    public enum ImageAlignment
    {
        Start,
        Center,
        End
    }

    public enum GradientDirection
    {
        Default,
        UpToDown
    }

    public static class SkiaExtensions
    {
        public static void DrawBitmap(this SKCanvas canvas, SKBitmap bitmap, SKRect rect, ImageStretch stretch,
            ImageAlignment horizontal, ImageAlignment vertical, SKPaint paint = null)
        {
            var scaleX = rect.Width / bitmap.Width;
            var scaleY = rect.Height / bitmap.Height;
            if (stretch != ImageStretch.Fill)
            {
                scaleX = scaleY = stretch == ImageStretch.Uniform ? Math.Min(scaleX, scaleY) : Math.Max(scaleX, scaleY);
            }

            var width = bitmap.Width * scaleX;
            var height = bitmap.Height * scaleY;
            var left = Align(rect.Left, rect.Width - width, horizontal);
            var top = Align(rect.Top, rect.Height - height, vertical);

            canvas.Save();
            canvas.ClipRect(rect);
            canvas.DrawBitmap(bitmap, SKRect.Create(left, top, width, height), paint);
            canvas.Restore();
        }

        private static float Align(float start, float free, ImageAlignment alignment) =>
            alignment switch
            {
                ImageAlignment.Center => start + free / 2,
                ImageAlignment.End => start + free,
                _ => start
            };

        /// <summary>The file name a FileImageSource holds, or null for any other source.</summary>
        public static string GetName(this ImageSource source) => (source as FileImageSource)?.File;
    }
}
