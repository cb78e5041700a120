/*
 * Prints a layout onto a receipt printer in two ways: line mode for a driver orders summary, and
 * page mode for one ticket placed by coordinates. Both sort each section's lines by DisplayOrder
 * and send each line's items to a section printer. For the Bixolon device, the print thread must
 * be entered and the printer mode set up before any section is printed. The thread is reset and
 * released at the end, and also in the catch block. Line mode first sets shared fields
 * (_PrintLayout, RTLLanguage, the material-section flags, printNullValue) for the section printers
 * to read, and it reports failure by returning false. Page mode rethrows the exception instead.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Models;
using PosSmartDevices.Models.PrintDesigns;
using PosSmartDevices.Printing;
using Xamarin.Forms;
using PosSmartDevices.PageModels.OrdersViewModels;

namespace PosSmartDevices.PageModels
{
	public partial class PrinterController
	{
		/// <summary>
		/// Prints sections in this order: report header, header, one body block per order, footer,
		/// report footer, then an optional page number. Status is overwritten by each call, so the
		/// result reflects the last operation, or false if anything throws. PageNo and PageTotal
		/// must both be above zero for the page-number line; with the defaults of 0 it is skipped.
		/// </summary>
		public async Task<bool> PrintLineMode(PrintPageLayout PrintLayout, DriverOrdersSummary DataModel, bool OpenCashDrawer, int PageNo = 0, int PageTotal = 0)
		{
			if (PrintLayout == null)
				throw new ArgumentNullException(nameof(PrintLayout));
			else
				_PrintLayout = PrintLayout;

			if (DataModel == null)
				throw new ArgumentNullException(nameof(DataModel));

			bool Status = false;
			bool AppendNewLine = true, UsePadding = true, LeftPadding = false;
			int LastIndex = 0;
			bool PrintLineBreakForItems = true;
			bool IsMaterialSection = true;
			TextPaddPosition PaddingPosition = TextPaddPosition.AfterLabelAndValue;
			bool hasExchangeReturnNet = false;
			bool PrintThreadEntered = false;

			try
			{
				// Empties the item list left over from any earlier print, so this job starts from
				// nothing.
				ClearPrintItemList();

				RTLLanguage = PrintLayout.RTLLanguage;
				MaterialSectionAsOneBlock = PrintLayout.MaterialSectionAsOneBlock;
				MaterialSectionAsTable = PrintLayout.MaterialSectionAsTable;
				// Read from the current POS card; this throws if the repository or card is null,
				// and the catch block then returns false.
				printNullValue = DataModel.InMemoryDataRepository.CurrentPosCard.bPrintNullValue;

				if (IsBixolonPrinterEnabled())
				{
					// The thread is entered before the mode is set up, and PrintThreadEntered is
					// set so the catch block knows whether it must release it.
					BixolonPrinterDevice.EnterPrintThread();
					PrintThreadEntered = true;
					Status = await BixolonPrinterDevice.InitLineModePrinter();
					// If line mode cannot be set up, the print thread is released and the method
					// returns before any section is sent.
					if (!Status)
					{
						BixolonPrinterDevice.ReleasePrintThread();
						return Status;
					}

					if (OpenCashDrawer)
						Status = await BixolonPrinterDevice.OpenCashDrawer(OpenDrawerCmd);
				}

				if (PrintLayout.ReportHeader != null && PrintLayout.ReportHeader.Count > 0)  // Report Header
				{
					var Lines = PrintLayout.ReportHeader.OrderBy(PL => PL.DisplayOrder);
					foreach (PrintSectionLine Line in Lines)
					{
						if (Line.PrintSectionItems != null && Line.PrintSectionItems.Count > 0)
						{
							var PrintItems = Line.PrintSectionItems;
							// The print-manager call runs in addition to the transport chain
							// below; it does not replace it.
							if (this.PrintUsingPrintManager)
								Status = PrintReportHeader(PrintItems, (object)DataModel);

							// Picks one transport per line: a socket connection first, then the
							// Bixolon SDK, and otherwise the generic Print with explicit
							// formatting arguments.
							if (ConnectionInformation != null && ConnectionInformation.SocketPrintingEnabled)
								Status = PrintReportHeader(PrintItems, (object)DataModel);
							else if (IsBixolonPrinterEnabled())
								Status = await PrintReportHeaderSDK(PrintItems, DataModel);
							else
								Status = await Print(PrintItems, DataModel, true, false, false, TextPaddPosition.AfterValue, 0, 0, true, false, false);
						}
					}
				}

				if (PrintLayout.Header != null && PrintLayout.Header.Count > 0)
				{
					var Lines = PrintLayout.Header.OrderBy(PL => PL.DisplayOrder);
					PaddingPosition = TextPaddPosition.AfterValue;
					foreach (PrintSectionLine Line in Lines)
					{
						if (Line.PrintSectionItems != null && Line.PrintSectionItems.Count > 0)
						{
							var PrintItems = Line.PrintSectionItems;
                            if (this.PrintUsingPrintManager)
                                Status = PrintHeader(PrintItems, (object)DataModel, PrintLineBreakForItems, false, false);
                            
                            if (ConnectionInformation != null && ConnectionInformation.SocketPrintingEnabled)
								Status = this.PrintHeader(PrintItems, (object)DataModel);
							else if (IsBixolonPrinterEnabled())
								Status = await PrintHeaderSDK(PrintItems, DataModel);
							else
								Status = await Print(PrintItems, DataModel, AppendNewLine, false, false, TextPaddPosition.AfterValue, 0, 0, PrintLineBreakForItems, false, false);
						}
					}
				}

				if (PrintLayout.Body != null && PrintLayout.Body.Count > 0 && DataModel.orderSummary != null && DataModel.orderSummary.Count > 0)
				{
					var Lines = PrintLayout.Body.OrderBy(PL => PL.DisplayOrder);
					PaddingPosition = TextPaddPosition.AfterValue;
					// Every order summary gets the full set of body lines. Lines is a deferred
					// OrderBy, so it is sorted again each time it is enumerated.
					LastIndex = DataModel.orderSummary.Count - 1;
					for (int x = 0; x <= LastIndex; x++)
					{
						// Only the last order drops the trailing line break. With 3 orders,
						// LastIndex is 2, so orders 0 and 1 get breaks and order 2 does not. The
						// flag stays false afterwards and is passed on to the footer's socket and
						// SDK calls.
						if (x == LastIndex)
							PrintLineBreakForItems = false;

						TicketViewModel Detail = DataModel.orderSummary[x];

						foreach (PrintSectionLine Line in Lines)
						{
							if (Line.PrintSectionItems != null && Line.PrintSectionItems.Count > 0)
							{
								var PrintItems = Line.PrintSectionItems;
								if (this.PrintUsingPrintManager)
									Status = PrintBody(PrintItems, DataModel.orderSummary[x], PrintLineBreakForItems, IsMaterialSection, false);
                                
                                if (ConnectionInformation != null && ConnectionInformation.SocketPrintingEnabled)
                                    Status = PrintHeader(PrintItems, (object)Detail);
                                else if (IsBixolonPrinterEnabled())
                                    Status = await PrintHeaderSDK(PrintItems, Detail);
                                else
                                    Status = await Print(PrintItems, Detail, AppendNewLine, UsePadding, LeftPadding, PaddingPosition, 8, 5, PrintLineBreakForItems, IsMaterialSection, false);
							}
						}
					}
				}

				if (PrintLayout.Footer != null && PrintLayout.Footer.Count > 0)
				{
					var Lines = PrintLayout.Footer.OrderBy(PL => PL.DisplayOrder);
					// Footer labels are padded to FOOTER_LABEL_PADDING_LENGTH, with the padding
					// placed after the label.
					PaddingPosition = TextPaddPosition.AfterLabel;
					foreach (PrintSectionLine Line in Lines)
					{
						// Scans every footer line, not just the current one. If any line holds an
						// ExchangeSalesReturnNet item, the flag is true from the first footer line
						// onward and stays true for the report footer.
						if (Lines.Count(line => line.PrintSectionItems != null && line.PrintSectionItems.Count(item => item.Key == Enum.PrintSectionItemKey.ExchangeSalesReturnNet) > 0) > 0)
							hasExchangeReturnNet = true;

						if (Line.PrintSectionItems != null && Line.PrintSectionItems.Count > 0)
						{
							var PrintItems = Line.PrintSectionItems;
							if (this.PrintUsingPrintManager)
								Status = PrintFooter(PrintItems, DataModel, AppendNewLine, false, hasExchangeReturnNet);

							if (ConnectionInformation != null && ConnectionInformation.SocketPrintingEnabled)
								Status = PrintReportTotal(PrintItems, DataModel, PrintLineBreakForItems, hasExchangeReturnNet);
							else if (IsBixolonPrinterEnabled())
								Status = await PrintReportTotalSDK(PrintItems, DataModel, PrintLineBreakForItems, hasExchangeReturnNet);
							else
								Status = await Print(PrintItems, DataModel, AppendNewLine, UsePadding, LeftPadding, PaddingPosition, FOOTER_LABEL_PADDING_LENGTH, 0, true, false, hasExchangeReturnNet);
						}
					}
				}

				if (PrintLayout.ReportFooter != null && PrintLayout.ReportFooter.Count > 0) //Report footer
				{
					var Lines = PrintLayout.ReportFooter.OrderBy(PL => PL.DisplayOrder);
					foreach (PrintSectionLine Line in Lines)
					{
						if (Line.PrintSectionItems != null && Line.PrintSectionItems.Count > 0)
						{
							var PrintItems = Line.PrintSectionItems;
							if (this.PrintUsingPrintManager)
								Status = PrintReportHeader(PrintItems, (object)DataModel, true, false, hasExchangeReturnNet);

							if (ConnectionInformation != null && ConnectionInformation.SocketPrintingEnabled)
								Status = PrintReportHeader(PrintItems, (object)DataModel);
							else if (IsBixolonPrinterEnabled())
								Status = await PrintReportHeaderSDK(PrintItems, DataModel);
							else
								Status = await Print(PrintItems, DataModel, AppendNewLine, false, false, TextPaddPosition.AfterValue, 0, 0, true, false, false);
						}
					}
				}

				if (PageNo > 0 && PageTotal > 0)  // print page number
				{
					// Builds the page-number line, for example page 2 of 3, as its own item list
					// and sends it through the same transport chain as the report header.
					var PrintItems = CreatePageNoFooterItem(PageNo, PageTotal);
					if (this.PrintUsingPrintManager)
						Status = PrintReportHeader(PrintItems, (object)DataModel);

					if (ConnectionInformation != null && ConnectionInformation.SocketPrintingEnabled)
						Status = PrintReportHeader(PrintItems, (object)DataModel);
					else if (IsBixolonPrinterEnabled())
						Status = await PrintReportHeaderSDK(PrintItems, DataModel);
					else
						Status = await Print(PrintItems, DataModel, AppendNewLine, false, false, TextPaddPosition.AfterValue, 0, 0, true, false, false);
				}

				if (IsBixolonPrinterEnabled())
				{
					// Line mode is reset and the cut command is sent before the thread is
					// released, so the cut belongs to this job.
					Status = await BixolonPrinterDevice.ResetLineModePrinter();
					Status = await BixolonPrinterDevice.SetCutCommand(BixolonPrinterDeviceCutCommand);
					BixolonPrinterDevice.ReleasePrintThread();
				}
			}
			catch (Exception)
			{
				// The thread is released only if it was entered. Errors are swallowed here and
				// reported to the caller as false.
				if (PrintThreadEntered)
					BixolonPrinterDevice.ReleasePrintThread();
				Status = false;
			}
			return Status;
		}

		/// <summary>
		/// Prints a single ticket in page mode. Header and footer lines are bound to the ticket,
		/// and the body lines are bound to each ticket item. Unlike line mode, this method returns
		/// no status and lets exceptions reach the caller.
		/// </summary>
		public async Task PrintPageMode(PrintPageLayout PrintLayout, TicketViewModel DataModel, PrintArea Area)
		{
			if (PrintLayout == null)
				throw new ArgumentNullException(nameof(PrintLayout));

			if (DataModel == null)
				throw new ArgumentNullException(nameof(DataModel));

			// The x position stays fixed at 10. The y position starts at 0 and grows by LineSpace
			// before each printed line, so the first line lands at LineSpace and the third at
			// three times LineSpace.
			int xPosition = 10, yPosition = 0, LineSpace = DEFAULT_LINE_BREAK_LENGHT_UWP;
			bool PrintThreadEntered = false;
			bool Status = false;

			try
			{
				ClearPrintItemList();
				if (IsBixolonPrinterEnabled())
				{
					BixolonPrinterDevice.EnterPrintThread();
					PrintThreadEntered = true;
					// Page mode is set up for the given Area. On failure the port is closed as
					// well as the thread released, which line mode does not do.
					Status = await BixolonPrinterDevice.InitPageModePrinter(Area);
					// If page mode cannot be set up, nothing is printed; the print thread is
					// released and the port is closed.
					if (!Status)
					{
						BixolonPrinterDevice.ReleasePrintThread();
						await BixolonPrinterDevice.ClosePort();
						return;
					}

					// Sets the print direction once, before any position is placed.
					BixolonPrinterDevice.SetPrintDirection(PageModeDirection.PRINTER_PD_0);
				}

				if (PrintLayout.Header != null && PrintLayout.Header.Count > 0)
				{
					var Header = PrintLayout.Header.OrderBy(PL => PL.DisplayOrder);
					foreach (PrintSectionLine Line in Header)
					{
						if (Line.PrintSectionItems != null && Line.PrintSectionItems.Count > 0)
						{
							var PrintItems = Line.PrintSectionItems;

							// Positions are set only on the Bixolon device; other printers receive
							// the same Print calls without coordinates.
							if (IsBixolonPrinterEnabled())
							{
								yPosition += LineSpace;
								BixolonPrinterDevice.SetPrintPosition(xPosition, yPosition);
							}

							Status = await Print(PrintItems, DataModel, false, false, false, TextPaddPosition.AfterValue, 0, 0, true, false, false);
						}
					}
				}

				if (PrintLayout.Body != null && PrintLayout.Body.Count > 0 && DataModel.TicketItems != null && DataModel.TicketItems.Count > 0)
				{
					var Body = PrintLayout.Body.OrderBy(PL => PL.DisplayOrder);
					// Each ticket item is printed against every body line in turn, and y advances
					// once per line, so 2 items and 3 body lines take six line heights.
					foreach (TicketItemViewModel Detail in DataModel.TicketItems)
					{
						foreach (PrintSectionLine Line in Body)
						{
							var PrintItems = Line.PrintSectionItems;

							if (IsBixolonPrinterEnabled())
							{
								yPosition += LineSpace;
								BixolonPrinterDevice.SetPrintPosition(xPosition, yPosition);
							}

							Status = await Print(PrintItems, Detail, false, false, false, TextPaddPosition.AfterValue, 0, 0, true, false, false);
						}
					}
				}

				if (PrintLayout.Footer != null && PrintLayout.Footer.Count > 0)
				{
					var Footer = PrintLayout.Footer.OrderBy(PL => PL.DisplayOrder);
					foreach (PrintSectionLine Line in Footer)
					{
						if (Line.PrintSectionItems != null && Line.PrintSectionItems.Count > 0)
						{
							var PrintItems = Line.PrintSectionItems;

							if (IsBixolonPrinterEnabled())
							{
								yPosition += LineSpace;
								BixolonPrinterDevice.SetPrintPosition(xPosition, yPosition);
							}

							Status = await Print(PrintItems, DataModel, false, false, false, TextPaddPosition.AfterValue, 0, 0, true, false, false);
						}
					}
				}

				if (IsBixolonPrinterEnabled())
				{
					// The page is reset and the thread released before the port closes.
					// PrintThreadEntered is cleared first, so a failure in ClosePort does not
					// release the thread a second time in the catch block.
					Status = await BixolonPrinterDevice.ResetPageModePrinter();
					BixolonPrinterDevice.ReleasePrintThread();
					PrintThreadEntered = false;
					Status = await BixolonPrinterDevice.ClosePort();
				}
			}
			catch (Exception Ex)
			{
				// Releases the thread and closes the port only if the thread was entered, and then
				// passes the exception on to the caller.
				if (PrintThreadEntered)
				{
					BixolonPrinterDevice.ReleasePrintThread();
					await BixolonPrinterDevice.ClosePort();
				}
				throw Ex;
			}
		}
	}
}
