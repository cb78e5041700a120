/*
 * Yields true when the value's string form holds visible text, and false for null, empty or
 * whitespace; converting back gives null.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace PosSmartDevices.ValueConverters
{
    public class StringToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // For example, the number 0 gives true because "0" is text, while "  " gives false.
            var mValue = value?.ToString();
            return !string.IsNullOrWhiteSpace(mValue);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
