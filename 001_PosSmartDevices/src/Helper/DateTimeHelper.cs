/*
 * Converts between month numbers 1 to 12 and month names taken from the localized resource
 * strings, in both directions, so names follow the culture the resources load for. GetMonthNumber
 * reverses GetMonthName only when both read the same resource culture, because it matches by exact
 * string equality.
 */
namespace PosSmartDevices.Helper
{
    using PosSmartDevices.Extenstions;

    public class DateTimeHelper
    {
        /// <summary>
        /// Numbers outside 1 to 12, including 0 and negatives, match no case and return an empty
        /// string.
        /// </summary>
        public static string GetMonthName(int monthNumber)
        {
            var result = string.Empty;
            switch (monthNumber)
            {
                case 1:
                    result = Resources.AppResources.January;
                    break;
                case 2:
                    result = Resources.AppResources.February;
                    break;
                case 3:
                    result = Resources.AppResources.March;
                    break;
                case 4:
                    result = Resources.AppResources.April;
                    break;
                case 5:
                    result = Resources.AppResources.May;
                    break;
                case 6:
                    result = Resources.AppResources.June;
                    break;

                case 7:
                    result = Resources.AppResources.July;
                    break;
                case 8:
                    result = Resources.AppResources.August;
                    break;
                case 9:
                    result = Resources.AppResources.September;
                    break;
                case 10:
                    result = Resources.AppResources.October;
                    break;
                case 11:
                    result = Resources.AppResources.November;
                    break;
                case 12:
                    result = Resources.AppResources.December;
                    break;

            }

            return result;
        }

        /// <summary>
        /// Returns 0 for a null, empty or unmatched name, so 0 is the "not a month" result for
        /// callers.
        /// </summary>
        public static int GetMonthNumber(string monthName)
        {
            if (monthName.IsNullOrEmpty())
                return 0;

            // String == compares ordinally and is case-sensitive, so a differently cased name or
            // one with extra spaces falls through to 0. GetMonthNumber(GetMonthName(7)) returns 7.
            if (monthName == Resources.AppResources.January)
                return 1;
            else if (monthName == Resources.AppResources.February)
                return 2;
            else if (monthName == Resources.AppResources.March)
                return 3;
            else if (monthName == Resources.AppResources.April)
                return 4;
            else if (monthName == Resources.AppResources.May)
                return 5;
            else if (monthName == Resources.AppResources.June)
                return 6;
            else if (monthName == Resources.AppResources.July)
                return 7;
            else if (monthName == Resources.AppResources.August)
                return 8;
            else if (monthName == Resources.AppResources.September)
                return 9;
            else if (monthName == Resources.AppResources.October)
                return 10;
            else if (monthName == Resources.AppResources.November)
                return 11;
            else if (monthName == Resources.AppResources.December)
                return 12;
            else return 0;
        }

    }
}
