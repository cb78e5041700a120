/*
 * Builds one totals print entry from a section's item definitions and appends it to PrintItemList.
 * Each item's value is looked up in the data model through PrintItemMapping. Total items, barcodes
 * and a leading line break all write into one shared Printing.PrintItem, so a later qualifying
 * item overwrites fields an earlier one set. Argument checks throw before building starts, while
 * exceptions raised during building are caught and end the method with a false result.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Acr.UserDialogs;
using Newtonsoft.Json;
using PosSmartDevices.Enum;
using PosSmartDevices.Models.PrintDesigns;

namespace PosSmartDevices.PageModels
{
	public partial class PrinterController
	{
		bool PrintReportTotal (List<PrintSectionItem> PrintItems, dynamic DataModel, bool PrintLineBreakForItems = true, bool hasExchangeReturnNet = false)
		{
			// An empty list is rejected like a null one, both with ArgumentNullException, before
			// any printing state is touched.
			if (PrintItems == null || PrintItems.Count == 0)
				throw new ArgumentNullException (nameof (PrintItems));

			if (DataModel == null)
				throw new ArgumentNullException (nameof (DataModel));

			bool Success = false;
			bool HasDataItem = false;
			bool PrintTotal = false;
			bool Boldered = false;
			// Set by the first item that yields output; it alone decides whether columnItems is
			// added after the loop.
			bool FirstTimeReached = false;
			bool SubTotalReached = false;
			bool GrandTotalReached = false;

			decimal Total = 0.0M;

			int MaxLineLenght = DEFAULT_LINE_BREAK_LENGHT;
			int PrintItemsCount = 0;

			string Format = "{0}{1}";
											 
			string ItemValName = null;
			string ItemSumName = null;
            string FreeColumn = string.Empty;

			PrintSectionItem PrintItem = null;
			PrintStyle Style = null;
			PrintStyle LineStyle = null;

			StringBuilder CurrLinePrefix = new StringBuilder ();
			StringBuilder CurrentItemBufferBuilder = new StringBuilder ();

            PrintItemRowModel Column = new PrintItemRowModel();
            Column.IsRTL = RTLLanguage;
            Column.Column1Span = 1;
            Column.Column2Span = 1;
            Column.Column3Span = 1;
            Column.Column4Span = 1;

			// Collects label and value pairs from every qualifying total item in order, so the
			// total line grows across the loop.
			List<string> TotalColumns = new List<string> ();

			string COLUMN_DIVIDER = COLUMN_SEPRATOR;
			// One entry for the whole call; each case below overwrites its fields instead of
			// creating a new entry.
			Printing.PrintItem columnItems = new Printing.PrintItem ();
			try {
				PrintItemsCount = PrintItems.Count;
				for (int i = 0; i < PrintItemsCount; i++) {
					FreeColumn = string.Empty;
					PrintItem = PrintItems [i];
					if (PrintItem != null) {
						CurrentItemBufferBuilder.Clear ();
						switch (PrintItem.Type) {
						case PrintSectionItemType.Bool:
						case PrintSectionItemType.TotalItem:
							// A leading space separates the value from a non-empty label; the
							// value is trimmed again before it goes into TotalColumns.
							ItemValName = ((string.IsNullOrEmpty (PrintItem.Value)) ? string.Empty : " ") + Convert.ToString (PrintItemMapping.GetValue (PrintItem.Key, DataModel, RTLLanguage, hasExchangeReturnNet));
							ItemSumName = PrintItem.Value;

							FreeColumn = string.Format (Format, ItemSumName, ItemValName);

							columnItems.ItemType = PrintSectionItemType.Text;
							// Empty values are skipped unless printNullValue is set; IsEmpty
							// decides what counts as empty.
							if (printNullValue || !printNullValue && !IsEmpty (ItemValName, PrintTotal)) {
								if (!FirstTimeReached) {
									FirstTimeReached = true;
								}
								TotalColumns.Add ((ItemSumName ?? string.Empty).Trim ());
								TotalColumns.Add (ItemValName.Trim ());
								// Total line text is recomposed from all collected labels and values
								// by every qualifying total item, so the latest one sets ItemValueString.
								if (TotalColumns.Count > 0) {
									List<string> LineColumns = new List<string> (TotalColumns);
									if (LineColumns.Count == 1) {
										columnItems.ItemValueString = SplitToLine (LineColumns [0], PrintColumnType.SingleColumn, PrintDPI, RTLLanguage);
									} else if (LineColumns.Count > 1) {
										// Only the first label and first value are wrapped to the
										// total column widths; pairs from later items are joined
										// unwrapped.
										LineColumns [0] = SplitToLine (LineColumns [0], PrintColumnType.TotalLineColumn1, PrintDPI, RTLLanguage);
										LineColumns [1] = SplitToLine (LineColumns [1], PrintColumnType.TotalLineColumn2, PrintDPI, RTLLanguage);
										columnItems.ItemValueString = string.Join (COLUMN_DIVIDER, LineColumns);
									}

									// ItemStyle is read without a null check; a null style throws
									// here and is caught below, so nothing is added.
									columnItems.Align = PrintItem.ItemStyle.Alignment;
									columnItems.Column1BoldStyle = PrintItem.ItemStyle.Bold;
									columnItems.Column21BoldStyle = true;
									columnItems.PrintType = PrintItemType.TextTotal;
								}
							}

							break;
						case PrintSectionItemType.Barcode:
							ItemValName = Convert.ToString (PrintItemMapping.GetValue (PrintItem.Key, DataModel, RTLLanguage, hasExchangeReturnNet));

							// A barcode replaces alignment, type and text of the shared entry
							// until a later qualifying item overwrites them.
							if (printNullValue || !printNullValue && !IsEmpty (ItemValName, false)) {
								if (!FirstTimeReached) {
									FirstTimeReached = true;
								}

								columnItems.Align = PrintItemAlignment.Center;
								columnItems.Column1BoldStyle = PrintItem.ItemStyle.Bold;
								columnItems.ItemType = PrintSectionItemType.Barcode;
								columnItems.ItemValueString = ItemValName;
								columnItems.PrintType = PrintItemType.Barcode;
							}

							break;
						case PrintSectionItemType.LineBreak:
							// A line break counts as output even when no pattern is chosen for it.
							if (!FirstTimeReached) {
								FirstTimeReached = true;
							}
							Style = PrintItem.ItemStyle;

							LineStyle = new PrintStyle (PrintItemAlignment.Center, false);

							// With no style, ItemValName keeps whatever the previous item left in
							// it.
							if (Style != null) {
								Boldered = Style.LineDoubled;
								switch (Style.LineType) {
								case LinePattern.Dash:
									ItemValName = (Boldered ? LINE_BREAK_DASH_DOUBLE : LINE_BREAK_DASH);
									break;
								case LinePattern.Solid:
									ItemValName = LINE_BREAK_SOLID;
									break;
								case LinePattern.Dot:
									ItemValName = (Boldered ? LINE_BREAK_DOT_DOUBLE : LINE_BREAK_DOT);
									break;
								case LinePattern.DashDot:
									//Will be two chars
									MaxLineLenght /= 2;
									ItemValName = (Boldered ? LINE_BREAK_DASHDOT_DOUBLE : LINE_BREAK_DASHDOT);
									break;
								case LinePattern.Wide:
									ItemValName = LINE_BREAK_SOLID;
									LineStyle.Bold = true;
									break;
								}
							}						

							FreeColumn = GenerateLineBreak (ItemValName, MaxLineLenght);

							// Only a line break that is the first item in the list is stored in
							// the entry; later ones are generated but not kept.
							switch (i) {
							case 0:
								columnItems.ItemValueString = FreeColumn;
								columnItems.Align = PrintItemAlignment.Center;
								columnItems.Column1BoldStyle = false;
								columnItems.ItemType = PrintSectionItemType.LineBreak;
								columnItems.PrintType = PrintItemType.LineBreak;
								break;
							default:
								break;
							}
							break;

						case PrintSectionItemType.LineBreakForItems:
							break;
						case PrintSectionItemType.InternalImage:
							break;
						}

					}
				}

				//Last Check to add whatever info if Needed
				if (FirstTimeReached)
					PrintItemList.Add (columnItems);
			} catch (Exception) {
				// Any failure while building leaves the result false and skips adding the entry.
				Success = false;
			}

			return Success;
		}
	}
}
