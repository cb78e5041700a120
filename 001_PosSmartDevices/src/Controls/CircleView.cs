/*
 * BoxView that adds bindable Radius, OutlineColor and OutlineThickness values, defaulting to 1,
 * transparent and 0. The class only stores these values and draws nothing with them. CircleLabel
 * sets Radius and, on iOS, OutlineColor.
 */
using Xamarin.Forms;

namespace PosSmartDevices.Controls
{
	public class CircleView : BoxView
	{
		public CircleView()
		{
		}

		public static readonly BindableProperty RadiusProperty = BindableProperty.Create<CircleView, int>(p => p.Radius, 1);
		public int Radius
		{
			get { return (int)GetValue(RadiusProperty); }
			set { SetValue(RadiusProperty, value); }
		}

		public static readonly BindableProperty OutlineColorProperty = BindableProperty.Create<CircleView, Color>(p => p.OutlineColor, Color.Transparent);
		public Color OutlineColor
		{
			get { return (Color)GetValue(OutlineColorProperty); }
			set { SetValue(OutlineColorProperty, value); }
		}

		public static readonly BindableProperty OutlineThicknessProperty = BindableProperty.Create<CircleView, double>(p => p.OutlineThickness, 0);
		public double OutlineThickness
		{
			get { return (double)GetValue(OutlineThicknessProperty); }
			set { SetValue(OutlineThicknessProperty, value); }
		}
	}
}
