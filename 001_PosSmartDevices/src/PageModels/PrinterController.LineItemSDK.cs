/*
 * Builds one receipt row from a section's entries and prints it on the Bixolon printer as a
 * bitmap, an image or a barcode. PrintLineItemSDK walks the entries in order. Bound entries get
 * their values from the dynamic data model through PrintItemMapping, and all entries that pass the
 * empty-value filter are gathered in a shared column list. That list is folded into a single
 * PrintItem whose text, layout type and style are mostly fixed when the loop reaches the last
 * entry. Rule entries are drawn with GenerateLineBreak. After the loop the assembled item is
 * rendered by ConvertArabicTextToBitmap or sent straight to the printer, and the returned flag
 * carries the printer call's result, with failures inside the try block turned into false.
 */
using Newtonsoft.Json;
using PosSmartDevices.Enum;
using PosSmartDevices.Models;
using PosSmartDevices.Models.PrintDesigns;
using PosSmartDevices.PageModels.Printing;
using PosSmartDevices.Printing;
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Xamarin.Forms;

namespace PosSmartDevices.PageModels
{
    public partial class PrinterController
    {
        /// <summary>
        /// Produces one PrintItem for the whole list, not one per entry. Each entry either adds to
        /// ColumnsValue or overwrites fields of the shared printItem, so the order of PrintItems
        /// decides the layout. PrintLineBreakForItems chooses which of the two rule kinds is
        /// honoured, and hasExchangeReturnNet is passed through to PrintItemMapping.GetValue
        /// unchanged.
        /// </summary>
        private async Task<Boolean> PrintLineItemSDK(List<Models.PrintDesigns.PrintSectionItem> PrintItems
            , dynamic DataModel
            , Boolean PrintLineBreakForItems = true
            , Boolean hasExchangeReturnNet = false)
        {
            // These checks sit before the try block, so the exceptions reach the caller, while any
            // later failure becomes a false return. An empty list is treated the same as a missing
            // one.
            if (PrintItems == null || PrintItems.Count == 0)
                throw new ArgumentNullException(nameof(PrintItems));

            if (DataModel == null)
                throw new ArgumentNullException(nameof(DataModel));
            #region Local variable defintion

            Boolean Status = false;
            Boolean DoubleLine = false;
            Boolean isOneEmpty = false;
            Boolean rowHasData = false;

            Boolean hasQtyEmpty = false;
            Boolean hasAdditionEmpty = false;
            Boolean hasDiscountEmpty = false;
            Boolean hasUnitEmpty = false;
            Boolean hasUnitPriceEmpty = false;

            // Starts at the default rule length. The DashDot case below halves it in place with
            // integer division, so with two applied DashDot entries in one call the second rule
            // gets a quarter of the default.
            Int32 LineBreakLength = PrinterController.DEFAULT_LINE_BREAK_LENGHT;
            Int32 Count = 0;
            // Label and value are joined with nothing between them; the separating space comes
            // from Temp in the Bool case.
            String LabelValuePrintFormat = "{0}{1}";
            String LineType = null;
            String Text = String.Empty;
            StringBuilder PrintedItemFullText = new StringBuilder();
            StringBuilder CurrentPrintedItemText = new StringBuilder();
            PrintItemRowModel itemRowModel = new PrintItemRowModel();
            // Holds the trimmed texts of entries that passed the empty-value filter, across all
            // iterations; it only becomes output at the last index.
            List<String> ColumnsValue = new List<String>();
            String ColumnSeprator = PrinterController.COLUMN_SEPRATOR;
            // The single output item for the call. Every branch writes into this one instance, so
            // a later entry can overwrite the alignment, bold style or type set by an earlier one.
            PrintItem printItem = new PrintItem();

            #endregion

            try
            {
                #region Row model setup
                itemRowModel.IsRTL = RTLLanguage;
                itemRowModel.Column1Span = 1;
                itemRowModel.Column2Span = 1;
                itemRowModel.Column3Span = 1;
                itemRowModel.Column4Span = 1;
                #endregion
                #region Printing Logic

                // Fixed up front so every last-entry check (x == Count - 1) compares against the
                // same index.
                Count = PrintItems.Count;

                for (Int32 x = 0; x < Count; x++)
                {
                    Text = string.Empty;
                    var PrintItem = PrintItems[x];

                    // Skipped null entries still occupy an index, so if the final entry is null,
                    // the branches that only build output at the last index never run.
                    if (PrintItem == null)
                        continue;

                    CurrentPrintedItemText.Clear();
                    switch (PrintItem.Type)
                    {
                        #region Text
                        case PrintSectionItemType.Bool:
                        case PrintSectionItemType.BoolCenter:
                            //Condition for Item Row
                            //Special Logic for Main Total Amount
                            String Temp = (string.IsNullOrEmpty(PrintItem.Value) ? string.Empty : " ") + Convert.ToString(PrintItemMapping.GetValue(PrintItem.Key, DataModel, RTLLanguage, hasExchangeReturnNet));

                            String LabelValue = PrintItem.Value;
                            String DataValue = Temp;
                            Text = String.Format(LabelValuePrintFormat, LabelValue, DataValue);
                            // Set on every Bool entry, so a Bool entry after a Barcode entry
                            // switches the item back to text.
                            printItem.ItemType = PrintSectionItemType.Text;
                            // With printNullValue on, every entry passes; otherwise an entry whose
                            // mapped value IsEmpty reports as empty adds no column and does not
                            // mark the row as having data.
                            if (printNullValue || (!printNullValue && !IsEmpty(Temp, isOneEmpty)))
                            {
                                if (!rowHasData)
                                    rowHasData = true;

                                // Code, serial-number and composite entries add no column. They
                                // print only when they are the last entry, as one wrapped line
                                // holding label and value together.
                                if (PrintItem.Key == PrintSectionItemKey.ItemCode
                                    || PrintItem.Key == PrintSectionItemKey.ItemSerialNumbers
                                    || PrintItem.Key == PrintSectionItemKey.ItemComposite)
                                {
                                    if (x == (Count - 1))
                                    {
                                        printItem.ItemValueString = SplitToLine(Text.Trim(), PrintColumnType.SingleColumn, PrintDPI, RTLLanguage);
                                        printItem.Align = PrintItem.ItemStyle.Alignment;
                                        printItem.Column1BoldStyle = PrintItem.ItemStyle.Bold;
                                        printItem.PrintType = PrintItemType.TextSingleColumn;
                                    }
                                }
                                else if (PrintItem.Key == PrintSectionItemKey.ItemName)
                                {
                                    if (!rowHasData)
                                        rowHasData = true;

                                    // The item name goes in without its label, so it can serve as
                                    // the first half of a total line.
                                    ColumnsValue.Add(DataValue.Trim());
                                }
                                else if (PrintItem.Key == PrintSectionItemKey.ItemNet)
                                {
                                    if (!rowHasData)
                                        rowHasData = true;

                                    // The net amount is also added without its label.
                                    ColumnsValue.Add(DataValue.Trim());
                                    if (x == (Count - 1))
                                    {
                                        // With one column the net prints alone. With two or more,
                                        // only the first two are wrapped as the two halves of a
                                        // total line, and any further columns are joined as they
                                        // are. For example, ["Apple", "5.00"] becomes the two
                                        // wrapped halves joined by ColumnSeprator, printed as
                                        // TextTotal.
                                        if (ColumnsValue.Count == 1)
                                        {
                                            printItem.ItemValueString = SplitToLine(ColumnsValue[0], PrintColumnType.SingleColumn, PrintDPI, RTLLanguage);
                                            printItem.PrintType = PrintItemType.TextSingleColumn;
                                        }
                                        else if (ColumnsValue.Count > 1)
                                        {

                                            ColumnsValue[0] = SplitToLine(ColumnsValue[0], PrintColumnType.TotalLineColumn1, PrintDPI, RTLLanguage);
                                            ColumnsValue[1] = SplitToLine(ColumnsValue[1], PrintColumnType.TotalLineColumn2, PrintDPI, RTLLanguage);
                                            printItem.ItemValueString = String.Join(ColumnSeprator, ColumnsValue);
                                            printItem.PrintType = PrintItemType.TextTotal;
                                        }
                                        printItem.Align = PrintItem.ItemStyle.Alignment;
                                        printItem.Column1BoldStyle = PrintItem.ItemStyle.Bold;

                                        // Set for total columns
                                        printItem.Column21BoldStyle = true;

                                    }
                                }
                                else
                                {
                                    // Any other bound key keeps its label, because Text holds
                                    // label and value together.
                                    ColumnsValue.Add(Text.Trim());
                                }
                            }


                            // Finishing step for all other bound keys. It runs only when such an
                            // entry is the last one, after its own value was added above.
                            if (PrintItem.Key != PrintSectionItemKey.ItemCode
                                && PrintItem.Key != PrintSectionItemKey.ItemSerialNumbers
                                && PrintItem.Key != PrintSectionItemKey.ItemComposite
                                && PrintItem.Key != PrintSectionItemKey.ItemName
                                && PrintItem.Key != PrintSectionItemKey.ItemNet)
                            {
                                if (ColumnsValue.Count > 0 && x == (Count - 1))
                                {
                                    // MaterialSectionAsOneBlock joins all columns with single
                                    // spaces into one wrapped line. Otherwise each column is
                                    // wrapped for the four-equal-column layout, and the columns
                                    // are joined with ColumnSeprator.
                                    if (MaterialSectionAsOneBlock)
                                    {
                                        if (ColumnsValue.Count == 1)
                                        {
                                            printItem.ItemValueString = SplitToLine(ColumnsValue[0], PrintColumnType.SingleColumn, PrintDPI, RTLLanguage);
                                            printItem.PrintType = PrintItemType.TextSingleColumn;
                                        }
                                        else if (ColumnsValue.Count > 1)
                                        {
                                            printItem.ItemValueString = SplitToLine(String.Join(" ", ColumnsValue), PrintColumnType.SingleColumn, PrintDPI, RTLLanguage);
                                        }
                                        printItem.Align = PrintItem.ItemStyle.Alignment;
                                        printItem.Column1BoldStyle = PrintItem.ItemStyle.Bold;
                                        // This overrides the type for both counts, so the block
                                        // form always prints as single-column text.
                                        printItem.PrintType = PrintItemType.TextSingleColumn;
                                    }
                                    else
                                    {
                                        if (ColumnsValue.Count == 1)
                                            printItem.ItemValueString = SplitToLine(ColumnsValue[0], PrintColumnType.SingleColumn, PrintDPI, RTLLanguage);
                                        else if (ColumnsValue.Count > 1)
                                        {
                                            for (var k = 0; k < ColumnsValue.Count; k++)
                                            {
                                                ColumnsValue[k] = SplitToLine(ColumnsValue[k], PrintColumnType.FourEqualColumn, PrintDPI, RTLLanguage);
                                            }
                                            printItem.ItemValueString = String.Join(ColumnSeprator, ColumnsValue);
                                            printItem.PrintType = PrintItemType.TextFourColumns;
                                        }

                                        printItem.Align = PrintItem.ItemStyle.Alignment;
                                        printItem.Column1BoldStyle = PrintItem.ItemStyle.Bold;
                                    }
                                }
                            }
                            break;
                        case PrintSectionItemType.Text:
                        case PrintSectionItemType.MultiLineText:
                            // Static text: the entry's own Value is printed, with no data-model
                            // lookup.
                            Text = PrintItem.Value;
                            if (printNullValue || (!printNullValue && !IsEmpty(Text, false)))
                            {
                                if (!rowHasData)
                                    rowHasData = true;

                                ColumnsValue.Add(Text.Trim());
                            }
                            // ColumnsValue is shared with the Bool branch, so a trailing static
                            // text also flushes columns added by earlier bound entries. The print
                            // type stays TextSingleColumn even when several columns are joined
                            // below.
                            if (ColumnsValue.Count > 0 && x == (Count - 1))
                            {
                                printItem.Align = PrintItem.ItemStyle.Alignment;
                                printItem.Column1BoldStyle = PrintItem.ItemStyle.Bold;
                                    printItem.ItemType = PrintSectionItemType.Text;
                                    printItem.PrintType = PrintItemType.TextSingleColumn;
                                if (ColumnsValue.Count == 1)
                                    printItem.ItemValueString = SplitToLine(ColumnsValue[0], PrintColumnType.SingleColumn, PrintDPI, RTLLanguage);
                                else if (ColumnsValue.Count > 1)
                                {
                                    for (var k = 0; k < ColumnsValue.Count; k++)
                                    {
                                        ColumnsValue[k] = SplitToLine(ColumnsValue[k], PrintColumnType.FourEqualColumn, PrintDPI, RTLLanguage);
                                    }
                                    printItem.ItemValueString = String.Join(ColumnSeprator, ColumnsValue);
                                }
                            }
                            break;
                        #endregion
                        #region Barcode
                        case PrintSectionItemType.Barcode:
                            // The barcode content is the mapped data-model value, not the entry's
                            // label.
                            Text = Convert.ToString(PrintItemMapping.GetValue(PrintItem.Key, DataModel, RTLLanguage, hasExchangeReturnNet));
                            if (printNullValue || (!printNullValue && !IsEmpty(Text, false)))
                            {
                                if (!rowHasData)
                                    rowHasData = true;

                                printItem.Align = PrintItem.ItemStyle.Alignment;
                                printItem.Column1BoldStyle = PrintItem.ItemStyle.Bold;
                                // ItemType marks it as a barcode, but the print type set below is
                                // TextSingleColumn. Unless a later entry changes it, the final
                                // switch sends it down the ConvertArabicTextToBitmap branch rather
                                // than the PrintBarcode case.
                                printItem.ItemType = PrintSectionItemType.Barcode;

                                printItem.ItemValueString = Text.Trim();
                                printItem.PrintType = PrintItemType.TextSingleColumn;
                            }
                            break;
                        #endregion
                        #region Line Break
                        case PrintSectionItemType.LineBreak:
                        case PrintSectionItemType.LineBreakForItems:

                            // Only one of the two rule kinds is honoured per call: LineBreak only
                            // when PrintLineBreakForItems is false, and LineBreakForItems only
                            // when it is true. The other kind is ignored and does not mark the row
                            // as having data.
                            if ((PrintItem.Type == PrintSectionItemType.LineBreak && !PrintLineBreakForItems) || ((PrintItem.Type == PrintSectionItemType.LineBreakForItems) && PrintLineBreakForItems))
                            {
                                if (!rowHasData)
                                    rowHasData = true;

                                PrintStyle Style = PrintItem.ItemStyle;
                                PrintStyle LineStyle = new PrintStyle(PrintItemAlignment.Center, false);

                                // With no style, LineType keeps its earlier value, which is null
                                // for the first rule in a call.
                                if (Style != null)
                                {
                                    DoubleLine = Style.LineDoubled;
                                    switch (Style.LineType)
                                    {
                                        case LinePattern.Dash:
                                            LineType = (DoubleLine ? LINE_BREAK_DASH_DOUBLE : LINE_BREAK_DASH); //Dash Dash
                                            break;
                                        case LinePattern.Solid:
                                            LineType = LINE_BREAK_SOLID;//Sold Sold
                                            break;
                                        case LinePattern.Dot:
                                            if (DoubleLine)
                                                LineType = LINE_BREAK_DOT_DOUBLE;
                                            else
                                                LineType = LINE_BREAK_DOT;//Dot Dot
                                            break;
                                        case LinePattern.DashDot:
                                            LineBreakLength /= 2;
                                            if (DoubleLine)
                                                LineType = LINE_BREAK_DASHDOT_DOUBLE;
                                            else
                                                LineType = LINE_BREAK_DASHDOT;
                                            break;
                                        // Thick/Bold Line
                                        case LinePattern.Wide:
                                            LineType = LINE_BREAK_SOLID;
                                            LineStyle.Bold = true;
                                            break;
                                    }
                                }

                                Text = GenerateLineBreak(LineType, LineBreakLength);

                                // Only a rule in the first position becomes the row's output,
                                // centred and bold. A rule elsewhere is generated but never stored
                                // in printItem.
                                if (x == 0)
                                {
                                    printItem.ItemValueString = Text;
                                    printItem.Align = PrintItemAlignment.Center;
                                    printItem.Column1BoldStyle = true;
                                    printItem.ItemType = PrintSectionItemType.LineBreak;
                                    printItem.PrintType = PrintItemType.LineBreak;
                                }
                            }
                            break;
                        #endregion
                    }
                }

                // Nothing is printed unless at least one entry passed its filter or a rule
                // applied; in that case Status stays false.
                if (rowHasData && printItem != null)
                {
                    Object TempImageBmp = null;
                    switch (printItem.PrintType)
                    {
                        case PrintItemType.TextSingleColumn:
                        case PrintItemType.TextTwoColumns:
                        case PrintItemType.TextTotal:
                        case PrintItemType.TextLineItem:
                        case PrintItemType.TextFourColumns:
                        case PrintItemType.LineBreak:
                            // Text layouts and rules are rendered to a bitmap first and sent to
                            // the printer as an image.
                            TempImageBmp = await ConvertArabicTextToBitmap(printItem);

                            // If no bitmap comes back, nothing is printed and the method returns
                            // false.
                            if (TempImageBmp != null)
                            {
                                // Rules are centred, and text goes to the reading side: right for
                                // RTL languages, left otherwise.
                                PrintItemAlignment ImageAlignemnt = printItem.PrintType == PrintItemType.LineBreak ? PrintItemAlignment.Center : (RTLLanguage ? PrintItemAlignment.Right : PrintItemAlignment.Left);
                                Status = await BixolonPrinterDevice.PrintImage(TempImageBmp, (Int32)ImageAlignemnt, -2, DP96_AR_TOTALLINE_COLUMN1, true, true);
                            }
                            break;
                        case PrintItemType.Image:
                            // Here ItemValueString is passed to the printer directly as the image.
                            Status = await BixolonPrinterDevice.PrintImage(printItem.ItemValueString, 1, -2, DP96_AR_TOTALLINE_COLUMN1, true, true);
                            break;
                        case PrintItemType.Barcode:
                            PrintItemAlignment ImageAlign = PrintItemAlignment.Center;
                            // Barcodes are always centred, whatever alignment the entry's style
                            // asks for.
                            Status = await BixolonPrinterDevice.PrintBarcode(printItem.ItemValueString, 2, DEFAULT_BARCODE_HEIGHT, (Int32)ImageAlign, 110, 2);
                            break;
                    }
                }

                #endregion
            }
            catch (Exception)
            {
                // Any failure while building or printing, including a printer call that throws, is
                // reported as false.
                Status = false;
            }

            return Status;
        }

    }
}
