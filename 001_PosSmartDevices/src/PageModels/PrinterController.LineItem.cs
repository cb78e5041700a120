/*
 * Turns one line-item section of a print design into a single Printing.PrintItem and appends it to
 * PrintItemList. PrintLineItem walks the section items in order. It resolves Bool, BoolCenter and
 * Barcode values from DataModel through PrintItemMapping.GetValue, takes Text values as written in
 * the design, and builds separator lines from the item style. Accepted values are gathered in one
 * list that lives for the whole loop, and the item at the last index decides how that list is laid
 * out: a single column, a two-column total line or four equal columns, each piece wrapped by
 * SplitToLine for PrintDPI and RTLLanguage. Every branch writes into the same PrintItem, and later
 * writes replace earlier ones, so the order of PrintItems shapes the printed result.
 */
using PCLStorage;
using PosSmartDevices.Common;
using PosSmartDevices.Enum;
using PosSmartDevices.Models;
using PosSmartDevices.Models.PrintDesigns;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace PosSmartDevices.PageModels
{
    public partial class PrinterController
    {
        /// <summary>
        /// PrintLineBreakForItems chooses which of the two separator item types is honoured.
        /// hasExchangeReturnNet is passed unchanged to every PrintItemMapping.GetValue call. At
        /// most one PrintItem is added to PrintItemList per call.
        /// </summary>
        private bool PrintLineItem(List<PrintSectionItem> PrintItems, dynamic DataModel, bool PrintLineBreakForItems = true, bool hasExchangeReturnNet = false)
        {
            // An empty list is rejected the same way as a null one, with ArgumentNullException
            // naming PrintItems, so callers must skip sections that have no items.
            if (PrintItems == null || PrintItems.Count == 0)
                throw new ArgumentNullException("PrintItems");
            if (DataModel == null)
                throw new ArgumentNullException("DataModel");

            // ItemsFound becomes true once any item passes its print checks, and it alone decides
            // whether printItem is added after the loop.
            bool ItemsFound = false, doubledLine = false, ZebraThreeInchDoubleLine = false, NormalThreeInchDoubleLine = false;

            bool flagExtendMaterial_Free = false;
            bool flagItems_VAT = false, flagItems_Tax = false;

            bool dataFound = false;

            decimal itemVat = 0;
            // A local copy of the default length, so that the DashDot pattern can halve it without
            // changing the constant.
            int Default_LineBreak_Lenght = DEFAULT_LINE_BREAK_LENGHT;

            var PrintItemsLength = 0;
            // Puts the label first and the value after it with no separator of its own; any space
            // between them comes from nominalValue.
            var dataStringFormat = "{0}{1}";
            string lineBreakChars = null;
            string dataToBePrinted = null;

            string alternativeData = null;
            string itemData = string.Empty;
            string itemSerialNumbers = null;
            string nominalValue = null;
            PrintSectionItem currentItem = null;
            PrintStyle itemStyle = null;
            PrintStyle lineBreakStyle = null;
            StringBuilder printingLine = new StringBuilder();
            StringBuilder tempPrintingLine = new StringBuilder();
            PrintItemRowModel printItemRowModel = new PrintItemRowModel();
            // Collects the text of each accepted value across the whole loop. It is only turned
            // into output when the last index is reached, so earlier items take part just by being
            // added here.
            var NamValues = new List<string>();
            // Placed between column texts when several collected values are joined into one
            // ItemValueString.
            var colSeparator = COLUMN_SEPRATOR;
            // The single print item this section produces; fields set by one item can be
            // overwritten by a later one.
            Printing.PrintItem printItem = new Printing.PrintItem();
            try
            {
                // The row model carries the RTL flag and a span of one for each of its four
                // columns.
                printItemRowModel.IsRTL = RTLLanguage;

                printItemRowModel.Column1Span = 1;
                printItemRowModel.Column2Span = 1;
                printItemRowModel.Column3Span = 1;
                printItemRowModel.Column4Span = 1;
                PrintItemsLength = PrintItems.Count;

                for (var i = 0; i < PrintItemsLength; i++)
                {
                    itemData = string.Empty;
                    currentItem = PrintItems[i];
                    // Null entries are skipped but still count toward the index, so a null in the
                    // last slot means no last-item layout step runs.
                    if (currentItem != null)
                    {
                        tempPrintingLine.Clear();
                        switch (currentItem.Type)
                        {
                            case PrintSectionItemType.Bool:
                            case PrintSectionItemType.BoolCenter:
                                // For label "Qty:" and value 3 this gives nominalValue " 3" and
                                // itemData "Qty: 3". With an empty label, nominalValue is "3" and
                                // itemData is also "3".
                                nominalValue = (string.IsNullOrEmpty(currentItem.Value) ? string.Empty : " ") + Convert.ToString(PrintItemMapping.GetValue(currentItem.Key, DataModel, RTLLanguage, hasExchangeReturnNet));
                                alternativeData = currentItem.Value;
                                dataToBePrinted = nominalValue;
                                itemData = string.Format(dataStringFormat, alternativeData, dataToBePrinted);
                                // Bool and BoolCenter items are written as Text items, not as a
                                // separate type.
                                printItem.ItemType = PrintSectionItemType.Text;

                                // When printNullValue is set, every value is accepted. Otherwise
                                // IsEmpty on the value alone, without its label, decides whether
                                // the item counts.
                                if (printNullValue || (!printNullValue && !IsEmpty(nominalValue, false)))
                                {
                                    if (!ItemsFound)
                                        ItemsFound = true;
                                    // Code, serial-number and composite values never enter
                                    // NamValues. They print by themselves, label plus value in one
                                    // wrapped column, only when they are the final item.
                                    if (currentItem.Key == PrintSectionItemKey.ItemCode || currentItem.Key == PrintSectionItemKey.ItemSerialNumbers || currentItem.Key == PrintSectionItemKey.ItemComposite)
                                    {
                                        if (i == PrintItemsLength - 1)
                                        {

                                            printItem.ItemValueString = SplitToLine(itemData.Trim(), PrintColumnType.SingleColumn, PrintDPI, RTLLanguage);
                                            printItem.Align = currentItem.ItemStyle.Alignment;
                                            printItem.Column1BoldStyle = currentItem.ItemStyle.Bold;
                                            printItem.PrintType = PrintItemType.TextSingleColumn;
                                        }
                                    }
                                    else
                                    {
                                        // Names are stored without their label, so only the value
                                        // text is printed.
                                        if (currentItem.Key == PrintSectionItemKey.ItemName)
                                        {
                                            if (!ItemsFound)
                                                ItemsFound = true;

                                            NamValues.Add(nominalValue.Trim());
                                        }
                                        else if (currentItem.Key == PrintSectionItemKey.ItemNet)
                                        {
                                            if (!ItemsFound)
                                                ItemsFound = true;

                                            NamValues.Add(nominalValue.Trim());
                                            // When ItemNet ends the list, a single collected value
                                            // prints alone. With more values, the first two become
                                            // the two halves of a total line, for example a name
                                            // on the left and the net amount on the right.
                                            if (i == PrintItemsLength - 1)
                                            {
                                                if (NamValues.Count == 1)
                                                {
                                                    printItem.ItemValueString = SplitToLine(NamValues[0], PrintColumnType.SingleColumn, PrintDPI, RTLLanguage);
                                                    printItem.PrintType = PrintItemType.TextSingleColumn;
                                                }
                                                else if (NamValues.Count > 1)
                                                {
                                                    // Only the first two entries are wrapped to the
                                                    // total-line column widths; any further entries are
                                                    // joined without wrapping.
                                                    NamValues[0] = SplitToLine(NamValues[0], PrintColumnType.TotalLineColumn1, PrintDPI, RTLLanguage);
                                                    NamValues[1] = SplitToLine(NamValues[1], PrintColumnType.TotalLineColumn2, PrintDPI, RTLLanguage);
                                                    printItem.ItemValueString = string.Join(colSeparator, NamValues);
                                                    printItem.PrintType = PrintItemType.TextTotal;
                                                }
                                                printItem.Align = currentItem.ItemStyle.Alignment;
                                                printItem.Column1BoldStyle = currentItem.ItemStyle.Bold;
                                                // The second column of the total line is set bold
                                                // whatever the item style says.
                                                printItem.Column21BoldStyle = true;
                                            }
                                        }
                                        else
                                        {
                                            // Any other key keeps its label, unlike ItemName and
                                            // ItemNet, which store the bare value.
                                            NamValues.Add(itemData.Trim());
                                        }
                                    }
                                }

                                // Handles the case where the last item has a key outside the five
                                // above. Whatever NamValues gathered from earlier items is laid
                                // out now, using this last item's style.
                                if (currentItem.Key != PrintSectionItemKey.ItemCode
                                    && currentItem.Key != PrintSectionItemKey.ItemSerialNumbers
                                    && currentItem.Key != PrintSectionItemKey.ItemComposite && currentItem.Key != PrintSectionItemKey.ItemName && currentItem.Key != PrintSectionItemKey.ItemNet)
                                {
                                    if (NamValues.Count > 0 && i == PrintItemsLength - 1)
                                    {
                                        // In one-block mode, values are joined with spaces and
                                        // wrapped as one column. For example, "Size: M" and
                                        // "Color: Red" become "Size: M Color: Red". PrintType ends
                                        // as TextSingleColumn in every case.
                                        if (MaterialSectionAsOneBlock)
                                        {
                                            if (NamValues.Count == 1)
                                            {
                                                printItem.ItemValueString = SplitToLine(NamValues[0], PrintColumnType.SingleColumn, PrintDPI, RTLLanguage);
                                                printItem.PrintType = PrintItemType.TextSingleColumn;
                                            }
                                            else if (NamValues.Count > 1)
                                            {
                                                printItem.ItemValueString = SplitToLine(string.Join(" ", NamValues), PrintColumnType.SingleColumn, PrintDPI, RTLLanguage);
                                            }
                                            printItem.Align = currentItem.ItemStyle.Alignment;
                                            printItem.Column1BoldStyle = currentItem.ItemStyle.Bold;
                                            printItem.PrintType = PrintItemType.TextSingleColumn;
                                        }
                                        else
                                        {
                                            if (NamValues.Count == 1)
                                            {
                                                printItem.ItemValueString = SplitToLine(NamValues[0], PrintColumnType.SingleColumn, PrintDPI, RTLLanguage);
                                                printItem.PrintType = PrintItemType.TextSingleColumn;
                                            }
                                            else if (NamValues.Count > 1)
                                            {
                                                // Each value is wrapped on its own for the
                                                // four-equal-column layout before the values are
                                                // joined with colSeparator.
                                                for (int counter = 0; counter < NamValues.Count; counter++)
                                                {
                                                    NamValues[counter] = SplitToLine(NamValues[counter], PrintColumnType.FourEqualColumn, PrintDPI, RTLLanguage);
                                                }
                                                printItem.ItemValueString = string.Join(colSeparator, NamValues);
                                                printItem.PrintType = PrintItemType.TextFourColumns;
                                            }
                                            printItem.Align = currentItem.ItemStyle.Alignment;
                                            printItem.Column1BoldStyle = currentItem.ItemStyle.Bold;
                                        }
                                    }
                                }
                                break;
                            case PrintSectionItemType.Text:
                            case PrintSectionItemType.MultiLineText:
                                // Text items print the design's literal Value; DataModel is not
                                // consulted.
                                itemData = currentItem.Value;
                                if (printNullValue || (!printNullValue && !IsEmpty(itemData, false)))
                                {
                                    if (!ItemsFound)
                                        ItemsFound = true;

                                    NamValues.Add(itemData.Trim());
                                }
                                // This also runs when earlier Bool items filled NamValues and a
                                // Text item comes last, so those values are laid out here.
                                if (NamValues.Count > 0 && i == PrintItemsLength - 1)
                                {
                                    printItem.Align = currentItem.ItemStyle.Alignment;
                                    printItem.Column1BoldStyle = currentItem.ItemStyle.Bold;
                                    printItem.ItemType = PrintSectionItemType.Text;
                                    // The single-column type is set before the count check, so it
                                    // stays even when several values are joined as four-column
                                    // pieces.
                                    printItem.PrintType = PrintItemType.TextSingleColumn;

                                    if (NamValues.Count == 1)
                                        printItem.ItemValueString = SplitToLine(NamValues[0], PrintColumnType.SingleColumn, PrintDPI, RTLLanguage);
                                    else if (NamValues.Count > 1)
                                    {
                                        for (int counter = 0; counter < NamValues.Count; counter++)
                                        {
                                            NamValues[counter] = SplitToLine(NamValues[counter], PrintColumnType.FourEqualColumn, PrintDPI, RTLLanguage);
                                        }
                                        printItem.ItemValueString = string.Join(colSeparator, NamValues);

                                    }
                                }
                                break;
                            case PrintSectionItemType.Barcode:
                                // A barcode does not use NamValues. It writes printItem directly
                                // at whatever index it appears, and a later item that sets the
                                // same fields replaces it.
                                itemData = Convert.ToString(PrintItemMapping.GetValue(currentItem.Key, DataModel, RTLLanguage, hasExchangeReturnNet));
                                if (printNullValue || (!printNullValue && !IsEmpty(itemData, false)))
                                {
                                    if (!ItemsFound)
                                        ItemsFound = true;

                                    printItem.Align = currentItem.ItemStyle.Alignment;
                                    printItem.Column1BoldStyle = currentItem.ItemStyle.Bold;
                                    printItem.ItemType = PrintSectionItemType.Barcode;
                                    // The barcode value is trimmed but not wrapped, so it reaches
                                    // the printer as one unbroken string.
                                    printItem.ItemValueString = itemData.Trim();
                                    printItem.PrintType = PrintItemType.TextSingleColumn;
                                }
                                break;

                            case PrintSectionItemType.LineBreak:
                            case PrintSectionItemType.LineBreakForItems:
                                // When PrintLineBreakForItems is true, only LineBreakForItems
                                // separators are kept; when it is false, only plain LineBreak ones
                                // are. The other kind is skipped entirely and does not set
                                // ItemsFound.
                                if ((currentItem.Type == PrintSectionItemType.LineBreak && !PrintLineBreakForItems) ||
                                    (currentItem.Type == PrintSectionItemType.LineBreakForItems && PrintLineBreakForItems))
                                {
                                    if (!ItemsFound)
                                        ItemsFound = true;

                                    itemStyle = currentItem.ItemStyle;
                                    lineBreakStyle = new PrintStyle(PrintItemAlignment.Center, false);
                                    if (itemStyle != null)
                                    {
                                        // The doubled flag only matters for Dash, Dot and DashDot;
                                        // Solid and Wide ignore it.
                                        doubledLine = itemStyle.LineDoubled;
                                        switch (itemStyle.LineType)
                                        {
                                            case LinePattern.Dash:
                                                lineBreakChars = doubledLine ? LINE_BREAK_DASH_DOUBLE : LINE_BREAK_DASH;
                                                break;
                                            case LinePattern.Solid:
                                                lineBreakChars = LINE_BREAK_SOLID;
                                                break;
                                            case LinePattern.Dot:
                                                if (doubledLine)
                                                    lineBreakChars = LINE_BREAK_DOT_DOUBLE;
                                                else
                                                    lineBreakChars = LINE_BREAK_DOT;
                                                break;
                                            case LinePattern.DashDot:
                                                // Integer halving, so a length of 48 would become 24
                                                // and 47 would become 23.
                                                Default_LineBreak_Lenght = Default_LineBreak_Lenght / 2;
                                                if (doubledLine)
                                                    lineBreakChars = LINE_BREAK_DASHDOT_DOUBLE;
                                                else
                                                    lineBreakChars = LINE_BREAK_DASHDOT;
                                                break;
                                            // Wide uses the solid characters and marks the
                                            // separator style as bold rather than choosing
                                            // different characters.
                                            case LinePattern.Wide:
                                                lineBreakChars = LINE_BREAK_SOLID;
                                                lineBreakStyle.Bold = true;
                                                break;

                                            // An unknown pattern, like a missing style, leaves
                                            // lineBreakChars with whatever value it already had
                                            // before GenerateLineBreak is called.
                                            default:
                                                break;
                                        }
                                    }
                                    // GenerateLineBreak builds the separator text from the chosen
                                    // characters and the current length.
                                    itemData = GenerateLineBreak(lineBreakChars, Default_LineBreak_Lenght);
                                    // A separator is written into printItem only when it is the
                                    // first item in the list. It is then centered, not bold and
                                    // typed LineBreak, and a later item in the list can still
                                    // overwrite these fields.
                                    if (i == 0)
                                    {
                                        printItem.ItemValueString = itemData;
                                        printItem.Align = PrintItemAlignment.Center;
                                        printItem.Column1BoldStyle = false;
                                        printItem.ItemType = PrintSectionItemType.LineBreak;
                                        printItem.PrintType = PrintItemType.LineBreak;
                                    }
                                }
                                break;

                            default:
                                break;
                        }

                    }
                }
                // The add happens once, after the loop, so PrintItemList gains at most one entry
                // per call.
                if (ItemsFound)
                    PrintItemList.Add(printItem);
            }
            catch (Exception ex)
            {
                // An exception anywhere in the loop skips the add, so PrintItemList is left
                // unchanged for this call.
                dataFound = false;
            }

            return dataFound;
        }
    }
}
