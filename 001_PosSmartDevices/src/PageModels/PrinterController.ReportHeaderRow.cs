/*
 * Turns one header section of a print design into at most one row for the printed report.
 * PrintReportHeader walks the section's items and resolves each value from the item itself or
 * through PrintItemMapping against the dynamic data model. It skips values that IsEmpty rejects
 * unless printNullValue is set. Only the item at position zero writes text, image or line content
 * into the row, while barcodes write whatever their position, and any qualifying item marks the
 * row for adding. The finished row goes into the shared PrintItemRows list, and the fields
 * RTLLanguage, printNullValue, PrintUsingPrintManager and SocketPrintingEnabled steer the result.
 */
using Plugin.BxlMpXamarinSDK;
using System;
using System.Collections.Generic;
using System.Text;
using PosSmartDevices;
using PosSmartDevices.Enum;
using PosSmartDevices.Models.PrintDesigns;
using System.Linq;
using Xamarin.Forms;
using Acr.UserDialogs;
using Plugin.BxlMpXamarinSDK.Helpers;
using PosSmartDevices.Models;
using PosSmartDevices.Services;
using PosSmartDevices.PageModels;
using ImageCircle.Forms.Plugin.Abstractions;
using System.Windows.Input;
using Plugin.DeviceInfo;
using Plugin.Connectivity;

namespace PosSmartDevices.PageModels
{
    public partial class PrinterController
    {
        /// <summary>
        /// Builds a single header row from PrintItems and adds it to PrintItemRows when at least
        /// one item passes its print check. PrintLineBreakForItems and IsMaterialSection decide
        /// which line-break items qualify, and hasExchangeReturnNet is only passed on to
        /// PrintItemMapping.GetValue.
        /// </summary>
        private bool PrintReportHeader(List<PrintSectionItem> PrintItems, dynamic DataModel, bool PrintLineBreakForItems = true, bool IsMaterialSection = false, bool hasExchangeReturnNet = false)
        {
            // Both checks run before the try block, so these exceptions reach the caller instead
            // of being swallowed below; an empty list is also reported as a null argument.
            if (PrintItems == null || PrintItems.Count == 0)
                throw new ArgumentNullException(nameof(PrintItems));

            if (DataModel == null)
                throw new ArgumentNullException(nameof(DataModel));

            bool returnVal = false;
            bool addPrintableText = false;
            bool IsDouble = false;
            // Starts from the UWP default width. Dot and DashDot styles change it, and because it
            // is one local for the whole loop, a change made for one line item carries over to
            // later line items in the same call.
            int LINE_BREAK_LENGHT = DEFAULT_LINE_BREAK_LENGHT_UWP;
            int numberOfItems = 0;
            // Joins a label and its value with no separator; the Bool case supplies the space
            // itself.
            string format = "{0}{1}";
            string lineBreakPattern = null;
            string printItemValue = null;
            string propertyValue2 = null;
            string formattedValue = string.Empty;
            string propertyName = null;
            string propertyValue = null;
            PrintSectionItem item = null;
            PrintItemAlignment itemAlignment;
            PrintStyle itemStyle = null;
            PrintStyle lineFont = null;
            StringBuilder dataTags = new StringBuilder();
            StringBuilder propertiesBindingsValues = new StringBuilder();
            // One row collects the whole section, and isPrintItemRowAdded records whether any item
            // qualified, so a section where nothing qualifies adds no row.
            PrintItemRowModel printItemRow = new PrintItemRowModel();
            bool isPrintItemRowAdded = false;
            try
            {
                printItemRow.IsRTL = RTLLanguage;

                // Every header row gets a span of 4 for its single column, whatever the items
                // contain.
                printItemRow.Column1Span = 4;

                numberOfItems = PrintItems.Count;
                for (int itemIndex = 0; itemIndex < numberOfItems; itemIndex++)
                {
                    formattedValue = string.Empty;
                    item = PrintItems[itemIndex];

                    // Null entries in the list are passed over without affecting the row.
                    if (item != null)
                    {
                        propertiesBindingsValues.Clear();

                        switch (item.Type)
                        {
                            case PrintSectionItemType.Bool:
                            case PrintSectionItemType.BoolCenter:
                                // A space is only prepended when there is a label. With Value
                                // "Tel:" and a mapped value "123", propertyValue is " 123" and
                                // formattedValue becomes "Tel: 123"; with an empty Value it is
                                // just "123".
                                propertyValue = (string.IsNullOrEmpty(item.Value) ? string.Empty : " ") + Convert.ToString(PrintItemMapping.GetValue(item.Key, DataModel, RTLLanguage, hasExchangeReturnNet));
                                propertyValue2 = item.Value;
                                printItemValue = propertyValue2;
                                propertyName = propertyValue;

                                formattedValue = string.Format(format, printItemValue, propertyName);
                                // Same as printNullValue || !IsEmpty(...): with printNullValue
                                // set, every item prints even when its value is empty. The check
                                // runs on propertyValue, which already carries the leading space
                                // added above.
                                if (printNullValue || (!printNullValue && !IsEmpty(propertyValue, addPrintableText)))
                                {
                                    if (!isPrintItemRowAdded)
                                        isPrintItemRowAdded = true;

                                    // The address margin is applied whatever the item's position,
                                    // so it can also come from an item after the first.
                                    if (item.Key == PrintSectionItemKey.PosCardAddress)
                                        printItemRow.Column1Margin = new Thickness(0, 2, 0, 2);
                                    // Only the first item of the section writes into the row;
                                    // later items that pass the check only mark the row as used.
                                    switch (itemIndex)
                                    {
                                        case 0:
                                            printItemRow.Column1Value = formattedValue;
                                            // Alignment is copied only when it is Center, so other
                                            // alignments leave Column1Alignment at the row's
                                            // default. ItemStyle must be set here, because a null
                                            // style throws inside the try and the whole row is
                                            // dropped.
                                            if (item.ItemStyle.Alignment == PrintItemAlignment.Center)
                                                printItemRow.Column1Alignment = ConvertTextAlignmentToUWPAlignment(item.ItemStyle.Alignment);
                                            // PosName is always bold, overriding the item's own
                                            // Bold setting.
                                            if (item.Key == PrintSectionItemKey.PosName)
                                                printItemRow.Column1FontWeight = "Bold";
                                            else
                                                printItemRow.Column1FontWeight = item.ItemStyle.Bold ? "Bold" : "Normal";
                                            // Bool items are rendered as plain text rows.
                                            printItemRow.ItemType = PrintSectionItemType.Text;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                break;
                            case PrintSectionItemType.Image:
                            case PrintSectionItemType.InternalImage:
                                itemAlignment = item.ItemStyle != null ? item.ItemStyle.Alignment : PrintItemAlignment.Center;
                                // The location image path is looked up in the data model, while
                                // every other image uses the fixed BackgroundImage of the item.
                                if (item.Key == PrintSectionItemKey.PosCardLocationImage)
                                    propertyValue = Convert.ToString(PrintItemMapping.GetValue(item.Key, DataModel, RTLLanguage, hasExchangeReturnNet));
                                else
                                    propertyValue = item.BackgroundImage;
                                if (printNullValue || (!printNullValue && !IsEmpty(propertyValue, addPrintableText)))
                                {
                                    if (!isPrintItemRowAdded)
                                        isPrintItemRowAdded = true;

                                    switch (itemIndex)
                                    {
                                        case 0:
                                            printItemRow.ImagePath = propertyValue;
                                            /*
                                            Switched the alignment of images (the logo is centered in all Static files printed on pdf)
                                             */
                                            printItemRow.ImageAlignment = Xamarin.Forms.LayoutOptions.Center;
                                            // Image rows ignore the item style entirely; position
                                            // and alignment come only from the code above.
                                            printItemRow.ItemType = PrintSectionItemType.Image;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                break;
                            case PrintSectionItemType.Text:
                            case PrintSectionItemType.MultiLineText:
                                // Text items print their literal Value; no lookup into DataModel
                                // happens.
                                propertyValue = item.Value;
                                if (printNullValue || (!printNullValue && !IsEmpty(propertyValue, addPrintableText)))
                                {
                                    if (!isPrintItemRowAdded)
                                        isPrintItemRowAdded = true;
                                    if (item.Key == PrintSectionItemKey.PosCardAddress)
                                        printItemRow.Column1Margin = new Thickness(0, 2, 0, 2);
                                    switch (itemIndex)
                                    {
                                        case 0:
                                            printItemRow.Column1Value = propertyValue;
                                            // Unlike the Bool case, alignment is always copied
                                            // here, including non-centred alignments.
                                            printItemRow.Column1Alignment =
                                                ConvertTextAlignmentToUWPAlignment(item.ItemStyle.Alignment);
                                            if (item.Key == PrintSectionItemKey.PosName)
                                                printItemRow.Column1FontWeight = "Bold";
                                            else
                                                printItemRow.Column1FontWeight = item.ItemStyle.Bold ? "Bold" : "Normal";
                                            printItemRow.ItemType = PrintSectionItemType.Text;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                break;
                            case PrintSectionItemType.Barcode:
                                // The barcode content comes from the data model through the item's
                                // key.
                                propertyValue = Convert.ToString(PrintItemMapping.GetValue(item.Key, DataModel, RTLLanguage, hasExchangeReturnNet));
                                if (printNullValue || (!printNullValue && !IsEmpty(propertyValue, addPrintableText)))
                                {
                                    if (!isPrintItemRowAdded)
                                        isPrintItemRowAdded = true;
                                    // A barcode writes into the row whatever its position, so a
                                    // barcode later in the list replaces the value, alignment,
                                    // weight and type that item zero set.
                                    printItemRow.Column1Value = propertyValue;
                                    printItemRow.Column1Alignment =
                                        ConvertTextAlignmentToUWPAlignment(item.ItemStyle.Alignment);
                                    printItemRow.Column1FontWeight = item.ItemStyle.Bold ? "Bold" : "Normal";
                                    printItemRow.ItemType = PrintSectionItemType.Barcode;
                                }
                                break;
                            // Traced through the condition below: a LineBreak always prints
                            // outside a material section, and inside one it prints only when
                            // PrintLineBreakForItems is false. A LineBreakForItems prints only
                            // when PrintLineBreakForItems is true, in any section.
                            case PrintSectionItemType.LineBreak:
                            case PrintSectionItemType.LineBreakForItems:
                                /*
                                 * 
                                 The type of line break
                                 LineBreak is the simple linebreak which will only be show in case of customer and merchant slips of payment wfhen 
                                 we want to draw a line.
                                 LineBreakForItems is shown only when there are items added to the print model.
                                 
                                 1. Print line break if the value is not LineBreak
                                 we should not be printing the LineBreak for all the other types of print models other than payment wfhen
                                 2. Print LineBreak or LineBreakForItems based on the flag
                                 For types LineBreak and LineBreakItems we have a flag to establish if we need to print it or not. we check the value of the flag 
                                 which is sent from the  printer manager class
                                 3. We also check If the items Line show be printed in case of regular slips like materials/flow thourh/reverse printing or not.

                                 */

                                if (!(
                                   (item.Type != PrintSectionItemType.LineBreak || IsMaterialSection) &&
                                   (!(item.Type == PrintSectionItemType.LineBreak && IsMaterialSection) || PrintLineBreakForItems))
                                   || ((item.Type == PrintSectionItemType.LineBreakForItems) && PrintLineBreakForItems))
                                {

                                    if (!isPrintItemRowAdded)
                                        isPrintItemRowAdded = true;

                                    // The style decides pattern and width; with no style the line
                                    // falls back to a solid pattern at the current width.
                                    itemStyle = item.ItemStyle;

                                    /// for other values
                                    lineFont = new PrintStyle(PrintItemAlignment.Center, false);
                                    if (itemStyle != null)
                                    {
                                        IsDouble = itemStyle.LineDoubled;
                                        switch (itemStyle.LineType)
                                        {
                                            case LinePattern.Dash:
                                                // Dash honours LineDoubled by picking the double
                                                // pattern, while Solid ignores it.
                                                lineBreakPattern = IsDouble ? LINE_BREAK_DASH_DOUBLE : LINE_BREAK_DASH;
                                                break;
                                            case LinePattern.Solid:
                                                lineBreakPattern = LINE_BREAK_SOLID;
                                                break;
                                            case LinePattern.Dot:
                                                // Dot lines switch to the PDF dot width only when
                                                // output goes through the print manager or socket
                                                // printing; otherwise the current width stays.
                                                if (PrintUsingPrintManager || SocketPrintingEnabled)
                                                    LINE_BREAK_LENGHT = DEFAULT_LINE_BREAK_LENGHT_PDF_DOT;

                                                if (IsDouble)
                                                    lineBreakPattern = LINE_BREAK_DOT_DOUBLE;
                                                else
                                                    lineBreakPattern = LINE_BREAK_DOT;
                                                break;
                                            case LinePattern.DashDot:
                                                // Integer division halves the width, so a width of
                                                // 45 would become 22, and the halved value stays in
                                                // effect for later line items in this call.
                                                LINE_BREAK_LENGHT /= 2;
                                                if (IsDouble)
                                                    lineBreakPattern = LINE_BREAK_DASHDOT_DOUBLE;
                                                else
                                                    lineBreakPattern = LINE_BREAK_DASHDOT;
                                                break;
                                            case LinePattern.Wide:
                                                lineBreakPattern = LINE_BREAK_SOLID;
                                                lineFont.Bold = true;
                                                break;
                                        }
                                    }
                                    else
                                        lineBreakPattern = LINE_BREAK_SOLID;

                                    // GenerateLineBreak gets the pattern and width chosen above
                                    // and returns the text used as the line.
                                    propertyValue = GenerateLineBreak(lineBreakPattern, LINE_BREAK_LENGHT);

                                    switch (itemIndex)
                                    {
                                        case 0:
                                            // Line rows are always centred and bold regardless of
                                            // the item style.
                                            printItemRow.Column1Value = propertyValue;
                                            printItemRow.Column1Alignment = TextAlignmentUWP.Center;
                                            printItemRow.Column1FontWeight = "Bold";
                                            printItemRow.ItemType = PrintSectionItemType.LineBreak;
                                            // Falls back to Solid when there is no style, matching
                                            // the pattern chosen for that case above.
                                            printItemRow.LineType = itemStyle != null ? itemStyle.LineType : LinePattern.Solid;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }

                // Appends to the class-level PrintItemRows. The add sits inside the try, so any
                // exception while processing items leaves this section out entirely.
                if (isPrintItemRowAdded)
                    PrintItemRows.Add(printItemRow);

            }
            catch (Exception ex)
            {
                // Exceptions from item processing, such as a missing ItemStyle, stop here and are
                // neither rethrown nor logged.
                returnVal = false;
            }
            return returnVal;
        }
    }
}
