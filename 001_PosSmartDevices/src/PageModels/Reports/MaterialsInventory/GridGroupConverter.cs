/*
 * Turns a DynamicModel into the text of its Values entry under the column key given to the
 * constructor, for one-way binding only.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
namespace PosSmartDevices.PageModels.Reports.MaterialsInventory
{
    class GridGroupConverter : IValueConverter
    {
        public GridGroupConverter(string _columnMapping)
        {
            columnMapping = _columnMapping;
        }
        string columnMapping;
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not a DynamicModel becomes null here, and the next line then
            // throws NullReferenceException.
            var dynamicModel = value as DynamicModel;
            return dynamicModel.Values[columnMapping].ToString();


        }


        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
