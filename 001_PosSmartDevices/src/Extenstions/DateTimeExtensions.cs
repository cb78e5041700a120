/*
 * Formats dates for display as a short date, a short time, or a combined date and time that
 * follows the device's 24-hour setting. Only the combined form passes through ToLocalizedString
 * for digit conversion. CultureDateTimeFormat supplies the current-culture patterns for the
 * date-only and time-only cases.
 */
namespace PosSmartDevices.Extenstions
{
    using System;
    using System.Globalization;

    using static PosSmartDevices.Common.DateTimeDeviceInfo;

    public static class DateTimeExtensions
    {
        public static string ToFormattedDate(this DateTime dateTime, bool isDateOnly = false, bool isTimeOnly = false)
        {
            // Time-only wins when both flags are set; neither single-part path localizes digits.
            if (isTimeOnly)
            {
                return dateTime.ToString(CultureDateTimeFormat.ShortTimePattern);
            }

            if (isDateOnly)
                return dateTime.ToString(CultureDateTimeFormat.ShortDatePattern);

            return string.Format(GetDateBindingFormat(), dateTime).ToLocalizedString();
        }

        public static string ToNamedDate(this DateTime dateTime)
        {
            var culture = Common.Configuration.IsRtl() ? "ar-EG" : "en-US";
            DateTime firstDayOfMonth = new DateTime(dateTime.Year, dateTime.Month, 1);
            // The day is reset to 1 and only the month name and year are shown. The month name
            // culture is chosen by layout direction, and only the year goes through digit
            // localization.
            return firstDayOfMonth.ToString("MMMM",new CultureInfo(culture)) + " " + firstDayOfMonth.Year.ToString().ToLocalizedString(); 
        }

        public static string GetDateBindingFormat()
        {
            if (DeviceInfo.Is24HourFormat())
            {
                // This is a composite format string for string.Format with four spaces between
                // date and time; the 12-hour form adds the AM/PM designator.
                return "{0:dd/MM/yyyy" + "    " + "HH:mm}";
            }
            else
            {
                return "{0:dd/MM/yyyy" + "    " + "hh:mm tt}";
            }
        }

        public static DateTimeFormatInfo CultureDateTimeFormat => CultureInfo.CurrentCulture.DateTimeFormat;
    }
}
