/*
 * Prints one block of a total report on a Bixolon printer from a list of layout items and a
 * dynamic data model. The loop reads each section item's value through PrintItemMapping.GetValue
 * and writes the outcome into one shared PrintItem, so a later qualifying item replaces the type
 * and text set by an earlier one. After the loop, that single item is printed once: text kinds go
 * out as a rendered bitmap, barcodes through the device's barcode call. The returned flag reports
 * whether the printer call succeeded.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PosSmartDevices.Enum;
using PosSmartDevices.Models.PrintDesigns;
using PosSmartDevices.Printing;
using PosSmartDevices.PageModels.Printing;
using System.Text;

namespace PosSmartDevices.PageModels
{
    public partial class PrinterController
    {
        /// <summary>
        /// Returns true only when the final device call reports success. Any other outcome returns
        /// false: nothing qualified for printing, the bitmap could not be built, or an exception
        /// occurred.
        /// </summary>
        private async Task<bool> PrintReportTotalSDK(List<PrintSectionItem> PrintItems, dynamic DataModel
             , bool PrintLineBreakForItems = true, bool hasExchangeReturnNet = false)
        {
            // These checks run before the try block, so the catch below does not turn them into
            // false. The exception reaches the caller through the returned task.
            if (PrintItems == null || PrintItems.Count == 0)
                throw new ArgumentNullException("PrintItems");

            if (DataModel == null)
                throw new ArgumentNullException("DataModel");

            bool Status = false;
            bool DoubleLine = false;
            bool isOneEmpty = false;
            bool rowHasData = false;
            bool hasQtyEmpty = false;
            bool hasAdditionEmpty = false;
            bool hasDiscountEmpty = false;
            bool hasUnitEmpty = false;
            bool hasUnitPriceEmpty = false;
            // This value is shared by every iteration, so a change made for one line break carries
            // over to the line breaks after it.
            int LineBreakLength = DEFAULT_LINE_BREAK_LENGHT;
            int Count = 0;
            string LabelValuePrintFormat = "{0}{1}";
            string LineType = null;
            string Text = string.Empty;
            StringBuilder PrintedItemFullText = new StringBuilder();
            StringBuilder CurrentPrintedItemText = new StringBuilder();
            PrintItemRowModel itemRowModel = new PrintItemRowModel();
            // Labels and values from total items build up here for the whole call and are never
            // cleared, so each later total line includes all earlier pairs.
            List<string> ColumnsValue = new List<string>();
            string ColumnSeprator = COLUMN_SEPRATOR;

            // This is the one item printed after the loop. Each section item that qualifies
            // overwrites its fields, so the last qualifying item decides what is printed.
            PrintItem printItem = new PrintItem();

            try
            {
                itemRowModel.IsRTL = RTLLanguage;
                itemRowModel.Column1Span = 1;
                itemRowModel.Column2Span = 1;
                itemRowModel.Column3Span = 1;
                itemRowModel.Column4Span = 1;              

                Count = PrintItems.Count;

                for (int x = 0; x < Count; x++)
                {
                    Text = string.Empty;

                    PrintSectionItem PrintItem = PrintItems[x];

                    // Null entries in the list are skipped without affecting anything else.
                    if (PrintItem != null)
                    {
                        CurrentPrintedItemText.Clear();

                        switch (PrintItem.Type)
                        {
                            case PrintSectionItemType.Bool:
                            case PrintSectionItemType.TotalItem:
                                string DataValue, Temp, LabelValue;

                                // A space separates the mapped value from a non-empty label. For
                                // example, label "Total" with value 10 gives Temp " 10" and Text
                                // "Total 10". With an empty label, Temp is just "10".
                                Temp = (string.IsNullOrEmpty(PrintItem.Value) ? string.Empty : " ") + Convert.ToString(
                                    PrintItemMapping.GetValue(PrintItem.Key, DataModel, RTLLanguage, hasExchangeReturnNet));

                                LabelValue = PrintItem.Value;
                                DataValue = Temp;

                                Text = string.Format(LabelValuePrintFormat, LabelValue, DataValue);

                                printItem.ItemType = PrintSectionItemType.Text;

                                // When printNullValue is set, even empty values are added.
                                // Otherwise the mapped text must be non-empty by IsEmpty.
                                if ((printNullValue ||
                                    (!printNullValue && !IsEmpty(Temp, isOneEmpty))))
                                {
                                    if (!rowHasData) rowHasData = true;

                                    ColumnsValue.Add((LabelValue ?? string.Empty).Trim());
                                    ColumnsValue.Add(DataValue.Trim());

                                    // The total line is recomposed from all collected labels and
                                    // values by every qualifying total, so the latest one sets it.
                                    if (ColumnsValue.Count > 0)
                                    {
                                        // A copy is used so the width splitting does not change
                                        // ColumnsValue. For example, after two totals the copy
                                        // holds four strings. Only the first two are fitted to the
                                        // total-line column widths, then all four are joined with
                                        // the separator.
                                        List<string> LineColumns = new List<string>(ColumnsValue);
                                        if (LineColumns.Count == 1)
                                            printItem.ItemValueString = SplitToLine(LineColumns[0], PrintColumnType.SingleColumn, PrintDPI, RTLLanguage);
                                        else if (LineColumns.Count > 1)
                                        {
                                            LineColumns[0] = SplitToLine(LineColumns[0], PrintColumnType.TotalLineColumn1, PrintDPI, RTLLanguage);
                                            LineColumns[1] = SplitToLine(LineColumns[1], PrintColumnType.TotalLineColumn2, PrintDPI, RTLLanguage);
                                            printItem.ItemValueString = string.Join(ColumnSeprator, LineColumns);
                                        }

                                        // Alignment and column-one boldness come from the section
                                        // item's style, and the value column is always bold.
                                        printItem.Align = PrintItem.ItemStyle.Alignment;
                                        printItem.Column1BoldStyle = PrintItem.ItemStyle.Bold;
                                        printItem.Column21BoldStyle = true;
                                        printItem.PrintType = PrintItemType.TextTotal;
                                    }
                                }

                                break;
                            case PrintSectionItemType.Barcode:
                                Text = Convert.ToString(
                                    PrintItemMapping.GetValue(PrintItem.Key, DataModel, RTLLanguage, hasExchangeReturnNet));

                                // A barcode qualifies under the same rule as totals. If it
                                // qualifies, it replaces whatever total text was set earlier.
                                if ((printNullValue ||
                                   (!printNullValue && !IsEmpty(Text, false))))
                                {
                                    if (!rowHasData) rowHasData = true;

                                    // Barcodes are always centered, whatever the item's style
                                    // says.
                                    printItem.Align = PrintItemAlignment.Center;
                                    printItem.Column1BoldStyle = PrintItem.ItemStyle.Bold;
                                    printItem.ItemType = PrintSectionItemType.Barcode;
                                    printItem.ItemValueString = Text;
                                    printItem.PrintType = PrintItemType.Barcode;
                                }
                                break;
                            case PrintSectionItemType.LineBreak:
                                // A line break counts as data even when it is not the item finally
                                // printed. Only this marks the row for printing; the print still
                                // depends on the item's print type.
                                if (!rowHasData) rowHasData = true;

                                PrintStyle Style = PrintItem.ItemStyle;
                                PrintStyle LineStyle = new PrintStyle(PrintItemAlignment.Center, false);

                                if (Style != null)
                                {
                                    // With no style, LineType keeps the value from the previous
                                    // line break, or null if there was none.
                                    DoubleLine = Style.LineDoubled;

                                    switch (Style.LineType)
                                    {
                                        case LinePattern.Dash:
                                            LineType = DoubleLine ? LINE_BREAK_DASH_DOUBLE : LINE_BREAK_DASH;
                                            break;
                                        case LinePattern.Solid:
                                            LineType = LINE_BREAK_SOLID;
                                            break;
                                        case LinePattern.Dot:
                                            if (DoubleLine)
                                                LineType = LINE_BREAK_DOT_DOUBLE;
                                            else
                                                LineType = LINE_BREAK_DOT;
                                            break;
                                        case LinePattern.DashDot:
                                            // The halving persists for later items, so a second
                                            // DashDot break in the same call gets a quarter of the
                                            // default length.
                                            LineBreakLength /= 2;

                                            if (DoubleLine)
                                                LineType = LINE_BREAK_DASHDOT_DOUBLE;
                                            else
                                                LineType = LINE_BREAK_DASHDOT;
                                            break;
                                        // Wide uses the solid pattern with a bold style.
                                        case LinePattern.Wide:
                                            LineType = LINE_BREAK_SOLID;
                                            LineStyle.Bold = true;
                                            break;
                                    }
                                }

                                // The line text is built for every line break, but it is used only
                                // in the case below.
                                Text = GenerateLineBreak(LineType, LineBreakLength);

                                // A line break becomes the printed item only when it is the first
                                // section item. Later ones move straight on to the next item and
                                // leave the printed item as it was.
                                if (x != 0) continue;

                                printItem.ItemValueString = Text;

                                printItem.Align = PrintItemAlignment.Center;

                                printItem.Column1BoldStyle = true;
                                printItem.ItemType = PrintSectionItemType.LineBreak;
                                printItem.PrintType = PrintItemType.LineBreak;
                                break;

                            case PrintSectionItemType.LineBreakForItems:
                                
                                break;
                            
                            case PrintSectionItemType.InternalImage:
                                break;
                        }
                    }
                }


                // Printing happens once, after all section items have been processed, using
                // whatever the last qualifying item set.
                if (rowHasData && printItem != null)
                {
                    object TempImageBmp = null;

                    switch (printItem.PrintType)
                    {
                        case PrintItemType.TextSingleColumn:
                        case PrintItemType.TextTwoColumns:
                        case PrintItemType.TextTotal:
                        case PrintItemType.TextLineItem:
                        case PrintItemType.TextFourColumns:
                        case PrintItemType.LineBreak:


                            // Every text kind, including line breaks, is drawn as a bitmap and
                            // sent as an image rather than as printer text.
                            TempImageBmp = await ConvertArabicTextToBitmap(printItem);

                            if (TempImageBmp != null)
                            {
                                PrintItemAlignment ImageAlignemnt;

                                // Line breaks are centered. Other text follows reading direction:
                                // right-aligned for RTL languages, left-aligned otherwise.
                                if (printItem.PrintType == PrintItemType.LineBreak)
                                    ImageAlignemnt = PrintItemAlignment.Center;
                                else
                                    ImageAlignemnt = (PrintItemAlignment)(RTLLanguage ? PrintItemAlignment.Right : PrintItemAlignment.Left);

                                // If the bitmap could not be produced, no print is attempted and
                                // Status stays false.
                                Status = await BixolonPrinterDevice.PrintImage(TempImageBmp, (int)ImageAlignemnt, -2, DP96_AR_TOTALLINE_COLUMN1, true, true);
                            }

                            break;
                        case PrintItemType.Image:

                            // For images, ItemValueString itself is passed to the device,
                            // centered, with the same fixed arguments as the text images.
                            Status = await BixolonPrinterDevice.PrintImage(printItem.ItemValueString, (int)PrintItemAlignment.Center
                                                                                                    , -2, DP96_AR_TOTALLINE_COLUMN1, true, true);
                            break;
                        case PrintItemType.Barcode:
                            PrintItemAlignment Align = PrintItemAlignment.Center;
                            
                            // Barcodes are always sent centered, with fixed size values and the
                            // default barcode height.
                            Status = await BixolonPrinterDevice.PrintBarcode(printItem.ItemValueString, 2, DEFAULT_BARCODE_HEIGHT, (int)Align, 110, 2);
                            break;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception thrown while building or printing, including from the device or
                // the dynamic model lookups, yields false instead of propagating.
                Status = false;
            }

            // True here means the device reported success for the single print call above.
            return Status;
        }
    }
}
