/*
 * Holds how one printed item looks (alignment, bold, font height and width, line pattern and
 * doubling) and reads these values from an XML style block. The constructors chain down to the
 * four-argument one, so a bare instance is left-aligned, not bold, at the smallest font height and
 * width, with a solid line. Both LoadXml overloads overwrite only the properties whose child
 * elements are present and leave the rest as they were. The XML gives a single FontSize, which
 * ToFontHeight and ToFontWidth map separately through the same size ranges.
 */
namespace PosSmartDevices.Models.PrintDesigns
{
  using PosSmartDevices.Enum;
  using System;
  using System.Xml.Linq;

  public class PrintStyle
  {
    private const PrintItemAlignment DEFAULT_ALIGNEMT = PrintItemAlignment.Left;

    private const bool DEFAULT_BOLD = false;

    private const FontHeight DEFAULT_FONT_HEIGHT = FontHeight.FONT_HEIGHT_0;

    private const FontWidth DEFAULT_FONT_WIDTH = FontWidth.FONT_WIDTH_0;

    private const string ELEMENT_BOLD = "IsBold";

    private const string ELEMENT_ITALIC = "IsItalic";

    private const string ELEMENT_FONT_SIZE = "FontSize";

    private const string ELEMENT_TEXT_ALIGNMENT = "TextAlignment";

    private const string ELEMENT_LINE_PATTERN = "LinePattern";

    private const string ELEMENT_LINE_DOUBLED = "IsDouble";

    public PosSmartDevices.Enum.PrintItemAlignment Alignment { get; set; }

    public bool Bold { get; set; }

    /// <summary>
    /// Not supported
    /// </summary>
    public bool Italic { get; set; }

    public PosSmartDevices.Enum.FontHeight FontHeight { get; set; }

    public PosSmartDevices.Enum.FontWidth FontWidth { get; set; }

    /// <summary>
    /// Every constructor sets this to Solid; LoadXml changes it only when a LinePattern element
    /// exists.
    /// </summary>
    public PosSmartDevices.Enum.LinePattern LineType { get; set; }

    /// <summary>
    /// Starts false, because no constructor sets it.
    /// </summary>
    public bool LineDoubled { get; set; }

    public PrintStyle()
      : this(PosSmartDevices.Enum.PrintItemAlignment.Left, false)
    {
    }

    public PrintStyle(PosSmartDevices.Enum.PrintItemAlignment Alignment, bool Bold)
      : this(Alignment, Bold, PosSmartDevices.Enum.FontHeight.FONT_HEIGHT_0, PosSmartDevices.Enum.FontWidth.FONT_WIDTH_0)
    {
    }

    /// <summary>
    /// Height and Width default to the smallest steps. LineDoubled and Italic are not set here, so
    /// they stay false.
    /// </summary>
    public PrintStyle(PosSmartDevices.Enum.PrintItemAlignment Alignment, bool Bold, PosSmartDevices.Enum.FontHeight Height = PosSmartDevices.Enum.FontHeight.FONT_HEIGHT_0, PosSmartDevices.Enum.FontWidth Width = PosSmartDevices.Enum.FontWidth.FONT_WIDTH_0)
    {
      this.Alignment = Alignment;
      this.Bold = Bold;
      FontHeight = Height;
      FontWidth = Width;

      LineType = PosSmartDevices.Enum.LinePattern.Solid;
    }

    #region Load

    /// <summary>
    /// Parses a whole XML text and reads the children of its root element. Null or empty text
    /// throws ArgumentNullException before parsing, and malformed XML throws from XDocument.Parse.
    /// </summary>
    public void LoadXml(string XmlStr)
    {
      if (string.IsNullOrEmpty(XmlStr))
        throw new ArgumentNullException("XmlStr");

      var Element = XDocument.Parse(XmlStr);

      // Boolean elements must read True or False in any letter case, and enum elements must name a
      // member, matched ignoring case. Any other value throws, and properties assigned earlier in
      // this method keep their new values.
      if (Element.Root.Element(ELEMENT_BOLD) != null)
        Bold = Convert.ToBoolean(Element.Root.Element(ELEMENT_BOLD).Value);

      if (Element.Root.Element(ELEMENT_TEXT_ALIGNMENT) != null)
        Alignment = (PosSmartDevices.Enum.PrintItemAlignment)Enum.Parse(typeof(PosSmartDevices.Enum.PrintItemAlignment), Element.Root.Element(ELEMENT_TEXT_ALIGNMENT).Value, true);

      if (Element.Root.Element(ELEMENT_LINE_PATTERN) != null)
        LineType = (PosSmartDevices.Enum.LinePattern)Enum.Parse(typeof(PosSmartDevices.Enum.LinePattern), Element.Root.Element(ELEMENT_LINE_PATTERN).Value, true);

      if (Element.Root.Element(ELEMENT_LINE_DOUBLED) != null)
        LineDoubled = Convert.ToBoolean(Element.Root.Element(ELEMENT_LINE_DOUBLED).Value);

      // FontSize is read twice, once for height and once for width, so both follow one value; for
      // example, FontSize 28 gives FONT_HEIGHT_2 and FONT_WIDTH_2.
      if (Element.Root.Element(ELEMENT_FONT_SIZE) != null)
        FontHeight = ToFontHeight(Convert.ToInt32(Element.Root.Element(ELEMENT_FONT_SIZE).Value));

      if (Element.Root.Element(ELEMENT_FONT_SIZE) != null)
        FontWidth = ToFontWidth(Convert.ToInt32(Element.Root.Element(ELEMENT_FONT_SIZE).Value));
    }

    /// <summary>
    /// Does the same reading as the string overload, but takes an element directly and looks at its
    /// own children instead of a document root.
    /// </summary>
    public void LoadXml(XElement StyleElement)
    {
      if (StyleElement.Element(ELEMENT_BOLD) != null)
        Bold = Convert.ToBoolean(StyleElement.Element(ELEMENT_BOLD).Value);

      if (StyleElement.Element(ELEMENT_TEXT_ALIGNMENT) != null)
        Alignment = (PosSmartDevices.Enum.PrintItemAlignment)Enum.Parse(typeof(PosSmartDevices.Enum.PrintItemAlignment), StyleElement.Element(ELEMENT_TEXT_ALIGNMENT).Value, true);

      if (StyleElement.Element(ELEMENT_LINE_PATTERN) != null)
        LineType = (PosSmartDevices.Enum.LinePattern)Enum.Parse(typeof(PosSmartDevices.Enum.LinePattern), StyleElement.Element(ELEMENT_LINE_PATTERN).Value, true);

      if (StyleElement.Element(ELEMENT_LINE_DOUBLED) != null)
        LineDoubled = Convert.ToBoolean(StyleElement.Element(ELEMENT_LINE_DOUBLED).Value);

      // With no FontSize child, both font properties keep their current values instead of being
      // reset.
      if (StyleElement.Element(ELEMENT_FONT_SIZE) != null)
        FontHeight = ToFontHeight(Convert.ToInt32(StyleElement.Element(ELEMENT_FONT_SIZE).Value));

      if (StyleElement.Element(ELEMENT_FONT_SIZE) != null)
        FontWidth = ToFontWidth(Convert.ToInt32(StyleElement.Element(ELEMENT_FONT_SIZE).Value));
    }

    /// <summary>
    /// Maps a point size to a height step: 1-12 gives step 0, 13-24 gives step 1, and each
    /// following six-point band adds one, up to 55-60 giving step 7.
    /// </summary>
    private PosSmartDevices.Enum.FontHeight ToFontHeight(int Height)
    {
      PosSmartDevices.Enum.FontHeight fontHeight = PosSmartDevices.Enum.FontHeight.FONT_HEIGHT_0;

      switch (Height)
      {
        // The first two bands are twelve points wide and the rest six, so 13 and 24 both give
        // FONT_HEIGHT_1, while 25 already gives FONT_HEIGHT_2.
        case int n when n >= 1 && n <= 12:
          fontHeight = PosSmartDevices.Enum.FontHeight.FONT_HEIGHT_0;
          break;

        case int n when n >= 13 && n <= 24:
          fontHeight = PosSmartDevices.Enum.FontHeight.FONT_HEIGHT_1;
          break;

        case int n when n >= 25 && n <= 30:
          fontHeight = PosSmartDevices.Enum.FontHeight.FONT_HEIGHT_2;
          break;

        case int n when n >= 31 && n <= 36:
          fontHeight = PosSmartDevices.Enum.FontHeight.FONT_HEIGHT_3;
          break;

        case int n when n >= 37 && n <= 42:
          fontHeight = PosSmartDevices.Enum.FontHeight.FONT_HEIGHT_4;
          break;

        case int n when n >= 43 && n <= 48:
          fontHeight = PosSmartDevices.Enum.FontHeight.FONT_HEIGHT_5;
          break;

        case int n when n >= 49 && n <= 54:
          fontHeight = PosSmartDevices.Enum.FontHeight.FONT_HEIGHT_6;
          break;

        case int n when n >= 55 && n <= 60:
          fontHeight = PosSmartDevices.Enum.FontHeight.FONT_HEIGHT_7;
          break;
      }

      // Sizes below 1 or above 60 match no case and keep the starting FONT_HEIGHT_0; for example,
      // 72 yields FONT_HEIGHT_0.
      return fontHeight;
    }

    /// <summary>
    /// Uses the same bands as ToFontHeight; for example, 40 falls in 37-42 and yields FONT_WIDTH_4.
    /// </summary>
    private PosSmartDevices.Enum.FontWidth ToFontWidth(int Width)
    {
      PosSmartDevices.Enum.FontWidth fontWidth = PosSmartDevices.Enum.FontWidth.FONT_WIDTH_0;

      switch (Width)
      {
        case int n when n >= 1 && n <= 12:
          fontWidth = PosSmartDevices.Enum.FontWidth.FONT_WIDTH_0;
          break;

        case int n when n >= 13 && n <= 24:
          fontWidth = PosSmartDevices.Enum.FontWidth.FONT_WIDTH_1;
          break;

        case int n when n >= 25 && n <= 30:
          fontWidth = PosSmartDevices.Enum.FontWidth.FONT_WIDTH_2;
          break;

        case int n when n >= 31 && n <= 36:
          fontWidth = PosSmartDevices.Enum.FontWidth.FONT_WIDTH_3;
          break;

        case int n when n >= 37 && n <= 42:
          fontWidth = PosSmartDevices.Enum.FontWidth.FONT_WIDTH_4;
          break;

        case int n when n >= 43 && n <= 48:
          fontWidth = PosSmartDevices.Enum.FontWidth.FONT_WIDTH_5;
          break;

        case int n when n >= 49 && n <= 54:
          fontWidth = PosSmartDevices.Enum.FontWidth.FONT_WIDTH_6;
          break;

        case int n when n >= 55 && n <= 60:
          fontWidth = PosSmartDevices.Enum.FontWidth.FONT_WIDTH_7;
          break;
      }

      // Zero, negative and over-60 sizes return FONT_WIDTH_0, the same result as a small size.
      return fontWidth;
    }

    #endregion Load
  }
}
