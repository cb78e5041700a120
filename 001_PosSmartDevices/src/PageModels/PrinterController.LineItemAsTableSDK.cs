/*
 * Prints the line-item table of a receipt section by building rows of text and sending each row to
 * the printer as an image. For a Header section the rows hold the configured item labels. For a
 * Body section they hold values that PrintItemMapping.GetValue reads out of the dynamic data
 * model. A Footer section yields only a double-dash separator. Column values are joined with
 * COLUMN_SEPRATOR into one Printing.PrintItem per row, and the print loop then renders each text
 * or separator item with ConvertArabicTextToBitmap and hands the result to
 * BixolonPrinterDevice.PrintImage, reading controller state such as RTLLanguage, PrintDPI and
 * printNullValue along the way.
 */
using PosSmartDevices.Enum;
using PosSmartDevices.Models.PrintDesigns;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace PosSmartDevices.PageModels
{
    public partial class PrinterController
    {
        /// <summary>
        /// Builds the rows of a line item section, each row being a list of column values,
        /// and prints every row as an image on the printer.
        /// </summary>
        async Task<bool> PrintLineItemAsTableSDK(List<PrintSectionItem> PrintItems, dynamic DataModel, bool PrintLineBreakForItems = true, bool hasExchangeReturnNet = false, PrintLayoutSectionType sectionType = PrintLayoutSectionType.Body)
        {
            // Only a Footer may pass a null or empty PrintItems, because it prints a fixed
            // separator, while the Header and Body paths query PrintItems with LINQ. Both checks
            // run before the try block, so their ArgumentNullException is not turned into a false
            // result. Because the method is async, the exception is stored in the returned task
            // and surfaces when the caller awaits it.
            if ((sectionType != PrintLayoutSectionType.Footer) && (PrintItems == null || PrintItems.Count == 0))
                throw new ArgumentNullException(nameof(PrintItems));
            // DataModel is required for every section type, although only the Body path reads it,
            // by passing it to PrintItemMapping.GetValue.
            if (DataModel == null)
                throw new ArgumentNullException(nameof(DataModel));

            // Status is overwritten by each print call in the loop below, so the result reports
            // the last item sent. It stays false when nothing was printed or when any step inside
            // the try throws.
            bool Status = false;
            // isOneEmpty is never set to true in this method, so every IsEmpty call below receives
            // false as its second argument.
            bool isOneEmpty = false;
            // rowHasData records whether the row being built has something to print. In the Body
            // path it is reset to false after each row so one row's data cannot cause the next row
            // to be added.
            bool rowHasData = false;
            // Assigned inside the Addition/Discount/Tax row test to the number of placeholder
            // columns in that row.
            int emptyColumnCnt = 0;
            // Both the header and footer separators use this default length.
            int LineBreakLength = DEFAULT_LINE_BREAK_LENGHT;
            string Text = string.Empty;
            // A multi-column row is stored as one string, with its columns joined by this
            // separator in the order they were added to ColumnsValue.
            string ColumnSeprator = COLUMN_SEPRATOR;
            // ColumnsValue is reused for every row: it is filled, joined into a PrintItem, then
            // cleared before the next row starts.
            List<string> ColumnsValue = new List<string>();
            StringBuilder PrintedItemFullText = new StringBuilder();
            StringBuilder CurrentPrintedItemText = new StringBuilder();
            PrintItemRowModel itemRowModel = new PrintItemRowModel();
            // This first instance carries the first row of the Header or Body section. Each later
            // row assigns a new instance before filling it.
            Printing.PrintItem printItem = new Printing.PrintItem();
            // Collects every row of the section in print order. Nothing is sent to the printer
            // until all rows are built.
            List<Printing.PrintItem> printItems = new List<Printing.PrintItem>();

            try
            {
                //sectionHeader
                if (sectionType == PrintLayoutSectionType.Header)
                {
                    //ItemName
                    PrintSectionItem ItemtoPrint = PrintItems.Where(model => model.Key == PrintSectionItemKey.ItemName).FirstOrDefault();
                    // Header rows print the configured labels themselves (ItemtoPrint.Value,
                    // trimmed) rather than data values. A label whose key is absent is skipped, so
                    // the row gets fewer columns instead of a blank one. If a key appears more
                    // than once, FirstOrDefault keeps only its first entry.
                    if (ItemtoPrint != null)
                        ColumnsValue.Add(SplitToLine(ItemtoPrint.Value.Trim(), PrintColumnType.LineItemFourColumnColumn1, PrintDPI, RTLLanguage));

                    //ItemPrice
                    ItemtoPrint = PrintItems.Where(model => model.Key == PrintSectionItemKey.ItemPrice).FirstOrDefault();
                    if (ItemtoPrint != null)
                        ColumnsValue.Add(SplitToLine(ItemtoPrint.Value.Trim(), PrintColumnType.LineItemFourColumnEqualColumn, PrintDPI, RTLLanguage));

                    //ItemQty
                    ItemtoPrint = PrintItems.Where(model => model.Key == PrintSectionItemKey.ItemQty).FirstOrDefault();
                    if (ItemtoPrint != null)
                        ColumnsValue.Add(SplitToLine(ItemtoPrint.Value.Trim(), PrintColumnType.LineItemFourColumnEqualColumn, PrintDPI, RTLLanguage));

                    //ItemValue
                    ItemtoPrint = PrintItems.Where(model => model.Key == PrintSectionItemKey.ItemValue).FirstOrDefault();
                    if (ItemtoPrint != null)
                        ColumnsValue.Add(SplitToLine(ItemtoPrint.Value.Trim(), PrintColumnType.LineItemFourColumnEqualColumn, PrintDPI, RTLLanguage));

                    // The first header row is always added. When none of the four labels is
                    // configured, string.Join over the empty list gives an empty text.
                    printItem.ItemValueString = string.Join(ColumnSeprator, ColumnsValue);
                    printItem.Align = RTLLanguage ? PrintItemAlignment.Right : PrintItemAlignment.Left;
                    printItem.Column1BoldStyle = false;
                    printItem.PrintType = PrintItemType.TextLineItem;
                    printItems.Add(printItem);
                    ColumnsValue.Clear();
                    // The second header row starts with a placeholder column, so Addition,
                    // Discount and Tax follow one column after the row's start. Like the first
                    // row, it is added unconditionally, even if it holds only the placeholder.
                    ColumnsValue.Add(PRINTASTABLE_EMPTY_COLUMN);
                    //ItemAddition
                    ItemtoPrint = PrintItems.Where(model => model.Key == PrintSectionItemKey.ItemAddition).FirstOrDefault();
                    if (ItemtoPrint != null)
                        ColumnsValue.Add(SplitToLine(ItemtoPrint.Value.Trim(), PrintColumnType.LineItemFourColumnEqualColumn, PrintDPI, RTLLanguage));

                    //ItemDiscount
                    ItemtoPrint = PrintItems.Where(model => model.Key == PrintSectionItemKey.ItemDiscount).FirstOrDefault();
                    if (ItemtoPrint != null)
                        ColumnsValue.Add(SplitToLine(ItemtoPrint.Value.Trim(), PrintColumnType.LineItemFourColumnEqualColumn, PrintDPI, RTLLanguage));

                    //ItemTax
                    ItemtoPrint = PrintItems.Where(model => model.Key == PrintSectionItemKey.ItemTax).FirstOrDefault();
                    if (ItemtoPrint != null)
                        ColumnsValue.Add(SplitToLine(ItemtoPrint.Value.Trim(), PrintColumnType.LineItemFourColumnEqualColumn, PrintDPI, RTLLanguage));

                    // A new PrintItem is created before filling the second row, so the first row's
                    // item in printItems keeps its own text.
                    printItem = new Printing.PrintItem();
                    printItem.ItemValueString = string.Join(ColumnSeprator, ColumnsValue);
                    printItem.Align = RTLLanguage ? PrintItemAlignment.Right : PrintItemAlignment.Left;
                    printItem.Column1BoldStyle = false;
                    printItem.PrintType = PrintItemType.TextLineItem;
                    printItems.Add(printItem);
                    ColumnsValue.Clear();
                    /*ItemCode + UnitName*/
                    //ItemCode
                    ItemtoPrint = PrintItems.Where(model => model.Key == PrintSectionItemKey.ItemCode).FirstOrDefault();
                    if (ItemtoPrint != null)
                        ColumnsValue.Add(SplitToLine(ItemtoPrint.Value.Trim(), PrintColumnType.LineItemFourColumnColumn1, PrintDPI, RTLLanguage));

                    //ItemUnit
                    ItemtoPrint = PrintItems.Where(model => model.Key == PrintSectionItemKey.ItemUnit).FirstOrDefault();
                    if (ItemtoPrint != null)
                        ColumnsValue.Add(SplitToLine(ItemtoPrint.Value.Trim(), PrintColumnType.LineItemFourColumnEqualColumn, PrintDPI, RTLLanguage));

                    // Unlike the first two header rows, the code/unit row is added only when at
                    // least one of its two labels is configured.
                    if (ColumnsValue != null && ColumnsValue.Count > 0)
                    {
                        printItem = new Printing.PrintItem();
                        printItem.ItemValueString = string.Join(ColumnSeprator, ColumnsValue);
                        printItem.Align = RTLLanguage ? PrintItemAlignment.Right : PrintItemAlignment.Left;
                        printItem.Column1BoldStyle = false;
                        printItem.PrintType = PrintItemType.TextLineItem;
                        printItems.Add(printItem);
                    }
                    ColumnsValue.Clear();
                    /*Composite*/
                    //ItemComposite
                    ItemtoPrint = PrintItems.Where(model => model.Key == PrintSectionItemKey.ItemComposite).FirstOrDefault();
                    // Composite and serial-number rows are full-width single columns, so only
                    // ColumnsValue[0] becomes the item's text, printed as TextSingleColumn.
                    if (ItemtoPrint != null)
                        ColumnsValue.Add(SplitToLine(ItemtoPrint.Value.Trim(), PrintColumnType.SingleColumn, PrintDPI, RTLLanguage));

                    if (ColumnsValue != null && ColumnsValue.Count > 0)
                    {
                        printItem = new Printing.PrintItem();
                        printItem.ItemValueString = ColumnsValue[0];
                        printItem.Align = RTLLanguage ? PrintItemAlignment.Right : PrintItemAlignment.Left;
                        printItem.Column1BoldStyle = false;
                        printItem.PrintType = PrintItemType.TextSingleColumn;
                        printItems.Add(printItem);
                    }
                    ColumnsValue.Clear();

                    /*SerialNumbers*/
                    //ItemSerialNumbers
                    ItemtoPrint = PrintItems.Where(model => model.Key == PrintSectionItemKey.ItemSerialNumbers).FirstOrDefault();
                    if (ItemtoPrint != null)
                        ColumnsValue.Add(SplitToLine(ItemtoPrint.Value.Trim(), PrintColumnType.SingleColumn, PrintDPI, RTLLanguage));

                    if (ColumnsValue != null && ColumnsValue.Count > 0)
                    {
                        printItem = new Printing.PrintItem();
                        printItem.ItemValueString = ColumnsValue[0];
                        printItem.Align = RTLLanguage ? PrintItemAlignment.Right : PrintItemAlignment.Left;
                        printItem.Column1BoldStyle = false;
                        printItem.PrintType = PrintItemType.TextSingleColumn;
                        printItems.Add(printItem);
                    }

                    //linetype
                    printItem = new Printing.PrintItem();
                    // The header ends with a centered, bold double-dash separator built by
                    // GenerateLineBreak. It is marked as a LineBreak so the print loop also
                    // centers its image.
                    string LineType = LINE_BREAK_DASH_DOUBLE;
                    Text = GenerateLineBreak(LineType, LineBreakLength);
                    printItem.ItemValueString = Text;
                    printItem.Align = PrintItemAlignment.Center;
                    printItem.Column1BoldStyle = true;
                    printItem.ItemType = PrintSectionItemType.LineBreak;
                    printItem.PrintType = PrintItemType.LineBreak;
                    printItems.Add(printItem);
                }
                else if (sectionType == PrintLayoutSectionType.Body)
                {
                    //ItemName
                    PrintSectionItem ItemtoPrint = PrintItems.Where(model => model.Key == PrintSectionItemKey.ItemName).FirstOrDefault();
                    if (ItemtoPrint != null)
                    {
                        // Body values come from the data model: the configured key selects which
                        // value PrintItemMapping.GetValue returns, using the RTL and
                        // exchange/return flags, and Convert.ToString turns it into text.
                        string DataValue = Convert.ToString(PrintItemMapping.GetValue(ItemtoPrint.Key, DataModel, RTLLanguage, hasExchangeReturnNet));
                        // A value is kept when printNullValue is set or when IsEmpty reports it as
                        // non-empty. With printNullValue off, an empty name drops out of the row,
                        // so the joined text has one column fewer.
                        if (printNullValue || (!printNullValue && !IsEmpty(DataValue, isOneEmpty)))
                        {
                            if (rowHasData == false)
                                rowHasData = true;
                            ColumnsValue.Add(SplitToLine(DataValue, PrintColumnType.LineItemFourColumnColumn1, PrintDPI, RTLLanguage));
                        }
                    }

                    //ItemPrice
                    ItemtoPrint = PrintItems.Where(model => model.Key == PrintSectionItemKey.ItemPrice).FirstOrDefault();
                    if (ItemtoPrint != null)
                    {
                        string DataValue = Convert.ToString(PrintItemMapping.GetValue(ItemtoPrint.Key, DataModel, RTLLanguage, hasExchangeReturnNet));
                        if (printNullValue || (!printNullValue && !IsEmpty(DataValue, isOneEmpty)))
                        {
                            if (rowHasData == false)
                                rowHasData = true;
                            ColumnsValue.Add(SplitToLine(DataValue, PrintColumnType.LineItemFourColumnColumn1, PrintDPI, RTLLanguage));
                        }
                    }

                    //ItemQty
                    ItemtoPrint = PrintItems.Where(model => model.Key == PrintSectionItemKey.ItemQty).FirstOrDefault();
                    if (ItemtoPrint != null)
                    {
                        string DataValue = Convert.ToString(PrintItemMapping.GetValue(ItemtoPrint.Key, DataModel, RTLLanguage, hasExchangeReturnNet));
                        if (printNullValue || (!printNullValue && !IsEmpty(DataValue, isOneEmpty)))
                        {
                            if (rowHasData == false)
                                rowHasData = true;
                            ColumnsValue.Add(SplitToLine(DataValue, PrintColumnType.LineItemFourColumnColumn1, PrintDPI, RTLLanguage));
                        }
                    }

                    //ItemValue
                    ItemtoPrint = PrintItems.Where(model => model.Key == PrintSectionItemKey.ItemValue).FirstOrDefault();
                    if (ItemtoPrint != null)
                    {
                        string DataValue = Convert.ToString(PrintItemMapping.GetValue(ItemtoPrint.Key, DataModel, RTLLanguage, hasExchangeReturnNet));
                        if (printNullValue || (!printNullValue && !IsEmpty(DataValue, isOneEmpty)))
                        {
                            if (rowHasData == false)
                                rowHasData = true;
                            ColumnsValue.Add(SplitToLine(DataValue, PrintColumnType.LineItemFourColumnColumn1, PrintDPI, RTLLanguage));
                        }
                    }

                    // The first body row uses the PrintItem created at the top of the method. It
                    // is added only when at least one of name, price, quantity or value passed the
                    // empty check.
                    if (ColumnsValue.Count > 0 & rowHasData == true)
                    {
                        printItem.ItemValueString = string.Join(ColumnSeprator, ColumnsValue);
                        printItem.Align = RTLLanguage ? PrintItemAlignment.Right : PrintItemAlignment.Left;
                        printItem.Column1BoldStyle = false;
                        printItem.PrintType = PrintItemType.TextLineItem;
                        printItems.Add(printItem);
                    }
                    // The list is cleared and rowHasData reset before each new row, whether or not
                    // the previous row was added.
                    if (ColumnsValue.Count > 0)
                        ColumnsValue.Clear();
                    rowHasData = false;
                    /*itemAddition*/
                    ColumnsValue.Add(PRINTASTABLE_EMPTY_COLUMN);
                    //ItemAddition
                    ItemtoPrint = PrintItems.Where(model => model.Key == PrintSectionItemKey.ItemAddition).FirstOrDefault();
                    // In this row, a configured key marks the row as having data even when its
                    // value is empty. An empty value becomes a placeholder column instead of being
                    // dropped, so Addition, Discount and Tax keep fixed column positions.
                    if (ItemtoPrint != null)
                    {
                        string DataValue = Convert.ToString(PrintItemMapping.GetValue(ItemtoPrint.Key, DataModel, RTLLanguage, hasExchangeReturnNet));
                        if (rowHasData == false)
                            rowHasData = true;
                        if (printNullValue || (!printNullValue && !IsEmpty(DataValue, isOneEmpty)))
                            ColumnsValue.Add(SplitToLine(DataValue, PrintColumnType.LineItemFourColumnColumn1, PrintDPI, RTLLanguage));
                        else
                            ColumnsValue.Add(PRINTASTABLE_EMPTY_COLUMN);
                    }
                    //ItemDiscount
                    ItemtoPrint = PrintItems.Where(model => model.Key == PrintSectionItemKey.ItemDiscount).FirstOrDefault();
                    if (ItemtoPrint != null)
                    {
                        string DataValue = Convert.ToString(PrintItemMapping.GetValue(ItemtoPrint.Key, DataModel, RTLLanguage, hasExchangeReturnNet));
                        if (rowHasData == false)
                            rowHasData = true;
                        if (printNullValue || (!printNullValue && !IsEmpty(DataValue, isOneEmpty)))
                            ColumnsValue.Add(SplitToLine(DataValue, PrintColumnType.LineItemFourColumnColumn1, PrintDPI, RTLLanguage));
                        else
                            ColumnsValue.Add(PRINTASTABLE_EMPTY_COLUMN);
                    }
                    //ItemTax
                    ItemtoPrint = PrintItems.Where(model => model.Key == PrintSectionItemKey.ItemTax).FirstOrDefault();
                    if (ItemtoPrint != null)
                    {
                        string DataValue = Convert.ToString(PrintItemMapping.GetValue(ItemtoPrint.Key, DataModel, RTLLanguage, hasExchangeReturnNet));
                        if (rowHasData == false)
                            rowHasData = true;
                        if (printNullValue || (!printNullValue && !IsEmpty(DataValue, isOneEmpty)))
                            ColumnsValue.Add(SplitToLine(DataValue, PrintColumnType.LineItemFourColumnColumn1, PrintDPI, RTLLanguage));
                        else
                            ColumnsValue.Add(PRINTASTABLE_EMPTY_COLUMN);
                    }

                    // The row is added only if at least one column is not a placeholder, which
                    // means emptyColumnCnt must differ from the total count. For example, with
                    // Addition empty, Discount 5.00 and Tax empty, the list is placeholder,
                    // placeholder, 5.00, placeholder: 3 of 4 are placeholders, so the row prints.
                    // If all three values are empty it is 4 of 4 and the row is skipped. A lone
                    // leading placeholder, when none of the keys is configured, is also skipped.
                    if ((ColumnsValue.Count > 0 && (emptyColumnCnt = ColumnsValue.Where(str => string.Compare(str, PRINTASTABLE_EMPTY_COLUMN) == 0).Count()) != ColumnsValue.Count) && rowHasData == true)
                    {
                        printItem = new Printing.PrintItem();
                        printItem.ItemValueString = string.Join(ColumnSeprator, ColumnsValue);
                        printItem.Align = RTLLanguage ? PrintItemAlignment.Right : PrintItemAlignment.Left;
                        printItem.Column1BoldStyle = false;
                        printItem.PrintType = PrintItemType.TextLineItem;
                        printItems.Add(printItem);
                    }
                    if (ColumnsValue.Count > 0)
                        ColumnsValue.Clear();
                    rowHasData = false;
                    /*itemCode*/
                    //ItemCode
                    ItemtoPrint = PrintItems.Where(model => model.Key == PrintSectionItemKey.ItemCode).FirstOrDefault();
                    // Code and unit behave like the first body row: empty values are dropped
                    // rather than replaced, and the row is added only if one of them remains.
                    if (ItemtoPrint != null)
                    {
                        string DataValue = Convert.ToString(PrintItemMapping.GetValue(ItemtoPrint.Key, DataModel, RTLLanguage, hasExchangeReturnNet));
                        if (printNullValue || (!printNullValue && !IsEmpty(DataValue, isOneEmpty)))
                        {
                            if (rowHasData == false)
                                rowHasData = true;
                            ColumnsValue.Add(SplitToLine(DataValue, PrintColumnType.LineItemFourColumnColumn1, PrintDPI, RTLLanguage));
                        }
                    }
                    //ItemUnit
                    ItemtoPrint = PrintItems.Where(model => model.Key == PrintSectionItemKey.ItemUnit).FirstOrDefault();
                    if (ItemtoPrint != null)
                    {
                        string DataValue = Convert.ToString(PrintItemMapping.GetValue(ItemtoPrint.Key, DataModel, RTLLanguage, hasExchangeReturnNet));
                        if (printNullValue || (!printNullValue && !IsEmpty(DataValue, isOneEmpty)))
                        {
                            if (rowHasData == false)
                                rowHasData = true;
                            ColumnsValue.Add(SplitToLine(DataValue, PrintColumnType.LineItemFourColumnColumn1, PrintDPI, RTLLanguage));
                        }
                    }

                    // New PrintItem instance for the code/unit row. It is added only when that row
                    // kept at least one value.
                    if (ColumnsValue != null && ColumnsValue.Count > 0 && rowHasData == true)
                    {
                        printItem = new Printing.PrintItem();
                        printItem.ItemValueString = string.Join(ColumnSeprator, ColumnsValue);
                        printItem.Align = RTLLanguage ? PrintItemAlignment.Right : PrintItemAlignment.Left;
                        printItem.Column1BoldStyle = false;
                        printItem.PrintType = PrintItemType.TextLineItem;
                        printItems.Add(printItem);
                    }
                    if (ColumnsValue.Count > 0)
                        ColumnsValue.Clear();
                    rowHasData = false;
                    /*Composite*/
                    //ItemComposite
                    ItemtoPrint = PrintItems.Where(model => model.Key == PrintSectionItemKey.ItemComposite).FirstOrDefault();
                    // Composite and serial numbers each form their own full-width row holding a
                    // single value. Each is added only if its value survived the empty check.
                    if (ItemtoPrint != null)
                    {
                        string DataValue = Convert.ToString(PrintItemMapping.GetValue(ItemtoPrint.Key, DataModel, RTLLanguage, hasExchangeReturnNet));
                        if (printNullValue || (!printNullValue && !IsEmpty(DataValue, isOneEmpty)))
                        {
                            if (rowHasData == false)
                                rowHasData = true;
                            ColumnsValue.Add(SplitToLine(DataValue, PrintColumnType.SingleColumn, PrintDPI, RTLLanguage));
                        }
                    }

                    // Only the first entry is printed, and at most one entry can be present
                    // because only the composite key feeds this list.
                    if (ColumnsValue.Count > 0 & rowHasData == true)
                    {
                        printItem = new Printing.PrintItem();
                        printItem.ItemValueString = ColumnsValue[0];
                        printItem.Align = RTLLanguage ? PrintItemAlignment.Right : PrintItemAlignment.Left;
                        printItem.Column1BoldStyle = false;
                        printItem.PrintType = PrintItemType.TextSingleColumn;
                        printItems.Add(printItem);
                    }
                    if (ColumnsValue.Count > 0)
                        ColumnsValue.Clear();
                    rowHasData = false;
                    /*SerialNumbers*/
                    //ItemSerialNumbers
                    ItemtoPrint = PrintItems.Where(model => model.Key == PrintSectionItemKey.ItemSerialNumbers).FirstOrDefault();
                    if (ItemtoPrint != null)
                    {
                        string DataValue = Convert.ToString(PrintItemMapping.GetValue(ItemtoPrint.Key, DataModel, RTLLanguage, hasExchangeReturnNet));
                        if (printNullValue || (!printNullValue && !IsEmpty(DataValue, isOneEmpty)))
                        {
                            if (rowHasData == false)
                                rowHasData = true;
                            ColumnsValue.Add(SplitToLine(DataValue, PrintColumnType.SingleColumn, PrintDPI, RTLLanguage));
                        }
                    }

                    // Serial numbers follow the same single-column rule as the composite row, and
                    // this is the last row of a Body section.
                    if (ColumnsValue.Count > 0 & rowHasData == true)
                    {
                        printItem = new Printing.PrintItem();
                        printItem.ItemValueString = ColumnsValue[0];
                        printItem.Align = RTLLanguage ? PrintItemAlignment.Right : PrintItemAlignment.Left;
                        printItem.Column1BoldStyle = false;
                        printItem.PrintType = PrintItemType.TextSingleColumn;
                        printItems.Add(printItem);
                    }
                }
                else if (sectionType == PrintLayoutSectionType.Footer)
                {
                    //linetype
                    printItem = new Printing.PrintItem();
                    // The footer consists only of the double-dash separator, so PrintItems and
                    // DataModel are not read here.
                    string LineType = LINE_BREAK_DASH_DOUBLE;
                    Text = GenerateLineBreak(LineType, LineBreakLength);
                    printItem.ItemValueString = Text;
                    printItem.Align = PrintItemAlignment.Center;
                    printItem.Column1BoldStyle = true;
                    printItem.ItemType = PrintSectionItemType.LineBreak;
                    printItem.PrintType = PrintItemType.LineBreak;
                    printItems.Add(printItem);
                }

                // Holds whatever ConvertArabicTextToBitmap returns for the current item, and is
                // passed on to the printer unchanged.
                object TempImageBmp = null;

                // Items are printed in the order they were added, each awaited before the next
                // starts, so rows come out in table order.
                if (printItems != null && printItems.Count > 0)
                {
                    foreach (var itemToPrint in printItems)
                    {
                        switch (itemToPrint.PrintType)
                        {
                            // Every text row kind and separator takes the same path: render to an
                            // image first, then print the image.
                            case PrintItemType.TextSingleColumn:
                            case PrintItemType.TextTwoColumns:
                            case PrintItemType.TextTotal:
                            case PrintItemType.TextLineItem:
                            case PrintItemType.TextFourColumns:
                            case PrintItemType.LineBreak:
                                TempImageBmp = await ConvertArabicTextToBitmap(itemToPrint);
                                // When rendering yields null, the item is skipped and Status keeps
                                // its previous value.
                                if (TempImageBmp != null)
                                {
                                    PrintItemAlignment ImageAlignemnt;
                                    // Separators are centered. Text rows are right-aligned for
                                    // right-to-left languages and left-aligned otherwise, matching
                                    // the Align values set when the items were built.
                                    if (itemToPrint.PrintType == PrintItemType.LineBreak)
                                        ImageAlignemnt = PrintItemAlignment.Center;
                                    else ImageAlignemnt = RTLLanguage ? PrintItemAlignment.Right : PrintItemAlignment.Left;
                                    // The alignment enum is cast to int for the printer call, and
                                    // Status is replaced by this call's result for every rendered
                                    // item.
                                    Status = await BixolonPrinterDevice.PrintImage(TempImageBmp, (int)ImageAlignemnt, 
                                        -2, DP96_AR_TOTALLINE_COLUMN1, true, true);
                                }
                                break;
                            // Image items pass ItemValueString straight to PrintImage, centered,
                            // without going through bitmap rendering.
                            case PrintItemType.Image:
                                Status = await BixolonPrinterDevice.PrintImage(itemToPrint.ItemValueString, 
                                    (int)PrintItemAlignment.Center, -2, DP96_AR_TOTALLINE_COLUMN1, true, true);
                                break;
                            // Barcode items are always centered and printed from ItemValueString
                            // with DEFAULT_BARCODE_HEIGHT.
                            case PrintItemType.Barcode:
                                PrintItemAlignment BarCodeAlignment = PrintItemAlignment.Center;
                                Status = await BixolonPrinterDevice.PrintBarcode(itemToPrint.ItemValueString, 2, 
                                    DEFAULT_BARCODE_HEIGHT, (int)BarCodeAlignment, 110, 2);
                                break;
                        }
                    }

                }
            }
            catch (Exception)
            {
                // Any exception raised inside the try, whether from building rows, rendering or
                // printing, ends the method with false. Printing stops at the failing item, and
                // the exception is not rethrown.
                Status = false;
            }
            // True only when the last print call reported success. False when no print call was
            // made or when an exception was caught.
            return Status;
        }

    }
}
