/*
 * Builds one footer row for the print preview from a list of print section items and appends it to
 * PrintItemRows. Each item's value is either static text stored on the item or looked up in the
 * dynamic data model through PrintItemMapping.GetValue, and every item writes into one shared
 * PrintItemRowModel. The item at position 0 normally fills the wide first column (span 3) and the
 * item at position 1 the narrow fourth column (span 1), so a list usually pairs a label with a
 * value. Barcodes and line breaks widen column 1 across all four spans. Shared controller members
 * such as RTLLanguage, printNullValue and the line-break constants steer the layout.
 */
using System;
using System.Collections.Generic;
using PosSmartDevices.Models.PrintDesigns;
using PosSmartDevices.Enum;
using System.Text;
using PosSmartDevices.Utilities;
using FFImageLoading;
using FFImageLoading.Work;

namespace PosSmartDevices.PageModels
{
    public partial class PrinterController
    {
        #region private methods

        #region print methods

        /// <summary>
        /// Turns up to two footer items into a single row. PrintLineBreakForItems and
        /// IsMaterialSection together decide which kind of line break is drawn, and
        /// hasExchangeReturnNet is passed through to every value lookup.
        /// </summary>
        private bool PrintFooter(List<PrintSectionItem> PrintItems, dynamic DataModel, bool PrintLineBreakForItems = true, bool IsMaterialSection = false, bool hasExchangeReturnNet = false)
        {
            // These checks sit outside the try block, so the exceptions reach the caller. An empty
            // list is rejected in the same way as a null one.
            if (PrintItems == null || PrintItems.Count == 0) throw new ArgumentNullException("PrintItems");
            if (DataModel == null) throw new ArgumentNullException("DataModel");
            bool result = false;
            // Declared outside the loop, so a length changed for one line-break item carries over
            // to any later item in the same call.
            int lineBreakLenght = DEFAULT_LINE_BREAK_LENGHT_UWP;
            int cnt = 0;
            string sLineBreakStringFormat = "{0}{1}";
            string itemValue = null;
            string sKey = null;
            string sTotalSection = string.Empty;
            string allValue = null;
            PrintSectionItem printItem = null;
            PrintItemAlignment newAlign = PrintItemAlignment.Left;
            PrintStyle style = null;
            PrintStyle footerLinePattern = null;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            System.Text.StringBuilder headerLine = new StringBuilder();

            // A single row model is shared by all items. A later item that writes the same field
            // overwrites what an earlier item set.
            PrintItemRowModel rowModel = new PrintItemRowModel();
            bool anyItemIsPrinted = false;
            try
            {
                rowModel.IsRTL = RTLLanguage;
                // The default spans add up to four columns, which gives column 1 three quarters of
                // the row.
                rowModel.Column1Span = 3;
                rowModel.Column4Span = 1;

                cnt = PrintItems.Count;
                for (int i = 0; i < cnt; i++)
                {
                    allValue = string.Empty;
                    printItem = PrintItems[i];

                    // A null entry is skipped but still takes up its index. A null at position 0
                    // therefore leaves column 1 empty while position 1 still fills column 4.
                    if (printItem != null)
                    {
                        headerLine.Clear();
                        switch (printItem.Type)
                        {
                            case PrintSectionItemType.Bool:
                            case PrintSectionItemType.BoolCenter:
                                // The space is added only when there is a label. Label "Paid:"
                                // with mapped value "20.00" gives "Paid: 20.00". An empty label
                                // gives "20.00".
                                sKey = (string.IsNullOrEmpty(printItem.Value) ? string.Empty : " ") + Convert.ToString(PrintItemMapping.GetValue(printItem.Key, DataModel, RTLLanguage, hasExchangeReturnNet));
                                allValue = string.Format(sLineBreakStringFormat, printItem.Value, sKey);
                                rowModel.ItemType = PrintSectionItemType.Text;
                                // With printNullValue off, an item counts only if its looked-up
                                // value is non-empty. With it on, every item counts, even a blank
                                // one.
                                if (printNullValue || (!printNullValue && !IsEmpty(sKey, false)))
                                {
                                    if (!anyItemIsPrinted)
                                    {
                                        anyItemIsPrinted = true;
                                    }

                                    // Position decides the column. An item at index 2 or later
                                    // still marks the row as printed but fills no column.
                                    switch (i)
                                    {
                                        case 0:
                                            rowModel.Column1Value = allValue;
                                            rowModel.Column1FontWeight = printItem.ItemStyle.Bold ? "Bold" : "Normal";
                                            break;
                                        case 1:
                                            rowModel.Column4Value = allValue;
                                            rowModel.Column4FontWeight = printItem.ItemStyle.Bold ? "Bold" : "Normal";
                                            break;
                                    }
                                }

                                break;


                            case PrintSectionItemType.TotalItem:
                                // The mapped amount is built the same way as for Bool items, but
                                // the label and the amount go into separate columns.
                                sKey = (string.IsNullOrEmpty(printItem.Value) ? string.Empty : " ") + Convert.ToString(PrintItemMapping.GetValue(printItem.Key, DataModel, RTLLanguage, hasExchangeReturnNet));
                                sTotalSection = printItem.Value;
                                allValue = string.Format(sLineBreakStringFormat, sTotalSection, sKey);
                                rowModel.ItemType = PrintSectionItemType.Text;
                                if (printNullValue || (!printNullValue && !IsEmpty(sKey, false)))
                                {
                                    if (!anyItemIsPrinted)
                                    {
                                        anyItemIsPrinted = true;
                                    }
                                    switch (i)
                                    {
                                        // A total is laid out only at position 0. It fills both
                                        // columns itself, putting the label on the left and the
                                        // trimmed amount in column 4.
                                        case 0:
                                            rowModel.Column1Value = sTotalSection;
                                            rowModel.Column4Value = sKey.Trim();
                                            // The amount goes to the outer edge for the reading
                                            // direction: the right edge for left-to-right text and
                                            // the left edge for right-to-left text.
                                            if (RTLLanguage)
                                                rowModel.Column4Alignment = ConvertTextAlignmentToUWPAlignment(PrintItemAlignment.Left);
                                            else
                                                rowModel.Column4Alignment = ConvertTextAlignmentToUWPAlignment(PrintItemAlignment.Right);
                                            rowModel.Column1FontWeight = printItem.ItemStyle.Bold ? "Bold" : "Normal";
                                            // The amount is always bold, whatever the item's own
                                            // style says.
                                            rowModel.Column4FontWeight = "Bold";
                                            break;
                                    }
                                }

                                break;
                            case PrintSectionItemType.Image:
                            case PrintSectionItemType.InternalImage:
                                newAlign = printItem.ItemStyle != null ? (PrintItemAlignment)printItem.ItemStyle.Alignment : PrintItemAlignment.Center;
                                // The card location image path comes from the data model. Any
                                // other image uses the path stored on the item.
                                if (printItem.Key == PrintSectionItemKey.PosCardLocationImage)
                                {
                                    allValue = Convert.ToString(PrintItemMapping.GetValue(printItem.Key, DataModel, RTLLanguage, hasExchangeReturnNet));
                                }
                                else
                                {
                                    allValue = printItem.BackgroundImage;
                                }
                                if (printNullValue || (!printNullValue && !IsEmpty(allValue, false)))
                                {
                                    if (!anyItemIsPrinted)
                                    {
                                        anyItemIsPrinted = true;
                                    }
                                    // At either position the image takes over the row's type and
                                    // path, so a second image replaces the first.
                                    switch (i)
                                    {
                                        case 0:
                                        case 1:
                                            rowModel.ImagePath = allValue;
                                            rowModel.ImageAlignment = Xamarin.Forms.LayoutOptions.Center;
                                            rowModel.ItemType = PrintSectionItemType.Image;
                                            break;
                                    }

                                }

                                break;
                            case PrintSectionItemType.Text:
                            case PrintSectionItemType.MultiLineText:
                                // Text items show their stored value as is, with no data-model
                                // lookup.
                                allValue = printItem.Value;
                                rowModel.ItemType = PrintSectionItemType.Text;
                                if (printNullValue || (!printNullValue && !IsEmpty(allValue, false)))
                                {
                                    if (!anyItemIsPrinted)
                                    {
                                        anyItemIsPrinted = true;
                                    }
                                    switch (i)
                                    {
                                        case 0:
                                            rowModel.Column1Value = allValue;
                                            rowModel.Column1FontWeight = printItem.ItemStyle.Bold ? "Bold" : "Normal";
                                            break;
                                        case 1:
                                            rowModel.Column4Value = allValue;
                                            rowModel.Column4FontWeight = printItem.ItemStyle.Bold ? "Bold" : "Normal";
                                            break;

                                    }

                                }

                                break;
                            case PrintSectionItemType.Barcode:
                                // A barcode has no label prefix; only the mapped value is encoded.
                                sKey = Convert.ToString(PrintItemMapping.GetValue(printItem.Key, DataModel, RTLLanguage, hasExchangeReturnNet));
                                if (printNullValue || (!printNullValue && !IsEmpty(sKey, false)))
                                {
                                    if (!anyItemIsPrinted)
                                    {
                                        anyItemIsPrinted = true;
                                    }
                                    // Unlike the other types, this branch does not check the
                                    // index. A barcode at any position overwrites column 1 and
                                    // widens it to the full row.
                                    rowModel.Column1Value = sKey;
                                    rowModel.Column1Alignment = ConvertTextAlignmentToUWPAlignment(PrintItemAlignment.Center);
                                    rowModel.Column1FontWeight = printItem.ItemStyle.Bold ? "Bold" : "Normal";
                                    rowModel.ItemType = PrintSectionItemType.Barcode;
                                    rowModel.Column1Span = 4;
                                }
                                break;
                            case PrintSectionItemType.LineBreak:
                            case PrintSectionItemType.LineBreakForItems:
                                // Outside a material section only plain LineBreak prints. Inside
                                // one, PrintLineBreakForItems picks exactly one kind:
                                // LineBreakForItems when it is true, plain LineBreak when it is
                                // false.
                                if ((printItem.Type == PrintSectionItemType.LineBreak && !IsMaterialSection) ||
                                    (printItem.Type == PrintSectionItemType.LineBreak && IsMaterialSection && !PrintLineBreakForItems) ||
                                    (printItem.Type == PrintSectionItemType.LineBreakForItems && PrintLineBreakForItems))
                                {
                                    if (!anyItemIsPrinted)
                                    {
                                        anyItemIsPrinted = true;
                                    }
                                    footerLinePattern = printItem.ItemStyle;
                                    style = new PrintStyle(PrintItemAlignment.Center, false);
                                    // With no item style, the line falls back to the solid
                                    // pattern.
                                    if (footerLinePattern != null)
                                    {
                                        bool decorated = footerLinePattern.LineDoubled;
                                        switch (footerLinePattern.LineType)
                                        {
                                            case LinePattern.Dash:
                                                sKey = decorated ? LINE_BREAK_DASH_DOUBLE : LINE_BREAK_DASH;
                                                break;
                                            case LinePattern.Solid:
                                                sKey = LINE_BREAK_SOLID;
                                                break;
                                            case LinePattern.Dot:
                                                // The dot pattern uses its own length when printing
                                                // goes through the print manager or a socket.
                                                if (PrintUsingPrintManager || SocketPrintingEnabled)
                                                    lineBreakLenght = DEFAULT_LINE_BREAK_LENGHT_PDF_DOT;
                                                if (decorated)
                                                    sKey = LINE_BREAK_DOT_DOUBLE;
                                                else
                                                    sKey = LINE_BREAK_DOT;
                                                break;
                                            case LinePattern.DashDot:
                                                // The dash-dot pattern uses half the current length.
                                                // A length of 40 becomes 20, and a second dash-dot
                                                // item in the same call would make it 10.
                                                lineBreakLenght /= 2;
                                                if (decorated)
                                                    sKey = LINE_BREAK_DASHDOT_DOUBLE;
                                                else
                                                    sKey = LINE_BREAK_DASHDOT;
                                                break;
                                            // Wide reuses the solid pattern string.
                                            case LinePattern.Wide:
                                                sKey = LINE_BREAK_SOLID;
                                                style.Bold = true;
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        sKey = LINE_BREAK_SOLID;
                                    }
                                    // The separator text is built from the chosen pattern and the
                                    // current length.
                                    itemValue = GenerateLineBreak(sKey, lineBreakLenght);
                                    switch (i)
                                    {
                                        case 0:
                                        case 1:
                                            // A line break takes the whole row at a fixed bold
                                            // size of 30, replacing any column 1 content set
                                            // earlier.
                                            rowModel.Column1FontSize = 30;
                                            rowModel.Column1Value = itemValue;
                                            rowModel.Column1Alignment = TextAlignmentUWP.Center;
                                            rowModel.Column1FontWeight = "Bold";
                                            rowModel.ItemType = PrintSectionItemType.LineBreak;
                                            rowModel.Column1Span = 4;
                                            // LineType is copied only when the item has a style,
                                            // so a styled renderer can draw the matching pattern.
                                            if (footerLinePattern != null)
                                                rowModel.LineType = footerLinePattern.LineType;
                                            break;
                                    }
                                }
                                break;
                        }
                    }
                }

                // If no item qualified, for example every value was empty with printNullValue off,
                // no row is added.
                if (anyItemIsPrinted)
                    PrintItemRows.Add(rowModel);
            }
            catch (Exception ex)
            {
                // An exception raised while the row is built stops processing before the row is
                // added, and it is not passed on to the caller.
                result = false;
            }
            return result;
        }

        #endregion

        #endregion
    }
}
