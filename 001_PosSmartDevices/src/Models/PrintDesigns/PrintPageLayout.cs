/*
 * Turns a stored print design into five lists of printable lines: report header, page header,
 * body, page footer and report footer. Load picks the design's sections by type in a fixed
 * sequence and sorts each group by section number. It expands each group into lines through
 * LoadSectionLines, numbers the lines with one counter that runs across all five lists, and
 * appends them. Items without a usable style get DefaultStyle, whose alignment depends on the
 * right-to-left flag, so both constructors set that flag before building the style.
 */
namespace PosSmartDevices.Models.PrintDesigns
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PosSmartDevices.Enum;

	public class PrintPageLayout
	{
		public List<PrintSectionLine> ReportHeader { get; set; }
		public List<PrintSectionLine> Header { get; set; }
		public List<PrintSectionLine> Body { get; set; }
		public List<PrintSectionLine> Footer { get; set; }
		public List<PrintSectionLine> ReportFooter { get; set; }
		public bool RTLLanguage { get; private set; }
		public bool MaterialSectionAsOneBlock { get; set; }
		public bool MaterialSectionAsTable { get; set; }
		/// <summary>
		/// One shared instance is handed to every item that has no loaded style, so a change to it
		/// shows up on all of those items at once.
		/// </summary>
		public PrintStyle DefaultStyle { get; private set; }
		public string CopyHeader { get; set; }
		public bool SpecificCopy { get; set; }

		public PrintPageLayout(bool RTLLan = false)
		{
			ReportHeader = new List<PrintSectionLine>();
			Header = new List<PrintSectionLine>();
			Body = new List<PrintSectionLine>();
			Footer = new List<PrintSectionLine>();
			ReportFooter = new List<PrintSectionLine>();
			RTLLanguage = RTLLan;
			CopyHeader = "";
			SpecificCopy = false;
			SetDefaultStyle();
		}

		/// <summary>
		/// The style is left-aligned and not bold, switched to right alignment when RTLLanguage is
		/// true.
		/// </summary>
		private void SetDefaultStyle()
		{
			var alignment = PosSmartDevices.Enum.PrintItemAlignment.Left;
			var isBold = false;
			if (RTLLanguage) alignment = PrintItemAlignment.Right;
			DefaultStyle = new PrintStyle(alignment, isBold);
		}

		/// <summary>
		/// Keeps the given list references rather than copying them, so later changes made through
		/// either side are visible to both. Here CopyHeader stays null and the boolean flags stay
		/// false, while the other constructor sets CopyHeader to an empty string.
		/// </summary>
		public PrintPageLayout(List<PrintSectionLine> PageHeader, List<PrintSectionLine> PageBody, List<PrintSectionLine> PageFooter, List<PrintSectionLine> RptHeader, List<PrintSectionLine> RptFooter, bool RTLLan = false)
		{
			Header = PageHeader;
			Body = PageBody;
			Footer = PageFooter;
			ReportHeader = RptHeader;
			ReportFooter = RptFooter;

			RTLLanguage = RTLLan;
			SetDefaultStyle();
		}

		/// <summary>
		/// Appends to the existing lists without clearing them, so calling it twice on one layout
		/// adds every line again.
		/// </summary>
		public void Load(PrintDesign PrintDesignLayout)
		{
			if (PrintDesignLayout == null) throw new ArgumentNullException("PrintDesignLayout");
			if (PrintDesignLayout.Sections == null) throw new ArgumentNullException("PrintDesignLayout.Sections");

			List<PrintSectionLine> sectionLinesList = new List<PrintSectionLine>();
			List<PrintSectionLine> sectionLines;

			// One counter is shared across all section types. For example, if the Header sections
			// yield two lines and TicketInfo yields three, ReportHeader gets orders 1 and 2 and
			// Header gets 3, 4 and 5. This overwrites the row index that LoadSectionLines stored
			// in DisplayOrder.
			int displayOrderNO = 0;

			this.SpecificCopy = PrintDesignLayout.SpecificCopy;
			this.CopyHeader = PrintDesignLayout.CopyHeader;
			this.MaterialSectionAsOneBlock = PrintDesignLayout.MaterialSectionAsOneBlock;
			this.MaterialSectionAsTable = PrintDesignLayout.MaterialSectionAsTable;

			// Number is nullable, and OrderBy's default comparer puts sections with no number
			// before numbered ones.
			var printSection = PrintDesignLayout.Sections.Where(PS => PS.Type == PrintSectionType.Header).OrderBy(PS => PS.Number);
			sectionLines = LoadSectionLines(printSection);
			foreach (var sectionLine in sectionLines)
			{
				sectionLine.DisplayOrder = ++displayOrderNO;
				ReportHeader.Add(sectionLine);
			}

			printSection = PrintDesignLayout.Sections.Where(PS => PS.Type == PrintSectionType.TicketInfo).OrderBy(PS => PS.Number);
			sectionLines = LoadSectionLines(printSection);
			foreach (var sectionLine in sectionLines)
			{
				sectionLine.DisplayOrder = ++displayOrderNO;
				Header.Add(sectionLine);
			}

			printSection = PrintDesignLayout.Sections.Where(PS => PS.Type == PrintSectionType.OrderInfo).OrderBy(PS => PS.Number);
			sectionLines = LoadSectionLines(printSection);
			foreach (var sectionLine in sectionLines)
			{
				sectionLine.DisplayOrder = ++displayOrderNO;
				Header.Add(sectionLine);
			}

			printSection = PrintDesignLayout.Sections.Where(PS => PS.Type == PrintSectionType.CustomerInfo).OrderBy(PS => PS.Number);
			sectionLines = LoadSectionLines(printSection);
			foreach (var sectionLine in sectionLines)
			{
				sectionLine.DisplayOrder = ++displayOrderNO;
				Header.Add(sectionLine);
			}

			printSection = PrintDesignLayout.Sections.Where(PS => PS.Type == PrintSectionType.Materials).OrderBy(PS => PS.Number);
			sectionLines = LoadSectionLines(printSection);
			foreach (var sectionLine in sectionLines)
			{
				sectionLine.DisplayOrder = ++displayOrderNO;
				Body.Add(sectionLine);
			}

			printSection = PrintDesignLayout.Sections.Where(PS => PS.Type == PrintSectionType.DriverOrdersSummaryInfo).OrderBy(PS => PS.Number);
			sectionLines = LoadSectionLines(printSection);
			foreach (var sectionLine in sectionLines)
			{
				sectionLine.DisplayOrder = ++displayOrderNO;
				Body.Add(sectionLine);
			}

			printSection = PrintDesignLayout.Sections.Where(PS => PS.Type == PrintSectionType.Totals).OrderBy(PS => PS.Number);
			sectionLines = LoadSectionLines(printSection);
			foreach (var sectionLine in sectionLines)
			{
				sectionLine.DisplayOrder = ++displayOrderNO;
				Footer.Add(sectionLine);
			}

			// Delivery info is the only section type whose target list depends on the design type.
			printSection = PrintDesignLayout.Sections.Where(PS => PS.Type == PrintSectionType.DeliveryInfo).OrderBy(PS => PS.Number);
			sectionLines = LoadSectionLines(printSection);
			foreach (var sectionLine in sectionLines)
			{
				sectionLine.DisplayOrder = ++displayOrderNO;

				//if it is deriverordersummary then move the deliveryinfor to the header of printdesign
				if (PrintDesignLayout.Type == PrintDesignType.DriverOrdersSummary)
					Header.Add(sectionLine);
				else
					Footer.Add(sectionLine);
			}


			printSection = PrintDesignLayout.Sections.Where(PS => PS.Type == PrintSectionType.Footer).OrderBy(PS => PS.Number);
			sectionLines = LoadSectionLines(printSection);
			foreach (var sectionLine in sectionLines)
			{
				sectionLine.DisplayOrder = ++displayOrderNO;
				ReportFooter.Add(sectionLine);
			}
		}
        
		/// <summary>
		/// Expands sorted sections into lines, one per row index. Sections with null or empty Items
		/// add nothing. For each remaining section, rows 0 through RowsCount - 1 are visited. A
		/// null RowsCount makes the loop condition false at once, and items whose RowNumber is null
		/// or outside that range are never placed.
		/// </summary>
		private List<PrintSectionLine> LoadSectionLines(IOrderedEnumerable<PrintSection> PrintSections)
		{
			if (PrintSections == null) throw new ArgumentNullException("PrintSections");

			List<PrintSectionLine> sectionLinesList = new List<PrintSectionLine>();
			PrintSectionLine sectionLine;
			PrintStyle sectionItemStyle = null;

			var useDefaultStyle = false;

			foreach (var printSection in PrintSections)
			{
				if (printSection.Items != null && printSection.Items.Count > 0)
				{
					var printSectionItems = printSection.Items.OrderBy(PSI => PSI.RowNumber).ThenBy(PSI => PSI.ColumnNumber);
					for (var i = 0; i < printSection.RowsCount; i++)
					{
						// Where never returns null, so each row index yields a line even when no
						// item sits on it. With RowsCount 3 and items only on rows 0 and 2, three
						// lines are added and the middle one has no items.
						var rowItems = printSectionItems.Where(SR => SR.RowNumber == i);

						if (rowItems != null)
						{
						 sectionLine = new PrintSectionLine();
						 sectionLine.DisplayOrder = i;

							foreach (var sectionItem in rowItems)
							{
								sectionItemStyle = new PrintStyle();

								var dataType = (PrintSectionItemType)Enum.ToObject(typeof(PrintSectionItemType), sectionItem.Type);
								var DatalabelStyle = sectionItem.Key;
								var dataName = sectionItem.Value;
								// A missing column number or span falls back to 1, and the column
								// number is passed in as the new item's display order.
								var dataColumnNumber = sectionItem.ColumnNumber ?? 1;
								var dataColumnSpan = sectionItem.ColumnSpan ?? 1;

								var printLine = new PrintSectionItem(dataType, DatalabelStyle,dataName, null, dataColumnNumber, null, dataColumnSpan, sectionItem.BackgroundImage, sectionItem.MaterialSectionAsOneBlock);
								if (!string.IsNullOrEmpty(sectionItem.Style))
									useDefaultStyle = printLine.LoadStyleXml(sectionItem.Style);

								// Both the label and the item style fall back to DefaultStyle when
								// the source has no style text or its XML failed to parse. XML
								// that parses but lacks an Item or Label element leaves that style
								// null instead.
								if (string.IsNullOrEmpty(sectionItem.Style) || (!string.IsNullOrEmpty(sectionItem.Style) && useDefaultStyle == false))
								{
									printLine.LabelStyle = DefaultStyle;
									printLine.ItemStyle = DefaultStyle;
								}
								
								sectionLine.PrintSectionItems.Add(printLine);
							}

							sectionLinesList.Add(sectionLine);
						}
					}
				}
			}

			return sectionLinesList;
		}
    }
}
