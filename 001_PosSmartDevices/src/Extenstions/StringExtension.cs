/*
 * Formatting helpers for display text: null checks, splitting into short lines, truncation,
 * compact float labels, and builders of Xamarin.Forms FormattedString objects that colour amounts,
 * percentages and names. Number text comes from NumberFormatExtensions.ToPrice and font sizes from
 * ApplicationResourceDictionary, with UWP usually given a size one step smaller. Several builders
 * change layout on IsIndianNumbers or Configuration.IsRtl. There is no shared state; each call
 * builds a new object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using PosSmartDevices.Utilities;
using PosSmartDevices.Common;
using PosSmartDevices.Resources;

namespace PosSmartDevices.Extenstions
{
    public static class StringExtension
    {
        /// <summary>
        /// True only for null or the zero-length string; whitespace-only text counts as not empty.
        /// </summary>
        public static bool IsNullOrEmpty(this string value)
        {
            return value == null || value == String.Empty;
        }

        /// <summary>
        /// Breaks text into pieces of at most MaxCharacters characters, cutting at non-word
        /// characters. Null or empty input gives an empty list. A MaxCharacters of 0 yields the
        /// quantifier {1,0}, which Regex rejects with an ArgumentException.
        /// </summary>
        public static List<string> SplitOn(this string initial, int MaxCharacters)
        {
            List<string> result = new List<string>();
            if (!string.IsNullOrEmpty(initial))
            {
                string targetGroup = "Line";
                // Each match is the longest run of 1 to MaxCharacters characters followed by a
                // non-word character or a line end; that separator is consumed and left out of the
                // piece. With 7, "hello world foo" gives "hello", "world", "foo". '.' does not
                // cross newlines and Multiline lets $ match before each one. A word longer than
                // the limit yields only its last MaxCharacters characters, because earlier start
                // positions find no break.
                var rx = String.Format(@"(?<{0}>.{{1,{1}}})(?:\W|$)", targetGroup, MaxCharacters);
                result = Regex.Matches(initial, rx, RegexOptions.Multiline | RegexOptions.CultureInvariant)
                                .OfType<Match>()
                                .Select(mt => mt.Groups[targetGroup].Value)
                                .ToList();
            }
            return result;
        }

        /// <summary>
        /// Null and empty pass through, as does any value when maxLength is negative; a maxLength
        /// of 0 gives an empty string. "Espresso".Truncate(3) is "Esp".
        /// </summary>
        public static string Truncate(this string value, int maxLength)
        {
            if (string.IsNullOrEmpty(value)) return value;
            return value.Length <= maxLength || maxLength < 0 ? value : value.Substring(0, maxLength);
        }

        /// <summary>
        /// Shrinks a float's text to about three characters for a compact label, adding "+" when it
        /// was cut. The text comes from the current culture's ToString, and only '.' is treated as
        /// the decimal point.
        /// </summary>
        public static string ShortCut(this float value)
        {
            string itemString = value.ToString();
            // Texts of three characters or fewer, such as "7.5" or "120", are returned as they
            // are.
            if ((value.ToString()).Length <= 3)
                return itemString;
            int dotIndex = 0;
            int beforeDotCount = 0;
            bool isInDouble = false;
            // Counts every character that is not '.', digits after the point included, and notes
            // whether a point exists. So "1.25" counts 3 and is returned unchanged despite having
            // four characters.
            for (int i = 0; i < itemString.Length; i++)
            {
                if (itemString[i] != '.')
                    beforeDotCount++;
                else
                    isInDouble = true;
            }
            // Only texts with more than three non-point characters are shortened: the first three
            // characters are kept and then filled with 9s.
            if (beforeDotCount > 3)
            {
                itemString = itemString.Truncate(3);
                StringBuilder builder = new StringBuilder(itemString);
                beforeDotCount = itemString.Length;
                // With no point every kept character becomes '9': 12345 gives "123", then "999",
                // then "999+".
                if (!isInDouble)
                {
                    for (int j = 0; j < itemString.Length; j++)
                    {
                        builder.Replace(itemString[j], '9');
                    }
                }
                else
                {
                    beforeDotCount = 0;
                    for (int k = 0; k < itemString.Length; k++)
                    {
                        if (itemString[k] == '.')
                            dotIndex = k;
                        else
                            beforeDotCount++;
                    }
                    // With a point only the digits after it become '9': 1.2345 gives "1.2", then
                    // "1.9+".
                    for (int j = dotIndex + 1; j < itemString.Length; j++)
                    {
                        builder.Replace(itemString[j], '9');
                    }
                }
                itemString = builder.ToString();
                itemString += "+";
            }
            return itemString;
        }

        /// <summary>
        /// One span showing Amount's magnitude with a trailing space. Zero is black with no sign;
        /// otherwise sign and colour come from isDebit alone, not from Amount's own sign: green "+"
        /// when true, red "-" when false, so -5 with isDebit true still shows a plus.
        /// </summary>
        public static FormattedString GetFormattedDebitString(this double Amount, bool isDebit)
        {
            FormattedString coloredAmounts = new FormattedString();

            if (Amount == 0)
                coloredAmounts.Spans.Add(new Span()
                {
                    Text = string.Format("{0} ", NumberFormatExtensions.ToPrice(Math.Abs(Amount)) ),
                    ForegroundColor = Color.Black,
                    FontSize = Device.RuntimePlatform != "UWP" ? ApplicationResourceDictionary.MediumFontSize : ApplicationResourceDictionary.SmallFontSize
                });
            else if(isDebit)
                coloredAmounts.Spans.Add(new Span()
                {
                    Text = string.Format("+{0} ", NumberFormatExtensions.ToPrice(Math.Abs(Amount))),
                    ForegroundColor = Color.Green,
                    FontSize = Device.RuntimePlatform != "UWP" ? ApplicationResourceDictionary.MediumFontSize : ApplicationResourceDictionary.SmallFontSize
                });
            else
                coloredAmounts.Spans.Add(new Span()
                {
                    Text = string.Format("-{0} ", NumberFormatExtensions.ToPrice(Math.Abs(Amount))),
                    ForegroundColor = Color.Red,
                    FontSize = Device.RuntimePlatform != "UWP" ? ApplicationResourceDictionary.MediumFontSize : ApplicationResourceDictionary.SmallFontSize
                });


            return coloredAmounts;
        }

        /// <summary>
        /// One gray span laid out as amount, currency name, "@", rate. Only the amount goes through
        /// Math.Abs; currencyValue keeps its sign.
        /// </summary>
        public static FormattedString GetFormattedCurrencyAmnountString(this double Amount, string currencyName, double currencyValue)
        {
            FormattedString coloredAmounts = new FormattedString();
            coloredAmounts.Spans.Add(new Span()
            {
                Text = string.Format("{0} {1} @ {2}", NumberFormatExtensions.ToPrice(Math.Abs(Amount)), currencyName, NumberFormatExtensions.ToPrice(currencyValue)),
                ForegroundColor = Color.Gray,
                FontSize = Device.RuntimePlatform != "UWP" ? ApplicationResourceDictionary.MediumFontSize : ApplicationResourceDictionary.SmallFontSize
            });

            return coloredAmounts;
        }

        /// <summary>
        /// One gray span of the balance's magnitude then currencyName, so a negative balance loses
        /// its sign here.
        /// </summary>
        public static FormattedString GetFormattedCurrencyBalanceString(this double balance, string currencyName)
        {
            FormattedString coloredAmounts = new FormattedString();
            coloredAmounts.Spans.Add(new Span()
            {
                Text = string.Format("{0} {1}", NumberFormatExtensions.ToPrice(Math.Abs(balance)), currencyName),
                ForegroundColor = Color.Gray,
                FontSize = Device.RuntimePlatform != "UWP" ? ApplicationResourceDictionary.MediumFontSize : ApplicationResourceDictionary.SmallFontSize
            });

            return coloredAmounts;
        }

        /// <summary>
        /// Two spans, a percentage and a plain amount, black for blackVal and orange theme for
        /// orangeVal. isValue picks which carries the '%': blackVal when true, orangeVal when
        /// false. With IsIndianNumbers the '%' goes before the number and the percentage span comes
        /// second; otherwise it follows and comes first. isTicket shrinks only the first span, to
        /// Small (Micro on UWP); in the isValue plus IsIndianNumbers case that span ignores the
        /// platform, Small with isTicket and Medium without. Other spans are Medium, Small on UWP.
        /// </summary>
        public static FormattedString GetFormattedString(this double blackVal, double orangeVal, bool isValue, bool isTicket = false)
        {
            FormattedString coloredAmounts = new FormattedString();
            if (isValue)
            {
                if (NumberFormatExtensions.IsIndianNumbers())
                {
                    coloredAmounts.Spans.Add(new Span()
                    {
                        Text = string.Format("{0} ", NumberFormatExtensions.ToPrice(orangeVal)),
                        ForegroundColor = ApplicationResourceDictionary.OrangeTheme,
                        FontSize = isTicket ? ApplicationResourceDictionary.SmallFontSize : ApplicationResourceDictionary.MediumFontSize
                    });
                    coloredAmounts.Spans.Add(new Span()
                    {
                        Text = string.Format("%{0}", NumberFormatExtensions.ToPrice(blackVal)),
                        ForegroundColor = Color.Black,
                        FontSize = Device.RuntimePlatform != "UWP" ? ApplicationResourceDictionary.MediumFontSize : ApplicationResourceDictionary.SmallFontSize
                    });
                }
                else
                {
                    coloredAmounts.Spans.Add(new Span()
                    {
                        Text = string.Format("{0}% ", NumberFormatExtensions.ToPrice(blackVal)),
                        ForegroundColor = Color.Black,
                        FontSize = isTicket ? (Device.RuntimePlatform != "UWP" ?
                        ApplicationResourceDictionary.SmallFontSize : ApplicationResourceDictionary.MicroFontSize) :
                        (Device.RuntimePlatform != "UWP" ? ApplicationResourceDictionary.MediumFontSize : ApplicationResourceDictionary.SmallFontSize)
                    });
                    coloredAmounts.Spans.Add(new Span()
                    {
                        Text = string.Format("{0} ", NumberFormatExtensions.ToPrice(orangeVal)),
                        ForegroundColor = ApplicationResourceDictionary.OrangeTheme,
                        FontSize = Device.RuntimePlatform != "UWP" ? ApplicationResourceDictionary.MediumFontSize : ApplicationResourceDictionary.SmallFontSize
                    });
                }
            }
            else
            {
                if (NumberFormatExtensions.IsIndianNumbers())
                {
                    coloredAmounts.Spans.Add(new Span()
                    {
                        Text = string.Format("{0} ", NumberFormatExtensions.ToPrice(blackVal)),
                        ForegroundColor = Color.Black,
                        FontSize = isTicket ? (Device.RuntimePlatform != "UWP" ?
                        ApplicationResourceDictionary.SmallFontSize : ApplicationResourceDictionary.MicroFontSize) :
                        Device.RuntimePlatform != "UWP" ? ApplicationResourceDictionary.MediumFontSize : ApplicationResourceDictionary.SmallFontSize
                    });
                    coloredAmounts.Spans.Add(new Span()
                    {
                        Text = string.Format("%{0}", NumberFormatExtensions.ToPrice(orangeVal)),
                        ForegroundColor = ApplicationResourceDictionary.OrangeTheme,
                        FontSize = Device.RuntimePlatform != "UWP" ? ApplicationResourceDictionary.MediumFontSize : ApplicationResourceDictionary.SmallFontSize
                    });
                }
                else
                {
                    coloredAmounts.Spans.Add(new Span()
                    {
                        Text = string.Format("{0}% ", NumberFormatExtensions.ToPrice(orangeVal)),
                        ForegroundColor = ApplicationResourceDictionary.OrangeTheme,
                        FontSize = isTicket ? (Device.RuntimePlatform != "UWP" ?
                        ApplicationResourceDictionary.SmallFontSize : ApplicationResourceDictionary.MicroFontSize) :
                        (Device.RuntimePlatform != "UWP" ? ApplicationResourceDictionary.MediumFontSize : ApplicationResourceDictionary.SmallFontSize)
                    });
                    coloredAmounts.Spans.Add(new Span()
                    {
                        Text = string.Format("{0} ", NumberFormatExtensions.ToPrice(blackVal)),
                        ForegroundColor = Color.Black,
                        FontSize = Device.RuntimePlatform != "UWP" ? ApplicationResourceDictionary.MediumFontSize : ApplicationResourceDictionary.SmallFontSize
                    });
                }
            }
            return coloredAmounts;
        }

        /// <summary>
        /// Blank text gives an empty string. Longer text is cut to length characters plus "..", so
        /// "Cappuccino" with 6 gives "Cappuc..". Shorter text is returned unchanged.
        /// </summary>
        public static string GetRoundLocalizedString(this string value, int length)
        {
            if (string.IsNullOrWhiteSpace(value)) return string.Empty;
            else if (value.Length > length)
                return value.Truncate(length) + "..";
            else
                return value;
        }
        /// <summary>
        /// The ?? turns a null from ToPrice into an empty string, so the result is never null.
        /// </summary>
        public static string GetValue(this double val)
        {
            return NumberFormatExtensions.ToPrice(val) ?? "";
        }

        /// <summary>
        /// A value IsEqual judges equal to 0 gives an empty string unless IsShowZero is set;
        /// otherwise '%' goes before the ToPrice text with IsIndianNumbers and after it in other
        /// cases.
        /// </summary>
        public static string GetPercentage(this double percentage)
        {
            if (NumberFormatExtensions.IsIndianNumbers())
                return NumberFormatExtensions.IsEqual(percentage, 0) && !NumberFormatExtensions.IsShowZero() ? string.Empty : "%" + percentage.ToPrice();
            else
                return NumberFormatExtensions.IsEqual(percentage, 0) && !NumberFormatExtensions.IsShowZero() ? string.Empty : percentage.ToPrice() + "%";
        }

        /// <summary>
        /// Not an extension method, since printerName has no this. The name is black with a
        /// trailing space at the large size, medium on UWP.
        /// </summary>
        public static FormattedString GetPrinterName(string printerName, bool IsUsed, bool isDefault)
        {
            FormattedString formattedPrinterName = new FormattedString();
            formattedPrinterName.Spans.Add(new Span()
            {
                Text = string.Format("{0} ", printerName),
                ForegroundColor = Color.Black,
                FontSize = Device.RuntimePlatform != "UWP" ? ApplicationResourceDictionary.LargeFontSize : ApplicationResourceDictionary.MediumFontSize
            });
            // The orange marker is added only when both flags are true; & on two bools gives the
            // same result as &&.
            if (IsUsed & isDefault)
                formattedPrinterName.Spans.Add(new Span()
                {
                    Text = string.Format("({0})", AppResources.IsDefaultPrinter),
                    ForegroundColor = ApplicationResourceDictionary.OrangeTheme,
                    FontSize = Device.RuntimePlatform != "UWP" ? ApplicationResourceDictionary.LargeFontSize : ApplicationResourceDictionary.MediumFontSize
                });
            return formattedPrinterName;
        }

        /// <summary>
        /// Red redVal span first, then black blackVal, each with a trailing space, at the medium
        /// size on every platform. A call with exactly two doubles binds here, because the other
        /// double overload needs isValue.
        /// </summary>
        public static FormattedString GetFormattedString(this double blackVal, double redVal)
        {
            FormattedString coloredAmounts = new FormattedString();
            coloredAmounts.Spans.Add(new Span()
            {
                Text = string.Format("{0} ", NumberFormatExtensions.ToPrice(redVal)),
                ForegroundColor = Color.Red,
                FontSize = ApplicationResourceDictionary.MediumFontSize
            });
            coloredAmounts.Spans.Add(new Span()
            {
                Text = string.Format("{0} ", NumberFormatExtensions.ToPrice(blackVal)),
                ForegroundColor = Color.Black,
                FontSize = ApplicationResourceDictionary.MediumFontSize
            });
            return coloredAmounts;
        }

        /// <summary>
        /// Black operationName and red superVisorName, each with a trailing space; when
        /// Configuration.IsRtl() is true the supervisor span is added first.
        /// </summary>
        public static FormattedString GetFormattedString(this string operationName, string superVisorName)
        {
            FormattedString formattedString = new FormattedString();

            if (Configuration.IsRtl())
            {

                formattedString.Spans.Add(new Span()
                {
                    Text = string.Format("{0} ", superVisorName),
                    ForegroundColor = Color.Red,
                    FontSize = Device.RuntimePlatform != "UWP" ? ApplicationResourceDictionary.MediumFontSize : ApplicationResourceDictionary.SmallFontSize
                });
                formattedString.Spans.Add(new Span()
                {
                    Text = string.Format("{0} ", operationName),
                    ForegroundColor = Color.Black,
                    FontSize = Device.RuntimePlatform != "UWP" ? ApplicationResourceDictionary.MediumFontSize : ApplicationResourceDictionary.SmallFontSize
                });
            }
            else
            {
                formattedString.Spans.Add(new Span()
                {
                    Text = string.Format("{0} ", operationName),
                    ForegroundColor = Color.Black,
                    FontSize = Device.RuntimePlatform != "UWP" ? ApplicationResourceDictionary.MediumFontSize : ApplicationResourceDictionary.SmallFontSize
                });
                formattedString.Spans.Add(new Span()
                {
                    Text = string.Format("{0} ", superVisorName),
                    ForegroundColor = Color.Red,
                    FontSize = Device.RuntimePlatform != "UWP" ? ApplicationResourceDictionary.MediumFontSize : ApplicationResourceDictionary.SmallFontSize
                });
            }
            return formattedString;
        }

        /// <summary>
        /// Green above zero, red below, black otherwise, which covers zero and NaN since NaN fails
        /// both comparisons. The value skips Math.Abs, so any sign comes from ToPrice, and no
        /// trailing space is added.
        /// </summary>
        public static FormattedString GetFormattedTotalDifference(this double value)
        {
            FormattedString coloredAmounts = new FormattedString();
            if (value > 0)
            {
                coloredAmounts.Spans.Add(new Span()
                {
                    Text = string.Format("{0}", NumberFormatExtensions.ToPrice(value)),
                    ForegroundColor = Color.Green,
                    FontSize = Device.RuntimePlatform != "UWP" ? ApplicationResourceDictionary.MediumFontSize : ApplicationResourceDictionary.SmallFontSize
                });
            }
            else if (value < 0)
            {
                coloredAmounts.Spans.Add(new Span()
                {
                    Text = string.Format("{0}", NumberFormatExtensions.ToPrice(value)),
                    ForegroundColor = Color.Red,
                    FontSize = Device.RuntimePlatform != "UWP" ? ApplicationResourceDictionary.MediumFontSize : ApplicationResourceDictionary.SmallFontSize
                });
            }
            else
            {
                coloredAmounts.Spans.Add(new Span()
                {
                    Text = string.Format("{0}", NumberFormatExtensions.ToPrice(value)),
                    ForegroundColor = Color.Black,
                    FontSize = Device.RuntimePlatform != "UWP" ? ApplicationResourceDictionary.MediumFontSize : ApplicationResourceDictionary.SmallFontSize
                });
            }
            return coloredAmounts;
        }

        /// <summary>
        /// True when the substring fits: start 3, length 4, full 7 gives true; start 4 gives false.
        /// </summary>
        public static bool CanSplitIntoSubString(int startIndex, int subStringLength, int fullLength)
        {
            return (startIndex + subStringLength) <= fullLength;
        }
    }
}
