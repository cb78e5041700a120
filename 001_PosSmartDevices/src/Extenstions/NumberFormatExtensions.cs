/*
 * Formats and parses numbers using the shared settings for precision, zero display and digit
 * script, which every call reads afresh from InMemoryDataRepository. Two values count as equal
 * when their difference rounds to zero at that precision. The formatters use an N pattern with
 * that many decimals, return blank for zero when zero display is off, and switch to native digits
 * when IsIndianNumbers holds. Parsing goes the other way: native digits become ASCII before double
 * or decimal conversion, and text that cannot be parsed yields zero.
 */
namespace PosSmartDevices.Extenstions
{
    using System;
    using System.Text;

    using PosSmartDevices.Common;
    using PosSmartDevices.Data;

    public static class NumberFormatExtensions
    {
        /// <summary>
        /// The setting is read on each call rather than cached, so a changed precision affects the
        /// next format or comparison at once.
        /// </summary>
        private static int GetNumberPrecsion()
        {
            return InMemoryDataRepository.GetInMemoryDataRepository().Properties.NumberPrecsion;
        }

        private static bool GetIsShowZero()
        {
            return InMemoryDataRepository.GetInMemoryDataRepository().Properties.IsShowZero;
        }

        private static bool GetIsArabicNumbers()
        {
            return InMemoryDataRepository.GetInMemoryDataRepository().Properties.IsArabicNumbers;
        }
        #region Equality 
        public static bool IsEqual(this double number, double anotherNumber)
        {
            // With precision 2, comparing 1.004 and 1.0 gives a difference of 0.004, which rounds
            // to 0.00, so they are equal. Comparing 1.006 and 1.0 gives 0.006, which rounds to
            // 0.01, so they are not.
            return Math.Round(Math.Abs(number - anotherNumber), GetNumberPrecsion()) == 0;
        }


        public static bool IsNotEqual(this double number, double anotherNumber)
        {
            return !number.IsEqual(anotherNumber);
        }

        public static bool IsEqual(this float number, float anotherNumber)
        {
            return Math.Round((double)Math.Abs(number - anotherNumber), GetNumberPrecsion()) == 0;
        }


        public static double FindDifference(this double number, double anotherNumber)
        {
            // Each side is rounded before subtracting, but the difference itself is not rounded
            // again.
            return number.ToRoundedPrice() - anotherNumber.ToRoundedPrice();
        }
        public static bool IsNotEqual(this float number, float anotherNumber)
        {
            return !number.IsEqual(anotherNumber);
        }

        public static bool IsLessThanOrEqual(this double number, double anotherNumber)
        {
            // Combines the strict comparison with tolerant equality, so a value just above the
            // other but within the precision still counts as less or equal.
            return number < anotherNumber || number.IsEqual(anotherNumber);
        }

        public static bool IsGreaterThanOrEqual(this double number, double anotherNumber)
        {
            return number > anotherNumber || number.IsEqual(anotherNumber);
        }

        public static bool IsLessThanOrEqual(this float number, float anotherNumber)
        {
            return number < anotherNumber || number.IsEqual(anotherNumber);
        }

        public static bool IsGreaterThanOrEqual(this float number, float anotherNumber)
        {
            return number > anotherNumber || number.IsEqual(anotherNumber);
        }
        #endregion
        #region Format
        public static string ToQty(this double number)
        {
            // Zero is tested with tolerant equality, so at precision 2 a value of 0.001 is also
            // shown as blank.
            if (!GetIsShowZero() && number.IsEqual(0))
                return string.Empty;

            // The N format adds culture group separators and fixed decimals. With precision 2 in
            // en-US, 1234.5 becomes "1,234.50".
            return IsIndianNumbers() ? ConvertToIndianNumerals(number.ToString(GetQtyFormat())) : number.ToString(GetQtyFormat());
        }

        public static string ToQty(this int number)
        {
            if (!GetIsShowZero() && number == 0)
                return string.Empty;

            // An int also gets the decimal places, so 1234 at precision 2 becomes "1,234.00".
            return IsIndianNumbers() ? ConvertToIndianNumerals(number.ToString(GetQtyFormat())) : number.ToString(GetQtyFormat());
        }

        public static string ToPrice(this double number)
        {
            if (!GetIsShowZero() && number.IsEqual(0))
                return string.Empty;

            return IsIndianNumbers() ? ConvertToIndianNumerals(number.ToString(GetPriceFormat())) : number.ToString(GetPriceFormat());
        }

        public static string ToPercent(this double number)
        {
            if (!GetIsShowZero() && number.IsEqual(0))
                return string.Empty;

            var result = string.Empty;
            if (IsIndianNumbers())
            {
                // In the native-digit branch the percent sign goes before the number.
                result = $"%{ConvertToIndianNumerals(number.ToString(GetPercentFormat()))}";
            }
            else if (GetIsArabicNumbers() && Configuration.IsRtl())
            {
                // Negative values are written as a leading '-' before the absolute value, not in
                // the culture's own negative-number pattern.
                if (number < 0)
                {
                    result = $"-{Math.Abs(number).ToString(GetPercentFormat())}%";
                }
                else
                {
                    result = $"{number.ToString(GetPercentFormat())}%";
                }
            }
            else
            {
                result = $"{number.ToString(GetPercentFormat())}%";
            }

            return result;
        }

        public static double ToRoundedPrice(this double number)
        {
            return Math.Round(number, GetNumberPrecsion());
        }

        public static bool IsShowZero()
        {
            return GetIsShowZero();
        }

        public static bool IsIndianNumbers()
        {
            // Native digits are used only when the layout is RTL and the IsArabicNumbers setting
            // is off. With that setting on, or in LTR, ASCII digits stay.
            return !GetIsArabicNumbers() && (Configuration.IsRtl());
        }

        public static string ToLocalizedString(this string number, bool blankZero = true)
        {
            // Only the exact text "0" is blanked, and not where it is typed (a key's caption);
            // "0.00" passes through.
            if (blankZero && !GetIsShowZero() && number == "0")
                return string.Empty;

            // Passing blankZero as false keeps a lone "0" even when zero display is off.
            return IsIndianNumbers() ? ConvertToIndianNumerals(number) : number;
        }

        public static string GetQtyFormat()
        {
            // With precision 3 this returns "N3". The price and percent formats below are built
            // the same way.
            return $"N{GetNumberPrecsion()}";
        }

        public static string GetPriceFormat()
        {
            return $"N{GetNumberPrecsion()}";
        }

        public static string GetPercentFormat()
        {
            return $"N{GetNumberPrecsion()}";
        }

        public static string GetPriceBindingFormat()
        {
            // Wraps the pattern as a composite format item, e.g. "{0:N2}", for binding string
            // formats.
            return "{0:" + GetPriceFormat() + "}";
        }

        public static string GetQtyBindingFormat()
        {
            return "{0:" + GetQtyFormat() + "}";
        }
        #endregion

        /// <summary>
        /// Each digit's numeric value is added to the second byte of a fixed two-byte UTF-8
        /// sequence, which is decoded to one char. All other characters are copied unchanged.
        /// Because Char.IsDigit accepts any Unicode decimal digit, digits already in the target
        /// script map by their value as well.
        /// </summary>
        private static string ConvertToIndianNumerals(string input)
        {
            var utf8 = new UTF8Encoding();
            var decoder = utf8.GetDecoder();

            StringBuilder output = new StringBuilder();
            char[] x = new char[1];
            byte[] bytes = new byte[] { 0xd9, 0xa0 };

            foreach (char item in input.ToCharArray())
            {
                if (Char.IsDigit(item))
                {
                    bytes[1] = Convert.ToByte(160 + Char.GetNumericValue(item));
                    decoder.GetChars(bytes, 0, 2, x, 0);
                    output.Append(x[0]);
                }
                else
                    output.Append(item);
            }
            return output.ToString();
        }

        public static bool CanConvertToDouble(this string input)
        {
            double result;

            string valueToConvert = input;
            // Native digits are converted back to ASCII first, because double.TryParse with the
            // current culture expects them.
            if (IsIndianNumbers())
            {
                valueToConvert = ConvertToWesternArabicNumerals(input);
            }

            if (double.TryParse(valueToConvert, out result))
            {
                return true;
            }

            return false;
        }

        public static decimal ConvertToDecimal(this string input)
        {
            // Text that cannot be parsed returns zero instead of throwing. Conversion uses the
            // current culture, the same as the check.
            if (!CanConvertToDouble(input))
                return decimal.Zero;

            if (IsIndianNumbers())
                return Convert.ToDecimal(ConvertToWesternArabicNumerals(input));
            else
                return Convert.ToDecimal(input);

        }

        public static double ConvertToDouble(this string input)
        {
            // Text that cannot be parsed returns 0 instead of throwing.
            if (!CanConvertToDouble(input))
                return 0;

            if (IsIndianNumbers())
                return Convert.ToDouble(ConvertToWesternArabicNumerals(input));
            else
                return Convert.ToDouble(input);

        }

        public static double ConvertToSignedDouble(string input)
        {
            bool isSigned = input.Contains("-");
            int removeIndex = input.IndexOf('-');

            if (isSigned)
                input = input.Remove(removeIndex, 1);

            if (!string.IsNullOrEmpty(input))
            {
                if (isSigned)
                    return Convert.ToDouble(input) * -1;
                else
                    return Convert.ToDouble(input);
            }
            else
                return 0;
        }

        public static string ConvertToWesternArabicNumerals(this string input)
        {
            if (string.IsNullOrEmpty(input))
                return string.Empty;

            StringBuilder output = new StringBuilder();

            foreach (char item in input.ToCharArray())
            {
                if (System.Char.IsDigit(item))
                {
                    // GetNumericValue returns a double, which is appended as text, so a digit with
                    // value 7 is written as "7".
                    output.Append(Char.GetNumericValue(item));
                }
                else
                {
                    output.Append(item);
                }
            }

            return output.ToString();
        }


        public static bool IsNumeric(this string input)
        {
            if (input == null)
                return false;
            else
            {
                string input2 = input.Trim();
                double result;
                // The empty string counts as numeric, but whitespace-only text does not. It trims
                // to empty, TryParse fails, and the original is not empty.
                return double.TryParse(input2, out result) || input == string.Empty;
            }
        }

    }
}
