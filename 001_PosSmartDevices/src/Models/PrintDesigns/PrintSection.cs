/*
 * Maps a print design section to the PrintDesignSection SQLite table, with GUID stored in the Guid
 * column and Style kept out of storage. The constructor starts Items as an empty list, so a
 * freshly built section has a list to add to.
 */
namespace PosSmartDevices.Models.PrintDesigns
{
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using PosSmartDevices.Enum;
    using SQLite;

    [Table( "PrintDesignSection" )]
	public class PrintSection
	{
		[PrimaryKey, Column( "Guid" )]
		public Guid GUID { get; set; }

		public Guid? ParentGUID { get; set; }
		public int? Number { get; set; }
		public int? IsRepeated { get; set; }
		public PrintSectionType Type { get; set; }

		public List<PrintSectionItem> Items;

		public int? RowsCount { get; set; }
		public int? ColumnsCount { get; set; }

		[Ignore]
		public PrintStyle Style { get; set; }

		public PrintSection()
		{
			Items = new List<PrintSectionItem>();
		}
    }

}
