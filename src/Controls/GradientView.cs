/*
 * Draws a rounded rectangle filled with a two-colour linear gradient and tracks in a bindable flag
 * whether it is being touched. A single SKCanvasView is both the drawn surface and the touch
 * source. Changes to the colours, corner radius, direction and division call InvalidateSurface,
 * which leads to CanvasOnPaintSurface. That method rebuilds the gradient shader from the current
 * property values on the paint object held by the view and fills the whole surface.
 */
using System;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace Evvoto.Mobile.Core.XamarinForms.Controls
{
    public class GradientView : ContentView
    {
        /// <summary>
        /// The only child of the view; it raises both the paint and the touch events.
        /// </summary>
        private SKCanvasView _canvas;
        /// <summary>
        /// Created once and reused for every paint; only its Shader is replaced on each redraw, and
        /// each paint's shader is released once it has been drawn.
        /// </summary>
        private SKPaint _gradientPaint;

        public GradientView()
        {
            // Touch events must be enabled here, or the Touch handler is never raised.
            _canvas = new SKCanvasView() {EnableTouchEvents = true};
            _canvas.PaintSurface += CanvasOnPaintSurface;
            _canvas.Touch += CanvasOnTouch;

            _gradientPaint = new SKPaint()
            {
                IsAntialias = true, Style = SKPaintStyle.Fill
            };

            Content = _canvas;
        }

        /// <summary>
        /// Any press, move or enter sets IsTouching and any release, cancel or exit clears it, so
        /// bindings can follow a finger down/up cycle. A mouse wheel leaves it as it is and the
        /// event unhandled; any other action type throws.
        /// </summary>
        private void CanvasOnTouch(object sender, SKTouchEventArgs e)
        {
            switch (e.ActionType)
            {
                case SKTouchAction.Entered:
                case SKTouchAction.Pressed:
                case SKTouchAction.Moved:
                    IsTouching = true;
                    break;
                case SKTouchAction.Released:
                case SKTouchAction.Cancelled:
                case SKTouchAction.Exited:
                    IsTouching = false;
                    break;
                case SKTouchAction.WheelChanged:
                    return;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Marks the event handled so SkiaSharp keeps delivering the Moved and Released events
            // after Pressed.
            e.Handled = true;
        }

        public static readonly BindableProperty IsTouchingProperty = BindableProperty.Create(nameof(IsTouching),
            typeof(bool), typeof(GradientView), false, BindingMode.TwoWay);

        public bool IsTouching
        {
            get => (bool) GetValue(IsTouchingProperty);
            set => SetValue(IsTouchingProperty, value);
        }


        public static readonly BindableProperty StartColorProperty = BindableProperty.Create(nameof(StartColor),
            typeof(Color), typeof(GradientView), default(Color), BindingMode.TwoWay,
            propertyChanged: StartColorChanged);

        public Color StartColor
        {
            get => (Color) GetValue(StartColorProperty);
            set => SetValue(StartColorProperty, value);
        }

        public static readonly BindableProperty EndColorProperty = BindableProperty.Create(nameof(EndColor),
            typeof(Color), typeof(GradientView), default(Color), BindingMode.TwoWay,
            propertyChanged: EndColorChanged);

        public Color EndColor
        {
            get => (Color) GetValue(EndColorProperty);
            set => SetValue(EndColorProperty, value);
        }

        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius),
            typeof(Thickness), typeof(GradientView), default(Thickness), BindingMode.TwoWay,
            propertyChanged: CornerRadiusChange);

        public Thickness CornerRadius
        {
            get => (Thickness) GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public static readonly BindableProperty GradientDirectionProperty = BindableProperty.Create(
            nameof(GradientDirection),
            typeof(GradientDirection), typeof(GradientView), GradientDirection.Default, BindingMode.TwoWay,
            propertyChanged: GradientDirectionChanged);

        public GradientDirection GradientDirection
        {
            get => (GradientDirection) GetValue(GradientDirectionProperty);
            set => SetValue(GradientDirectionProperty, value);
        }

        /// <summary>
        /// Gradient stop position of StartColor, from 0 to 1; the default 0.4 keeps the first 40%
        /// of the gradient line solid.
        /// </summary>
        public static readonly BindableProperty DivisionProperty = BindableProperty.Create(
            nameof(Division),
            typeof(float), typeof(GradientView), 0.4f, BindingMode.TwoWay,
            propertyChanged: DivisionChanged);

        public float Division
        {
            get => (float) GetValue(DivisionProperty);
            set => SetValue(DivisionProperty, value);
        }

        /// <summary>
        /// Redraws the full surface in device pixels.
        /// </summary>
        private void CanvasOnPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            var info = e.Info;
            var canvas = e.Surface.Canvas;

            canvas.Clear();

            var colors = new SKColor[] {StartColor.ToSKColor(), EndColor.ToSKColor()};

            // The default gradient runs diagonally from bottom-left to top-right; UpToDown
            // replaces it with a vertical line down the horizontal centre.
            var start = new SKPoint(0, info.Height);
            var end = new SKPoint(info.Width, 0);

            if (GradientDirection == GradientDirection.UpToDown)
            {
                start = new SKPoint(info.Width / 2f, 0);
                end = new SKPoint(info.Width / 2f, info.Height);
            }

            var density = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Density;
            
            // Only the Left edge of the Thickness is used as the radius for all corners, scaled
            // from device-independent units to pixels, e.g. Left 8 at density 3 gives 24 px.
            var cornerRadius = (float) (density * CornerRadius.Left);
            // Stops {Division, 1} with Clamp: before Division the colour is solid StartColor, then
            // it blends to EndColor at the end point, e.g. Division 0.4 blends over the last 60%.
            using var shader =
                SKShader.CreateLinearGradient(start, end, colors, new[] {Division, 1f}, SKShaderTileMode.Clamp);
            _gradientPaint.Shader = shader;

            canvas.DrawRoundRect(new SKRect(0, 0, info.Width, info.Height), cornerRadius, cornerRadius, _gradientPaint);
        }

        private static void CornerRadiusChange(BindableObject bindable, object oldvalue, object newvalue)
        {
            ((GradientView) bindable)._canvas.InvalidateSurface();
        }

        private static void EndColorChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            ((GradientView) bindable)._canvas.InvalidateSurface();
        }

        private static void StartColorChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            ((GradientView) bindable)._canvas.InvalidateSurface();
        }
        
        private static void DivisionChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            ((GradientView) bindable)._canvas.InvalidateSurface();
        }

        private static void GradientDirectionChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            ((GradientView) bindable)._canvas.InvalidateSurface();
        }
    }
}
