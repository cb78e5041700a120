/*
 * Gives a ticket's NamedOpenDate as group header text. When the configuration reports
 * right-to-left layout, the text is prefixed with spaces. Converting back returns null.
 */
using System;
using System.Globalization;
using PosSmartDevices.PageModels;
using Xamarin.Forms;

namespace PosSmartDevices.ValueConverters
{
	public class GroupConverter : IValueConverter
    {
	    public GroupConverter()
	    {
		    
	    }
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var groupResult = value as TicketViewModel;
			
			return
				(Common.Configuration.IsRtl() ? "         " : string.Empty) + groupResult.NamedOpenDate;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}
	}
}
