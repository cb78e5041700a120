using System;
using System.Globalization;
using PosSmartDevices.Extenstions;
using Xamarin.Forms;

namespace PosSmartDevices.ValueConverters
{
	/// <summary>
	/// Shows the time of day of a date in the device's short time pattern; no date (a shift not
	/// closed yet) shows nothing.
	/// </summary>
	public class DateTimeToHoursMinutesValueConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (!(value is DateTime dateTime))
				return string.Empty;
			return dateTime.ToFormattedDate(false, true);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}
	}
}
