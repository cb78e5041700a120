/*
 * Builds the header section of a report printout by walking a list of print section items and
 * turning each one into printable content. Each item is resolved as text, image, barcode or line
 * break, with keyed values read from a dynamic data model, and the result is written into a
 * PrintItem. The method relies on controller state shared across the partial class: printNullValue
 * decides whether empty values still print, PrintDPI and RTLLanguage drive line splitting, and the
 * print path flags change the dotted line length. A single PrintItem instance is reused for every
 * section item, so later items overwrite fields set by earlier ones. It is appended to
 * PrintItemList once, after the loop, and only if some item qualified.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PosSmartDevices.Enum;
using PosSmartDevices.Helper;
using PosSmartDevices.Interfaces;
using PosSmartDevices.Models.PrintDesigns;
using PosSmartDevices.PageModels.Printing;
using Xamarin.Forms;

namespace PosSmartDevices.PageModels
{
    public partial class PrinterController
    {




        /// <summary>
        /// PrintItems supplies the header layout in print order, and DataModel is the object that
        /// PrintItemMapping.GetValue reads each keyed value from. The visible effect is at most one
        /// entry added to PrintItemList.
        /// </summary>
        private bool PrintReportHeader(List<PrintSectionItem> PrintItems,dynamic DataModel)
        {
            // An empty list is rejected the same way as null, with ArgumentNullException, so
            // callers must check that a header layout exists before calling.
            if ((PrintItems == null || PrintItems.Count == 0)) throw new ArgumentNullException("PrintItems");
            if (DataModel == null) throw new ArgumentNullException("DataModel");

            var wasSucessfull = false;
            var IsDoubled = false;
            var IsRootPrint = false;
            // Set once here, not per item, so a Dot or DashDot adjustment stays in effect for
            // later line breaks in the same call. Example: two DashDot items starting from 48 give
            // 24 and then 12.
            var LineBreakLenghtTemp = DEFAULT_LINE_BREAK_LENGHT;
            int nItemCount = 0;

            // Joins label and value with no separator; any space comes from the prefix built for
            // Bool items.
            var StringFormatter = "{0}{1}";

            string LineBreak = null;
            string tempNullColumnData = null;

            string tempItemString = null;
            string tempItemWithNull = string.Empty;
            string value = null;
            // One instance is shared by all loop iterations, and each qualifying item overwrites
            // its fields rather than producing a new entry.
            PosSmartDevices.PageModels.Printing.PrintItem PrintItem = new PosSmartDevices.PageModels.Printing.PrintItem();
            PrintSectionItem currentPrintItem = null;
            PrintStyle tempItemStyle = null,LineTempStyle=null;
            StringBuilder stringBuilder = new StringBuilder();
            StringBuilder tempStringBuilder = new StringBuilder();
            // Set by the first item that qualifies for printing, then checked after the loop to
            // decide whether PrintItem is added.
            bool PrintItemAdded = false;
            // Any exception thrown while building, such as Trim on a null value, is swallowed by
            // the catch below. Because the Add sits at the end of this block, nothing reaches
            // PrintItemList in that case.
            try
            {
                nItemCount = PrintItems.Count;
                for (int i = 0; i < nItemCount; i++)
                {
                    // Reset for each item so joined text from a previous item is not carried into
                    // this one.
                    tempItemWithNull = string.Empty;
                    currentPrintItem = PrintItems[i];
                    // Null entries in the list are skipped without ending the loop.
                    if (currentPrintItem != null)
                    {
                        
                        tempStringBuilder.Clear();
                        switch (currentPrintItem.Type)
                        {
                            case PrintSectionItemType.Bool:
                            case PrintSectionItemType.BoolCenter:

                                // A space is prefixed to the mapped value only when the item has a
                                // label. Example: label "Paid" and mapped value "Yes" give " Yes",
                                // which formats to "Paid Yes"; with no label the result is just
                                // "Yes". IsRootPrint is passed as false.
                                tempItemString = (string.IsNullOrEmpty(currentPrintItem.Value) ? string.Empty : " ") + System.Convert.ToString(PrintItemMapping.GetValue(currentPrintItem.Key, DataModel, RTLLanguage, IsRootPrint));
                                value = currentPrintItem.Value;
                                tempNullColumnData = tempItemString;
                                // A null label on a Bool item is taken as empty.
                                tempItemWithNull = string.Format(StringFormatter, (value ?? string.Empty).Trim(), tempNullColumnData.TrimEnd());
                                // Equivalent to printNullValue or a non-empty value: with
                                // printNullValue on, the item prints even when the mapped value is
                                // empty. The emptiness test is made on the prefixed mapped value,
                                // not on the joined text.
                                if (printNullValue || (!printNullValue && !IsEmpty(tempItemString,false)))
                                {
                                    if (!PrintItemAdded) PrintItemAdded = true;
                                    PrintItem.Align = currentPrintItem.ItemStyle.Alignment;
                                    PrintItem.Column1BoldStyle = currentPrintItem.ItemStyle.Bold;
                                    PrintItem.ColumnType = PosSmartDevices.Enum.PrintColumnType.SingleColumn;
                                    // SplitToLine wraps the joined text for a single column using
                                    // the printer DPI and the right-to-left setting.
                                    PrintItem.ItemValueString = SplitToLine(tempItemWithNull, PosSmartDevices.Enum.PrintColumnType.SingleColumn, PrintDPI, RTLLanguage);
                                    PrintItem.PrintType = PosSmartDevices.Enum.PrintItemType.TextSingleColumn;
                                }
                                
                                break;
                            case PrintSectionItemType.Text:
                            case PrintSectionItemType.MultiLineText:

                                // Text items print their own configured Value trimmed; nothing is
                                // read from DataModel.
                                tempItemWithNull = currentPrintItem.Value.Trim();
                                if (printNullValue || (!printNullValue && !IsEmpty(tempItemWithNull,false)))
                                {
                                    if (!PrintItemAdded) PrintItemAdded = true;
                                    PrintItem.Align = currentPrintItem.ItemStyle.Alignment;
                                    PrintItem.Column1BoldStyle = currentPrintItem.ItemStyle.Bold;
                                    PrintItem.ColumnType = PosSmartDevices.Enum.PrintColumnType.SingleColumn;
                                    PrintItem.ItemValueString = SplitToLine(tempItemWithNull, PosSmartDevices.Enum.PrintColumnType.SingleColumn, PrintDPI, RTLLanguage);
                                    PrintItem.PrintType = PosSmartDevices.Enum.PrintItemType.TextSingleColumn;
                                }
                                break;
                            case PrintSectionItemType.Image:
                            case PrintSectionItemType.InternalImage:
                                // Only the location image key takes its source from the data
                                // model; every other image uses the item's configured
                                // BackgroundImage.
                                if (currentPrintItem.Key == PrintSectionItemKey.PosCardLocationImage)
                                {
                                    tempItemWithNull = System.Convert.ToString(PrintItemMapping.GetValue(currentPrintItem.Key, DataModel, RTLLanguage, IsRootPrint));
                                    value = tempItemWithNull;
                                }
                                else
                                    value = currentPrintItem.BackgroundImage;

                                if (printNullValue || (!printNullValue && !IsEmpty(value, false)))
                                {
                                    if (!PrintItemAdded) PrintItemAdded = true;
                                    // Image fields are filled only when the image is the first
                                    // item in the list. An image at any other position still sets
                                    // PrintItemAdded but leaves PrintItem unchanged.
                                    switch (i)
                                    {
                                        case 0:
                                            PrintItem.ItemValueString = value.Trim();
                                            PrintItem.Align = PosSmartDevices.Enum.PrintItemAlignment.Center;
                                            PrintItem.ItemType = PosSmartDevices.Enum.PrintSectionItemType.Image;
                                            PrintItem.PrintType = PosSmartDevices.Enum.PrintItemType.Image;
                                            PrintItem.ColumnType = PosSmartDevices.Enum.PrintColumnType.SingleColumn;
                                            break;
                                        default: break;
                                    }
                                }
                                break;
                            case PrintSectionItemType.Barcode:


                                // Barcode content comes from the data model through the item key
                                // and is trimmed before printing. Alignment and bold come from the
                                // item style.
                                tempItemWithNull = System.Convert.ToString(PrintItemMapping.GetValue(currentPrintItem.Key, DataModel, RTLLanguage, IsRootPrint));
                                value = tempItemWithNull;

                                if (printNullValue || (!printNullValue && !IsEmpty(value, false)))
                                {
                                    if (!PrintItemAdded) PrintItemAdded = true;
                                    
                                    PrintItem.Align = currentPrintItem.ItemStyle.Alignment;
                                    PrintItem.Column1BoldStyle = currentPrintItem.ItemStyle.Bold;
                                    PrintItem.ItemType = PosSmartDevices.Enum.PrintSectionItemType.Barcode;
                                    PrintItem.ItemValueString = value.Trim();
                                    PrintItem.PrintType = PosSmartDevices.Enum.PrintItemType.Barcode;
                                    
                                }
                                break;
                            case PrintSectionItemType.LineBreak:
                                // Line breaks count as printable without any printNullValue check,
                                // so a layout holding only a line break still adds PrintItem.
                                if (!PrintItemAdded) PrintItemAdded = true;
                                tempItemStyle = currentPrintItem.ItemStyle;
                                LineTempStyle = new PrintStyle(PrintItemAlignment.Center, false);
                                // With no style, LineBreak and IsDoubled keep whatever a previous
                                // line break set in this call, or their initial values if none
                                // did.
                                if (tempItemStyle != null)
                                {
                                    IsDoubled = tempItemStyle.LineDoubled;
                                    switch (tempItemStyle.LineType)
                                    {
                                        case LinePattern.Dash:
                                            LineBreak = IsDoubled ? LINE_BREAK_DASH_DOUBLE : LINE_BREAK_DASH;
                                            break;
                                        case LinePattern.Solid:
                                            LineBreak = LINE_BREAK_SOLID;
                                            break;
                                        case LinePattern.Dot:
                                            // Dotted lines switch to a separate length when
                                            // printing goes through the print manager or a socket.
                                            if (PrintUsingPrintManager || SocketPrintingEnabled)
                                                LineBreakLenghtTemp = DEFAULT_LINE_BREAK_LENGHT_PDF_DOT;
                                            if (IsDoubled)
                                                LineBreak = LINE_BREAK_DOT_DOUBLE;
                                            else
                                                LineBreak = LINE_BREAK_DOT;
                                            break;
                                        case LinePattern.DashDot:
                                            // Integer halving: a length of 48 becomes 24, and 47
                                            // becomes 23.
                                            LineBreakLenghtTemp = LineBreakLenghtTemp / 2;
                                            if (IsDoubled)
                                                LineBreak = LINE_BREAK_DASHDOT_DOUBLE;
                                            else
                                                LineBreak = LINE_BREAK_DASHDOT;
                                            break;
                                        case LinePattern.Wide:
                                            LineBreak = LINE_BREAK_SOLID;
                                            LineTempStyle.Bold = true;
                                            break;
                                    }
                                }

                                // GenerateLineBreak builds the line text from the chosen pattern
                                // and the current length.
                                tempItemWithNull = GenerateLineBreak(LineBreak, LineBreakLenghtTemp);

                                // As with images, the line break is written into PrintItem only
                                // when it is the first item in the list.
                                switch (i)
                                {
                                    case 0:
                                        PrintItem.ItemValueString = tempItemWithNull;
                                        PrintItem.Align = PosSmartDevices.Enum.PrintItemAlignment.Center;
                                        PrintItem.Column1BoldStyle = false;
                                        PrintItem.ItemType = PosSmartDevices.Enum.PrintSectionItemType.LineBreak;
                                        PrintItem.PrintType = PosSmartDevices.Enum.PrintItemType.LineBreak;
                                        PrintItem.ColumnType = PosSmartDevices.Enum.PrintColumnType.SingleColumn;
                                        break;
                                    default: break;
                                }

                                break;
                            default: break;
                        }
                        
                    }
                }
                // Added once, after all items have been processed, so each call adds at most one
                // entry to the list.
                if (PrintItemAdded)
                {
                    PrintItemList.Add(PrintItem);
                }
            }
            catch (Exception)
            {
                wasSucessfull = false;
            }


            return wasSucessfull;
        }
    }
}
