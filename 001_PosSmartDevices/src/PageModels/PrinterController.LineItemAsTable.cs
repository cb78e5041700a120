/*
 * Builds the printed rows for a receipt's line-item table and appends them to the shared
 * PrintItemList. The header section takes each configured item's own Value as the column caption.
 * The body section fetches each column's text from DataModel through PrintItemMapping.GetValue,
 * keyed by the item's Key. The footer section adds only a double-dash separator. Up to five rows
 * come out, in a fixed order: name, price, quantity and value; addition, discount and tax behind a
 * leading placeholder column; code and unit; composite; serial numbers. The first three are joined
 * with COLUMN_SEPRATOR, and the last two are printed as single columns.
 */
using PosSmartDevices.Enum;
using PosSmartDevices.Models;
using PosSmartDevices.Models.PrintDesigns;
using PosSmartDevices.PageModels.Printing;
using PosSmartDevices.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PosSmartDevices.PageModels
{
    public partial class PrinterController
    {
        #region Line Item Print
        /// <summary>
        /// PrintItems names which columns the layout wants, and sectionType chooses how they are
        /// read. Each row found is added to PrintItemList as soon as it is built, so rows from
        /// earlier in a call are already in the list if a later step throws. PrintLineBreakForItems
        /// is not read here, and hasExchangeReturnNet is only passed on to
        /// PrintItemMapping.GetValue.
        /// </summary>
        private bool PrintLineItemAsTable(List<PrintSectionItem> PrintItems, dynamic DataModel, bool PrintLineBreakForItems = true, bool hasExchangeReturnNet = false, PrintLayoutSectionType sectionType = PrintLayoutSectionType.Body)
        {
            // The footer does not read PrintItems, so only the header and body need a non-empty
            // list. A null or empty list for those sections throws here, before the try block, so
            // the catch below never swallows this exception.
            if (sectionType != PrintLayoutSectionType.Footer && (PrintItems == null || PrintItems.Count == 0))
                throw new ArgumentNullException("PrintItems");

            // DataModel is checked for every section, the footer included, even though only the
            // body reads it.
            if (DataModel == null)
                throw new ArgumentNullException("DataModel");

            // These flags are set before the try block so the return statement can see them on
            // both the normal and the exception path. In the body, process is reset before each
            // row and records whether any column of that row was accepted.
            bool result = false;
            bool process = false;

            // This is passed to IsEmpty on every body check, so the empty test always runs in its
            // false mode here.
            bool isStrictAlignment = false;
            // This is the character width handed to GenerateLineBreak for the separator rows in
            // the header and footer.
            int maximumCharacterPerLine = DEFAULT_LINE_BREAK_LENGHT;
            int empty_column_count = 0;
            // Joins the columns of one row into a single ItemValueString. Each TextLineItem row is
            // one string split by this separator.
            string column_sepr = COLUMN_SEPRATOR;

            string dataValue = null;
            string printText = string.Empty;
            string lineBreakType = null;
            // Holds the columns of the row being built. It is cleared between rows and reused, so
            // a row never carries columns over from the one before it.
            List<string> PrintItemValues = new List<string>();
            PrintSectionItem item = null;

            StringBuilder stbLineItem = new StringBuilder();
            StringBuilder stbLineColumn = new StringBuilder();
            PrintItemRowModel lineItem = new PrintItemRowModel();
            PrintItem lineItemPrintItem = new PrintItem();

            // Any exception thrown while building rows is caught, and the method then returns
            // through the same result value.
            try
            {
                #region Header
                // Header path. Each column text is the trimmed Value of the matching layout item,
                // not data from DataModel. The name column uses the first-column type and the
                // other three use the equal-width type.
                if (sectionType == PrintLayoutSectionType.Header)
                {
                    // FirstOrDefault takes only the first item with a given key, so a duplicate
                    // key in the layout is ignored. A missing key simply leaves that column out of
                    // the row.
                    item = PrintItems.Where(model => model.Key == PrintSectionItemKey.ItemName).FirstOrDefault();
                    if (item != null)
                        PrintItemValues.Add(SplitToLine(item.Value.Trim(), PrintColumnType.LineItemFourColumnColumn1, PrintDPI, RTLLanguage));

                    item = PrintItems.Where(model => model.Key == PrintSectionItemKey.ItemPrice).FirstOrDefault();
                    if (item != null)
                        PrintItemValues.Add(SplitToLine(item.Value.Trim(), PrintColumnType.LineItemFourColumnEqualColumn, PrintDPI, RTLLanguage));

                    item = PrintItems.Where(model => model.Key == PrintSectionItemKey.ItemQty).FirstOrDefault();
                    if (item != null)
                        PrintItemValues.Add(SplitToLine(item.Value.Trim(), PrintColumnType.LineItemFourColumnEqualColumn, PrintDPI, RTLLanguage));

                    item = PrintItems.Where(model => model.Key == PrintSectionItemKey.ItemValue).FirstOrDefault();
                    if (item != null)
                        PrintItemValues.Add(SplitToLine(item.Value.Trim(), PrintColumnType.LineItemFourColumnEqualColumn, PrintDPI, RTLLanguage));

                    // The row is added only when at least one of name, price, quantity or value
                    // was found. If none are in the layout, no first header row is printed.
                    if (PrintItemValues != null && PrintItemValues.Count > 0)
                    {
                        lineItemPrintItem = new PrintItem();
                        lineItemPrintItem.ItemValueString = string.Join(column_sepr, PrintItemValues);
                        lineItemPrintItem.Align = (RTLLanguage ? PrintItemAlignment.Right : PrintItemAlignment.Left);
                        lineItemPrintItem.Column1BoldStyle = false;
                        lineItemPrintItem.PrintType = PrintItemType.TextLineItem;
                        PrintItemList.Add(lineItemPrintItem);
                    }

                    // The placeholder is added before addition, discount and tax so that row
                    // starts one column to the right, under the name column. Because the list then
                    // holds at least one entry, the count test below always passes in the header,
                    // and this row is added even when none of the three items exist.
                    PrintItemValues.Clear();
                    PrintItemValues.Add(PRINTASTABLE_EMPTY_COLUMN);

                    item = PrintItems.Where(model => model.Key == PrintSectionItemKey.ItemAddition).FirstOrDefault();
                    if (item != null)
                        PrintItemValues.Add(SplitToLine(item.Value.Trim(), PrintColumnType.LineItemFourColumnEqualColumn, PrintDPI, RTLLanguage));

                    item = PrintItems.Where(model => model.Key == PrintSectionItemKey.ItemDiscount).FirstOrDefault();
                    if (item != null)
                        PrintItemValues.Add(SplitToLine(item.Value.Trim(), PrintColumnType.LineItemFourColumnEqualColumn, PrintDPI, RTLLanguage));

                    item = PrintItems.Where(model => model.Key == PrintSectionItemKey.ItemTax).FirstOrDefault();
                    if (item != null)
                        PrintItemValues.Add(SplitToLine(item.Value.Trim(), PrintColumnType.LineItemFourColumnEqualColumn, PrintDPI, RTLLanguage));

                    if (PrintItemValues != null && PrintItemValues.Count > 0)
                    {
                        lineItemPrintItem = new PrintItem();
                        lineItemPrintItem.ItemValueString = string.Join(column_sepr, PrintItemValues);
                        lineItemPrintItem.Align = (RTLLanguage ? PrintItemAlignment.Right : PrintItemAlignment.Left);
                        lineItemPrintItem.Column1BoldStyle = false;
                        lineItemPrintItem.PrintType = PrintItemType.TextLineItem;
                        PrintItemList.Add(lineItemPrintItem);
                    }

                    // Code and unit form the third header row. They use the same column types as
                    // name and price in the first row.
                    PrintItemValues.Clear();

                    item = PrintItems.Where(model => model.Key == PrintSectionItemKey.ItemCode).FirstOrDefault();
                    if (item != null)
                        PrintItemValues.Add(SplitToLine(item.Value.Trim(), PrintColumnType.LineItemFourColumnColumn1, PrintDPI, RTLLanguage));

                    item = PrintItems.Where(model => model.Key == PrintSectionItemKey.ItemUnit).FirstOrDefault();
                    if (item != null)
                        PrintItemValues.Add(SplitToLine(item.Value.Trim(), PrintColumnType.LineItemFourColumnEqualColumn, PrintDPI, RTLLanguage));

                    if (PrintItemValues != null && PrintItemValues.Count > 0)
                    {
                        lineItemPrintItem = new PrintItem();
                        lineItemPrintItem.ItemValueString = string.Join(column_sepr, PrintItemValues);
                        lineItemPrintItem.Align = (RTLLanguage ? PrintItemAlignment.Right : PrintItemAlignment.Left);
                        lineItemPrintItem.Column1BoldStyle = false;
                        lineItemPrintItem.PrintType = PrintItemType.TextLineItem;
                        PrintItemList.Add(lineItemPrintItem);
                    }

                    PrintItemValues.Clear();

                    // Composite and serial numbers are each printed on their own row as one
                    // full-width column, so they are not joined with the separator.
                    item = PrintItems.Where(model => model.Key == PrintSectionItemKey.ItemComposite).FirstOrDefault();
                    if (item != null)
                        PrintItemValues.Add(SplitToLine(item.Value.Trim(), PrintColumnType.SingleColumn, PrintDPI, RTLLanguage));

                    if (PrintItemValues != null && PrintItemValues.Count > 0)
                    {
                        lineItemPrintItem = new PrintItem();
                        // Only the first entry is used, because at most one value was added for
                        // this row.
                        lineItemPrintItem.ItemValueString = PrintItemValues[0];
                        lineItemPrintItem.Align = (RTLLanguage ? PrintItemAlignment.Right : PrintItemAlignment.Left);
                        lineItemPrintItem.Column1BoldStyle = false;
                        lineItemPrintItem.PrintType = PrintItemType.TextSingleColumn;
                        PrintItemList.Add(lineItemPrintItem);
                    }

                    PrintItemValues.Clear();

                    item = PrintItems.Where(model => model.Key == PrintSectionItemKey.ItemSerialNumbers).FirstOrDefault();
                    if (item != null)
                        PrintItemValues.Add(SplitToLine(item.Value.Trim(), PrintColumnType.SingleColumn, PrintDPI, RTLLanguage));

                    if (PrintItemValues != null && PrintItemValues.Count > 0)
                    {
                        lineItemPrintItem = new PrintItem();
                        lineItemPrintItem.ItemValueString = PrintItemValues[0];
                        lineItemPrintItem.Align = (RTLLanguage ? PrintItemAlignment.Right : PrintItemAlignment.Left);
                        lineItemPrintItem.Column1BoldStyle = false;
                        lineItemPrintItem.PrintType = PrintItemType.TextSingleColumn;
                        PrintItemList.Add(lineItemPrintItem);
                    }

                    // The header always ends with a centered, bold double-dash rule as wide as
                    // maximumCharacterPerLine, whatever columns were found.
                    lineItemPrintItem = new PrintItem();
                    lineBreakType = LINE_BREAK_DASH_DOUBLE;
                    printText = GenerateLineBreak(lineBreakType, maximumCharacterPerLine);
                    lineItemPrintItem.ItemValueString = printText;
                    lineItemPrintItem.Align = PrintItemAlignment.Center;
                    lineItemPrintItem.Column1BoldStyle = true;
                    lineItemPrintItem.ItemType = PrintSectionItemType.LineBreak;
                    lineItemPrintItem.PrintType = PrintItemType.LineBreak;
                    PrintItemList.Add(lineItemPrintItem);
                }
                #endregion
                #region Body
                else if (sectionType == PrintLayoutSectionType.Body)
                {
                    // Body path. For each column the layout asks for, the value is read from
                    // DataModel and turned into text. It is kept if printNullValue is set or if
                    // IsEmpty reports it as not empty.
                    item = PrintItems.Where(model => model.Key == PrintSectionItemKey.ItemName).FirstOrDefault();
                    if (item != null)
                    {
                        // Convert.ToString turns the value returned by the mapping into text. The
                        // value is not trimmed here, unlike the header captions.
                        dataValue = Convert.ToString(PrintItemMapping.GetValue(item.Key, DataModel, RTLLanguage, hasExchangeReturnNet));

                        // This reduces to printNullValue || !IsEmpty(...). When printNullValue is
                        // false, a blank value is dropped from the row completely rather than
                        // padded. The columns after it then move one place to the left.
                        if (printNullValue ||
                            (!printNullValue && !IsEmpty(dataValue, isStrictAlignment)))
                        {
                            // Once any of name, price, quantity or value is accepted, the first
                            // body row is printed. If all four are rejected or missing, the row is
                            // skipped.
                            if (!process)
                                process = true;

                            PrintItemValues.Add(SplitToLine(dataValue, PrintColumnType.LineItemFourColumnColumn1, PrintDPI, RTLLanguage));
                        }
                    }

                    item = PrintItems.Where(model => model.Key == PrintSectionItemKey.ItemPrice).FirstOrDefault();
                    if (item != null)
                    {
                        dataValue = Convert.ToString(PrintItemMapping.GetValue(item.Key, DataModel, RTLLanguage, hasExchangeReturnNet));

                        if (printNullValue ||
                            (!printNullValue && !IsEmpty(dataValue, isStrictAlignment)))
                        {
                            if (!process)
                                process = true;

                            PrintItemValues.Add(SplitToLine(dataValue, PrintColumnType.LineItemFourColumnColumn1, PrintDPI, RTLLanguage));
                        }
                    }

                    item = PrintItems.Where(model => model.Key == PrintSectionItemKey.ItemQty).FirstOrDefault();
                    if (item != null)
                    {
                        dataValue = Convert.ToString(PrintItemMapping.GetValue(item.Key, DataModel, RTLLanguage, hasExchangeReturnNet));

                        if (printNullValue ||
                            (!printNullValue && !IsEmpty(dataValue, isStrictAlignment)))
                        {
                            if (!process)
                                process = true;

                            PrintItemValues.Add(SplitToLine(dataValue, PrintColumnType.LineItemFourColumnColumn1, PrintDPI, RTLLanguage));
                        }
                    }

                    item = PrintItems.Where(model => model.Key == PrintSectionItemKey.ItemValue).FirstOrDefault();
                    if (item != null)
                    {
                        dataValue = Convert.ToString(PrintItemMapping.GetValue(item.Key, DataModel, RTLLanguage, hasExchangeReturnNet));

                        if (printNullValue ||
                            (!printNullValue && !IsEmpty(dataValue, isStrictAlignment)))
                        {
                            if (!process)
                                process = true;

                            PrintItemValues.Add(SplitToLine(dataValue, PrintColumnType.LineItemFourColumnColumn1, PrintDPI, RTLLanguage));
                        }
                    }

                    // This row is printed only if process was set, which means at least one column
                    // had a value that passed the check above.
                    if (process)
                    {
                        lineItemPrintItem = new PrintItem();
                        lineItemPrintItem.ItemValueString = string.Join(column_sepr, PrintItemValues);
                        lineItemPrintItem.Align = (RTLLanguage ? PrintItemAlignment.Right : PrintItemAlignment.Left);
                        lineItemPrintItem.Column1BoldStyle = false;
                        lineItemPrintItem.PrintType = PrintItemType.TextLineItem;
                        PrintItemList.Add(lineItemPrintItem);
                    }

                    // The list is cleared and process reset so the addition, discount and tax row
                    // starts again from just the leading placeholder.
                    if (PrintItemValues.Count > 0)
                        PrintItemValues.Clear();

                    process = false;
                    // The leading placeholder keeps this row shifted one column to the right, as
                    // in the header.
                    PrintItemValues.Add(PRINTASTABLE_EMPTY_COLUMN);

                    item = PrintItems.Where(model => model.Key == PrintSectionItemKey.ItemAddition).FirstOrDefault();
                    if (item != null)
                    {
                        dataValue = Convert.ToString(PrintItemMapping.GetValue(item.Key, DataModel, RTLLanguage, hasExchangeReturnNet));

                        // Here process is set as soon as the layout item exists, before its value
                        // is checked. This differs from the other body rows.
                        if (!process)
                            process = true;

                        // A rejected value becomes a placeholder instead of being dropped, so
                        // addition, discount and tax keep their column positions even when some
                        // are blank.
                        if (printNullValue ||
                            (!printNullValue && !IsEmpty(dataValue, isStrictAlignment)))
                            PrintItemValues.Add(SplitToLine(dataValue, PrintColumnType.LineItemFourColumnColumn1, PrintDPI, RTLLanguage));
                        else
                            PrintItemValues.Add(PRINTASTABLE_EMPTY_COLUMN);
                    }

                    item = PrintItems.Where(model => model.Key == PrintSectionItemKey.ItemDiscount).FirstOrDefault();
                    if (item != null)
                    {
                        dataValue = Convert.ToString(PrintItemMapping.GetValue(item.Key, DataModel, RTLLanguage, hasExchangeReturnNet));

                        if (!process)
                            process = true;

                        if (printNullValue ||
                            (!printNullValue && !IsEmpty(dataValue, isStrictAlignment)))
                            PrintItemValues.Add(SplitToLine(dataValue, PrintColumnType.LineItemFourColumnColumn1, PrintDPI, RTLLanguage));
                        else
                            PrintItemValues.Add(PRINTASTABLE_EMPTY_COLUMN);
                    }

                    item = PrintItems.Where(model => model.Key == PrintSectionItemKey.ItemTax).FirstOrDefault();
                    if (item != null)
                    {
                        dataValue = Convert.ToString(PrintItemMapping.GetValue(item.Key, DataModel, RTLLanguage, hasExchangeReturnNet));

                        if (!process)
                            process = true;

                        if (printNullValue ||
                            (!printNullValue && !IsEmpty(dataValue, isStrictAlignment)))
                            PrintItemValues.Add(SplitToLine(dataValue, PrintColumnType.LineItemFourColumnColumn1, PrintDPI, RTLLanguage));
                        else
                            PrintItemValues.Add(PRINTASTABLE_EMPTY_COLUMN);
                    }

                    if (PrintItemValues != null && PrintItemValues.Count > 0 && process)
                    {
                        // Counts placeholder entries to tell whether the row holds any real value.
                        // Example: addition "5.00", a blank discount and a blank tax give
                        // [placeholder, "5.00", placeholder, placeholder]. Three of four are
                        // placeholders, so the row prints. If all three are blank, four of four
                        // are placeholders and the row is skipped.
                        empty_column_count = PrintItemValues.Where(str => string.Compare(str, PRINTASTABLE_EMPTY_COLUMN) == 0).Count();
                        // When the layout has none of the three items, process stays false and the
                        // list holds only the leading placeholder, so the test above already skips
                        // the row.
                        if (!(empty_column_count == PrintItemValues.Count))
                        {
                            lineItemPrintItem = new PrintItem();
                            lineItemPrintItem.ItemValueString = string.Join(column_sepr, PrintItemValues);
                            lineItemPrintItem.Align = (RTLLanguage ? PrintItemAlignment.Right : PrintItemAlignment.Left);
                            lineItemPrintItem.Column1BoldStyle = false;
                            lineItemPrintItem.PrintType = PrintItemType.TextLineItem;
                            PrintItemList.Add(lineItemPrintItem);
                        }
                    }

                    if (PrintItemValues.Count > 0)
                        PrintItemValues.Clear();

                    // Code and unit follow the same rule as the first body row. Blank values are
                    // dropped, and the row prints only if at least one was accepted.
                    process = false;

                    item = PrintItems.Where(model => model.Key == PrintSectionItemKey.ItemCode).FirstOrDefault();
                    if (item != null)
                    {
                        dataValue = Convert.ToString(PrintItemMapping.GetValue(item.Key, DataModel, RTLLanguage, hasExchangeReturnNet));

                        if (printNullValue ||
                            (!printNullValue && !IsEmpty(dataValue, isStrictAlignment)))
                        {
                            if (!process)
                                process = true;

                            PrintItemValues.Add(SplitToLine(dataValue, PrintColumnType.LineItemFourColumnColumn1, PrintDPI, RTLLanguage));
                        }
                    }

                    item = PrintItems.Where(model => model.Key == PrintSectionItemKey.ItemUnit).FirstOrDefault();
                    if (item != null)
                    {
                        dataValue = Convert.ToString(PrintItemMapping.GetValue(item.Key, DataModel, RTLLanguage, hasExchangeReturnNet));

                        if (printNullValue ||
                            (!printNullValue && !IsEmpty(dataValue, isStrictAlignment)))
                        {
                            if (!process)
                                process = true;

                            PrintItemValues.Add(SplitToLine(dataValue, PrintColumnType.LineItemFourColumnColumn1, PrintDPI, RTLLanguage));
                        }
                    }

                    // Unlike the header, the body uses the first-column type for every column of
                    // these rows.
                    if (PrintItemValues != null && PrintItemValues.Count > 0 && process)
                    {
                        lineItemPrintItem = new PrintItem();
                        lineItemPrintItem.ItemValueString = string.Join(column_sepr, PrintItemValues);
                        lineItemPrintItem.Align = (RTLLanguage ? PrintItemAlignment.Right : PrintItemAlignment.Left);
                        lineItemPrintItem.Column1BoldStyle = false;
                        lineItemPrintItem.PrintType = PrintItemType.TextLineItem;
                        PrintItemList.Add(lineItemPrintItem);
                    }

                    if (PrintItemValues.Count > 0)
                        PrintItemValues.Clear();

                    process = false;

                    // The composite value gets its own full-width row, printed only when its value
                    // passes the empty check.
                    item = PrintItems.Where(model => model.Key == PrintSectionItemKey.ItemComposite).FirstOrDefault();
                    if (item != null)
                    {
                        dataValue = Convert.ToString(PrintItemMapping.GetValue(item.Key, DataModel, RTLLanguage, hasExchangeReturnNet));

                        if (printNullValue ||
                            (!printNullValue && !IsEmpty(dataValue, isStrictAlignment)))
                        {
                            if (!process)
                                process = true;

                            PrintItemValues.Add(SplitToLine(dataValue, PrintColumnType.SingleColumn, PrintDPI, RTLLanguage));
                        }
                    }

                    // Only PrintItemValues[0] is printed, since at most one value is added here.
                    if (PrintItemValues.Count > 0 && process)
                    {
                        lineItemPrintItem = new PrintItem();
                        lineItemPrintItem.ItemValueString = PrintItemValues[0];
                        lineItemPrintItem.Align = (RTLLanguage ? PrintItemAlignment.Right : PrintItemAlignment.Left);
                        lineItemPrintItem.Column1BoldStyle = false;
                        lineItemPrintItem.PrintType = PrintItemType.TextSingleColumn;
                        PrintItemList.Add(lineItemPrintItem);
                    }

                    if (PrintItemValues.Count > 0)
                        PrintItemValues.Clear();

                    process = false;

                    item = PrintItems.Where(model => model.Key == PrintSectionItemKey.ItemSerialNumbers).FirstOrDefault();
                    if (item != null)
                    {
                        dataValue = Convert.ToString(PrintItemMapping.GetValue(item.Key, DataModel, RTLLanguage, hasExchangeReturnNet));

                        if (printNullValue ||
                            (!printNullValue && !IsEmpty(dataValue, isStrictAlignment)))
                        {
                            if (!process)
                                process = true;

                            PrintItemValues.Add(SplitToLine(dataValue, PrintColumnType.SingleColumn, PrintDPI, RTLLanguage));
                        }
                    }

                    // The serial numbers row follows the composite rule: one single-column row,
                    // skipped when the value is rejected. The body section adds no separator line;
                    // the footer section provides the closing rule.
                    if (PrintItemValues.Count > 0 && process)
                    {
                        lineItemPrintItem = new PrintItem();
                        lineItemPrintItem.ItemValueString = PrintItemValues[0];
                        lineItemPrintItem.Align = (RTLLanguage ? PrintItemAlignment.Right : PrintItemAlignment.Left);
                        lineItemPrintItem.Column1BoldStyle = false;
                        lineItemPrintItem.PrintType = PrintItemType.TextSingleColumn;
                        PrintItemList.Add(lineItemPrintItem);
                    }
                }
                #endregion
                #region Footer
                else if (sectionType == PrintLayoutSectionType.Footer)
                {
                    // The footer adds only the centered, bold double-dash rule as wide as
                    // maximumCharacterPerLine, and reads no data from PrintItems or DataModel.
                    lineItemPrintItem = new PrintItem();
                    lineBreakType = LINE_BREAK_DASH_DOUBLE;
                    printText = GenerateLineBreak(lineBreakType, maximumCharacterPerLine);
                    lineItemPrintItem.ItemValueString = printText;
                    lineItemPrintItem.Align = PrintItemAlignment.Center;
                    lineItemPrintItem.Column1BoldStyle = true;
                    lineItemPrintItem.ItemType = PrintSectionItemType.LineBreak;
                    lineItemPrintItem.PrintType = PrintItemType.LineBreak;
                    PrintItemList.Add(lineItemPrintItem);
                }
                #endregion
            }
            catch (Exception)
            {
                // The exception is swallowed, and rows already added to PrintItemList for this
                // call stay there.
                result = false;
            }

            // The caller gets result, the same flag on the normal path and the exception path.
            return result;
        }
        #endregion
    }
}
