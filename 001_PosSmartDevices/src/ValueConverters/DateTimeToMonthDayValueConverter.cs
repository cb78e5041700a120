using System;
using System.Globalization;
using PosSmartDevices.Extenstions;
using Xamarin.Forms;

namespace PosSmartDevices.ValueConverters
{
	/// <summary>
	/// Shows the month and day of a date in the current culture's month-day pattern; no date shows
	/// nothing.
	/// </summary>
	public class DateTimeToMonthDayValueConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (!(value is DateTime dateTime))
				return string.Empty;
			return dateTime.ToString(DateTimeExtensions.CultureDateTimeFormat.MonthDayPattern);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}
	}
}
