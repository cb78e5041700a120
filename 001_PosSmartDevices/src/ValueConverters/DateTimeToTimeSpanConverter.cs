/*
 * Converts between a DateTime and its time of day: Convert drops the date part, and ConvertBack
 * adds the time to DateTime.MinValue.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace PosSmartDevices.ValueConverters
{
	public class DateTimeToTimeSpanConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				var dt = (DateTime)value;
				// For example, 14:30 on any date gives a TimeSpan of 14:30:00.
				var ts = dt - dt.Date;
				return ts;
			}
			catch (Exception)
			{
				// A null or non-DateTime value ends up here.
				return TimeSpan.MinValue;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter,
			CultureInfo culture)
		{
			DateTime date = DateTime.MinValue; // Some date
			TimeSpan ts = (TimeSpan)value; // Some time
			date = date.Add(ts);

			return date;
		}
	}
}
