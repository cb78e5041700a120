/*
 * Lays out one body row of a print design as a row model of up to four columns for the printer
 * page. PrintBody walks the section's items in order, resolves each item's text from the data
 * model through PrintItemMapping, and writes it into a column chosen by the item's key or by its
 * position in the list. Image, barcode and line break items instead switch the row's item type and
 * fill column 1 or the image path. All items share one PrintItemRowModel, so a later item can
 * overwrite a column an earlier one filled. The row is appended to the shared PrintItemRows list
 * only if some item produced content.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PosSmartDevices.Enum;
using PosSmartDevices.Models.PrintDesigns;
using Xamarin.Forms;

namespace PosSmartDevices.PageModels
{
	public partial class PrinterController
    {
		#region Printing Methods
		/// <summary>
		/// Builds one row from PrintItems and adds it to PrintItemRows. The argument checks run
		/// before the try block, so a null or empty list and a null DataModel reach the caller as
		/// ArgumentNullException, while errors inside the loop are caught below.
		/// </summary>
		private bool PrintBody(List<PrintSectionItem> PrintItems, dynamic DataModel, bool PrintLineBreakForItems = true, bool IsMaterialSection = false, bool hasExchangeReturnNet = false)
		{
			if (PrintItems == null || PrintItems.Count == 0)
				throw new ArgumentNullException(nameof(PrintItems));
			if (DataModel == null)
				throw new ArgumentNullException(nameof(DataModel));

			bool result = false;
			bool lineBreakOfARRivalDeparture = false;
			bool start = false;
			bool lineDoubled = false;
			bool contentExist = false;
			bool add = false;
			bool discount = false;
			bool unit = false;
			bool price = false;
			decimal amount;
			bool canConvert;
			int UWPLineBreakLength = DEFAULT_LINE_BREAK_LENGHT_UWP;
			int r = 0;
			// Label then value, so Value "Qty" with mapped value "3" gives localized " 3" and
			// printing "Qty 3", while an empty Value gives "3" for both.
			string INDENT = "{0}{1}";
			string line_break_type = null;
			string str = null;
			string active = string.Empty;
			string localized = null;
			string printing = null;
			PrintSectionItem item = null;
			PrintItemAlignment alignment;
			PrintStyle itemStyle = null;
			PrintStyle columnStyle = null;
			StringBuilder KEY_CONTENT = new StringBuilder();
			StringBuilder VALUE_CONTENT = new StringBuilder();
			PrintItemRowModel rowModel = new PrintItemRowModel();

			try
			{
				// Every span starts at 1 and is widened only by the key-based, barcode and line
				// break branches below.
				rowModel.IsRTL = RTLLanguage;
				rowModel.Column1Span = 1;
				rowModel.Column2Span = 1;
				rowModel.Column3Span = 1;
				rowModel.Column4Span = 1;

				r = PrintItems.Count;
				// Position i matters as well as the key: items past index 3 that reach the
				// positional switches are dropped, and images and line breaks are placed only at
				// index 0 or 1.
				for (int i = 0; i < r; i++)
				{
					active = string.Empty;

					item = PrintItems[i];
					if (item != null)
					{
						VALUE_CONTENT.Clear();

						switch (item.Type)
						{
							case PrintSectionItemType.Bool:
							case PrintSectionItemType.TotalItem:
							case PrintSectionItemType.BoolCenter:
								localized = (string.IsNullOrEmpty(item.Value) ? string.Empty : " ")
									+ Convert.ToString(PrintItemMapping.GetValue(item.Key, DataModel, RTLLanguage, hasExchangeReturnNet));

								str = item.Value;

								printing = string.Format(INDENT, str, localized);

								rowModel.ItemType = PrintSectionItemType.Text;
								
								#region Check if value be zero enable or disable content
								// The add, discount and price flags become true once the item's
								// value parses as zero and stay true for the rest of the list.
								// decimal.TryParse accepts the leading space, so " 0" parses as 0,
								// and text that does not parse leaves the flag unchanged.
								if (item.Key == PrintSectionItemKey.ItemAddition)
								{
									amount = 0;
									canConvert = decimal.TryParse(localized, out amount);
									if (canConvert && amount == 0)
										add = true;
								}
								else if (item.Key == PrintSectionItemKey.ItemDiscount)
								{
									amount = 0;
									canConvert = decimal.TryParse(localized, out amount);
									if (canConvert && amount == 0)
										discount = true;
								}
								else if (item.Key == PrintSectionItemKey.ItemUnit)
								{
									// Unlike the other flags, unit is reassigned by each ItemUnit
									// item and is true for null, empty or whitespace-only text.
									unit = string.IsNullOrEmpty(localized) || string.IsNullOrWhiteSpace(localized);
								}
								else if (item.Key == PrintSectionItemKey.ItemPrice)
								{
									amount = 0;
									canConvert = decimal.TryParse(localized, out amount);
									if (canConvert && amount == 0)
										price = true;
								}

								// With printNullValue false, an item whose value IsEmpty reports
								// as empty is skipped and leaves its column untouched and
								// contentExist unchanged.
								if ((printNullValue || (!printNullValue && !IsEmpty(localized, lineBreakOfARRivalDeparture))))
								{
									if (!contentExist)
										contentExist = true;
									// Key-based placement wins over position: code, serial numbers
									// and composite take the labelled text across all four
									// columns, name takes the bare value across three, and net
									// goes bare, bold and right-aligned in column 4.
									if ((item.Key == PrintSectionItemKey.ItemCode || item.Key == PrintSectionItemKey.ItemSerialNumbers || item.Key == PrintSectionItemKey.ItemComposite) 
										&& (printNullValue || (!printNullValue && !IsEmpty(localized, false))))
									{
										rowModel.Column1Value = printing;
										rowModel.Column1FontWeight = item.ItemStyle.Bold ? "Bold" : "Normal";
										rowModel.Column1Span = 4;
									}
									else if (item.Key == PrintSectionItemKey.ItemName && (printNullValue || (!printNullValue && !IsEmpty(localized, false))))
									{
										rowModel.Column1Value = localized;
										rowModel.Column1FontWeight = item.ItemStyle.Bold ? "Bold" : "Normal";
										rowModel.Column1Span = 3;
									}
									else if (item.Key == PrintSectionItemKey.ItemNet && (printNullValue || (!printNullValue && !IsEmpty(localized, false))))
									{
										rowModel.Column4Value = localized;
										rowModel.Column4Alignment = ConvertTextAlignmentToUWPAlignment(PrintItemAlignment.Right);
										rowModel.Column4FontWeight = "Bold";
										rowModel.Column4Span = 1;
									}
									else
									{
										// Other keys go by position, shifting left when a
										// neighbour was found empty or zero so hidden values leave
										// no gap.
										switch (i)
										{
											case 0:
												rowModel.Column1Value = printing;
												rowModel.Column1FontWeight = item.ItemStyle.Bold ? "Bold" : "Normal";
												if (item.Key == PrintSectionItemKey.ItemName)
													rowModel.Column1Span = 3;
												break;
											// At index 1, a zero addition with null values hidden
											// moves the item into column 1 instead of column 2.
											case 1:
												if (item.Key == PrintSectionItemKey.ItemNet)
												{
													rowModel.Column4Value = printing;
													rowModel.Column4FontWeight = item.ItemStyle.Bold ? "Bold" : "Normal";
												}
												else if (!printNullValue && add)
												{
													rowModel.Column1Value = printing;
													rowModel.Column1FontWeight = item.ItemStyle.Bold ? "Bold" : "Normal";
												}
												else
												{
													rowModel.Column2Value = printing;
													rowModel.Column2FontWeight = item.ItemStyle.Bold ? "Bold" : "Normal";
												}
												break;
											// At index 2: column 1 when addition and discount are
											// both zero, column 2 when only addition is zero or
											// unit is empty, otherwise column 3.
											case 2:
												if (!printNullValue && add && discount)
												{
													rowModel.Column1Value = printing;
													rowModel.Column1FontWeight = item.ItemStyle.Bold ? "Bold" : "Normal";
												}
												else if (!printNullValue && (add && !discount))
												{
													rowModel.Column2Value = printing;
													rowModel.Column2FontWeight = item.ItemStyle.Bold ? "Bold" : "Normal";
												}
												else if (!printNullValue && unit)
												{
													rowModel.Column2Value = printing;
													rowModel.Column2FontWeight = item.ItemStyle.Bold ? "Bold" : "Normal";
												}
												else
												{
													rowModel.Column3Value = printing;
													rowModel.Column3FontWeight = item.ItemStyle.Bold ? "Bold" : "Normal";
												}
												break;
											// At index 3: column 2 when unit is empty and price is
											// zero, column 3 when only unit is empty, otherwise
											// column 4.
											case 3:
												if (start)
												{
													rowModel.Column3Value = printing;
													rowModel.Column3FontWeight = item.ItemStyle.Bold ? "Bold" : "Normal";
												}
												else if (!printNullValue && unit && price)
												{
													rowModel.Column2Value = printing;
													rowModel.Column2FontWeight = item.ItemStyle.Bold ? "Bold" : "Normal";
												}
												else if (!printNullValue && (unit && !price))
												{
													rowModel.Column3Value = printing;
													rowModel.Column3FontWeight = item.ItemStyle.Bold ? "Bold" : "Normal";
												}
												else
												{
													rowModel.Column4Value = printing;
													rowModel.Column4FontWeight = item.ItemStyle.Bold ? "Bold" : "Normal";
												}
												break;
										}
									}
								}
								#endregion
								break;

							case PrintSectionItemType.Image:
							case PrintSectionItemType.InternalImage:
								alignment = item.ItemStyle != null ? item.ItemStyle.Alignment : PrintItemAlignment.Center;

								// The location-image key takes its path from the data model; any
								// other image uses the item's own BackgroundImage.
								if (item.Key == PrintSectionItemKey.PosCardLocationImage)
								{
									printing = Convert.ToString(PrintItemMapping.GetValue(item.Key, DataModel, RTLLanguage, hasExchangeReturnNet));
								}
								else
									printing = item.BackgroundImage;

								if (printNullValue || (!printNullValue && !IsEmpty(printing, false)))
								{
									if (!contentExist)
										contentExist = true;
									switch (i)
									{
										case 0:
										case 1:
											rowModel.ImagePath = printing;
											rowModel.ImageAlignment = LayoutOptions.Center;
											rowModel.ItemType = PrintSectionItemType.Image;
											break;
									}
								}
								break;

							case PrintSectionItemType.Text:
							case PrintSectionItemType.MultiLineText:
								// Text items print Value literally without mapping, into column i
								// + 1.
								printing = item.Value;

								rowModel.ItemType = PrintSectionItemType.Text;

								if (printNullValue || (!printNullValue && !IsEmpty(printing, false)))
								{
									if (!contentExist)
										contentExist = true;
									switch (i)
									{
										case 0:
											rowModel.Column1Value = printing;
											rowModel.Column1FontWeight = item.ItemStyle.Bold ? "Bold" : "Normal";
											break;
										case 1:
											rowModel.Column2Value = printing;
											rowModel.Column2FontWeight = item.ItemStyle.Bold ? "Bold" : "Normal";
											break;
										case 2:
											rowModel.Column3Value = printing;
											rowModel.Column3FontWeight = item.ItemStyle.Bold ? "Bold" : "Normal";
											break;
										case 3:
											rowModel.Column4Value = printing;
											rowModel.Column4FontWeight = item.ItemStyle.Bold ? "Bold" : "Normal";
											break;
									}
								}
								break;

							case PrintSectionItemType.Barcode:
								// The mapped value fills column 1, centred and spanning all four
								// columns, and the row type becomes Barcode.
								printing = Convert.ToString(PrintItemMapping.GetValue(item.Key, DataModel, RTLLanguage, hasExchangeReturnNet));

								if (printNullValue || (!printNullValue && !IsEmpty(printing, false)))
								{
									if (!contentExist)
										contentExist = true;
									rowModel.Column1Value = printing;
									rowModel.Column1Alignment = TextAlignmentUWP.Center;
									rowModel.Column1FontWeight = item.ItemStyle.Bold ? "Bold" : "Normal";

									rowModel.ItemType = PrintSectionItemType.Barcode;

									rowModel.Column1Span = 4;
								}
								break;

							case PrintSectionItemType.LineBreak:
							case PrintSectionItemType.LineBreakForItems:
								// Reduced, this means a LineBreakForItems item prints only when
								// PrintLineBreakForItems is true, and a LineBreak item prints
								// unless IsMaterialSection and PrintLineBreakForItems are both
								// true.
								if (!((item.Type != PrintSectionItemType.LineBreak || IsMaterialSection) && (!(item.Type == PrintSectionItemType.LineBreak && IsMaterialSection) || PrintLineBreakForItems))
									|| (item.Type == PrintSectionItemType.LineBreakForItems && PrintLineBreakForItems))
								{
									if (!contentExist)
										contentExist = true;
									itemStyle = item.ItemStyle;
									columnStyle = new PrintStyle(PrintItemAlignment.Center, false);
									if (itemStyle != null)
									{
										lineDoubled = itemStyle.LineDoubled;
										switch (itemStyle.LineType)
										{
											case LinePattern.Dash:
												line_break_type = lineDoubled ? LINE_BREAK_DASH_DOUBLE : LINE_BREAK_DASH;
												break;
											case LinePattern.Solid:
												line_break_type = LINE_BREAK_SOLID;
												break;
											case LinePattern.Dot:
												// Print-manager and socket output use the PDF dot
												// length instead of the UWP default.
												if (PrintUsingPrintManager || SocketPrintingEnabled)
													UWPLineBreakLength = DEFAULT_LINE_BREAK_LENGHT_PDF_DOT;
												if (lineDoubled)
													line_break_type = LINE_BREAK_DOT_DOUBLE;
												else
													line_break_type = LINE_BREAK_DOT;
												break;
											case LinePattern.DashDot:
												// UWPLineBreakLength is set once per call rather
												// than per item, so the halved length also applies
												// to later line breaks in the same list.
												UWPLineBreakLength = UWPLineBreakLength / 2;
												if (lineDoubled)
													line_break_type = LINE_BREAK_DASHDOT_DOUBLE;
												else
													line_break_type = LINE_BREAK_DASHDOT;
												break;
											case LinePattern.Wide:
												line_break_type = LINE_BREAK_SOLID;
												columnStyle.Bold = true;
												break;
										}
									}
									else
									{
										// An item without a style draws a solid line.
										line_break_type = LINE_BREAK_SOLID;
									}

									printing = GenerateLineBreak(line_break_type, UWPLineBreakLength);

									// The break text spans all four columns, and LineType records
									// the pattern, falling back to Solid when there is no style.
									switch (i)
									{
										case 0:
										case 1:
											rowModel.Column1Value = printing;
											rowModel.Column1Alignment = TextAlignmentUWP.Center;
											rowModel.Column1FontWeight = "Bold";
											rowModel.ItemType = PrintSectionItemType.LineBreak;
											rowModel.LineType = itemStyle != null ? itemStyle.LineType : LinePattern.Solid;
											rowModel.Column1Span = 4;
											break;
									}
								}
								break;
						}
					}
				}

				// A list whose items were all skipped as empty adds no row.
				if (contentExist)
					PrintItemRows.Add(rowModel);
			}
			catch (Exception ex)
			{
				result = false;
			}

			return result;
		}
		#endregion
	}
}
