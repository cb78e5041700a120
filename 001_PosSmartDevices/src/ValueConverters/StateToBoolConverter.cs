using System;
using System.Globalization;
using PosSmartDevices.Enum;
using Xamarin.Forms;

namespace PosSmartDevices.ValueConverters
{
	/// <summary>
	/// Shows an external operation's state note only for the states that have one (opened and
	/// closed), as ExternalOperationViewModel.GenerateStateNote gives it.
	/// </summary>
	public class StateToBoolConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
				return false;
			var state = (ExternalOperationGenerateState)System.Convert.ToInt32(value);
			return state == ExternalOperationGenerateState.Opened || state == ExternalOperationGenerateState.Closed;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}
	}
}
