/*
 * Builds receipt body rows for the printer controller and wraps the platform text- and
 * line-drawing services. PrintBodyAsOneBlock walks a section's print items in order and folds
 * text, value, barcode, image and line-break items into one PrintItemRowModel. It appends that row
 * to the shared PrintItemRows list when at least one item qualified, and it calls
 * GenerateLineBreak to build separator strings from the line style constants. Fields such as
 * RTLLanguage, printNullValue, PrintUsingPrintManager and SocketPrintingEnabled steer the result,
 * so they must be set before the call. The async Convert helpers resolve IDrowText through
 * DependencyService for the current platform and return null when no platform branch matches or a
 * call throws.
 */
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using PosSmartDevices.Enum;
using PosSmartDevices.Models;
using PosSmartDevices.Models.PrintDesigns;
using PosSmartDevices.Printing;
using PosSmartDevices.Utilities;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PosSmartDevices.PageModels
{
    public partial class PrinterController
    {
        /// <summary>
        /// Merges all items of one section into a single row rather than one row per item.
        /// PrintItems must be non-empty and DataModel non-null, otherwise ArgumentNullException is
        /// thrown before the try block. Later items overwrite row fields set by earlier ones, so
        /// item order decides the final ItemType, alignment and font weight, and at most one row is
        /// added per call. Any exception inside the try block is caught and the method returns
        /// Success.
        /// </summary>
        private bool PrintBodyAsOneBlock(List<PrintSectionItem> PrintItems, dynamic DataModel, bool PrintLineBreakForItems = true, bool IsMaterialSection = false, bool hasExchangeReturnNet = false)
        {
            if (PrintItems == null || PrintItems.Count == 0)
                throw new ArgumentNullException("PrintItems");
            if (DataModel == null)
                throw new ArgumentNullException("DataModel");
            bool Success = false;
            bool IsBold = false;
            bool IsDoubled = false;
            bool IsItemLineAdded = false;
            bool IsRowAdded = false;
            // Declared once per call, not per item, so the Dot and DashDot adjustments below carry
            // over to every later line break in the same section.
            int LineBreakLenght = DEFAULT_LINE_BREAK_LENGHT_UWP;
            int PrintItemsCount = 0;
            string LineText = null;
            string MsgFormat = "{0}{1}";
            string LineBreakStyle = null;
            string PrintItemValue = null;
            string TitleValue = string.Empty;
            string Value = null;
            string OriginalValue = null;
            PrintSectionItem printItem = null;
            PrintItemAlignment ItemAlignment;
            PrintStyle LineStyle = null;
            PrintStyle PrintCurrentItemStyle = null;
            StringBuilder TextList = new StringBuilder();
            StringBuilder ItemBody = new StringBuilder();
            PrintItemRowModel ItemRow = new PrintItemRowModel();
            try
            {
                // Every row built here gets its IsRTL flag from the current language and a fixed
                // Column1Span of 4.
                ItemRow.IsRTL = RTLLanguage;
                ItemRow.Column1Span = 4;
                PrintItemsCount = PrintItems.Count;
                // ItemBody collects the text of Bool-like and Text items in order, so a Text item
                // can publish the whole accumulated body and not just its own value.
                ItemBody.Clear();
                for (int i = 0; i < PrintItemsCount; i++)
                {
                    // TitleValue is reset for each item, so a skipped item never reuses the
                    // previous item's text.
                    TitleValue = string.Empty;
                    printItem = PrintItems[i];
                    if (printItem != null)
                    {
                        switch (printItem.Type)
                        {
                            case PrintSectionItemType.Bool:
                            case PrintSectionItemType.TotalItem:
                            case PrintSectionItemType.BoolCenter:
                                // A space goes before the mapped value only when the item has a
                                // caption in Value. TitleValue trims that space off again, so
                                // caption "Qty:" and mapped value "2" give "Qty:2". The untrimmed
                                // PrintItemValue is what the emptiness check below sees.
                                PrintItemValue = (string.IsNullOrEmpty(printItem.Value) ? string.Empty : " ") + Convert.ToString(PrintItemMapping.GetValue(printItem.Key, DataModel, RTLLanguage, hasExchangeReturnNet));
                                Value = printItem.Value;
                                LineText = PrintItemValue;
                                TitleValue = String.Format(MsgFormat, Value, LineText.Trim());
                                // ItemType is set before the emptiness check, so even a skipped
                                // Bool item turns the row into a text row.
                                ItemRow.ItemType = PrintSectionItemType.Text;

                                // Items with an empty value are dropped unless printNullValue is
                                // set. IsBold is never changed in this method, so it is false here
                                // on every call.
                                if (printNullValue || (!printNullValue && !IsEmpty(PrintItemValue, IsBold)))
                                {
                                    if (!IsItemLineAdded)
                                        IsItemLineAdded = true;
                                    // Each qualifying value is followed by a space. For example,
                                    // "Qty:2" then "Total:5" accumulate as "Qty:2 Total:5 " in
                                    // both ItemBody and Column1Value.
                                    ItemBody.AppendFormat(MsgFormat, TitleValue, " ");
                                    ItemRow.Column1Value += String.Format(MsgFormat, TitleValue, " ");
                                    ItemRow.Column1FontWeight = printItem.ItemStyle.Bold ? FontAttributes.Bold.ToString() : "Normal";
                                    ItemRow.ItemType = PrintSectionItemType.Text;
                                }
                                break;
                            case PrintSectionItemType.Image:
                            case PrintSectionItemType.InternalImage:
                                ItemAlignment = (PrintItemAlignment)(printItem.ItemStyle != null ? printItem.ItemStyle.Alignment : PrintItemAlignment.Center);
                                // The POS card location image path comes from the data model;
                                // every other image uses the item's own BackgroundImage.
                                if (printItem.Key == PrintSectionItemKey.PosCardLocationImage)
                                    TitleValue = Convert.ToString(PrintItemMapping.GetValue(printItem.Key, DataModel, RTLLanguage, hasExchangeReturnNet));
                                else
                                    TitleValue = printItem.BackgroundImage;
                                if (printNullValue || (!printNullValue && !IsEmpty(TitleValue, false)))
                                {
                                    if (!IsItemLineAdded)
                                        IsItemLineAdded = true;
                                    // Only the first two items of a section can place an image on
                                    // the row. An image at index 2 or later still marks the row as
                                    // added but leaves its image fields untouched.
                                    switch (i)
                                    {
                                        case 0:
                                        case 1:
                                            ItemRow.ImagePath = TitleValue;
                                            ItemRow.ImageAlignment = LayoutOptions.Center;
                                            ItemRow.ItemType = PrintSectionItemType.Image;
                                            break;
                                    }
                                }
                                break;
                            case PrintSectionItemType.Text:
                            case PrintSectionItemType.MultiLineText:
                                // Text items print their literal Value instead of a DataModel
                                // lookup.
                                TitleValue = printItem.Value;
                                ItemRow.ItemType = PrintSectionItemType.Text;
                                if (printNullValue || (!printNullValue && !IsEmpty(TitleValue, false)))
                                {
                                    if (!IsItemLineAdded)
                                        IsItemLineAdded = true;
                                    ItemBody.AppendFormat(MsgFormat, TitleValue, string.Empty);

                                    // Column1Value is replaced by the whole ItemBody, which
                                    // already holds any earlier Bool values. The row text
                                    // therefore stays the ordered concatenation of all qualifying
                                    // text-like items; for example, "Qty:2 " followed by "Hello"
                                    // gives "Qty:2 Hello".
                                    ItemRow.Column1Value = ItemBody.ToString();
                                    ItemRow.Column1FontWeight = printItem.ItemStyle.Bold ? FontAttributes.Bold.ToString() : "Normal";
                                    ItemRow.ItemType = PrintSectionItemType.Text;
                                }
                                break;
                            case PrintSectionItemType.Barcode:
                                // The barcode content comes from the data model. It replaces any
                                // text already in Column1Value, is centered, and sets ItemType to
                                // Barcode.
                                TitleValue = Convert.ToString(PrintItemMapping.GetValue(printItem.Key, DataModel, RTLLanguage, hasExchangeReturnNet));
                                if (printNullValue || (!printNullValue && !IsEmpty(TitleValue, false)))
                                {
                                    if (!IsItemLineAdded)
                                        IsItemLineAdded = true;
                                    ItemRow.Column1Value = TitleValue;
                                    ItemRow.Column1Alignment = TextAlignmentUWP.Center;
                                    ItemRow.Column1FontWeight = printItem.ItemStyle.Bold ? FontAttributes.Bold.ToString() : "Normal";
                                    ItemRow.ItemType = PrintSectionItemType.Barcode;
                                }
                                break;

                            case PrintSectionItemType.LineBreak:
                            case PrintSectionItemType.LineBreakForItems:
                                // Outside material sections, a LineBreak item always prints and a
                                // LineBreakForItems item prints when PrintLineBreakForItems is
                                // true. Inside a material section, PrintLineBreakForItems picks
                                // exactly one kind: true keeps LineBreakForItems and false keeps
                                // LineBreak.
                                if ((printItem.Type == PrintSectionItemType.LineBreak && !IsMaterialSection)
                                    || (printItem.Type == PrintSectionItemType.LineBreak && IsMaterialSection && !PrintLineBreakForItems)
                                    || (printItem.Type == PrintSectionItemType.LineBreakForItems && PrintLineBreakForItems))
                                {
                                    if (!IsItemLineAdded)
                                        IsItemLineAdded = true;
                                    PrintCurrentItemStyle = printItem.ItemStyle;
                                    // LineStyle starts centered and not bold; only the Wide
                                    // pattern changes it.
                                    LineStyle = new PrintStyle(PrintItemAlignment.Center, false);

                                    if (PrintCurrentItemStyle != null)
                                    {
                                        IsDoubled = PrintCurrentItemStyle.LineDoubled;
                                        // A pattern not listed here leaves LineBreakStyle as an
                                        // earlier line break in this call set it, or null on the
                                        // first one, in which case GenerateLineBreak returns an
                                        // empty string.
                                        switch (PrintCurrentItemStyle.LineType)
                                        {
                                            case LinePattern.Dash:
                                                LineBreakStyle = IsDoubled ? LINE_BREAK_DASH_DOUBLE : LINE_BREAK_DASH;
                                                break;
                                            case LinePattern.Solid:
                                                LineBreakStyle = LINE_BREAK_SOLID;
                                                break;
                                            case LinePattern.Dot:
                                                // Dotted lines switch to a separate length when
                                                // printing through the print manager or a socket;
                                                // this replaces the current length rather than
                                                // scaling it.
                                                if (PrintUsingPrintManager || SocketPrintingEnabled)
                                                    LineBreakLenght = DEFAULT_LINE_BREAK_LENGHT_PDF_DOT;
                                                if (IsDoubled)
                                                    LineBreakStyle = LINE_BREAK_DOT_DOUBLE;
                                                else
                                                    LineBreakStyle = LINE_BREAK_DOT;
                                                break;
                                            case LinePattern.DashDot:
                                                // Integer halving, so a length of 47 becomes 23.
                                                LineBreakLenght = LineBreakLenght / 2;
                                                if (IsDoubled)
                                                    LineBreakStyle = LINE_BREAK_DASHDOT_DOUBLE;
                                                else
                                                    LineBreakStyle = LINE_BREAK_DASHDOT;
                                                break;
                                            case LinePattern.Wide:
                                                LineBreakStyle = LINE_BREAK_SOLID;
                                                LineStyle.Bold = true;
                                                break;
                                        }
                                    }
                                    else
                                        LineBreakStyle = LINE_BREAK_SOLID;
                                    // The separator is the chosen style string repeated
                                    // LineBreakLenght times.
                                    TitleValue = GenerateLineBreak(LineBreakStyle, LineBreakLenght);
                                    // As with images, only the first two items can place a
                                    // separator on the row. The separator is drawn centered and
                                    // bold and keeps the item's LineType for later rendering.
                                    switch (i)
                                    {
                                        case 0:
                                        case 1:
                                            ItemRow.Column1Value = TitleValue;
                                            ItemRow.Column1Alignment = TextAlignmentUWP.Center;
                                            ItemRow.Column1FontWeight = FontAttributes.Bold.ToString();
                                            ItemRow.ItemType = PrintSectionItemType.LineBreak;
                                            ItemRow.LineType = printItem.ItemStyle.LineType;
                                            break;
                                    }

                                }
                                break;
                        }

                    }

                }
                if (IsItemLineAdded)
                {
                    // One row per call is appended to the shared PrintItemRows list; if nothing
                    // qualified, the list is left unchanged.
                    PrintItemRows.Add(ItemRow);
                }
            }
            catch (Exception ex)
            {
                // Failures are swallowed and reported only through the return value.
                Success = false;
            }
            return Success;
        }
        /// <summary>
        /// Maps the layout alignment to the UWP text alignment. Left is both the starting value and
        /// the result for any value not listed.
        /// </summary>
        private TextAlignmentUWP ConvertTextAlignmentToUWPAlignment(PrintItemAlignment alignment)
        {
            TextAlignmentUWP UWPAlignment = TextAlignmentUWP.Left;
            switch (alignment)
            {

                case PrintItemAlignment.Center:
                    UWPAlignment = TextAlignmentUWP.Center;
                    break;
                case PrintItemAlignment.Left:
                    UWPAlignment = TextAlignmentUWP.Left;
                    break;
                case PrintItemAlignment.Right:
                    UWPAlignment = TextAlignmentUWP.Right;
                    break;
                default:
                    break;
            }
            return UWPAlignment;
        }

        /// <summary>
        /// Repeats LineStyle count times; for example, "ab" with count 3 gives "ababab". A null or
        /// empty style, or a count of zero or less, yields an empty string.
        /// </summary>
        private string GenerateLineBreak(string LineStyle, int count)
        {
            string lineBreaks = string.Empty;
            string InnerLineBreak = string.Empty;
            StringBuilder lineBreak = new StringBuilder();
            if (LineStyle != null && LineStyle.Length > 0 && count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    lineBreak.Append(LineStyle);
                }
                lineBreaks = lineBreak.ToString();
                InnerLineBreak = lineBreaks;
            }
            return InnerLineBreak;
        }

        /// <summary>
        /// Renders text to an image byte array through the platform IDrowText service on iOS,
        /// Android and UWP. Any other platform, or an exception from the service lookup or the
        /// drawing call, gives null.
        /// </summary>
        private async Task<byte[]> ConvertTextImageByteArray(string Text, bool Bold, int TextAlign)
        {
            byte[] imageByte = null;
            IDrowText DrowText;
            try
            {
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        DrowText = DependencyService.Get<IDrowText>();
                        imageByte = await DrowText.DrowTextAsImageByteArray(Text, Bold, TextAlign);
                        break;
                    case Device.Android:
                        DrowText = DependencyService.Get<IDrowText>();
                        imageByte = await DrowText.DrowTextAsImageByteArray(Text, Bold, TextAlign);
                        break;

                    case Device.UWP:
                        DrowText = DependencyService.Get<IDrowText>();
                        imageByte = await DrowText.DrowTextAsImageByteArray(Text, Bold, TextAlign);

                        break;
                }
            }
            catch (Exception ex)
            { }
            return imageByte;
        }

        /// <summary>
        /// Works like ConvertTextImageByteArray but draws a line and runs only on UWP; every other
        /// platform gets null.
        /// </summary>
        private async Task<byte[]> ConvertLineImageByteArray(string Text, bool Bold, int TextAlign)
        {
            byte[] imageByte = null;
            IDrowText DrowText;
            try
            {
                switch (Device.RuntimePlatform)
                {
                    case Device.UWP:
                        DrowText = DependencyService.Get<IDrowText>();
                        imageByte = await DrowText.DrowLineAsImageByteArray(Text, Bold, TextAlign);
                        break;

                }
            }
            catch (Exception ex)
            { }
            return imageByte;
        }

        /// <summary>
        /// Returns the platform bitmap as dynamic because its type differs per platform. The result
        /// is null on an unmatched platform or on any exception.
        /// </summary>
        private async Task<dynamic> ConvertArabicTextToBitmap(string Text, bool Bold, int TextAlign)
        {
            dynamic Bmp = null;
            IDrowText DrowText;
            try
            {
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        DrowText = DependencyService.Get<IDrowText>();
                        Bmp = await DrowText.DrowTextAsBitmap(Text, Bold, TextAlign);
                        break;
                    case Device.Android:
                        DrowText = DependencyService.Get<IDrowText>();
                        Bmp = await DrowText.DrowTextAsBitmap(Text, Bold, TextAlign);
                        break;

                    case Device.UWP:
                        DrowText = DependencyService.Get<IDrowText>();
                        Bmp = await DrowText.DrowTextAsBitmap(Text, Bold, TextAlign);
                        byte[] imageByte = await DrowText.DrowTextAsImageByteArray(Text, Bold, TextAlign);

                        break;
                }
            }
            catch (Exception ex)
            { }
            return Bmp;
        }
        /// <summary>
        /// This overload hands the whole print item to the drawing service, leaving styling to it,
        /// and follows the same null-on-failure rule.
        /// </summary>
        private async Task<dynamic> ConvertArabicTextToBitmap(Printing.PrintItem printItem)
        {
            dynamic Bmp = null;
            IDrowText DrowText;
            try
            {
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        DrowText = DependencyService.Get<IDrowText>();
                        Bmp = await DrowText.DrowTextAsBitmap(printItem);
                        break;
                    case Device.Android:
                        DrowText = DependencyService.Get<IDrowText>();
                        Bmp = await DrowText.DrowTextAsBitmap(printItem);
                        break;

                    case Device.UWP:
                        DrowText = DependencyService.Get<IDrowText>();
                        Bmp = await DrowText.DrowTextAsBitmap(printItem);

                        break;
                }
            }
            catch (Exception ex)
            { }
            return Bmp;
        }
        /// <summary>
        /// Draws a line as a bitmap on UWP only; other platforms and failures give null.
        /// </summary>
        private async Task<dynamic> ConvertLineToBitmap(string Text, bool Bold, int TextAlign)
        {
            dynamic Bmp = null;
            ImageManager FileMgr = new ImageManager();
            string ImageName = DateTime.Now.ToString("yyyyMMddhhmmssfff") + ".png";

            IDrowText DrowText;
            try
            {
                switch (Device.RuntimePlatform)
                {
                    case Device.UWP:
                        DrowText = DependencyService.Get<IDrowText>();
                        Bmp = await DrowText.DrowLineAsBitmap(Text, Bold, TextAlign);
                        break;
                }
            }
            catch (Exception ex)
            { }
            return Bmp;
        }
    }
}
