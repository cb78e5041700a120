using System;
using System.Globalization;
using Xamarin.Forms;

namespace PosSmartDevices.ValueConverters
{
	/// <summary>
	/// Binds a number to an Entry's text: a missing value shows as 0, and empty text is read back
	/// as 0. Other text is handed on as typed. Also called directly with null type and culture.
	/// </summary>
	public class NullToZeroConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return IsEmpty(value) ? 0 : value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return IsEmpty(value) ? 0 : value;
		}

		private static bool IsEmpty(object value)
		{
			return value == null || string.IsNullOrWhiteSpace(value.ToString());
		}
	}
}
