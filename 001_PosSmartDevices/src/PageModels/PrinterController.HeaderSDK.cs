/*
 * Turns one row of print-design items into a single printable entry, sends it to the Bixolon
 * printer device and returns whether printing reported success. PrintHeaderSDK walks the row and
 * fills one shared Printing.PrintItem. Bool and text items add to a column list, a barcode item
 * stores its value, and a line break builds a pattern string. Text columns are committed only when
 * the row's final item is a text or bool item. After the loop, text and line-break entries are
 * rendered to a bitmap and printed as an image, while barcodes go to PrintBarcode.
 */
namespace PosSmartDevices.PageModels
{
    public partial class PrinterController
    {
        #region Print Payment Slip
        private async System.Threading.Tasks.Task<bool> PrintHeaderSDK(System.Collections.Generic.List<Models.PrintDesigns.PrintSectionItem> PrintItems, dynamic DataModel)
        {
            // These checks sit outside the try block, so a null or empty list or a null model
            // reaches the caller as ArgumentNullException rather than a false result. An empty
            // list raises the same exception type as a null one.
            if (PrintItems == null || PrintItems.Count == 0) throw new System.ArgumentNullException(nameof(PrintItems));
            if (DataModel == null) throw new System.ArgumentNullException(nameof(DataModel));

            // Status stays false unless a printer call runs and reports success, so a row that
            // fills nothing printable, or whose bitmap conversion returns null, yields false.
            bool Status = false;
            // hasExchangeReturnNet is never set to true here, so every GetValue lookup in this
            // method is passed false.
            bool DoubleLine = false, hasExchangeReturnNet = false;
            // LineBreakLength is kept for the whole row rather than reset per item, so a change
            // made by one line-break item carries into the next. For example, two DashDot items in
            // one row halve the default length twice, leaving a quarter of it.
            int LineBreakLength = DEFAULT_LINE_BREAK_LENGHT, Count = 0;
            string LabelValuePrintFormat = "{0}{1}", LineType = null, Text = string.Empty, ColumnSeprator = COLUMN_SEPRATOR;
            // One PrintItem serves the whole row and each branch overwrites its fields, so when
            // several branches fill it, the last one to run wins.
            Printing.PrintItem printItem = new Printing.PrintItem();
            System.Text.StringBuilder PrintedItemFullText = new System.Text.StringBuilder(), CurrentPrintedItemText = new System.Text.StringBuilder();
            // Collects the text of bool and text items across the row so they can be laid out side
            // by side when the last item is reached.
            System.Collections.Generic.List<string> columnsValue = new System.Collections.Generic.List<string>();
            // Gates the printing step after the loop; it turns true when an item contributes
            // content, and always for a line break.
            bool rowHasData = false;

            try
            {
                Count = PrintItems.Count;
                for (int x = 0; x < Count; x++)
                {
                    Text = string.Empty;
                    Models.PrintDesigns.PrintSectionItem PrintItem = PrintItems[x];
                    // Null entries are skipped but still count toward Count, so a null last entry
                    // means the collected columns are never committed.
                    if (PrintItem != null)
                    {
                        CurrentPrintedItemText.Clear();
                        switch (PrintItem.Type)
                        {
                            case Enum.PrintSectionItemType.Bool:
                            case Enum.PrintSectionItemType.BoolCenter:
                                string DataValue, Temp, LabelValue;

                                // The mapped value gets a leading space only when a label exists,
                                // so label "Total:" with value "5" becomes "Total: 5", while an
                                // empty label gives just "5".
                                Temp = (string.IsNullOrEmpty(PrintItem.Value) ? string.Empty : " ") + System.Convert.ToString(Models.PrintDesigns.PrintItemMapping.GetValue(PrintItem.Key, DataModel, RTLLanguage, hasExchangeReturnNet));
                                LabelValue = PrintItem.Value;
                                DataValue = Temp;
                                Text = string.Format(LabelValuePrintFormat, LabelValue, DataValue);
                                // With printNullValue off, an item whose mapped value is empty is
                                // dropped from the row; with it on, every bool item is kept.
                                if (printNullValue || (!printNullValue && !IsEmpty(Temp, false)))
                                {
                                    if (!rowHasData)
                                        rowHasData = true;
                                    columnsValue.Add(SplitToLine(Text.Trim(), Enum.PrintColumnType.SingleColumn, PrintDPI, RTLLanguage));
                                }

                                // Columns are committed only while handling the last index of the
                                // row, and style and alignment come from that last item rather
                                // than from the items that supplied the text.
                                if (columnsValue != null && columnsValue.Count > 0 && x == Count - 1)
                                {
                                    printItem.Align = PrintItem.ItemStyle.Alignment;
                                    printItem.Column1BoldStyle = PrintItem.ItemStyle.Bold;
                                    printItem.ItemType = Enum.PrintSectionItemType.Text;
                                    printItem.ColumnType = Enum.PrintColumnType.TwoEqualColumn;
                                    // A single collected value is printed at full width. Two or
                                    // more are each re-split to the two-equal-column width and
                                    // joined with the column separator, so three values give one
                                    // string with two separators.
                                    if (columnsValue.Count == 1)
                                    {
                                        printItem.ItemValueString = SplitToLine(columnsValue[0], Enum.PrintColumnType.SingleColumn, PrintDPI, RTLLanguage);
                                        printItem.PrintType = Enum.PrintItemType.TextSingleColumn;
                                        printItem.ColumnType = Enum.PrintColumnType.SingleColumn;
                                    }
                                    else
                                    {
                                        for (int k = 0; k < columnsValue.Count; k++)
                                        {
                                            columnsValue[k] = SplitToLine(columnsValue[k], Enum.PrintColumnType.TwoEqualColumn, PrintDPI, RTLLanguage);
                                        }
                                        printItem.ItemValueString = string.Join(ColumnSeprator, columnsValue);
                                        printItem.PrintType = Enum.PrintItemType.TextTwoColumns;
                                        printItem.ColumnType = Enum.PrintColumnType.TwoEqualColumn;
                                    }
                                }

                                break;
                            case Enum.PrintSectionItemType.Text:
                            case Enum.PrintSectionItemType.MultiLineText:
                                // Text items print their design value literally; unlike bool items
                                // they look nothing up in DataModel.
                                Text = PrintItem.Value;

                                if (printNullValue || (!printNullValue && !IsEmpty(Text, false)))
                                {
                                    if (!rowHasData)
                                        rowHasData = true;
                                    columnsValue.Add(Text.Trim());
                                }

                                // The finalise check also runs for an empty Text last in the
                                // row, so earlier collected values are still assigned.
                                if (columnsValue.Count > 0 && x == Count - 1)
                                {
                                    printItem.Align = PrintItem.ItemStyle.Alignment;
                                    printItem.Column1BoldStyle = PrintItem.ItemStyle.Bold;
                                    printItem.ItemType = PosSmartDevices.Enum.PrintSectionItemType.Text;
                                    printItem.PrintType = Enum.PrintItemType.TextSingleColumn;

                                    // This repeats the bool branch's commit step, so in a row
                                    // mixing bool and text items, whichever branch handles the
                                    // final item decides the layout.
                                    if (columnsValue.Count == 1)
                                    {
                                        printItem.ItemValueString = SplitToLine(columnsValue[0], Enum.PrintColumnType.SingleColumn, PrintDPI, RTLLanguage);
                                        printItem.PrintType = Enum.PrintItemType.TextSingleColumn;
                                        printItem.ColumnType = Enum.PrintColumnType.SingleColumn;
                                    }
                                    else
                                    {
                                        for (int k = 0; k < columnsValue.Count; k++)
                                        {
                                            columnsValue[k] = SplitToLine(columnsValue[k], Enum.PrintColumnType.TwoEqualColumn, PrintDPI, RTLLanguage);
                                        }

                                        printItem.ItemValueString = string.Join(ColumnSeprator, columnsValue);
                                        printItem.PrintType = Enum.PrintItemType.TextTwoColumns;
                                        printItem.ColumnType = Enum.PrintColumnType.TwoEqualColumn;
                                    }
                                }

                                break;
                            case Enum.PrintSectionItemType.Barcode:
                                // The barcode content comes from DataModel through the item's Key
                                // and is stored trimmed right away rather than waiting for the
                                // last item.
                                Text = System.Convert.ToString(Models.PrintDesigns.PrintItemMapping.GetValue(PrintItem.Key, DataModel, RTLLanguage, hasExchangeReturnNet));

                                if (printNullValue || (!printNullValue && !IsEmpty(Text, false)))
                                {
                                    if (!rowHasData)
                                        rowHasData = true;
                                    printItem.Align = PrintItem.ItemStyle.Alignment;
                                    printItem.Column1BoldStyle = PrintItem.ItemStyle.Bold;
                                    printItem.ItemType = Enum.PrintSectionItemType.Barcode;
                                    printItem.ItemValueString = Text.Trim();
                                    printItem.PrintType = Enum.PrintItemType.Barcode;
                                    printItem.ColumnType = Enum.PrintColumnType.SingleColumn;
                                }

                                break;
                            case Enum.PrintSectionItemType.LineBreak:
                                // A line break marks the row as having data even when its string
                                // ends up unused, so a row holding only a line break still reaches
                                // the printing step.
                                if (!rowHasData)
                                    rowHasData = true;
                                Models.PrintDesigns.PrintStyle Style = PrintItem.ItemStyle, LineStyle = new Models.PrintDesigns.PrintStyle(Enum.PrintItemAlignment.Center, false);

                                // With no style, LineType keeps the value an earlier line-break
                                // item in the row set, or null if there was none.
                                if (Style != null)
                                {
                                    // The doubled flag changes the pattern only for Dash, Dot and
                                    // DashDot; Solid and Wide ignore it.
                                    DoubleLine = Style.LineDoubled;
                                    switch (Style.LineType)
                                    {
                                        case Enum.LinePattern.Dash:
                                            LineType = DoubleLine ? LINE_BREAK_DASH_DOUBLE : LINE_BREAK_DASH;
                                            break;
                                        case Enum.LinePattern.Solid:
                                            LineType = LINE_BREAK_SOLID;
                                            break;
                                        case Enum.LinePattern.Dot:
                                            // Dot lines switch to the PDF dot length when output
                                            // goes through the print manager or a socket.
                                            if (PrintUsingPrintManager || SocketPrintingEnabled)
                                                LineBreakLength = DEFAULT_LINE_BREAK_LENGHT_PDF_DOT;

                                            if (DoubleLine)
                                                LineType = LINE_BREAK_DOT_DOUBLE;
                                            else
                                                LineType = LINE_BREAK_DOT;
                                            break;
                                        case Enum.LinePattern.DashDot:
                                            LineBreakLength /= 2;
                                            if (DoubleLine)
                                                LineType = LINE_BREAK_DASHDOT_DOUBLE;
                                            else
                                                LineType = LINE_BREAK_DASHDOT;
                                            break;
                                        // Wide draws the same solid pattern as Solid.
                                        case Enum.LinePattern.Wide:
                                            LineType = LINE_BREAK_SOLID;
                                            LineStyle.Bold = true;
                                            break;
                                    }
                                }

                                Text = GenerateLineBreak(LineType, LineBreakLength);
                                // The generated line is stored only when the line break is the
                                // row's first item. At any other position the string is built but
                                // not assigned, and PrintType keeps whatever an earlier item set.
                                switch (x)
                                {
                                    case 0:
                                        printItem.ItemValueString = Text;
                                        printItem.Align = Enum.PrintItemAlignment.Center;
                                        printItem.Column1BoldStyle = true;
                                        printItem.ItemType = Enum.PrintSectionItemType.LineBreak;
                                        printItem.PrintType = Enum.PrintItemType.LineBreak;
                                        printItem.ColumnType = Enum.PrintColumnType.SingleColumn;
                                        break;
                                }
                                break;
                        }
                    }
                }

                // printItem is constructed above, so the null check never fails. Printing depends
                // on rowHasData and PrintType, and a PrintType not listed below prints nothing and
                // leaves Status false.
                if (rowHasData && printItem != null)
                {
                    object TempImageBmp = null;
                    Enum.PrintItemAlignment ImageAlignemnt;

                    switch (printItem.PrintType)
                    {
                        case Enum.PrintItemType.TextSingleColumn:
                        case Enum.PrintItemType.TextTwoColumns:
                        case Enum.PrintItemType.TextTotal:
                        case Enum.PrintItemType.TextLineItem:
                        case Enum.PrintItemType.TextFourColumns:
                        case Enum.PrintItemType.LineBreak:
                            // All text-like types, line breaks included, are rendered to a bitmap
                            // first, so right-to-left script is sent to the printer as an image.
                            TempImageBmp = await ConvertArabicTextToBitmap(printItem);
                            if (TempImageBmp != null)
                            {
                                // Line breaks are centred; other text aligns right for a
                                // right-to-left language and left otherwise.
                                if (printItem.PrintType == Enum.PrintItemType.LineBreak)
                                    ImageAlignemnt = Enum.PrintItemAlignment.Center;
                                else
                                    ImageAlignemnt = RTLLanguage ? Enum.PrintItemAlignment.Right : Enum.PrintItemAlignment.Left;
                                Status = await BixolonPrinterDevice.PrintImage(TempImageBmp, (int)ImageAlignemnt, -2, DP96_AR_TOTALLINE_COLUMN1, true, true);
                            }
                            break;
                        case Enum.PrintItemType.Image:
                            Status = await BixolonPrinterDevice.PrintImage(printItem.ItemValueString, 1, -2, DP96_AR_TOTALLINE_COLUMN1, true, true);
                            break;
                        case Enum.PrintItemType.Barcode:
                            // Barcodes are always centred, whatever alignment the design item
                            // carries.
                            ImageAlignemnt = Enum.PrintItemAlignment.Center;
                            Status = await BixolonPrinterDevice.PrintBarcode(printItem.ItemValueString, 2, DEFAULT_BARCODE_HEIGHT, (int)ImageAlignemnt, 110, 2);
                            break;
                    }
                }
            }
            catch (System.Exception)
            {

                // Any failure during mapping, rendering or printing is swallowed and surfaces only
                // as a false result.
                Status = false;
            }

            return Status;
        }
        #endregion
    }
}
