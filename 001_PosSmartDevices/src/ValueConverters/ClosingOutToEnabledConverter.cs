using System;
using System.Globalization;
using Xamarin.Forms;

namespace PosSmartDevices.ValueConverters
{
	/// <summary>
	/// A ticket that is closing out an order disables the controls bound to it: true gives false,
	/// and false or no value gives true. Back again it negates the same way.
	/// </summary>
	public class ClosingOutToEnabledConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return !(value is bool isClosingOut && isClosingOut);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return !(value is bool isEnabled && isEnabled);
		}
	}
}
