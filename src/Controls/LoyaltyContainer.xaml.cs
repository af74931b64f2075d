/*
 * Draws a filled circle behind templated content on a SkiaSharp canvas, with an optional ring in a
 * second colour, and runs Command with CommandParameter when tapped. Size changes keep the canvas
 * square at the smaller side. Changes to the border width, either colour or the template force a
 * repaint through AnyPropertyChanged. A new template is turned into a view, sized to the canvas's
 * current requested size and put in MainContainer in place of the previous one. Painting reads
 * the bindable properties on every pass, so it shows whatever values are current when the surface
 * is invalidated.
 */
using System;
using System.Windows.Input;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Evvoto.Mobile.Core.XamarinForms.Controls
{
	public partial class LoyaltyContainer : ContentView
	{
		/// <summary>
		/// BorderWidth is in device-independent units. Its default of 0 skips the ring, and both
		/// colours default to white.
		/// </summary>
		public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create("BorderWidth",typeof(double),typeof(LoyaltyContainer),0.0,BindingMode.TwoWay,null,AnyPropertyChanged); 
		public static readonly BindableProperty BorderColorProperty = BindableProperty.Create("BorderColor",typeof(Color),typeof(LoyaltyContainer),Color.White,BindingMode.TwoWay,null,AnyPropertyChanged); 
		public static readonly BindableProperty MainColorProperty = BindableProperty.Create("MainColor",typeof(Color),typeof(LoyaltyContainer),Color.White,BindingMode.TwoWay,null,AnyPropertyChanged);
		public static readonly BindableProperty DataTemplateProperty = BindableProperty.Create("DataTemplate",typeof(DataTemplate),typeof(LoyaltyContainer),null,BindingMode.TwoWay,null,TemplateChanged);
		public static readonly BindableProperty CommandProperty= BindableProperty.Create("Command", typeof(ICommand),typeof(LoyaltyContainer),null,BindingMode.TwoWay);
		public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create("CommandParameter",typeof(object),typeof(LoyaltyContainer),null, BindingMode.TwoWay);
		public LoyaltyContainer()
		{
			InitializeComponent();
			CanvasBackground.PaintSurface += CanvasBackgroundOnPaintSurface;
			SizeChanged += OnSizeChanged;
		}

		public double BorderWidth
		{
			get => (double) GetValue(BorderWidthProperty);
			set => SetValue(BorderWidthProperty, value);
		}
		
		public Color BorderColor
		{
			get => (Color) GetValue(BorderColorProperty);
			set => SetValue(BorderColorProperty, value);
		}
		
		public Color MainColor
		{
			get => (Color) GetValue(MainColorProperty);
			set => SetValue(MainColorProperty, value);
		}

		public DataTemplate DataTemplate
		{
			get => (DataTemplate) GetValue(DataTemplateProperty);
			set => SetValue(DataTemplateProperty, value);
		}
		
		public ICommand Command
		{
			get => (ICommand) GetValue(CommandProperty);
			set => SetValue(CommandProperty, value);
		}

		public object CommandParameter
		{
			get => GetValue(CommandParameterProperty);
			set => SetValue(CommandParameterProperty, value);
		}

		private static void TemplateChanged(BindableObject bindable, object oldvalue, object newvalue)
		{
			((LoyaltyContainer) bindable).SetContent();
			AnyPropertyChanged(bindable, oldvalue, newvalue);
		}

		private void SetContent()
		{
			// The template's result is cast to View, so the template must produce a View. The
			// previous template's view is removed first; a null template yields null, and then
			// nothing is added.
			var view = (View) DataTemplate?.CreateContent();
			MainContainer.Children.Clear();
			if (view != null)
			{
				view.HeightRequest = CanvasBackground.HeightRequest;
				view.WidthRequest = CanvasBackground.WidthRequest;
				MainContainer.Children.Add(view);
			}
		}

		private static void AnyPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
		{
			((LoyaltyContainer)bindable).CanvasBackground.InvalidateSurface();
		}

		private void OnSizeChanged(object sender, EventArgs e)
		{
			// Skips layout passes where the size is not yet positive. For a 300 by 200 area, the
			// canvas is requested as 200 by 200.
			if (Height > 0 && Width > 0)
			{
				var min = Math.Min(Height, Width);
				CanvasBackground.HeightRequest = min;
				CanvasBackground.WidthRequest = min;
				CanvasBackground.InvalidateSurface();
			}
		}

		private void CanvasBackgroundOnPaintSurface(object sender, SKPaintSurfaceEventArgs e)
		{
			var info = e.Info;
			var canvas = e.Surface.Canvas;
			canvas.Clear();
            
			var rect = SKRect.Create(info.Size);
			// Using half the pixel width as the corner radius turns the square surface into a
			// circle.
			var radius = info.Width / 2f;

			using (var paint = new SKPaint())
			{
				paint.Style = SKPaintStyle.Fill;
				paint.Color = MainColor.ToSKColor();
				paint.IsAntialias = true;
				canvas.DrawRoundRect(rect,radius,radius,paint);
				if (BorderWidth > 0)
				{
					paint.Color = BorderColor.ToSKColor();
					paint.Style = SKPaintStyle.Stroke;
					// The stroke width is converted to pixels: at density 3, a BorderWidth of 2
					// gives a 6 px stroke.
					paint.StrokeWidth = (float) (DeviceDisplay.MainDisplayInfo.Density * BorderWidth);

					// A stroke is centred on its path, so insetting the rect by half the stroke
					// keeps the ring inside the surface. With a 6 px stroke, the rect shrinks by 3
					// px on every side.
					var offset = paint.StrokeWidth / 2f;
					rect.Inflate(-offset, -offset);
					canvas.DrawRoundRect(rect,radius,radius,paint);
				}
			}
		}

		private void TapGesture_OnTapped(object sender, EventArgs e)
		{
			Command?.Execute(CommandParameter);
		}
	}
}
