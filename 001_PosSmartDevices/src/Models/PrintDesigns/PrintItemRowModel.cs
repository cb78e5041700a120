/*
 * Holds the display settings for one printed row of up to four columns, plus an optional image and
 * a line pattern, as plain settable properties. The parameterless constructor gives the per-column
 * formatting a common baseline. The second constructor builds a copy of an existing row, so a
 * template row can be duplicated and then adjusted.
 */
namespace PosSmartDevices.Models.PrintDesigns
{
    using PosSmartDevices.Enum;
    using Xamarin.Forms;

    public class PrintItemRowModel
    {
        public bool IsRTL { get; set; }
        public PrintSectionItemType ItemType { get; set; }
        public LinePattern LineType { get; set; }
        public string Column1Value { get; set; }
        public string Column2Value { get; set; }
        public string Column3Value { get; set; }
        public string Column4Value { get; set; }
        /// <summary>
        /// Spans get no value in the parameterless constructor, so a row built that way has all
        /// four spans at 0 and all four values null until a caller sets them.
        /// </summary>
        public int Column1Span { get; set; }
        public int Column2Span { get; set; }
        public int Column3Span { get; set; }
        public int Column4Span { get; set; }
        public string ImagePath { get; set; }
        public TextAlignmentUWP Column1Alignment { get; set; }
        public TextAlignmentUWP Column2Alignment { get; set; }
        public TextAlignmentUWP Column3Alignment { get; set; }
        public TextAlignmentUWP Column4Alignment { get; set; }
        public double Column1FontSize { get; set; }
        public double Column2FontSize { get; set; }
        public double Column3FontSize { get; set; }
        public double Column4FontSize { get; set; }
        /// <summary>
        /// Font weight is kept as text rather than an enum, and the parameterless constructor sets
        /// each column to "Normal".
        /// </summary>
        public string Column1FontWeight { get; set; }
        public string Column2FontWeight { get; set; }
        public string Column3FontWeight { get; set; }
        public string Column4FontWeight { get; set; }
        /// <summary>
        /// Colors are stored as strings. The parameterless constructor fills them with
        /// Color.Black.ToString(), so code reading them back must accept that string form.
        /// </summary>
        public string Column1Color { get; set; }
        public string Column2Color { get; set; }
        public string Column3Color { get; set; }
        public string Column4Color { get; set; }
        public LayoutOptions ImageAlignment{ get; set; }
        public FontStyle Column1FontStyle { get; set; }
        public FontStyle Column2FontStyle { get; set; }
        public FontStyle Column3FontStyle { get; set; }
        public FontStyle Column4FontStyle { get; set; }
        public Thickness Column1Margin { get; set; }
        public Thickness Column2Margin { get; set; }
        public Thickness Column3Margin { get; set; }
        public Thickness Column4Margin { get; set; }

        /// <summary>
        /// Gives every column the same baseline: font size 12, left alignment, "Normal" weight,
        /// black color, normal font style and a zero margin on all sides. ImagePath,
        /// ImageAlignment, ItemType, LineType and IsRTL keep their type defaults.
        /// </summary>
        public PrintItemRowModel ()
		{
			Column1FontSize = 12;
			Column2FontSize = 12;
			Column3FontSize = 12;
			Column4FontSize = 12;
            Column1Alignment = TextAlignmentUWP.Left;
            Column2Alignment = TextAlignmentUWP.Left;
            Column3Alignment = TextAlignmentUWP.Left;
            Column4Alignment = TextAlignmentUWP.Left;
            Column1FontWeight = "Normal";
            Column2FontWeight = "Normal";
            Column3FontWeight = "Normal";
            Column4FontWeight = "Normal";
            Column1Color = Color.Black.ToString();
            Column2Color = Color.Black.ToString();
            Column3Color = Color.Black.ToString();
            Column4Color = Color.Black.ToString();
            Column1FontStyle = FontStyle.Normal;
            Column2FontStyle = FontStyle.Normal;
            Column3FontStyle = FontStyle.Normal;
            Column4FontStyle = FontStyle.Normal;
            Column1Margin = new Thickness(0);
            Column2Margin= new Thickness(0);
            Column3Margin = new Thickness(0);
            Column4Margin = new Thickness(0);
        }
		/// <summary>
		/// Copies these values from printItem: the row type, the line pattern, the image path and
		/// alignment, and each column's value, span, alignment, size, weight, color, style and
		/// margin. It does not chain to the parameterless constructor, so no defaults are applied
		/// first. Strings are immutable, and Thickness and LayoutOptions are value types, so later
		/// edits to either row's properties do not affect the other. printItem must not be null,
		/// since it is dereferenced at once.
		/// </summary>
		public PrintItemRowModel(PrintItemRowModel printItem)
		{
			ItemType = printItem.ItemType;
			LineType = printItem.LineType;
			Column1Value = printItem.Column1Value;
			Column2Value = printItem.Column2Value;
			Column3Value = printItem.Column3Value;
			Column4Value = printItem.Column4Value;
			Column1Span = printItem.Column1Span;
			Column2Span = printItem.Column2Span;
			Column3Span = printItem.Column3Span;
			Column4Span = printItem.Column4Span;
			ImagePath = printItem.ImagePath;
			Column1Alignment = printItem.Column1Alignment;
			Column2Alignment = printItem.Column2Alignment;
			Column3Alignment = printItem.Column3Alignment;
			Column4Alignment = printItem.Column4Alignment;
			Column1FontSize = printItem.Column1FontSize;
			Column2FontSize = printItem.Column2FontSize;
			Column3FontSize = printItem.Column3FontSize;
			Column4FontSize = printItem.Column4FontSize;
			Column1FontWeight = printItem.Column1FontWeight;
			Column2FontWeight = printItem.Column2FontWeight;
			Column3FontWeight = printItem.Column3FontWeight;
			Column4FontWeight = printItem.Column4FontWeight;
			Column1Color = printItem.Column1Color;
			Column2Color = printItem.Column2Color;
			Column3Color = printItem.Column3Color;
			Column4Color = printItem.Column4Color;
			ImageAlignment = printItem.ImageAlignment;
			Column1FontStyle = printItem.Column1FontStyle;
			Column2FontStyle = printItem.Column2FontStyle;
			Column3FontStyle = printItem.Column3FontStyle;
			Column4FontStyle = printItem.Column4FontStyle;
			Column1Margin = printItem.Column1Margin;
			Column2Margin = printItem.Column2Margin;
			Column3Margin = printItem.Column3Margin;
			Column4Margin = printItem.Column4Margin;
		}
	}
}
