/*
 * Prints one ticket in line mode by walking a page layout's sections in a fixed order: report
 * header, copy labels, header, one body pass per ticket item, footer, report footer and an
 * optional page number. Each section's lines are sorted by DisplayOrder and sent through the same
 * dispatch: a print-manager call when that flag is on, then socket printing, the SDK device or the
 * generic Print method, the first two only on UWP, Android or iOS. Layout flags are copied into
 * controller fields at the start and read again by the body pass, which can hold back items marked
 * as one block and print them together or as table rows. When the SDK device is enabled, its print
 * thread is entered before any output and released either at the end or in the finally block. The
 * result is the status of the last call made, or false if anything throws.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

using PosSmartDevices.Printing;
using PosSmartDevices.Enum;
using PosSmartDevices.Models;
using PosSmartDevices.Models.PrintDesigns;

using Xamarin.Forms;

namespace PosSmartDevices.PageModels
{
    public partial class PrinterController
    {
        /// <summary>
        /// Throws ArgumentNullException for a null layout or model; every other failure comes back
        /// as false. PageNo and PageTotal default to 0, which skips the page line.
        /// IsExchangeForSale and RelatedToTicketNo only add an exchange line under a header line
        /// that holds the ticket number.
        /// </summary>
        public async Task<bool> PrintLineMode(PrintPageLayout PrintLayout, TicketViewModel DataModel, bool OpenCashDrawer, int PageNo = 0, int PageTotal = 0, bool IsExchangeForSale = false, string RelatedToTicketNo = "")
        {
            if (PrintLayout == null)
                throw new ArgumentNullException("PrintLayout");

            // The layout is stored in the shared field before the model is checked, so a null
            // model still leaves this field set to the new layout.
            _PrintLayout = PrintLayout;

            if (DataModel == null)
                throw new ArgumentNullException("DataModel");

            string Text = string.Empty;

            // Each print call overwrites Status, so it ends up holding only the result of the last
            // call; an earlier false is lost if a later call succeeds.
            bool Status = false;
            bool AppendNewLine = true;
            bool UsePadding = true;
            bool LeftPadding = false;
            int LastIndex = 0;
            // True while more ticket items follow. It is set to false at the last item and stays
            // false for the footer, whose socket and SDK calls receive it.
            bool PrintLineBreakForItems = true;
            bool IsMaterialSection = true;
            TextPaddPosition PaddingPosition = TextPaddPosition.AfterLabelAndValue;
            int Result = -1;
            bool PrintExchangeForItem = false;
            // Only set in the footer section, so every body call below receives false.
            bool hasExchangeReturnNet = false;
            // Collects the items flagged as one block from the body lines of the current ticket
            // item. They are printed together once a later line or the last line is reached, and
            // the list is cleared at the start of each item.
            List<PrintSectionItem> itemsAsBlock = new List<PrintSectionItem>();
            // Records whether the current body line held block items. It is only updated when one
            // of the two block modes is on, so otherwise it stays false.
            bool hasItemsAsBlock = false;
            // Set right after the thread is entered so the finally block releases it. This covers
            // the early return after a failed init and any exception.
            bool PrintThreadEntered = false;
            try
            {
                #region Clre Item and load printer device settings and open print trancaction

                ClearPrintItemList();

                // These layout and card values are copied into controller fields; the body loop
                // reads the two block flags back through those fields.
                RTLLanguage = PrintLayout.RTLLanguage;
                MaterialSectionAsOneBlock = PrintLayout.MaterialSectionAsOneBlock;
                MaterialSectionAsTable = PrintLayout.MaterialSectionAsTable;
                printNullValue = DataModel.InMemoryDataRepository.CurrentPosCard.bPrintNullValue;

                if (IsBixolonPrinterEnabled())
                {
                    // The thread is entered before init, so the whole ticket's output runs inside
                    // one entered section.
                    BixolonPrinterDevice.EnterPrintThread();
                    PrintThreadEntered = true;
                    Status = await BixolonPrinterDevice.InitLineModePrinter();

                    // A failed init returns false at once and prints no section. The finally block
                    // still releases the thread.
                    if (!Status)
                        return Status;

                    // The drawer opens only after a successful init, and its result is overwritten
                    // by the next print call.
                    if (OpenCashDrawer)
                        Status = await BixolonPrinterDevice.OpenCashDrawer(OpenDrawerCmd);
                }

                #endregion

                #region ReportHeader

                if (PrintLayout.ReportHeader != null && PrintLayout.ReportHeader.Count > 0)
                {
                    // Lines print in ascending DisplayOrder. Lines whose item list is null or
                    // empty are skipped; the same rule holds in every section.
                    var Lines = PrintLayout.ReportHeader.OrderBy(PL => PL.DisplayOrder);

                    foreach (PrintSectionLine Line in Lines)
                    {
                        if (Line.PrintSectionItems != null && Line.PrintSectionItems.Count > 0)
                        {
                            List<PrintSectionItem> PrintItems = Line.PrintSectionItems;

                            // This call is not part of the else chain below. With the print
                            // manager on, the same items also go through one of the three
                            // following paths.
                            if (PrintUsingPrintManager)
                                Status = PrintReportHeader(PrintItems, DataModel);

                            // Socket printing takes precedence over the SDK device. Both run only
                            // on UWP, Android or iOS; anywhere else, the generic Print method is
                            // used with no padding.
                            if (ConnectionInformation != null && ConnectionInformation.SocketPrintingEnabled && (Device.RuntimePlatform == Device.UWP || Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS))
                                Status = PrintReportHeader(PrintItems, DataModel);
                            else if (IsBixolonPrinterEnabled() && (Device.RuntimePlatform == Device.UWP || Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS))
                                Status = await PrintReportHeaderSDK(PrintItems, DataModel);
                            else
                                Status = await Print(PrintItems, DataModel, AppendNewLine, false, false, TextPaddPosition.AfterValue, 0, 0, true, false, false);
                        }
                    }
                }

                #endregion

                #region Additional Copy Name

                // Printed only when the layout asks for a specific copy. The null checks guard the
                // repository and card before the copy label is built.
                if (DataModel.InMemoryDataRepository != null && DataModel.InMemoryDataRepository.CurrentPosCard != null && PrintLayout.SpecificCopy)
                {
                    List<PrintSectionItem> PrintItems = CreateAdditionalCopyItem();

                    if (PrintUsingPrintManager)
                        Status = PrintReportHeader(PrintItems, DataModel);

                    if (ConnectionInformation != null && ConnectionInformation.SocketPrintingEnabled && (Device.RuntimePlatform == Device.UWP || Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS))
                        Status = PrintReportHeader(PrintItems, DataModel);
                    else if (IsBixolonPrinterEnabled() && (Device.RuntimePlatform == Device.UWP || Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS))
                        Status = await PrintReportHeaderSDK(PrintItems, DataModel);
                    else
                        Status = await Print(PrintItems, DataModel, AppendNewLine, false, false, TextPaddPosition.AfterValue, 0, 0, true, false, false);
                }

                #endregion

                #region Copy Name

                // A specific copy suppresses the duplicate label, because this is false whenever
                // SpecificCopy is true; otherwise the card's bPrintDuplicateCopy decides. Example:
                // SpecificCopy false, card flag true and a ticket already printed gives the
                // duplicate label below.
                bool duplicatedAdditional = PrintLayout.SpecificCopy ? false : (DataModel.InMemoryDataRepository.CurrentPosCard.bPrintDuplicateCopy);

                // bIsPrinted limits the duplicate label to tickets that were printed before.
                if (DataModel.bIsPrinted && DataModel.InMemoryDataRepository != null && DataModel.InMemoryDataRepository.CurrentPosCard != null && duplicatedAdditional)
                {
                    List<PrintSectionItem> PrintItems = CreateDuplicateCopyItem();

                    if (PrintUsingPrintManager)
                        Status = PrintReportHeader(PrintItems, DataModel);

                    if (ConnectionInformation != null && ConnectionInformation.SocketPrintingEnabled && (Device.RuntimePlatform == Device.UWP || Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS))
                        Status = PrintReportHeader(PrintItems, DataModel);
                    else if (IsBixolonPrinterEnabled() && (Device.RuntimePlatform == Device.UWP || Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS))
                        Status = await PrintReportHeaderSDK(PrintItems, DataModel);
                    else
                        Status = await Print(PrintItems, DataModel, AppendNewLine, false, false, TextPaddPosition.AfterValue, 0, 0, true, false, false);
                }

                #endregion

                #region Header

                if (PrintLayout.Header != null && PrintLayout.Header.Count > 0)
                {
                    var Lines = PrintLayout.Header.OrderBy(PL => PL.DisplayOrder);
                    // Header values are padded after the value. The fallback Print call uses 10
                    // together with HEADER_VALUE_PADDING_LENGTH.
                    PaddingPosition = TextPaddPosition.AfterValue;
                    foreach (PrintSectionLine Line in Lines)
                    {
                        if (Line.PrintSectionItems != null && Line.PrintSectionItems.Count > 0)
                        {
                            List<PrintSectionItem> PrintItems = Line.PrintSectionItems;
                            // Marks header lines that carry the ticket number, so the exchange
                            // line can follow directly under that line.
                            if (PrintItems.Count(item => item.Key == PrintSectionItemKey.TicketNumber) > 0)
                                PrintExchangeForItem = true;
                            else
                                PrintExchangeForItem = false;
                          
                            // The print-manager path passes the item line-break flag, which is
                            // still true here because the body has not run yet. The socket path
                            // uses PrintHeader's own default instead.
                            if (PrintUsingPrintManager)
                                Status = PrintHeader(PrintItems, DataModel, PrintLineBreakForItems);

                            if (ConnectionInformation != null && ConnectionInformation.SocketPrintingEnabled && (Device.RuntimePlatform == Device.UWP || Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS))
                                Status = PrintHeader(PrintItems, DataModel);
                            else if (IsBixolonPrinterEnabled() && (Device.RuntimePlatform == Device.UWP || Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS))
                                Status = await PrintHeaderSDK(PrintItems, DataModel);
                            else
                                Status = await Print(PrintItems, DataModel, AppendNewLine, UsePadding, LeftPadding, PaddingPosition, 10, HEADER_VALUE_PADDING_LENGTH, true, false, false);
                            // Added only for an exchange-for-sale ticket, and only after a line
                            // that held the ticket number. The line is built from the ticket type
                            // and the related ticket number, then printed like a report-header
                            // line.
                            if (PrintExchangeForItem && IsExchangeForSale)
                            {
                                PrintItems = CreateExchangeForItem(DataModel.Type, RelatedToTicketNo);
                                if (PrintUsingPrintManager)
                                    Status = PrintReportHeader(PrintItems, DataModel);

                                if (ConnectionInformation != null && ConnectionInformation.SocketPrintingEnabled && (Device.RuntimePlatform == Device.UWP || Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS))
                                    Status = PrintReportHeader(PrintItems, DataModel);
                                else if (IsBixolonPrinterEnabled() && (Device.RuntimePlatform == Device.UWP || Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS))
                                    Status = await PrintReportHeaderSDK(PrintItems, DataModel);
                                else
                                    Status = await Print(PrintItems, DataModel, AppendNewLine, false, false, TextPaddPosition.AfterValue, 0, 0, true, false, false);
                            }    
                        }
                    }
                }

                #endregion

                #region Body
                // Runs only when the layout has body lines and the ticket has at least one item.
                // An empty ticket skips straight to the footer with PrintLineBreakForItems still
                // true.
                if (PrintLayout.Body != null && PrintLayout.Body.Count > 0 && DataModel.TicketItems != null && DataModel.TicketItems.Count > 0)
                {
                    var Lines = PrintLayout.Body.OrderBy(PL => PL.DisplayOrder);
                    PaddingPosition = TextPaddPosition.AfterValue;
                    LastIndex = DataModel.TicketItems.Count - 1;
                    // Each ticket item passes through every body line in order, so 2 items and 3
                    // body lines give 6 line passes. lineIndex counts lines from 1, so it equals
                    // the number of lines on the last one.
                    for (int i = 0, lineIndex = 0; i <= LastIndex; i++)
                    {
                        TicketItemViewModel Detail = DataModel.TicketItems[i];

                        //It should return false, so write all empty lines once
                        if (i == LastIndex)
                            PrintLineBreakForItems = false;
                        // Pending block items never carry over from one ticket item to the next.
                        itemsAsBlock.Clear();
                        lineIndex = 0;
                        foreach (PrintSectionLine Line in Lines)
                        {
                            lineIndex++;
                            if (Line.PrintSectionItems != null && Line.PrintSectionItems.Count > 0)
                            {
                                List<PrintSectionItem> PrintItems = Line.PrintSectionItems;
                                // In either block mode, items flagged as one block are added to
                                // the pending list, and hasItemsAsBlock records whether this line
                                // had any.
                                if (MaterialSectionAsOneBlock || MaterialSectionAsTable)
                                {
                                    var items = PrintItems.Where(model => model.MaterialSectionAsOneBlock);
                                    if (items.Count() > 0)
                                    {
                                        hasItemsAsBlock = true;
                                        itemsAsBlock.AddRange(items);
                                    }
                                    else
                                        hasItemsAsBlock = false;
                                }
                                if (PrintUsingPrintManager)
                                {
                                    // The print manager ignores table mode and prints every line,
                                    // except a line that holds block items in one-block mode.
                                    // Pending block items are printed first, at the next line that
                                    // has none, followed by that line.
                                    if (!MaterialSectionAsOneBlock || (MaterialSectionAsOneBlock && !hasItemsAsBlock))
                                    {
                                        if (MaterialSectionAsOneBlock && itemsAsBlock.Count > 0)
                                        {
                                            Status = PrintBodyAsOneBlock(itemsAsBlock, Detail, PrintLineBreakForItems, IsMaterialSection);
                                            itemsAsBlock.Clear();
                                        }
                                        Status = PrintBody(PrintItems, Detail, PrintLineBreakForItems, IsMaterialSection);
                                    }
                                }
                                   

                                if (ConnectionInformation != null && ConnectionInformation.SocketPrintingEnabled && (Device.RuntimePlatform == Device.UWP || Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS))
                                {
                                    if (!MaterialSectionAsTable && !MaterialSectionAsOneBlock || (MaterialSectionAsOneBlock && !hasItemsAsBlock))
                                    {
                                        if (MaterialSectionAsOneBlock && itemsAsBlock.Count > 0)
                                        {
                                            Status = PrintLineItem(itemsAsBlock, Detail, PrintLineBreakForItems, hasExchangeReturnNet);
                                            itemsAsBlock.Clear();
                                        }

                                        Status = PrintLineItem(PrintItems, Detail, PrintLineBreakForItems, hasExchangeReturnNet);
                                    }
                                    else if(MaterialSectionAsTable && (lineIndex == Lines.Count() && itemsAsBlock.Count > 0))
                                    {
                                        if (i == 0)
                                            Status = PrintLineItemAsTable(itemsAsBlock, Detail, PrintLineBreakForItems, hasExchangeReturnNet, PrintLayoutSectionType.Header);

                                        Status = PrintLineItemAsTable(itemsAsBlock, Detail, PrintLineBreakForItems, hasExchangeReturnNet, PrintLayoutSectionType.Body);
                                        itemsAsBlock.Clear();

                                        if (i == LastIndex)
                                            Status = PrintLineItemAsTable(itemsAsBlock, Detail, PrintLineBreakForItems, hasExchangeReturnNet, PrintLayoutSectionType.Footer);
                                    }
                                }
                                else if (IsBixolonPrinterEnabled() && (Device.RuntimePlatform == Device.UWP || Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS))
                                {
                                    // Same rules as the socket path, using the awaited SDK calls.
                                    if (!MaterialSectionAsTable && !MaterialSectionAsOneBlock || (MaterialSectionAsOneBlock && !hasItemsAsBlock))
                                    {
                                        if (MaterialSectionAsOneBlock && itemsAsBlock.Count > 0)
                                        {
                                            Status = await PrintLineItemSDK(itemsAsBlock, Detail, PrintLineBreakForItems, hasExchangeReturnNet);
                                            itemsAsBlock.Clear();
                                        }
                                        Status = await PrintLineItemSDK(PrintItems, Detail, PrintLineBreakForItems, hasExchangeReturnNet);
                                    }
                                    else if (MaterialSectionAsTable && (lineIndex == Lines.Count() && itemsAsBlock.Count > 0))
                                    {
                                        if (i == 0)
                                            Status = await PrintLineItemAsTableSDK(itemsAsBlock, Detail, PrintLineBreakForItems, hasExchangeReturnNet, PrintLayoutSectionType.Header);

                                        Status = await PrintLineItemAsTableSDK(itemsAsBlock, Detail, PrintLineBreakForItems, hasExchangeReturnNet, PrintLayoutSectionType.Body);
                                        itemsAsBlock.Clear();

                                        if (i == LastIndex)
                                            Status = await PrintLineItemAsTableSDK(itemsAsBlock, Detail, PrintLineBreakForItems, hasExchangeReturnNet, PrintLayoutSectionType.Footer);
                                    }
                                }
                                else
                                    Status = await Print(PrintItems, Detail, AppendNewLine, UsePadding, LeftPadding, PaddingPosition, 8, 5, PrintLineBreakForItems, IsMaterialSection, false);
                            }
                            else if(lineIndex == Lines.Count() && itemsAsBlock.Count > 0)
                            {
                                // The print manager flushes the pending items as one block,
                                // whichever block mode is on.
                                if(PrintUsingPrintManager)
                                    Status = PrintBodyAsOneBlock(itemsAsBlock, Detail, PrintLineBreakForItems, IsMaterialSection);
                                if (ConnectionInformation != null && ConnectionInformation.SocketPrintingEnabled && (Device.RuntimePlatform == Device.UWP || Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS))
                                {
                                    // When both modes are on, one-block printing wins over the
                                    // table here.
                                    if(MaterialSectionAsOneBlock)
                                        Status = PrintLineItem(itemsAsBlock, Detail, PrintLineBreakForItems, hasExchangeReturnNet);
                                    else if (MaterialSectionAsTable)
                                    {
                                        if (i == 0)
                                            Status = PrintLineItemAsTable(itemsAsBlock, Detail, PrintLineBreakForItems, hasExchangeReturnNet, PrintLayoutSectionType.Header);
                                        Status = PrintLineItemAsTable(itemsAsBlock, Detail, PrintLineBreakForItems, hasExchangeReturnNet, PrintLayoutSectionType.Body);
                                        if (i == LastIndex)
                                            Status = PrintLineItemAsTable(itemsAsBlock, Detail, PrintLineBreakForItems, hasExchangeReturnNet, PrintLayoutSectionType.Footer);
                                    }
                                }
                                else if (IsBixolonPrinterEnabled() && (Device.RuntimePlatform == Device.UWP || Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS))
                                {
                                    if (MaterialSectionAsOneBlock)
                                        Status = await PrintLineItemSDK(itemsAsBlock, Detail, PrintLineBreakForItems, hasExchangeReturnNet);
                                    else if(MaterialSectionAsTable)
                                    {
                                        if (i == 0)
                                            Status = await PrintLineItemAsTableSDK(itemsAsBlock, Detail, PrintLineBreakForItems, hasExchangeReturnNet, PrintLayoutSectionType.Header);
                                        Status = await PrintLineItemAsTableSDK(itemsAsBlock, Detail, PrintLineBreakForItems, hasExchangeReturnNet, PrintLayoutSectionType.Body);
                                        if (i == LastIndex)
                                            Status = await PrintLineItemAsTableSDK(itemsAsBlock, Detail, PrintLineBreakForItems, hasExchangeReturnNet, PrintLayoutSectionType.Footer);
                                    }
                                }
                                // Cleared so the flush happens once per ticket item.
                                itemsAsBlock.Clear();
                            }
                                
                        }
                    }
                }

                    #endregion

                    #region Footer

                    if (PrintLayout.Footer != null && PrintLayout.Footer.Count > 0)
                {
                    var Lines = PrintLayout.Footer.OrderBy(PL => PL.DisplayOrder);
                    // Footer values are padded after the label, unlike header and body values,
                    // which pad after the value.
                    PaddingPosition = TextPaddPosition.AfterLabel;
                      //// Check Is Exchange Return net Has total 

                    foreach (PrintSectionLine Line in Lines)
                    {
                        // The check scans all footer lines, not just the current one. If any
                        // footer line has an ExchangeSalesReturnNet item, the flag turns true
                        // before the first footer line prints, and every footer call then receives
                        // true.
                        if(Lines.Count(line => line.PrintSectionItems != null && line.PrintSectionItems.Count(item => item.Key == PrintSectionItemKey.ExchangeSalesReturnNet) > 0) > 0 )
                        hasExchangeReturnNet = true;

                        if (Line.PrintSectionItems != null && Line.PrintSectionItems.Count > 0)
                        {
                            List<PrintSectionItem> PrintItems = Line.PrintSectionItems;
                            if (PrintUsingPrintManager)
                                Status = PrintFooter(PrintItems, DataModel, true, false, hasExchangeReturnNet);

                            if (ConnectionInformation != null && ConnectionInformation.SocketPrintingEnabled && (Device.RuntimePlatform == Device.UWP || Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS))
                                Status = PrintReportTotal(PrintItems, DataModel, PrintLineBreakForItems, hasExchangeReturnNet);
                            else if (IsBixolonPrinterEnabled() && (Device.RuntimePlatform == Device.UWP || Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS))
                                Status = await PrintReportTotalSDK(PrintItems, DataModel, PrintLineBreakForItems, hasExchangeReturnNet);
                            else
                                Status = await Print(PrintItems, DataModel, AppendNewLine, UsePadding, LeftPadding, PaddingPosition, FOOTER_LABEL_PADDING_LENGTH, 0, true, false, hasExchangeReturnNet);
                        }
                    }


                }

                #endregion

                #region ReportFooter

                // Report footer lines reuse the report-header printers. Only the print-manager
                // call receives the exchange return flag.
                if (PrintLayout.ReportFooter != null && PrintLayout.ReportFooter.Count > 0)
                {
                    var Lines = PrintLayout.ReportFooter.OrderBy(PL => PL.DisplayOrder);

                    foreach (PrintSectionLine Line in Lines)
                    {
                        if (Line.PrintSectionItems != null && Line.PrintSectionItems.Count > 0)
                        {
                            List<PrintSectionItem> PrintItems = Line.PrintSectionItems;

                            if (PrintUsingPrintManager)
                                Status = PrintReportHeader(PrintItems, DataModel, true, false, hasExchangeReturnNet);

                            if (ConnectionInformation != null && ConnectionInformation.SocketPrintingEnabled && (Device.RuntimePlatform == Device.UWP || Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS))
                                Status = PrintReportHeader(PrintItems, DataModel);
                            else if (IsBixolonPrinterEnabled() && (Device.RuntimePlatform == Device.UWP || Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS))
                                Status = await PrintReportHeaderSDK(PrintItems, DataModel);
                            else
                                Status = await Print(PrintItems, DataModel, AppendNewLine, false, false, TextPaddPosition.AfterValue, 0, 0, true, false, false);
                        }
                    }
                }

                #endregion

                #region PageNo

                // Both numbers must be positive, so the defaults of 0 leave the page line out.
                // Example: PageNo 2 and PageTotal 3 add one page item built from those two values.
                if (PageNo > 0 && PageTotal > 0)
                {
                    List<PrintSectionItem> PrintItems = CreatePageNoFooterItem(PageNo, PageTotal);

                    if (PrintUsingPrintManager)
                        Status = PrintReportHeader(PrintItems, DataModel, true, false, hasExchangeReturnNet);

                    if (ConnectionInformation != null && ConnectionInformation.SocketPrintingEnabled && (Device.RuntimePlatform == Device.UWP || Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS))
                        Status = PrintReportHeader(PrintItems, DataModel);
                    else if (IsBixolonPrinterEnabled() && (Device.RuntimePlatform == Device.UWP || Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS))
                        Status = await PrintReportHeaderSDK(PrintItems, DataModel);
                    else
                        Status = await Print(PrintItems, DataModel, AppendNewLine, false, false, TextPaddPosition.AfterValue, 0, 0, true, false, false);
                }

                #endregion

                #region Reset Line Mode Printer

                if (IsBixolonPrinterEnabled())
                {
                    // Reset and cut are sent after all sections. The thread is then released and
                    // the flag cleared, so finally does not release it a second time.
                    Status = await BixolonPrinterDevice.ResetLineModePrinter();
                    Status = await BixolonPrinterDevice.SetCutCommand(BixolonPrinterDeviceCutCommand);
                    BixolonPrinterDevice.ReleasePrintThread();
                    PrintThreadEntered = false;
                }

                #endregion
            }
            catch (Exception e)
            {
                // Any exception ends printing, so the remaining sections are not sent and the
                // result becomes false.
                Status = false;
            }
            finally
            {
                // Releases the thread only while it is still held. That happens after the early
                // init return or an exception.
                if (PrintThreadEntered)
                    BixolonPrinterDevice.ReleasePrintThread();
            }

            // Returns false from the catch, or otherwise the status of the last call made,
            // whatever the earlier calls returned.
            return Status;
        }
    }
}
