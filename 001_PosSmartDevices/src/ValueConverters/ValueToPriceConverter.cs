using System;
using System.Globalization;
using PosSmartDevices.Extenstions;
using Xamarin.Forms;

namespace PosSmartDevices.ValueConverters
{
	/// <summary>
	/// Shows an amount as a price text through ToPrice; no value shows nothing.
	/// </summary>
	public class ValueToPriceConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
				return string.Empty;
			return System.Convert.ToDouble(value).ToPrice();
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}
	}
}
