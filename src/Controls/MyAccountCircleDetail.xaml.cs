/*
 * Draws a filled circle behind the bold name label and turns a tap into a short press animation
 * around a command call. The circle colour is held in a bindable property whose change callback
 * invalidates the SkiaSharp canvas. The paint handler, attached in the constructor, then redraws
 * the circle from the current colour. The tap handler shrinks the content, executes the bound
 * command with its parameter, then scales the content back.
 */
using System;
using System.Windows.Input;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evvoto.Mobile.Core.XamarinForms.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyAccountCircleDetail : ContentView
    {
        #region Public Properties

        /// <summary>
        /// Defaults to red; a change runs CircleColorChanged, so the circle repaints without
        /// waiting for a resize or other redraw.
        /// </summary>
        public static readonly BindableProperty CircleColorProperty = BindableProperty.Create("CircleColor",
            typeof(Color), typeof(MyAccountCircleDetail), Color.Red, BindingMode.TwoWay, validateValue: null,
            propertyChanged: CircleColorChanged, propertyChanging: null, coerceValue: null, defaultValueCreator: null);

        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor",
            typeof(Color), typeof(MyAccountCircleDetail), default(Color), BindingMode.TwoWay, validateValue: null,
            propertyChanged: null, propertyChanging: null, coerceValue: null, defaultValueCreator: null);

        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command",
            typeof(ICommand), typeof(MyAccountCircleDetail), default(ICommand), BindingMode.TwoWay, validateValue: null,
            propertyChanged: null,
            propertyChanging: null, coerceValue: null, defaultValueCreator: null);

        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create("CommandParameter",
            typeof(Object), typeof(MyAccountCircleDetail), default(Object), BindingMode.TwoWay, validateValue: null,
            propertyChanged: null,
            propertyChanging: null, coerceValue: null, defaultValueCreator: null);

        #endregion

        #region Constructors

        public MyAccountCircleDetail()
        {
            InitializeComponent();

            // Attached after InitializeComponent because the Circle field is only assigned there.
            Circle.PaintSurface += CircleOnPaintSurface;
        }

        #endregion

        #region Public Properties

        public Color CircleColor
        {
            get { return (Color) GetValue(CircleColorProperty); }
            set { SetValue(CircleColorProperty, value); }
        }

        public Color TextColor
        {
            get { return (Color) GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand) GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public Object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        /// <summary>
        /// The callback is static, so the instance comes from the bindable argument;
        /// InvalidateSurface queues a repaint that calls CircleOnPaintSurface later.
        /// </summary>
        private static void CircleColorChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            ((MyAccountCircleDetail) bindable).Circle.InvalidateSurface();
        }

        private void CircleOnPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            SKImageInfo info = e.Info;
            SKCanvas canvas = e.Surface.Canvas;

            // Wiping the surface first stops a previously drawn circle showing around the new one
            // after a resize.
            canvas.Clear();

            // The radius is half the shorter side so the circle fits; a 200×120 surface gives
            // centre (100, 60) and radius 60.
            int minDimension = Math.Min(info.Height, info.Width);
            using (SKPaint paint = new SKPaint())
            {
                paint.Style = SKPaintStyle.Fill;
                paint.Color = CircleColor.ToSKColor();
                paint.IsAntialias = true;

                canvas.DrawCircle(info.Width / 2f, info.Height / 2f,
                    minDimension / 2f, paint);
            }
        }

        /// <summary>
        /// Each scale step lasts 125 ms, so the command runs only after the shrink ends; a null
        /// Command skips execution but the animation still plays.
        /// </summary>
        private async void ControlTap_OnTapped(object sender, EventArgs e)
        {
            await Content.ScaleTo(.95, 125, Easing.CubicIn);
            Command?.Execute(CommandParameter);
            await Content.ScaleTo(1, 125, Easing.CubicOut);
        }
        #endregion
    }
}
