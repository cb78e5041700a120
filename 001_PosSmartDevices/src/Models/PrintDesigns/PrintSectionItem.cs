/*
 * Maps one cell of a print section to the PrintDesignSectionItem table and overrides ImageUrl and
 * TargetModelFolder from ImageLoaderModel. Label and both styles exist only at run time and are
 * kept out of JSON and the database. LoadStyleXml fills those styles from the stored Style XML.
 */
namespace PosSmartDevices.Models.PrintDesigns
{
    using System;
    using Newtonsoft.Json;
    using PosSmartDevices.Enum;
    using SQLite;
    using System.Xml.Linq;

    [Table("PrintDesignSectionItem")]
	public class PrintSectionItem : ImageLoaderModel
	{
		[PrimaryKey, Column("Guid")]
		public Guid GUID { get; set; }

		public Guid? ParentGUID { get; set; }
		public PrintSectionItemType Type { get; set; }
		public int? RowNumber { get; set; }
		public int? ColumnNumber { get; set; }
		public int? RowSpan { get; set; }
		public int? ColumnSpan { get; set; }
		public PrintSectionItemKey Key { get; set; }
		public string Value { get; set; }
		public string Style { get; set; }

		[JsonIgnore, Ignore]
		public string Label { get; set; }
		public int DisplayOrder { get; set; }

		[JsonIgnore, Ignore]
		public PrintStyle ItemStyle { get; set; }
		
		[JsonIgnore, Ignore]
		public PrintStyle LabelStyle { get; set; }
		
		public bool MaterialSectionAsOneBlock { get; set; }

		[JsonIgnore, Ignore]
		public override string ImageUrl
		{
			get
			{
				// A relative path keyed by the item's GUID in its default hyphenated form.
				return string.Format("api/RelatedPrintDesigns/GetImage/?id={0}", GUID.ToString());
			}
		}

		[JsonIgnore, Ignore]
		public override string TargetModelFolder
		{
			get
			{
				return "PrintDesigns";
			}
		}
        
		public PrintSectionItem()
		{
		}
        
		public PrintSectionItem(PrintSectionItemType DataType, PrintSectionItemKey DataSourceName, string DataValue, string DataLabel, int DataDisplayOrder, string Style = null, int ColumnSpan = 1, string BackgroundImage= null, bool MaterialSectionAsOneBlock = false)
		{
			Type = DataType;
			Key = DataSourceName;
			Value = DataValue;
			Label = DataLabel;
			DisplayOrder = DataDisplayOrder;
			this.Style = Style;
			this.ColumnSpan = ColumnSpan;
			this.BackgroundImage = BackgroundImage;
			this.MaterialSectionAsOneBlock = MaterialSectionAsOneBlock;
		}

		/// <summary>
		/// Reads an Item child and a Label child from the root element, whatever the root is named,
		/// and loads each one found into a fresh PrintStyle; a missing child leaves that style as
		/// it was. Any exception while parsing or loading makes it return false, though ItemStyle
		/// may already have been replaced if only the Label part failed. Empty input throws before
		/// the try block, so that error is not caught.
		/// </summary>
		public bool LoadStyleXml(string XmlStr)
		{
			if (string.IsNullOrEmpty(XmlStr)) throw new ArgumentNullException("XmlStr");

			var isStyleLoaded = false;

			try
			{
				XDocument xml = XDocument.Parse(XmlStr);
				var itemStyleElement = xml.Root.Element("Item");
				if (itemStyleElement != null)
				{
					ItemStyle = new PrintStyle();
					ItemStyle.LoadXml(itemStyleElement);
				}

				var labelStyleElement = xml.Root.Element("Label");
				if (labelStyleElement != null)
				{
					LabelStyle = new PrintStyle();
					LabelStyle.LoadXml(labelStyleElement);
				}

				isStyleLoaded = true;
			}
			catch (Exception)
			{
				//ignore the erro to use the deafult styles
			}

			return isStyleLoaded;
		}
	}

}
