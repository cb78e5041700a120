/*
 * Builds a group caption for a Syncfusion data grid. For a Group, it formats the group's summary
 * details through the grid given as the converter parameter; any other value gives null.
 * Converting back always returns null.
 */
using System;
using System.Globalization;
using Syncfusion.Data;
using Syncfusion.Data.Extensions;
using Xamarin.Forms;

namespace PosSmartDevices.ValueConverters
{
	public class GroupCaptionConverter : IValueConverter
	{
		#region IValueConverter implementation

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var groupResult = value != null ? value as Group : null;
			if (groupResult != null)
			{
				// The parameter must be the SfDataGrid itself, or this cast throws.
				var dg = (Syncfusion.SfDataGrid.XForms.SfDataGrid)parameter;
				var captionString = SummaryCreator.GetSummaryDisplayTextForRow(((value as Group).SummaryDetails), dg.View, null);
				return captionString;
			}
			return null;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}
		#endregion
	}
}
