/*
 * Renders printable text into white Android bitmaps with Canvas and Paint, and is registered as
 * the Xamarin.Forms dependency for IDrowText. There are three drawing paths. ConvertTextAsBitmap
 * splits text into rows on '@' and draws them in a monospace face. DrowTextAsImage draws one
 * density-scaled line and returns it as PNG bytes. The PrintItemType overload splits text into
 * columns on COLUMN_SEPRATOR and rows on '\n': GetLineCount sizes its bitmap, ColumnPosition turns
 * per-type offsets into x anchors, and DrawTextOnCanvas draws each column from the top row down.
 * The instance fields lineHeight and totalHeight are shared between calls and are reset by the two
 * methods that use them, and each of the three rendering methods swallows exceptions and returns
 * whatever result it held at that point.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Graphics;
using Android.Widget;
using Java.Text;
using PosSmartDevices.Enum;
using PosSmartDevices.PageModels.Printing;
using PosSmartDevices.Printing;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Droid.Services.DrowText))]
namespace PosSmartDevices.Droid.Services
{
    public class DrowText : IDrowText
    {
         
        #region DOT_PARAMETERS
        private  const float DPI_80 = 80f;
        private  const float DPI_96 = 96f;
        private float dpi = DPI_80;
        /// <summary>
        /// Bitmap width for ConvertTextAsBitmap and the column overload (600 px); every column
        /// offset is a fraction of it.
        /// </summary>
        private int width = WIDTH_DPI_80;
        /// <summary>
        /// Bitmap height, reset to one row at the start of each drawing call and then set to
        /// lineHeight times the row count.
        /// </summary>
        private int totalHeight = DEFAULT_LINE_HEIGHT;
        /// <summary>
        /// Height of one text row (36 px); row i gets its baseline at lineHeight / 2 + lineHeight *
        /// i.
        /// </summary>
        private int lineHeight = DEFAULT_LINE_HEIGHT;
        /// <summary>
        /// Text size in pixels for the two fixed-size drawing paths (24).
        /// </summary>
        private float fontSize = DEFAULT_FONT_SIZE;
        private float rightPadding = DPI_80_RIGHT_PADDING;
        #endregion


        #region GLOBAL TEXT LAYOUT

        private  const int WIDTH_DPI_80 = 600;
        private  const int WIDTH_DPI_96 = 500;
        private  const float DEFAULT_FONT_SIZE = 24f;

        private  const int DEFAULT_LINE_HEIGHT = 36;

        private  const float DPI_80_RIGHT_PADDING = 20f;
        private  const float DPI_96_RIGHT_PADDING = 20f;

        #endregion
        
        /// <summary>
        /// Marker for a column with nothing to print. A whole text equal to it yields no bitmap,
        /// and a TextLineItem column equal to it is drawn as a blank space; comparisons ignore
        /// case.
        /// </summary>
        private const string PRINTASTABLE_EMPTY_COLUMN = "ZZZZZZZZZZ9999999999";
        /// <summary>
        /// Separates columns inside one text in the column overload and in GetLineCount; it
        /// contains '@', which ConvertTextAsBitmap on its own treats as a row break.
        /// </summary>
        private const string COLUMN_SEPRATOR = "ZZ@99";
        /// <summary>
        /// Row break inside a column; empty rows between breaks are dropped wherever it is split.
        /// </summary>
        private const char NEWLINE_SEPRATOR = '\n';

        #region PUBLIC METHOD

        /// <summary>
        /// Completes synchronously: ConvertTextAsBitmap runs on the caller's thread before the
        /// finished task is returned, and blank text yields null.
        /// </summary>
        public async Task<object> DrowTextAsBitmap(string Text, bool Bold, int Align)
        {

            Bitmap bitmap = ConvertTextAsBitmap(Text, Bold, Align);

            return bitmap;
        }

        /// <summary>
        /// The PNG of DrowTextAsImage. The line members, which only UWP calls, are stubs and
        /// always complete with null.
        /// </summary>
        Task<byte[]> IDrowText.DrowTextAsImageByteArray(string Text, bool Bold, int Align)
        {
            // The PNG is rendered before Task.FromResult wraps it, so the caller's thread does the
            // drawing; null comes back for blank text or a failed render.
            return Task.FromResult(DrowTextAsImage(Text, Bold, Align));
        } 

        Task<byte[]> IDrowText.DrowLineAsImageByteArray(string Text, bool Bold, int Align)
        {
            return Task.FromResult<byte[]>(null);
        }

        // Convert given string to Bit Map
        public Bitmap ConvertTextAsBitmap(string txt, bool Bold, int Align)
        {
            // Stays null for blank text, for a missing application context, and when CreateBitmap
            // itself throws.
            Bitmap image = null;

            if (string.IsNullOrEmpty(txt) || string.IsNullOrWhiteSpace(txt))
                return image;

            try
            {
                // Reset because the fields persist between calls; without this, an earlier
                // multi-row call would leave totalHeight too tall for a single row.
                totalHeight = lineHeight = DEFAULT_LINE_HEIGHT;

                var context = Application.Context;

                // Trimming first keeps surrounding spaces and newlines out of both the '@' split
                // and the drawn text.
                txt = txt.Trim().TrimEnd(NEWLINE_SEPRATOR);

                string[] lines = null;
                int linesCount = 0;

                // '@' separates rows and empty pieces are dropped, so "A@@B" gives 2 rows and a 72
                // px bitmap. A text of only '@' gives 0 rows and 0 height, which CreateBitmap
                // rejects; the catch below then leaves image null.
                if (txt.Contains('@'))
                {
                    // multiline
                    lines = txt.Split('@', StringSplitOptions.RemoveEmptyEntries);
                    linesCount = lines.Length;
                    totalHeight = (lineHeight * linesCount);
                }


                if (context != null)
                {
                    // Fixed at 1, so the text size is exactly fontSize pixels whatever the screen
                    // density, unlike DrowTextAsImage.
                    var density = 1;

                    Bitmap.Config conf = Bitmap.Config.Argb8888; // see other conf types
                    // 600 px wide by totalHeight, which is 36 px per row, e.g. 108 px for three
                    // rows.
                    image = Bitmap.CreateBitmap(width , totalHeight, conf); // this creates a MUTABLE bitmap

                    Canvas canvasToMeasureText = new Canvas(image);// the bitmap in which we have to draw
                    canvasToMeasureText.DrawColor(Color.White);


                    Paint paintToMeasureText = new Paint();
                    paintToMeasureText.SetStyle(Paint.Style.Fill);
                    paintToMeasureText.Color = Color.Black;
                    paintToMeasureText.AntiAlias = true;
                    paintToMeasureText.TextSize = density * fontSize; // in SP


                    float positionX = 0;
                    Paint.Align align;

                    // positionX is the anchor that Paint.Align measures from: 0 for the left edge,
                    // 300 for the centre, 600 for the right edge. Any value other than LEFT or
                    // CENTER draws right-aligned.
                    switch (Align)
                    {
                        case (int)PageAlignment.LEFT:
                            align = Paint.Align.Left;
                            positionX = 0;
                            break;
                        case (int)PageAlignment.CENTER:
                            align = Paint.Align.Center;
                            positionX = canvasToMeasureText.Width / 2;
                            break;
                        case (int)PageAlignment.RIGHT:
                        default:
                            align = Paint.Align.Right;
                            positionX = canvasToMeasureText.Width;
                            break;
                    }

                    paintToMeasureText.TextAlign = align;

                    TypefaceStyle bold = Bold ? TypefaceStyle.Bold : TypefaceStyle.Normal;
                    // Monospace here, while the column overload uses SansSerif.
                    Typeface tf = Typeface.Create(Typeface.Monospace, bold);
                    paintToMeasureText.SetTypeface(tf);

                    // Emboss effect with light direction {1, 5, 1}, ambient 0.5, specular 10 and
                    // blur radius 7.5.
                    EmbossMaskFilter embmFilter = new EmbossMaskFilter(new float[] { 1, 5, 1 }, 0.5f, 10, 7.5f);

                    paintToMeasureText.SetMaskFilter(embmFilter);

                    Rect bounds = new Rect();
                    paintToMeasureText.GetTextBounds(txt, 0, txt.Length, bounds);

                    paintToMeasureText.TextAlign = align;

                    // Row-by-row drawing needs at least two non-empty pieces; with one piece, as
                    // in "A@", the whole trimmed text is drawn, '@' included.
                    if (lines != null && linesCount > 1)
                    {
                        for (int i = 0; i < linesCount; i++)
                        {
                            // The first baseline sits at the middle of the first row and each later
                            // line is lineHeight lower. With 3 lines (108 px) the baselines are 18,
                            // 54 and 90.
                            canvasToMeasureText.DrawText(lines[i], positionX, lineHeight / 2 + lineHeight * i, paintToMeasureText);
                        }
                    }
                    else
                    {
                        // Baseline at half the bitmap height, 18 px in a 36 px bitmap, so glyphs
                        // rise above the middle and descenders fall below it.
                        canvasToMeasureText.DrawText(txt, positionX, canvasToMeasureText.Height / 2, paintToMeasureText);
                    }

                    MemoryStream stream = new MemoryStream();
                    image.Compress(Bitmap.CompressFormat.Png, 0, stream);
                }

            }
            catch (Exception ex)
            {
            }
            // Returned even when a later step threw, in which case it holds whatever was drawn
            // before the exception.
            return image;
        }

        // Convert String to Image
        public byte[] DrowTextAsImage(string txt, bool Bold, int Align)
        {
            // Remains null for blank text, a missing context, or any exception before the PNG is
            // copied out.
            byte[] buffer = null;
            if (string.IsNullOrEmpty(txt) || string.IsNullOrWhiteSpace(txt))
                return buffer;

            try
            {
                var context = Application.Context;

                txt = txt.Trim().TrimEnd(NEWLINE_SEPRATOR);

                if (context != null)
                {
                    // Display density scales both bitmap height and text size: at density 2 the
                    // bitmap is 500 x 60 px and the text 36 px.
                    var density = context.Resources.DisplayMetrics.Density;

                    Bitmap.Config conf = Bitmap.Config.Argb8888; // see other conf types

                    // Always 500 px wide (WIDTH_DPI_96) and 30 dp tall, independent of the width
                    // field; one line only, since neither '\n' nor '@' is split here.
                    Bitmap image = Bitmap.CreateBitmap(WIDTH_DPI_96, (int)Math.Ceiling(density * 30), Bitmap.Config.Argb8888); // this creates a MUTABLE bitmap

                    Canvas canvasToMeasureText = new Canvas(image);// the bitmap in which we have to draw
                    canvasToMeasureText.DrawColor(Color.White);


                    Paint paintToMeasureText = new Paint();
                    paintToMeasureText.SetStyle(Paint.Style.Fill);
                    paintToMeasureText.Color = Color.Black;
                    paintToMeasureText.AntiAlias = true;
                    paintToMeasureText.TextSize = density * 18;// in SP

                    Paint.Align align;

                    // Only CENTER is centred; LEFT and every other value are drawn right-aligned.
                    if (Align == (int)PageAlignment.CENTER)
                    {
                        align = Paint.Align.Center;
                    }
                    else
                    {
                        align = Paint.Align.Right;
                    }

                    paintToMeasureText.TextAlign = align;

                    TypefaceStyle bold = Bold ? TypefaceStyle.Bold : TypefaceStyle.Normal;
                    Typeface tf = Typeface.Create(Typeface.Monospace, bold);
                    paintToMeasureText.SetTypeface(tf);

                    EmbossMaskFilter embmFilter = new EmbossMaskFilter(new float[] { 1, 5, 1 }, 0.5f, 10, 7.5f);

                    paintToMeasureText.SetMaskFilter(embmFilter);


                    Rect bounds = new Rect();
                    // The measured text height is used below to centre the line vertically.
                    paintToMeasureText.GetTextBounds(txt, 0, txt.Length, bounds);


                    // x is 500 for right alignment or 250 for centre. The baseline is pushed below
                    // the middle by half the text's bounding height: at density 2 with a 26 px
                    // tall text it sits at 30 + 13 = 43, putting the glyph box roughly in the
                    // middle.
                    canvasToMeasureText.DrawText(txt, (align == Paint.Align.Right) ? canvasToMeasureText.Width : canvasToMeasureText.Width / 2,
                                                      canvasToMeasureText.Height / 2 + Math.Abs(bounds.Height()) / 2, paintToMeasureText);

                    MemoryStream stream = new MemoryStream();
                    // PNG is lossless, so the quality argument 0 is ignored.
                    image.Compress(Bitmap.CompressFormat.Png, 0, stream);
                    // buffer is set only here, so a failure anywhere earlier returns null.
                    buffer = stream.ToArray();
                }

            }
            catch (Exception ex)
            {
            }
            return buffer;
        }


        /// <summary>
        /// Height of the tight box that GetTextBounds reports for the whole string at the paint's
        /// current size and typeface.
        /// </summary>
        private float getTextHeight(string text, Paint paint)

        {

            Rect rect = new Rect();

            paint.GetTextBounds(text, 0, text.Length, rect);

            return rect.Height();

        }

        #endregion

        /// <summary>
        /// Lays the text out in a TextView at the given pixel size. AtMost caps the width so long
        /// text wraps, and the unspecified height spec lets the height grow to fit every wrapped
        /// line.
        /// </summary>
        private Xamarin.Forms.Size MeasureTextSize(string text, double width, double fontSize, Typeface fontName = null)
        {
            TextView tv = new TextView(Application.Context);
            tv.Typeface = fontName;
            tv.SetText(text, TextView.BufferType.Normal);
            tv.SetTextSize(Android.Util.ComplexUnitType.Px, (float)fontSize);
            var widthSpec = Android.Views.View.MeasureSpec.MakeMeasureSpec((int)width, Android.Views.MeasureSpecMode.AtMost);
            var heightSpec = Android.Views.View.MeasureSpec.MakeMeasureSpec(0, Android.Views.MeasureSpecMode.Unspecified);
            tv.Measure(widthSpec, heightSpec);
            return new Xamarin.Forms.Size(tv.MeasuredWidth, tv.MeasuredHeight);
        }

        Task<object> IDrowText.DrowLineAsBitmap(string Text, bool Bold, int Align)
        {
            return Task.FromResult<object>(null);
        }

        // Convert Given Printitem to Bitmap image
        public async Task<object> DrowTextAsBitmap(PrintItem printItem)
        {
            // A null item gives null, as does blank text inside the item.
            if (printItem == null)
                return null;

            // Maps the item onto the column overload. PrintType selects the layout,
            // Column1BoldStyle sets the weight of the first or only column, and Column21BoldStyle
            // that of the second TextTotal column; the Bitmap comes back as object.
            Bitmap bitmap = await DrowTextAsBitmap(printItem.PrintType, printItem.ItemValueString,
                                                   printItem.Column1BoldStyle, (int)printItem.Align, printItem.Column21BoldStyle);


            return bitmap;
        }

        // Convert Text To Bit Map
        public async Task<Bitmap> DrowTextAsBitmap(PrintItemType printItemType, string txt, bool Text1Bold, int Align, bool Text2Bold)
        {

            // Also returns null when the whole text is the empty-column marker, compared without
            // regard to case.
            if (string.IsNullOrEmpty(txt) || string.IsNullOrWhiteSpace(txt) || string.Compare(txt, PRINTASTABLE_EMPTY_COLUMN, true) == 0)
                return null;

            Bitmap bitmap = null;
            float resPosition = 0;
            float Position = 0;

            // Defaults only; the TextTotal, TextLineItem and TextFourColumns branches set their
            // own fractions before use.
            float DETAILWIDTH_PERC1 = 0.5f;
            float DETAILWIDTH_PERC2 = 0.33f;

            float detailWidthTwo = 0;
            float detailWidthTwoLeft = 0;

            // A multiplier of 1, so the text size is fontSize (24 px).
            float DETAILWIDTH_MINUS_PERC2 = 1;
            int linesCount = 0;
            string[] splitColumns = null;
            var seprator = StringSplitOptions.RemoveEmptyEntries;

            Paint.Align align;

            if (string.IsNullOrEmpty(txt) || string.IsNullOrWhiteSpace(txt))
                return bitmap;

            try
            {
                string exString;

                // Reset for the same reason as in ConvertTextAsBitmap: the fields keep the last
                // call's values.
                totalHeight = lineHeight = DEFAULT_LINE_HEIGHT;

                var context = Application.Context;

                txt = txt.Trim().TrimEnd(NEWLINE_SEPRATOR);

                // The height follows the tallest column. GetLineCount splits on the column
                // separator, then on '\n', and keeps the largest row count, so a text of
                // "Item\nsize", COLUMN_SEPRATOR and "5.00" has 2 rows and totalHeight 72.
                linesCount = GetLineCount(txt);
                totalHeight = (lineHeight * linesCount);


                if (context != null)
                {
                    Bitmap.Config conf = Bitmap.Config.Argb8888; // see other conf types

                    // 600 px wide; every column offset below is a fraction of this width.
                    bitmap = Bitmap.CreateBitmap(width, totalHeight, conf); // this creates a MUTABLE bitmap

                    Canvas canvas = new Canvas(bitmap);// the bitmap in which we have to draw
                    canvas.DrawColor(Color.White);


                    Paint paintToMeasureText = new Paint();
                    paintToMeasureText.SetStyle(Paint.Style.Fill);
                    paintToMeasureText.Color = Color.Black;
                    paintToMeasureText.AntiAlias = true;
                    paintToMeasureText.TextSize = DETAILWIDTH_MINUS_PERC2 * fontSize;// in SP


                    // resPosition is the first column's anchor and the point from which
                    // ColumnPosition offsets the others; Align values other than LEFT and CENTER
                    // fall back to right.
                    switch (Align)
                    {
                        case (int)PageAlignment.LEFT:
                            align = Paint.Align.Left;
                            resPosition = 0;
                            break;
                        case (int)PageAlignment.CENTER:
                            align = Paint.Align.Center;
                            resPosition = canvas.Width / 2;
                            break;
                        case (int)PageAlignment.RIGHT:
                        default:
                            align = Paint.Align.Right;
                            resPosition = canvas.Width;
                            break;
                    }

                    // One alignment applies to every column, so each column's x is its left edge,
                    // centre or right edge alike.
                    paintToMeasureText.TextAlign = align;

                    Rect bounds = new Rect();
                    paintToMeasureText.GetTextBounds(txt, 0, txt.Length, bounds);

                    // Item types not listed here draw nothing, leaving a white bitmap of the
                    // computed height.
                    switch (printItemType)
                    {


                        // The text is drawn whole at the anchor, with its '\n' rows handled by
                        // DrawTextOnCanvas.
                        case PrintItemType.TextSingleColumn:
                        case PrintItemType.LineBreak:
                            {
                                TypefaceStyle bold = Text1Bold ? TypefaceStyle.Bold : TypefaceStyle.Normal;
                                Typeface tf = Typeface.Create(Typeface.SansSerif, bold);
                                paintToMeasureText.SetTypeface(tf);

                                DrawTextOnCanvas(resPosition, txt, canvas, paintToMeasureText, bounds.Height());
                                break;
                            }

                        case PrintItemType.TextTwoColumns:
                            {

                                TypefaceStyle bold = Text1Bold ? TypefaceStyle.Bold : TypefaceStyle.Normal;
                                Typeface tf = Typeface.Create(Typeface.SansSerif, bold);
                                paintToMeasureText.SetTypeface(tf);

                                // Empty pieces are dropped, so a text that starts with the
                                // separator loses its first column and the remaining ones shift
                                // left.
                                splitColumns = txt.Split(COLUMN_SEPRATOR, seprator);
                                if (splitColumns != null && splitColumns.Length > 0)
                                {
                                    DrawTextOnCanvas(resPosition, splitColumns[0], canvas, paintToMeasureText, bounds.Height());
                                    if (splitColumns.Length > 1)
                                    {
                                        // The second column is anchored at the middle (300 px)
                                        // whatever Align is: with right alignment it ends at 300,
                                        // with left alignment it starts there.
                                        DrawTextOnCanvas(width / 2, splitColumns[1], canvas, paintToMeasureText, bounds.Height());
                                    }
                                }
                                else
                                {
                                    // Reached when the text is made of separators only, such as
                                    // COLUMN_SEPRATOR alone; the raw text is then drawn.
                                    DrawTextOnCanvas(resPosition, txt, canvas, paintToMeasureText, bounds.Height());
                                }
                                break;
                            }


                        case PrintItemType.TextTotal:
                            {

                                TypefaceStyle bold = Text1Bold ? TypefaceStyle.Bold : TypefaceStyle.Normal;
                                Typeface tf = Typeface.Create(Typeface.SansSerif, bold);
                                paintToMeasureText.SetTypeface(tf);

                                DETAILWIDTH_PERC1 = 0.4f;
                                DETAILWIDTH_PERC2 = 0.33f;

                                detailWidthTwo = width * DETAILWIDTH_PERC1;

                                // The offset is 240 + 2 * (360 * 0.33) = 477.6, so the second
                                // column lands at 477.6 for LEFT, 300 - 238.8 = 61.2 for CENTER
                                // and 600 - 477.6 = 122.4 for RIGHT. Columns after the second are
                                // ignored.
                                detailWidthTwoLeft = (width - detailWidthTwo) * DETAILWIDTH_PERC2;



                                splitColumns = txt.Split(COLUMN_SEPRATOR, seprator);
                                if (splitColumns != null && splitColumns.Length > 0)
                                {
                                    DrawTextOnCanvas(resPosition, splitColumns[0], canvas, paintToMeasureText, bounds.Height());

                                    if (splitColumns.Length > 1)
                                    {
                                        // The typeface is switched only after the first column is
                                        // drawn, so the first keeps Text1Bold and the second takes
                                        // Text2Bold.
                                        bold = Text2Bold ? TypefaceStyle.Bold : TypefaceStyle.Normal;
                                        tf = Typeface.Create(Typeface.SansSerif, bold);
                                        paintToMeasureText.SetTypeface(tf);

                                        // With LEFT the offset is added from x = 0. Otherwise it
                                        // is subtracted from the anchor, halved for CENTER (300)
                                        // so the value stays inside the bitmap.
                                        DrawTextOnCanvas(ColumnPosition(Align, resPosition, detailWidthTwo + (detailWidthTwoLeft * 2)),
                                                            splitColumns[1], canvas, paintToMeasureText, bounds.Height());
                                    }
                                }
                                else
                                {
                                    DrawTextOnCanvas(resPosition, txt, canvas, paintToMeasureText, bounds.Height());
                                }

                                break;
                            }


                        case PrintItemType.TextLineItem:
                            {

                                // One weight, Text1Bold, covers all four columns of a line item.
                                TypefaceStyle bold = Text1Bold ? TypefaceStyle.Bold : TypefaceStyle.Normal;
                                Typeface tf = Typeface.Create(Typeface.SansSerif, bold);
                                paintToMeasureText.SetTypeface(tf);

                                DETAILWIDTH_PERC1 = 0.4f;
                                DETAILWIDTH_PERC2 = 0.33f;

                                detailWidthTwo = 0;
                                detailWidthTwoLeft = 0;

                                // DescList column offsets from the anchor with width 600: 0, 240,
                                // 358.8 and 477.6 px, halved for CENTER. Any columns beyond the fourth are ignored.
                                detailWidthTwo = width * DETAILWIDTH_PERC1;

                                detailWidthTwoLeft = (width - detailWidthTwo) * DETAILWIDTH_PERC2;



                                splitColumns = txt.Split(COLUMN_SEPRATOR, seprator);
                                if (splitColumns != null && splitColumns.Length > 0)
                                {
                                    // The marker keeps its slot in the split, because only empty
                                    // pieces are dropped. Drawing it as a single space prints this
                                    // column blank while later columns stay in their positions.
                                    if (string.Compare(splitColumns[0], PRINTASTABLE_EMPTY_COLUMN, true) == 0)
                                        exString = " ";
                                    else
                                        exString = splitColumns[0];

                                    DrawTextOnCanvas(resPosition, exString, canvas, paintToMeasureText, bounds.Height());


                                    if (splitColumns.Length > 1)
                                    {
                                        // With RIGHT alignment this is 600 - 240 = 360, where the
                                        // second column ends; with CENTER it is 300 - 120 = 180.
                                        Position = ColumnPosition(Align, resPosition, detailWidthTwo);

                                        if (string.Compare(splitColumns[1], PRINTASTABLE_EMPTY_COLUMN, true) == 0)
                                            exString = " ";
                                        else
                                            exString = splitColumns[1];

                                        DrawTextOnCanvas(Position, exString, canvas, paintToMeasureText, bounds.Height());
                                    }

                                    if (splitColumns.Length > 2)
                                    {
                                        Position = ColumnPosition(Align, resPosition, detailWidthTwo + detailWidthTwoLeft);

                                        if (string.Compare(splitColumns[2], PRINTASTABLE_EMPTY_COLUMN, true) == 0)
                                            exString = " ";
                                        else
                                            exString = splitColumns[2];

                                        DrawTextOnCanvas(Position, exString, canvas, paintToMeasureText, bounds.Height());
                                    }
                                    if (splitColumns.Length > 3)
                                    {
                                        Position = ColumnPosition(Align, resPosition, detailWidthTwo + (detailWidthTwoLeft * 2));

                                        if (string.Compare(splitColumns[3], PRINTASTABLE_EMPTY_COLUMN, true) == 0)
                                            exString = " ";
                                        else
                                            exString = splitColumns[3];

                                        DrawTextOnCanvas(Position, exString, canvas, paintToMeasureText, bounds.Height());
                                    }
                                }
                                else
                                {
                                    DrawTextOnCanvas(resPosition, txt, canvas, paintToMeasureText, bounds.Height());
                                }
                                break;
                            }


                        case PrintItemType.TextFourColumns:
                            {

                                // All columns share Text1Bold; Text2Bold is not read in this
                                // layout.
                                TypefaceStyle bold = Text1Bold ? TypefaceStyle.Bold : TypefaceStyle.Normal;
                                Typeface tf = Typeface.Create(Typeface.SansSerif, bold);
                                paintToMeasureText.SetTypeface(tf);

                                DETAILWIDTH_PERC2 = 0.25f;
                                detailWidthTwoLeft = 0;


                                // Table columns sit at 0, 150, 300 and 450 px from the anchor (a
                                // quarter of 600 each, halved for CENTER). Columns beyond the fourth are dropped.
                                detailWidthTwoLeft = width * DETAILWIDTH_PERC2;

                                Position = 0;

                                splitColumns = txt.Split(COLUMN_SEPRATOR, seprator);
                                if (splitColumns != null && splitColumns.Length > 0)
                                {
                                    DrawTextOnCanvas(resPosition, splitColumns[0], canvas, paintToMeasureText, bounds.Height());


                                    if (splitColumns.Length > 1)
                                    {
                                        // detailWidthTwoLeft is 150 here, so the second column
                                        // sits at 150 for LEFT, 225 for CENTER and 450 for RIGHT.
                                        Position = ColumnPosition(Align, resPosition, detailWidthTwoLeft);
                                        DrawTextOnCanvas(Position, splitColumns[1], canvas, paintToMeasureText, bounds.Height());
                                    }
                                    if (splitColumns.Length > 2)
                                    {
                                        Position = ColumnPosition(Align, resPosition, detailWidthTwoLeft * 2);
                                        DrawTextOnCanvas(Position, splitColumns[2], canvas, paintToMeasureText, bounds.Height());
                                    }
                                    if (splitColumns.Length > 3)
                                    {
                                        Position = ColumnPosition(Align, resPosition, detailWidthTwoLeft * 3);
                                        DrawTextOnCanvas(Position, splitColumns[3], canvas, paintToMeasureText, bounds.Height());
                                    }
                                }
                                else
                                {
                                    DrawTextOnCanvas(resPosition, txt, canvas, paintToMeasureText, bounds.Height());
                                }
                                break;
                            }

                    }
                }
            }
            catch (Exception ex)
            {
            }
            // A failure after the bitmap exists returns it with whatever columns were already
            // drawn; a failure before that leaves null.
            return bitmap;
        }

        // Draw string on canvas 
        private void DrawTextOnCanvas(float x, string txt, Canvas canvas, Paint paint, int rectHeight)
        {
            string[] splitLines;
            int count = 0;
            var seprator = StringSplitOptions.RemoveEmptyEntries;

            // x is read through the paint's TextAlign. Every column starts at the top row, so
            // multi-row columns line up row by row with their neighbours.
            if (txt.Contains(NEWLINE_SEPRATOR)) // NEW-LINE
            {
                // Empty rows are dropped, as in GetLineCount, so "a\n\nb" takes 2 rows in both
                // places and fits the bitmap height.
                splitLines = txt.Split(NEWLINE_SEPRATOR, seprator);
                count = splitLines.Length;
                for (int i = 0; i < count; i++)
                {
                    canvas.DrawText(splitLines[i], x, lineHeight / 2 + lineHeight * i, paint);
                }
                return;
            }
            // A single row gets the first-row baseline, 18 px with a 36 px row.
            canvas.DrawText(txt, x, lineHeight / 2, paint);
        }

        // Column anchor at the given offset from the alignment anchor
        private float ColumnPosition(int Align, float resPosition, float offset)
        {
            // Example with offset 150 and the anchors the column overload computes: LEFT gives 0 +
            // 150 = 150, CENTER 300 - 75 = 225, and any other value 600 - 150 = 450.
            if (Align == (int)PageAlignment.LEFT)
                return resPosition + offset;
            if (Align == (int)PageAlignment.CENTER)
                return resPosition - offset / 2;
            return resPosition - offset;
        }

        // Get line counts
        private int GetLineCount(string text)
        {
            string[] splitLines;
            string[] multilines;
            int totalLines = 0;
            var seprator = StringSplitOptions.RemoveEmptyEntries;

            // Blank text counts as zero rows; the column overload has already returned before
            // calling with such text.
            if (string.IsNullOrEmpty(text) || string.IsNullOrWhiteSpace(text))
                return totalLines;

            try
            {
                // Starts at 1, so a text whose pieces are all empty still gets one row.
                totalLines = 1;
                // Example: "a\nb\nc", COLUMN_SEPRATOR, then "d" gives pieces with 3 and 1 rows, so
                // 3 is returned.
                splitLines = text.Split(COLUMN_SEPRATOR, seprator);

                if (splitLines != null && splitLines.Length > 0)
                {
                    foreach (String line in splitLines)
                    {
                        multilines = line.Split(NEWLINE_SEPRATOR, seprator);
                        if (multilines != null && multilines.Length > 0)
                        {
                            if (totalLines < multilines.Length)
                                totalLines = multilines.Length;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure falls back to a single row.
                totalLines = 1;
            }
            return totalLines;
        }
    }
}
