/*
 * Groups the items printed on one line with a DisplayOrder that PrintPageLayout.Load renumbers
 * across the layout. Passing null items gives an empty list; otherwise the given list itself is
 * kept.
 */
namespace PosSmartDevices.Models.PrintDesigns
{
    using System.Collections.Generic;

	public class PrintSectionLine
	{
		public int DisplayOrder { get; set; }
		public List<PrintSectionItem> PrintSectionItems { get; set; }

		public PrintSectionLine()
		{
			PrintSectionItems = new List<PrintSectionItem>();
		}

		public PrintSectionLine(int DisplayOrder, List<PrintSectionItem> PrintItems)
		{
			this.DisplayOrder = DisplayOrder;
			PrintSectionItems = new List<PrintSectionItem>();
			if(PrintItems != null)
				PrintSectionItems = PrintItems;
		}
	}
}
