/*
 * Builds one print item for a receipt header from a list of section definitions and a dynamic data
 * model, then appends it to the controller's PrintItemList. PrintHeader walks the sections in
 * order. Text and Bool sections feed one shared list of strings. Barcode and LineBreak sections
 * write straight into one shared PrintItem, and the text list is laid out only when the final
 * section is itself Text or Bool. Values come either from a section's literal Value or from
 * PrintItemMapping.GetValue using the section's Key, and SplitToLine wraps them to printer width
 * using PrintDPI and RTLLanguage.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using PosSmartDevices.Enum;
using PosSmartDevices.PageModels.Printing;
using PosSmartDevices.Models.PrintDesigns;
using System.Text;

#endregion

namespace PosSmartDevices.PageModels
{
    #region PrinterControllerPrintHeader

    public partial class PrinterController
    {
        /// <summary>
        /// Turns every header section into a single PrintItem, so later sections overwrite fields
        /// that earlier ones set. Any exception raised after validation is caught here and nothing
        /// is appended to PrintItemList.
        /// </summary>
        private bool PrintHeader(List<PrintSectionItem> PrintItems, dynamic DataModel)
        {
            // An empty list is rejected the same way as a null one, with ArgumentNullException.
            if (PrintItems == null || PrintItems.Count == 0)
                throw new ArgumentNullException("PrintItems");

            if (DataModel == null)
                throw new ArgumentNullException("DataModel");

            bool IsValidPrinted = false;
            bool LineDoubled = false;
            bool isItemAvailable = false;
            // Declared outside the section loop, so changes made for one line break carry over to
            // later line breaks in the same header.
            int lineLength = DEFAULT_LINE_BREAK_LENGHT;
            int SectionCount = 0;
            // Joins a section's literal label with its mapped value, e.g. "Paid" and " Yes" give
            // "Paid Yes".
            string ValueFormat = "{0}{1}";
            string LineItemBreak = null;
            string ItemValue1 = null;
            string ValueResult = string.Empty;
            string StrTableList = null;
            string StrFigureList = null;
            string ColumnSeprator = COLUMN_SEPRATOR;
            // The one item that all sections write into; it is added to PrintItemList once, after
            // the loop.
            PrintItem lstPrintDesignItem = new PrintItem();
            PrintSectionItem EachSectionItem = null;
            PrintStyle itemStyle = null;
            PrintStyle LinebreakStyle = null;
            StringBuilder strResult = new StringBuilder();
            StringBuilder sbNativeStrings = new StringBuilder();
            // Shared by Text and Bool sections across the whole loop, so the final layout mixes
            // entries from both kinds.
            List<string> LstValue1 = new List<string>();
            try
            {
                SectionCount = PrintItems.Count;
                for (int sectionIndex = 0; sectionIndex < SectionCount; sectionIndex++)
                {
                    ValueResult = string.Empty;
                    EachSectionItem = PrintItems[sectionIndex];


                    if (EachSectionItem != null)
                    {
                        sbNativeStrings.Clear();

                        switch (EachSectionItem.Type)
                        {
                            case PrintSectionItemType.Bool:
                            case PrintSectionItemType.BoolCenter:
                                {
                                    // A space goes before the mapped value only when the section
                                    // has a label, so label "Paid" with value "Yes" gives " Yes",
                                    // while an empty label gives just "Yes".
                                    StrTableList = (string.IsNullOrEmpty(EachSectionItem.Value) ? string.Empty : " ") + Convert.ToString(PrintItemMapping.GetValue(EachSectionItem.Key, DataModel, RTLLanguage, false));
                                    StrFigureList = EachSectionItem.Value;
                                    ItemValue1 = StrTableList;
                                    ValueResult = string.Format(ValueFormat, StrFigureList, ItemValue1);

                                    // The section is kept when empty values are allowed to print,
                                    // or when IsEmpty says the mapped text is not empty.
                                    if (printNullValue || (!printNullValue && !IsEmpty(StrTableList, false)))
                                    {
                                        if (!isItemAvailable)
                                            isItemAvailable = true;

                                        // Bool entries are wrapped here at single-column width and
                                        // wrapped again below once the final column layout is
                                        // known.
                                        LstValue1.Add(SplitToLine(ValueResult.Trim(), PrintColumnType.SingleColumn, PrintDPI, RTLLanguage));
                                    }


                                    // Layout runs only when the last section is Bool or
                                    // BoolCenter. Example: sections [Text "A", Bool "Paid"/"Yes"]
                                    // leave two entries, so the result is "A", the column
                                    // separator, and "Paid Yes" in two equal columns.
                                    if (LstValue1 != null && LstValue1.Count > 0 && sectionIndex == SectionCount - 1)
                                    {


                                        lstPrintDesignItem.Align = EachSectionItem.ItemStyle.Alignment;
                                        lstPrintDesignItem.Column1BoldStyle = EachSectionItem.ItemStyle.Bold;
                                        lstPrintDesignItem.ItemType = PrintSectionItemType.Text;
                                        // This column type is a default; both branches below set
                                        // it again.
                                        lstPrintDesignItem.ColumnType = PrintColumnType.TwoEqualColumn;

                                        // A lone entry takes the full width. Otherwise every entry
                                        // is rewrapped for half width and joined with the column
                                        // separator.
                                        if (LstValue1.Count == 1)
                                        {
                                            lstPrintDesignItem.ItemValueString = SplitToLine(LstValue1[0], PrintColumnType.SingleColumn, PrintDPI, RTLLanguage);
                                            lstPrintDesignItem.PrintType = PrintItemType.TextSingleColumn;
                                            lstPrintDesignItem.ColumnType = PrintColumnType.SingleColumn;
                                        }
                                        else
                                        {
                                            for (int i = 0; i < LstValue1.Count; i++)
                                            {
                                                LstValue1[i] = SplitToLine(LstValue1[i], PrintColumnType.TwoEqualColumn, PrintDPI, RTLLanguage);
                                            }
                                            lstPrintDesignItem.ItemValueString = string.Join(ColumnSeprator, LstValue1);
                                            lstPrintDesignItem.PrintType = PrintItemType.TextTwoColumns;
                                            lstPrintDesignItem.ColumnType = PrintColumnType.TwoEqualColumn;
                                        }

                                    }
                                    break;
                                }
                            case PrintSectionItemType.Text:
                            case PrintSectionItemType.MultiLineText:
                                {
                                    // Text sections print their literal Value; they never consult
                                    // the data model.
                                    ValueResult = EachSectionItem.Value;
                                    if (printNullValue || (!printNullValue && !IsEmpty(ValueResult, false)))
                                    {
                                        if (!isItemAvailable)
                                            isItemAvailable = true;

                                        // Stored unwrapped; wrapping happens only when the layout
                                        // is chosen below.
                                        LstValue1.Add(ValueResult.Trim());
                                    }
                                    // Same layout rule as the Bool case, applied when the last
                                    // section is Text or MultiLineText.
                                    if (LstValue1.Count > 0 && sectionIndex == SectionCount - 1)
                                    {
                                        lstPrintDesignItem.Align = EachSectionItem.ItemStyle.Alignment;
                                        lstPrintDesignItem.Column1BoldStyle = EachSectionItem.ItemStyle.Bold;

                                        lstPrintDesignItem.ItemType = PrintSectionItemType.Text;
                                        // Preset to single column; the branches below decide the
                                        // final print and column types.
                                        lstPrintDesignItem.PrintType = PrintItemType.TextSingleColumn;

                                        if (LstValue1.Count == 1)
                                        {
                                            lstPrintDesignItem.ItemValueString = SplitToLine(
                                                LstValue1[0], PrintColumnType.SingleColumn, PrintDPI, RTLLanguage);
                                            lstPrintDesignItem.PrintType = PrintItemType.TextSingleColumn;
                                            lstPrintDesignItem.ColumnType = PrintColumnType.SingleColumn;
                                        }
                                        else
                                        {
                                            for (int i = 0; i < LstValue1.Count; i++)
                                            {
                                                LstValue1[i] = SplitToLine(LstValue1[i], PrintColumnType.TwoEqualColumn, PrintDPI, RTLLanguage);
                                            }
                                            lstPrintDesignItem.ItemValueString = string.Join(ColumnSeprator, LstValue1);
                                            lstPrintDesignItem.PrintType = PrintItemType.TextTwoColumns;
                                            lstPrintDesignItem.ColumnType = PrintColumnType.TwoEqualColumn;
                                        }
                                    }

                                    break;
                                }
                            case PrintSectionItemType.Barcode:
                                {

                                    // The barcode content is looked up from the data model by Key,
                                    // not taken from the section's Value.
                                    ValueResult = Convert.ToString(PrintItemMapping.GetValue(EachSectionItem.Key, DataModel, RTLLanguage, false));

                                    if (printNullValue || (!printNullValue && !IsEmpty(ValueResult, false)))
                                    {
                                        if (!isItemAvailable)
                                            isItemAvailable = true;

                                        // Written immediately rather than through the shared text
                                        // list, so a later Text or Bool section that ends the
                                        // header replaces these fields.
                                        lstPrintDesignItem.Align = EachSectionItem.ItemStyle.Alignment;
                                        lstPrintDesignItem.Column1BoldStyle = EachSectionItem.ItemStyle.Bold;

                                        lstPrintDesignItem.ItemType = PrintSectionItemType.Barcode;
                                        lstPrintDesignItem.ItemValueString = ValueResult.Trim();
                                        lstPrintDesignItem.PrintType = PrintItemType.Barcode;
                                        lstPrintDesignItem.ColumnType = PrintColumnType.SingleColumn;

                                    }
                                    break;
                                }
                            case PrintSectionItemType.LineBreak:
                                {
                                    // A line break marks the header as having content
                                    // unconditionally, so the item is appended even when every
                                    // other section was filtered out.
                                    if (!isItemAvailable)
                                        isItemAvailable = true;

                                    LinebreakStyle = EachSectionItem.ItemStyle;
                                    // Starts as centred and not bold; only the Wide pattern
                                    // changes it, by turning bold on.
                                    itemStyle = new PrintStyle(PrintItemAlignment.Center, false);

                                    // With no style, LineItemBreak keeps whatever an earlier line
                                    // break set, or stays null for the first one.
                                    if (LinebreakStyle != null)
                                    {
                                        LineDoubled = LinebreakStyle.LineDoubled;

                                        switch (LinebreakStyle.LineType)
                                        {
                                            case LinePattern.Dash:
                                                {
                                                    LineItemBreak = LineDoubled ? LINE_BREAK_DASH_DOUBLE : LINE_BREAK_DASH;
                                                    break;
                                                }

                                            case LinePattern.Solid:
                                                {
                                                    LineItemBreak = LINE_BREAK_SOLID;
                                                    break;
                                                }
                                            case LinePattern.Dot:
                                                {
                                                    // Dotted lines use a separate length when output
                                                    // goes through the print manager or a socket.
                                                    if (PrintUsingPrintManager || SocketPrintingEnabled)
                                                        lineLength = DEFAULT_LINE_BREAK_LENGHT_PDF_DOT;

                                                    if (LineDoubled)
                                                        LineItemBreak = LINE_BREAK_DOT_DOUBLE;
                                                    else
                                                        LineItemBreak = LINE_BREAK_DOT;                                                    
                                                    break;
                                                }
                                            case LinePattern.DashDot:
                                                {
                                                    // Halves the running length, and the change persists
                                                    // across sections. For example, 40 becomes 20, and a
                                                    // second DashDot line in the same header makes it
                                                    // 10.
                                                    lineLength /= 2;
                                                    if (LineDoubled)
                                                        LineItemBreak = LINE_BREAK_DASHDOT_DOUBLE;
                                                    else
                                                        LineItemBreak = LINE_BREAK_DASHDOT;
                                                    break;
                                                }
                                            // Wide reuses the solid pattern and differs only by
                                            // the bold flag on itemStyle.
                                            case LinePattern.Wide:
                                                {
                                                    LineItemBreak = LINE_BREAK_SOLID;
                                                    itemStyle.Bold = true;
                                                    break;
                                                }
                                        }
                                    }

                                    // GenerateLineBreak builds the line from the chosen pattern
                                    // and the current running length.
                                    ValueResult = GenerateLineBreak(LineItemBreak, lineLength);

                                    // Only a line break in the first section is stored in the
                                    // item. A line break anywhere else still builds its text and
                                    // may change lineLength, but its text is not kept.
                                    switch (sectionIndex)
                                    {
                                        case 0:
                                            {
                                                lstPrintDesignItem.ItemValueString = ValueResult;
                                                lstPrintDesignItem.Align = PrintItemAlignment.Center;
                                                lstPrintDesignItem.Column1BoldStyle = false;
                                                lstPrintDesignItem.ItemType = PrintSectionItemType.LineBreak;
                                                lstPrintDesignItem.PrintType = PrintItemType.LineBreak;
                                                lstPrintDesignItem.ColumnType = PrintColumnType.SingleColumn;
                                                break;
                                            }
                                    }

                                    break;
                                }
                        }
                    }
                }

                // At most one item is appended per call, and only if at least one section produced
                // content or was a line break.
                if (isItemAvailable)
                    PrintItemList.Add(lstPrintDesignItem);

            }
            catch (Exception exc)
            {
                // The exception is swallowed, so callers see only the returned flag and the
                // absence of a new item in PrintItemList.
                IsValidPrinted = false;
            }
            return IsValidPrinted;
        }
    }

    #endregion
}
