/*
 * Turns one header section of a print design into at most one display row: each design item is
 * resolved to label text, an image path, a barcode value or a generated line-break string, and
 * written into the first or third column of a single PrintItemRowModel according to its position
 * in the list. Values come either straight from the design item or from PrintItemMapping.GetValue
 * against the dynamic data model, and empty values are dropped unless printNullValue is set. The
 * finished row is appended to the shared PrintItemRows list only when at least one item passed its
 * filters, and the line-break constants and printing flags it reads are also shared with the rest
 * of the partial class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PosSmartDevices.Models.PrintDesigns;
using System.Net.Sockets;
using PosSmartDevices.Services;
using Xamarin.Forms;
using Newtonsoft.Json;
using Plugin.BxlMpXamarinSDK.Enums;
using PosSmartDevices.Enum;
using Acr.UserDialogs;
using Acr.UserDialogs.Infrastructure;
using FFImageLoading;
using System.Dynamic;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.CompilerServices;
using PosSmartDevices.PageModels;

namespace PosSmartDevices.PageModels
{
    public partial class PrinterController
    {
        #region Declarations

        /// <summary>
        /// Builds the header row from PrintItems, where the item's index decides its column: index
        /// 0 goes to Column1 and index 1 to Column3. PrintLineBreakForItems and IsMaterialSection
        /// together decide which kind of line break is drawn, and hasExchangeReturnNet is only
        /// passed on to the value mapping.
        /// </summary>
        private bool PrintHeader(List<PrintSectionItem> PrintItems, dynamic DataModel,
            bool PrintLineBreakForItems = true, bool IsMaterialSection = false, bool hasExchangeReturnNet = false)
        {
            // These checks run before the try block, so the exceptions reach the caller instead of
            // being swallowed. An empty list is rejected the same way as a null one.
            if (PrintItems == null || PrintItems.Count == 0)
                throw new ArgumentNullException("PrintItems");

            if (DataModel == null)
                throw new ArgumentNullException("DataModel");

            bool retVal = false;
            bool hasPrintItem = false;
            // Declared once per call, so a change made by a Dot or DashDot line break also applies
            // to every later line break in the same section.
            int lineBreakLenght = DEFAULT_LINE_BREAK_LENGHT_UWP;

            int totalItemsToPrint = 0;
            // Label first, then the mapped value.
            string printFormat = "{0}{1}";
            string lineBreakSymbol = null;
            string mappingName = null;
            string prefix = null;
            string suffix = string.Empty;
            string externalValueString = null;
            string lastPrintItemValue = null;
            PrintSectionItem printItem = null;
            PrintItemAlignment alignment;
            PrintStyle printItemStyle = null;
            PrintStyle styleForLineBreak = null;
            StringBuilder tempSB = new StringBuilder();
            StringBuilder tempLineBreakValue = new StringBuilder();
            // One row is shared by all items. A later accepted item overwrites fields set by an
            // earlier one, so ItemType ends up matching the last item that passed its filter.
            PrintItemRowModel row = new PrintItemRowModel();

            bool lineBreakDoubled = false;

            try
            {
                row.IsRTL = RTLLanguage;
                // The two spans of 2 split a four-column row into halves. Barcode and line-break
                // items widen Column1 to 4 so they use the full width.
                row.Column1Span = 2;
                row.Column3Span = 2;
                totalItemsToPrint = PrintItems.Count;

                for (int i = 0; i < totalItemsToPrint; i++)
                {
                    mappingName = string.Empty;

                    printItem = PrintItems[i];

                    // A null entry is skipped but still uses up its index, so with a null at index
                    // 0 the next item lands in Column3.
                    if (printItem != null)
                    {
                        tempSB.Clear();
                        switch (printItem.Type)
                        {
                            case PrintSectionItemType.Bool:
                            case PrintSectionItemType.BoolCenter:

                                // The space only separates a label from the value. For example,
                                // Value "Total:" with a mapped "12.50" gives "Total: 12.50", while
                                // an empty Value gives just "12.50".
                                prefix = string.IsNullOrEmpty(printItem.Value) ? string.Empty : " ";
                                externalValueString = prefix + Convert.ToString(PrintItemMapping.GetValue(printItem.Key, DataModel, RTLLanguage, hasExchangeReturnNet));
                                suffix = printItem.Value;
                                lastPrintItemValue = externalValueString;

                                mappingName = string.Format(printFormat, suffix, lastPrintItemValue);

                                // Reduces to printNullValue or a non-empty value. The test is on
                                // the mapped value with its prefix, not on the design label.
                                if (printNullValue ||
                                    (!printNullValue && !IsEmpty(externalValueString, false)))
                                {
                                    if (!hasPrintItem) hasPrintItem = true;

                                    // Only positions 0 and 1 write a column. An item at index 2 or
                                    // later still sets hasPrintItem, so it can cause the row to be
                                    // added without adding anything to it.
                                    switch (i)
                                    {
                                        case 0:
                                            row.Column1Value = mappingName;
                                            // ItemStyle must be set for these items. If it is
                                            // null, the exception is caught below and the whole
                                            // row is discarded.
                                            row.Column1FontWeight = printItem.ItemStyle.Bold ? "Bold" : "Normal";
                                            row.ItemType = PrintSectionItemType.Text;
                                            break;
                                        case 1:
                                            row.Column3Value = mappingName;
                                            row.Column3FontWeight = printItem.ItemStyle.Bold ? "Bold" : "Normal";
                                            row.ItemType = PrintSectionItemType.Text;
                                            break;
                                    }
                                }
                              
                                break;

                            case PrintSectionItemType.Image:
                            case PrintSectionItemType.InternalImage:
                                alignment = ((printItem.ItemStyle != null) ? (PrintItemAlignment)printItem.ItemStyle.Alignment : PrintItemAlignment.Center);
                                // Only the card location image is resolved from the data model.
                                // Every other image takes its path from the design's
                                // BackgroundImage.
                                if (printItem.Key == PrintSectionItemKey.PosCardLocationImage)
                                {
                                    externalValueString = Convert.ToString(PrintItemMapping.GetValue(
                                        printItem.Key, DataModel, RTLLanguage, hasExchangeReturnNet));
                                    lastPrintItemValue = externalValueString;
                                    mappingName = externalValueString;
                                }
                                else
                                    //The Image Path does not get resolved from mapping. Value is directly read from Design.
                                    //The reason being PosCardLogo is part of design. One single design is common for all POSCards. Instead of creating multiple
                                    //designs with logo as mapping. It has been decided to put value in design itself. So that other all design related logo will print if mapping is 
                                    //PosCardlogo. If the need is to convert mapping in future it shall not affect logo printing.
                                    mappingName = printItem.BackgroundImage;

                                if (printNullValue ||
                                    (!printNullValue && !IsEmpty(mappingName, false)))
                                {
                                    if (!hasPrintItem)
                                        hasPrintItem = true;

                                    // Both positions write the same ImagePath, so when images sit
                                    // at index 0 and 1 the second one wins. ItemType switches the
                                    // row to image display.
                                    switch (i)
                                    {
                                        case 0:
                                        case 1:
                                            row.ImagePath = mappingName;
                                            row.ImageAlignment = Xamarin.Forms.LayoutOptions.Center;
                                            row.ItemType = PrintSectionItemType.Image;
                                            break;
                                    }
                                }
                                break;

                            case PrintSectionItemType.Text:
                            case PrintSectionItemType.MultiLineText:
                                // Text items print the design's literal Value. Their Key is not
                                // looked up in the mapping.
                                mappingName = printItem.Value;

                                if (printNullValue ||
                                    (!printNullValue && !IsEmpty(mappingName, false)))
                                {
                                    if (!hasPrintItem) hasPrintItem = true;

                                    switch (i)
                                    {
                                        case 0:
                                            row.Column1Value = mappingName;
                                            row.Column1FontWeight = printItem.ItemStyle.Bold ? "Bold" : "Normal";
                                            row.ItemType = PrintSectionItemType.Text;
                                            break;
                                        case 1:
                                            row.Column3Value = mappingName;
                                            row.Column3FontWeight = printItem.ItemStyle.Bold ? "Bold" : "Normal";
                                            row.ItemType = PrintSectionItemType.Text;
                                            break;
                                    }
                                }
                                break;

                            case PrintSectionItemType.Barcode:
                                // The barcode content always comes from the mapping, never from
                                // the design value.
                                externalValueString = Convert.ToString(PrintItemMapping.GetValue(printItem.Key, DataModel, RTLLanguage, hasExchangeReturnNet));
                                mappingName = externalValueString;
                                lastPrintItemValue = externalValueString;

                                if (printNullValue ||
                                    (!printNullValue && !IsEmpty(mappingName, false)))
                                {
                                    if (!hasPrintItem)
                                        hasPrintItem = true;

                                    // Position is ignored here: the barcode always takes Column1,
                                    // centered across all four columns, and replaces any text an
                                    // earlier item put there.
                                    row.Column1Value = mappingName;
                                    row.Column1Alignment = TextAlignmentUWP.Center;
                                    row.Column1FontWeight = printItem.ItemStyle.Bold ? "Bold" : "Normal";
                                    row.ItemType = PrintSectionItemType.Barcode;
                                    row.Column1Span = 4;
                                }
                                break;

                            // Outside a material section, LineBreak always draws, and
                            // LineBreakForItems draws only when PrintLineBreakForItems is true.
                            // Inside a material section exactly one of the two draws:
                            // LineBreakForItems when the flag is true, LineBreak when it is false.
                            case PrintSectionItemType.LineBreak:
                            case PrintSectionItemType.LineBreakForItems:
                                    //Check whether lineBreak is located in design for material section. It is managed through 
                                    // granular control typeName

                                    if ((printItem.Type == PrintSectionItemType.LineBreak && !IsMaterialSection)
                                        || (printItem.Type == PrintSectionItemType.LineBreak && IsMaterialSection && !PrintLineBreakForItems)
                                        || ((printItem.Type == PrintSectionItemType.LineBreakForItems) && PrintLineBreakForItems))
                                    {
                                    if (!hasPrintItem)
                                            hasPrintItem = true;

                                        styleForLineBreak = printItem.ItemStyle;
                                        printItemStyle = new PrintStyle(PrintItemAlignment.Center, false);

                                        // With no style, the line falls back to the solid symbol
                                        // and the row's LineType becomes Solid.
                                        if (styleForLineBreak != null)
                                        {
                                            // LineDoubled only changes the symbol for Dash, Dot
                                            // and DashDot. Solid and Wide ignore it.
                                            lineBreakDoubled = styleForLineBreak.LineDoubled;

                                            switch (styleForLineBreak.LineType)
                                            {
                                                case LinePattern.Dash:
                                                    lineBreakSymbol = (lineBreakDoubled) ? LINE_BREAK_DASH_DOUBLE : LINE_BREAK_DASH;
                                                    break;
                                                case LinePattern.Solid:
                                                    lineBreakSymbol = LINE_BREAK_SOLID;
                                                    break;
                                                case LinePattern.Dot:
                                                    // Dotted lines use the separate dot length when
                                                    // output goes through the print manager or a socket.
                                                    // Otherwise the current length is kept.
                                                    if (PrintUsingPrintManager || SocketPrintingEnabled)
                                                        lineBreakLenght = DEFAULT_LINE_BREAK_LENGHT_PDF_DOT;
                                                    if (lineBreakDoubled)
                                                        lineBreakSymbol = LINE_BREAK_DOT_DOUBLE;
                                                    else
                                                        lineBreakSymbol = LINE_BREAK_DOT;
                                                    break;
                                                case LinePattern.DashDot:
                                                    // Integer halving, so an odd length loses its
                                                    // remainder (7 becomes 3). Because the variable
                                                    // lives for the whole call, a second DashDot item in
                                                    // the same section halves it again.
                                                    lineBreakLenght = lineBreakLenght / 2;
                                                    if (lineBreakDoubled)
                                                        lineBreakSymbol = LINE_BREAK_DASHDOT_DOUBLE;
                                                    else
                                                        lineBreakSymbol = LINE_BREAK_DASHDOT;
                                                    break;
                                                // Wide uses the same symbol as Solid. It is told
                                                // apart only through the LineType copied onto the
                                                // row below.
                                                case LinePattern.Wide:
                                                    lineBreakSymbol = LINE_BREAK_SOLID;
                                                    printItemStyle.Bold = true;
                                                    break;
                                            }
                                        }
                                        else
                                            lineBreakSymbol = LINE_BREAK_SOLID;

                                        // If LineType matches none of the cases above,
                                        // lineBreakSymbol keeps the value from an earlier line
                                        // break in this call, or null if there was none.
                                        mappingName = GenerateLineBreak(lineBreakSymbol, lineBreakLenght);

                                        switch (i)
                                        {
                                            case 0:
                                            case 1:

                                            // A line break at index 0 or 1 fills the whole row in
                                            // Column1 with a fixed size and bold weight, whatever
                                            // the item's own style says.
                                            row.Column1FontSize = 30;
                                            row.Column1Value = mappingName;
                                            row.Column1Alignment = TextAlignmentUWP.Center;
                                            row.Column1FontWeight = "Bold";
                                            row.ItemType = PrintSectionItemType.LineBreak;
                                            // The pattern is carried onto the row so the display
                                            // can draw it, with Solid used when the item had no
                                            // style.
                                            row.LineType = styleForLineBreak != null ? styleForLineBreak.LineType : LinePattern.Solid;
                                            row.Column1Span = 4;
                                            break;
                                        }
                                }
                                break;
                        }
                    }
                }

                // The row is added at most once per call and only when some item passed its
                // filter. If PrintItemRows is null, the row is not recorded anywhere.
                if (hasPrintItem && PrintItemRows != null && row!=null)
                    PrintItemRows.Add(row);


            }
            catch (Exception)
            {
                // Any exception raised while building the row ends the loop before the Add above,
                // so a failing section adds no row at all.
                retVal = false;
            }

            return retVal;
        }

        #endregion
    }
}
