/*
 * Sends one header block to a Bixolon printer through its SDK. It reads a list of section items
 * and a dynamic data model. A first pass walks the items in order and fills one shared PrintItem
 * descriptor. Field values come from PrintItemMapping, image sources come from the item or the
 * data model, and separator lines come from GenerateLineBreak. A second pass runs only if some
 * item produced content; it prints that descriptor once, as a rendered text bitmap, an image or a
 * barcode. Any exception during either pass yields false instead of propagating.
 */
#region Namespace

using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using PosSmartDevices.Printing;
using PosSmartDevices.PageModels.Printing;
using PosSmartDevices.Models.PrintDesigns;

#endregion

namespace PosSmartDevices.PageModels
{    
    public partial class PrinterController
    {
        #region Print data section methods

        /// <summary>
        /// Returns the printer call's status, or false when nothing printable was produced, a text
        /// bitmap could not be made, or an exception occurred.
        /// </summary>
        private async Task<bool> PrintReportHeaderSDK(List<PrintSectionItem> PrintItems, dynamic DataModel)
        {
            // An empty list is rejected the same way as a null one. These checks sit outside the
            // try block, so both exceptions reach the caller rather than becoming a false result.
            if (PrintItems == null || PrintItems.Count == 0)
                throw new ArgumentNullException("PrintItems");

            if (DataModel == null)
                throw new ArgumentNullException("DataModel");

            bool Status = false;
            bool DoubleLine = false;
            // Never set to true here, so every PrintItemMapping.GetValue call receives false.
            bool hasExchangeReturnNet = false;

            // Declared outside the loop, so changes made by the Dot and DashDot cases carry over
            // to any later line-break item in the same list.
            int LineBreakLength = DEFAULT_LINE_BREAK_LENGHT;
            int Count = 0;

            string LabelValuePrintFormat = "{0}{1}";
            // Starts null and is also kept across iterations, so a line break without a style
            // reuses the pattern chosen by an earlier line break.
            string LineType = null;
            string Text = string.Empty;
            // One instance is reused for every item, and each matching case overwrites only some
            // of its fields. After the loop it holds the combined result of the items that passed
            // their checks, and only that is printed.
            PrintItem printItem = new PrintItem();
            StringBuilder PrintedItemFullText = new StringBuilder();
            StringBuilder CurrentPrintedItemText = new StringBuilder();

            // Becomes true once any item passes its emptiness check or any line break is met; it
            // gates the whole print phase.
            bool rowHasData = false;

            string DataValue;
            string Temp;
            string LabelValue;
            PrintSectionItem PrintItem;
            PrintStyle Style;
            PrintStyle LineStyle;

            try
            {
                Count = PrintItems.Count;
                
                for (int x = 0; x < Count; x++)
                {
                    Text = string.Empty;
                    PrintItem = PrintItems[x];

                    if (PrintItem != null)
                    {
                        CurrentPrintedItemText.Clear();

                        switch (PrintItem.Type)
                        {
                            case Enum.PrintSectionItemType.Bool:
                            case Enum.PrintSectionItemType.BoolCenter:
                                // A space is prefixed only when there is a label, but both parts
                                // are trimmed before joining. For example, label "Table:" and
                                // mapped value "12" give Temp " 12" and Text "Table:12".
                                Temp = (string.IsNullOrEmpty(PrintItem.Value) ? string.Empty : " ") + Convert.ToString(PrintItemMapping.GetValue(PrintItem.Key, DataModel, RTLLanguage, hasExchangeReturnNet));
                                LabelValue = PrintItem.Value ?? string.Empty;
                                DataValue = Temp.ToString();
                                Text = string.Format(LabelValuePrintFormat, LabelValue.Trim(), DataValue.Trim());

                                // This reduces to printNullValue or a non-empty value. The check
                                // is on Temp, the prefixed mapped value, not on the joined text.
                                if (printNullValue || (!printNullValue && !IsEmpty(Temp, false)))
                                {
                                    if (!rowHasData)
                                        rowHasData = true;

                                    printItem.Align = PrintItem.ItemStyle.Alignment;
                                    printItem.Column1BoldStyle = PrintItem.ItemStyle.Bold;
                                    printItem.ColumnType = Enum.PrintColumnType.SingleColumn;
                                    // The text is wrapped into lines for a single column at the
                                    // current DPI and text direction before being stored.
                                    printItem.ItemValueString = SplitToLine(Text, Enum.PrintColumnType.SingleColumn, PrintDPI, RTLLanguage);
                                    printItem.PrintType = Enum.PrintItemType.TextSingleColumn;
                                }

                                break;

                            case Enum.PrintSectionItemType.Text:
                            case Enum.PrintSectionItemType.MultiLineText:
                                // Text items print the configured literal Value with no data
                                // lookup. A null Value throws here, and the catch turns that into
                                // a false result.
                                Text = PrintItem.Value.Trim();

                                if (printNullValue || (!printNullValue && !IsEmpty(Text, false)))
                                {
                                    if (!rowHasData)
                                        rowHasData = true;

                                    printItem.Align = PrintItem.ItemStyle.Alignment;
                                    printItem.Column1BoldStyle = PrintItem.ItemStyle.Bold;
                                    printItem.ColumnType = Enum.PrintColumnType.SingleColumn;
                                    printItem.ItemValueString = SplitToLine(Text, Enum.PrintColumnType.SingleColumn, PrintDPI, RTLLanguage);
                                    printItem.PrintType = Enum.PrintItemType.TextSingleColumn;
                                }

                                break;

                            case Enum.PrintSectionItemType.Image:
                            case Enum.PrintSectionItemType.InternalImage:
                                // Only the card-location key takes its image from the data model;
                                // every other image item uses its configured BackgroundImage.
                                if (PrintItem.Key == Enum.PrintSectionItemKey.PosCardLocationImage)
                                    Text = Convert.ToString(PrintItemMapping.GetValue(PrintItem.Key, DataModel, RTLLanguage, hasExchangeReturnNet));
                                else
                                    Text = PrintItem.BackgroundImage;

                                if (printNullValue || (!printNullValue && !IsEmpty(Text, false)))
                                {
                                    if (!rowHasData)
                                        rowHasData = true;

                                    // The descriptor is filled only when the image is the first
                                    // item in the list; at any other position the item marks the
                                    // row as having data but changes nothing else.
                                    switch (x)
                                    {
                                        case 0:
                                            printItem.ItemValueString = Text.Trim();
                                            printItem.Align = Enum.PrintItemAlignment.Center;
                                            printItem.ItemType = Enum.PrintSectionItemType.Image;
                                            printItem.PrintType = Enum.PrintItemType.Image;
                                            printItem.ColumnType = Enum.PrintColumnType.SingleColumn;
                                            break;
                                    }

                                }

                                break;

                            case Enum.PrintSectionItemType.Barcode:
                                // The barcode content always comes from the data model via the
                                // item's key. The alignment and bold flag are kept, but the
                                // printer call below centres it anyway.
                                Text = Convert.ToString(PrintItemMapping.GetValue(PrintItem.Key, DataModel, RTLLanguage, hasExchangeReturnNet));

                                if (printNullValue || (!printNullValue && !IsEmpty(Text, false)))
                                {
                                    if (!rowHasData)
                                        rowHasData = true;

                                    printItem.Align = PrintItem.ItemStyle.Alignment;
                                    printItem.Column1BoldStyle = PrintItem.ItemStyle.Bold;
                                    printItem.ItemType = Enum.PrintSectionItemType.Barcode;
                                    printItem.ItemValueString = Text.Trim();
                                    printItem.PrintType = Enum.PrintItemType.Barcode;
                                }

                                break;

                            case Enum.PrintSectionItemType.LineBreak:
                                // A line break counts as data unconditionally, with no emptiness
                                // check.
                                if (!rowHasData)
                                    rowHasData = true;

                                Style = PrintItem.ItemStyle;
                                LineStyle = new PrintStyle(Enum.PrintItemAlignment.Center, false);

                                // Without a style, no pattern is chosen here, and
                                // GenerateLineBreak receives whatever LineType already holds.
                                if (Style != null)
                                {
                                    DoubleLine = Style.LineDoubled;

                                    switch (Style.LineType)
                                    {
                                        case Enum.LinePattern.Dash:
                                            LineType = DoubleLine ? LINE_BREAK_DASH_DOUBLE : LINE_BREAK_DASH;
                                            break;

                                        case Enum.LinePattern.Solid:
                                            LineType = LINE_BREAK_SOLID;
                                            break;

                                        case Enum.LinePattern.Dot:
                                            // Dots get their own length only when output goes
                                            // through the print manager or a socket; otherwise the
                                            // current length is kept.
                                            if (PrintUsingPrintManager || SocketPrintingEnabled)
                                                LineBreakLength = DEFAULT_LINE_BREAK_LENGHT_PDF_DOT;

                                            if (DoubleLine)
                                                LineType = LINE_BREAK_DOT_DOUBLE;
                                            else
                                                LineType = LINE_BREAK_DOT;
                                            break;

                                        case Enum.LinePattern.DashDot:
                                            // A right shift halves the length. For instance 48
                                            // becomes 24, and a second DashDot item in the same
                                            // list would halve it again to 12.
                                            LineBreakLength = LineBreakLength >> 1;
                                            if (DoubleLine)
                                                LineType = LINE_BREAK_DASHDOT_DOUBLE;
                                            else
                                                LineType = LINE_BREAK_DASHDOT;
                                            break;

                                        case Enum.LinePattern.Wide:
                                            LineType = LINE_BREAK_SOLID;
                                            // Wide reuses the solid pattern and differs only in
                                            // the bold flag on LineStyle.
                                            LineStyle.Bold = true;
                                            break;
                                    }
                                }

                                // The generated separator string is built from the pattern and
                                // length chosen above.
                                Text = GenerateLineBreak(LineType, LineBreakLength);

                                // As with images, only a line break at the first position is
                                // copied into the descriptor.
                                switch (x)
                                {
                                    case 0:
                                        printItem.ItemValueString = Text;
                                        printItem.Align = Enum.PrintItemAlignment.Center;
                                        printItem.Column1BoldStyle = true;
                                        printItem.ItemType = Enum.PrintSectionItemType.LineBreak;
                                        printItem.PrintType = Enum.PrintItemType.LineBreak;
                                        printItem.ColumnType = Enum.PrintColumnType.SingleColumn;
                                        break;
                                }
                                break;
                        }
                    }
                }
                // Print phase: the shared descriptor's PrintType decides how it is sent. Any type
                // not listed leaves Status false.
                if (rowHasData)
                {
                    if (printItem != null)
                    {
                        object TempImageBmp = null;
                        Enum.PrintItemAlignment ImageAlignemnt;

                        switch (printItem.PrintType)
                        {
                            case Enum.PrintItemType.TextSingleColumn:
                            case Enum.PrintItemType.TextTwoColumns:
                            case Enum.PrintItemType.TextTotal:
                            case Enum.PrintItemType.TextLineItem:
                            case Enum.PrintItemType.TextFourColumns:
                            case Enum.PrintItemType.LineBreak:
                                // All text kinds and line breaks are rendered to a bitmap first.
                                // If no bitmap comes back, nothing is printed and Status stays
                                // false.
                                TempImageBmp = await ConvertArabicTextToBitmap(printItem);
                                ImageAlignemnt = Enum.PrintItemAlignment.Center;

                                if (TempImageBmp != null)
                                {
                                    // Line breaks stay centred. Text is aligned to the reading
                                    // start, right for RTL languages and left otherwise.
                                    if (printItem.PrintType != Enum.PrintItemType.LineBreak)
                                        ImageAlignemnt = (RTLLanguage == true) ? Enum.PrintItemAlignment.Right : Enum.PrintItemAlignment.Left;

                                    Status = await BixolonPrinterDevice.PrintImage(TempImageBmp, (int)ImageAlignemnt, -2, DP96_AR_TOTALLINE_COLUMN1, true, true);
                                }
                                break;

                            case Enum.PrintItemType.Image:
                                // Images are passed as the stored string rather than a rendered
                                // bitmap, always centred.
                                Status = await BixolonPrinterDevice.PrintImage(printItem.ItemValueString, (int)Enum.PrintItemAlignment.Center, -2, DP96_AR_TOTALLINE_COLUMN1, true, true);
                                break;

                            case Enum.PrintItemType.Barcode:
                                ImageAlignemnt = Enum.PrintItemAlignment.Center;
                                // Barcodes are always printed centred, using the default barcode
                                // height.
                                Status = await BixolonPrinterDevice.PrintBarcode(printItem.ItemValueString, 2, DEFAULT_BARCODE_HEIGHT, (int)ImageAlignemnt, 110, 2);
                                break;
                        }
                    }
                }

            }
            catch (Exception)
            {
                // Failures from mapping, rendering or the printer all collapse to false here.
                Status = false;
            }

            // Reflects only the single print call above, or false if no call was made.
            return Status;
        }
        #endregion
    }
}
