/*
 * Builds an ESC/POS byte stream for a receipt printer reached over TCP and sends it in one write.
 * Print walks the PrintItem list: text rows are drawn into a white Android bitmap with a column
 * layout, round-tripped through PNG, and reduced by SkiaSharp to a row-major array of dark-pixel
 * bits. Barcodes come from ZXing as bitmaps and follow the same bit-array path, and image files
 * are read from disk. GetImageBytes turns each bit array into 24-dot bands of bit-image commands.
 * The width and line fields are instance state that Print and DrowTextAsBitmap set and the drawing
 * helpers read.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using PosSmartDevices.Common;
using PosSmartDevices.Enum;
using PosSmartDevices.PageModels.Printing;
using SkiaSharp;
using SkiaSharp.Views.Android;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ZXing;
using ZXing.Common;
using ZXing.Mobile;
using Bitmap = Android.Graphics.Bitmap;
using BitArray = System.Collections.BitArray;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Droid.Services.PrintNetwork))]
namespace PosSmartDevices.Droid.Services
{
    public class PrintNetwork : IPrintNewworkService
    {
        const float DPI_80 = 80f;
        const float DPI_96 = 96f;
        /// <summary>
        /// Bitmap widths in pixels. The width field starts at 600, Print sets it to 500 before
        /// drawing, and the barcode writer always uses 500.
        /// </summary>
        const int WIDTH_DPI_80 = 600;
        const int WIDTH_DPI_96 = 500;
        const float DEFAULT_FONT_SIZE = 17f;
        /// <summary>
        /// Two uses: the pixel height of each text line when a row bitmap is sized, and the band
        /// height that GetImageBytes steps by and sets as line spacing. Each band column is written
        /// as exactly three bytes (24 dots), so the value and that layout must match.
        /// </summary>
        const int DEFAULT_LINE_HEIGHT = 24;
        const float DPI_80_RIGHT_PADDING = 20f;
        const float DPI_96_RIGHT_PADDING = 20f;
        /// <summary>
        /// Marker text for an empty column, compared case-insensitively. A whole row equal to it
        /// draws nothing, and inside a line item a column equal to it prints as a space.
        /// </summary>
        const string  PRINTASTABLE_EMPTY_COLUMN = "ZZZZZZZZZZ9999999999";
        /// <summary>
        /// Separates the columns inside one item's text. A newline inside a column starts another
        /// line of that column.
        /// </summary>
        const string COLUMN_SEPRATOR = "ZZ@99";
        const char NEWLINE_SEPRATOR = '\n';

        /// <summary>
        /// Shared drawing state. Print sets width and rightPadding on each call, and
        /// DrowTextAsBitmap sets lineHeight and totalHeight, so calls on one instance see each
        /// other's values. A row drawn before any Print call uses the 600-pixel default width.
        /// </summary>
        float dpi = DPI_80;
        int width = WIDTH_DPI_80;
        int totalHeight = DEFAULT_LINE_HEIGHT;

        int lineHeight = DEFAULT_LINE_HEIGHT;

        float fontSize = DEFAULT_FONT_SIZE;
        float rightPadding = DPI_80_RIGHT_PADDING;

        /// <summary>
        /// Bytes that open the cash drawer, sent alone by OpenCashDrawer or placed ahead of a
        /// receipt by Print.
        /// </summary>
        byte[] openDrawerCmd = new byte[] { 0x1B, 0x70, 0x00, 0x19, 0xFA };
        
        /// <summary>
        /// Connects, sends the drawer bytes once and closes the socket when the using block ends. A
        /// failed connect shows an alert and sends nothing; an exception from Send propagates to
        /// the caller.
        /// </summary>
        public void OpenCashDrawer(string ipAddress,int port)
        {
            List<byte> outputList = new List<byte>();

            // Five seconds, applied as both the send and receive timeout (5000 ms).
            TimeSpan duration = TimeSpan.FromSeconds(5.0);

            using (var socket = new Socket(SocketType.Stream, ProtocolType.Tcp)
            {
                SendTimeout = (int)duration.TotalMilliseconds,
                ReceiveTimeout = (int)duration.TotalMilliseconds
            })
            {
                try
                {
                    socket.Connect(ipAddress, port);
                }
                catch (Exception um)
                {
                    AlertManager.DisplayAlert("Error", $"Unable to connect to The Network Printer:{ipAddress}:{port}", "Ok");
                    return;
                }
                outputList.AddRange(openDrawerCmd);
                socket.Send(outputList.ToArray());
            }
        }
        

        /// <summary>
        /// Declared async void, so callers cannot await it. The OpenCashDrawer flag decides whether
        /// the drawer bytes lead the output.
        /// </summary>
        public async void Print(string ipAddress,int port,List<PrintItem> linesToPrint, float dpi,bool OpenCashDrawer)
        {
            byte[] cutCommand = { 0x1D, 0x56, 0x01 };
            byte[] newLineCommand = { 0x0A };
            List<byte> outputList = new List<byte>();

            TimeSpan duration = TimeSpan.FromSeconds(5.0);
            int len = 0;
            // The dpi argument is stored, but the layout width is set to 500 pixels on every call
            // regardless of it.
            this.dpi = dpi;
            width = WIDTH_DPI_96;
            rightPadding = DPI_96_RIGHT_PADDING;
            // The socket lives for the whole build: it connects first, the bytes are assembled in
            // memory and sent in one Send at the end, and the using block closes it on every path.
            using (var socket = new Socket(SocketType.Stream, ProtocolType.Tcp)
            {
                SendTimeout = (int)duration.TotalMilliseconds,
                ReceiveTimeout = (int)duration.TotalMilliseconds
            })
            {
                try
                {
                    socket.Connect(ipAddress, port);
                }
                catch (Exception um)
                {
                    AlertManager.DisplayAlert("Error", $"Unable to connect to The Network Printer:{ipAddress}:{port}", "Ok");
                    return;
                }
                // Drawer bytes go first in the buffer, so the drawer opens before any of the
                // receipt is printed.
                if (OpenCashDrawer)
                {
                    outputList.AddRange(openDrawerCmd);
                }
                foreach (PrintItem item in linesToPrint)
                {
                    switch (item.PrintType)
                    {
                        case PrintItemType.TextSingleColumn:
                        case PrintItemType.TextTwoColumns:
                        case PrintItemType.TextTotal:
                        case PrintItemType.TextLineItem:
                        case PrintItemType.TextFourColumns:
                            // Text rows become PNG bytes and then a bit image. A null result
                            // (blank text, the empty-column marker or a drawing failure) adds
                            // nothing for the row, so it takes no paper.
                            byte[] txt = await DrowTextAsStream(item.PrintType,item.ItemValueString, item.Column1BoldStyle, (int)item.Align, item.Column21BoldStyle);
                            if (txt != null)
                            {
                                outputList.AddRange(GetImageBytes(txt));
                            }
                            break;
                        case PrintItemType.Barcode:
                            // A Code 128 bitmap of 500 by 150 pixels. With 24-dot bands this makes
                            // seven bands; the last covers rows 144 to 167, and rows past 149 are
                            // padded blank.
                            var barcode = convertBarcodeToSKBitmap(item.ItemValueString);
                            if (barcode != null)
                            {
                                outputList.AddRange(GetBarcodeBytes(barcode));
                                // Centres the readable value in 40 characters. An 8-character
                                // value gets (40 - 8) / 2 = 16 spaces on each side, and a value of
                                // 40 or more characters gets no padding. ASCII encoding turns any
                                // non-ASCII character into '?'.
                                len = Math.Max(0, (40 - item.ItemValueString.Length) / 2);
                                outputList.AddRange(Encoding.ASCII.GetBytes(string.Empty.PadLeft(len) + item.ItemValueString + string.Empty.PadRight(len)));
                                // These caption lines use the 30-dot line spacing that
                                // GetImageBytes leaves set after the barcode image.
                                outputList.AddRange(newLineCommand);
                                outputList.AddRange(newLineCommand);
                            }
                            break;
                        case PrintItemType.Image:
                            // Rows listed by item type keep the default PrintType, Image; their
                            // ItemType tells a drawn text line, a barcode or a line break from an
                            // image file.
                            if (item.ItemType == PrintSectionItemType.ImageStream)
                            {
                                if (item.ItemValueByteArray != null)
                                    outputList.AddRange(GetImageBytes(item.ItemValueByteArray));
                                break;
                            }
                            if (item.ItemType == PrintSectionItemType.Barcode)
                                goto case PrintItemType.Barcode;
                            if (item.ItemType == PrintSectionItemType.LineBreak)
                                goto case PrintItemType.LineBreak;
                            // Any other image row treats ItemValueString as a file path, and a
                            // blank path adds nothing. GetImageBytes builds its whole array before
                            // AddRange, so if reading or decoding throws, the catch skips the item
                            // without leaving partial bytes.
                            Stream stm=null;
                            try
                            {
                                if (!String.IsNullOrEmpty(item.ItemValueString) && !String.IsNullOrWhiteSpace(item.ItemValueString))
                                {
                                    stm = File.OpenRead(item.ItemValueString);
                                    outputList.AddRange(GetImageBytes(stm));
                                    outputList.AddRange(newLineCommand);
                                }
                                
                            }
                            catch(Exception um)
                            {

                            }
                            finally
                            {
                                if (stm!=null)
                                {
                                    stm.Dispose();
                                    stm.Close();
                                }
                            }
                            break;
                        case PrintItemType.LineBreak:
                            // Line-break rows send their text as raw UTF-8 followed by one line
                            // feed, rather than being drawn as images.
                            outputList.AddRange(Encoding.UTF8.GetBytes(item.ItemValueString));
                            outputList.AddRange(newLineCommand);
                            break;
                    }
                }
                // After all items, five line feeds advance the paper before the cut command, so
                // the cut falls below the last printed line.
                outputList.AddRange(newLineCommand);
                outputList.AddRange(newLineCommand);

                outputList.AddRange(newLineCommand);
                outputList.AddRange(newLineCommand);
                outputList.AddRange(newLineCommand);
                outputList.AddRange(cutCommand);
                try
                {
                    // This is the only write of receipt data. A failure shows an alert, and the
                    // using block still closes the socket.
                    socket.Send(outputList.ToArray());
                }
                catch (Exception um)
                {
                    AlertManager.DisplayAlert("Error", $"Unable to send to The Network Printer:{ipAddress}:{port}", "Ok");
                }
            }
        }


        public void PrintImage(string ipAddress,int port,List<PrintItem> printItems)
        {
        }

        /// <summary>
        /// ZXing draws the text as a Code 128 Android bitmap at the size in the options.
        /// SkiaSharp's Android helpers convert it to an SKBitmap so that GetBitmapBarcodeData can
        /// read its pixels.
        /// </summary>
        private SKBitmap convertBarcodeToSKBitmap(string text)
        {
            var writer = new ZXing.Mobile.BarcodeWriter()
            {
                Format = ZXing.BarcodeFormat.CODE_128,
                Options = new ZXing.Common.EncodingOptions
                {
                    Width = WIDTH_DPI_96,
                    Height = 150
                }
            };

            Bitmap bmp = writer.Write(text);

            SKBitmap skBmp = bmp.ToSKBitmap();

            return skBmp;
        }

        /// <summary>
        /// Renders the row with DrowTextAsBitmap and encodes it as PNG; Android ignores the quality
        /// argument for lossless PNG. When the bitmap is null, Compress throws and the catch
        /// absorbs it, so the method returns null. Any other failure also gives null.
        /// </summary>
        public async Task<byte[]> DrowTextAsStream(PrintItemType printItemType, string txt, bool Text1Bold, int Align,bool Text2Bold)
        {
            Bitmap bmp = null;
            byte[] BitmapStream = null;
            try
            {
                Bitmap bitmp= await DrowTextAsBitmap(printItemType, txt, Text1Bold, Align, Text2Bold);
                bmp = bitmp;
                using (var ms = new MemoryStream())
                {
                    bmp.Compress(Bitmap.CompressFormat.Png, 0, ms);
                    BitmapStream = ms.ToArray();
                    return BitmapStream;
                }

            }
            catch (Exception um)
            {

            }
            return BitmapStream;
        }

        /// <summary>
        /// Draws one text row as black, antialiased 17-pixel text on a white ARGB bitmap, width
        /// pixels wide and 24 pixels tall per line, laying out columns by item type. It contains no
        /// await, so it runs synchronously. It returns null for blank text, the marker row, a
        /// missing application context, or a failure before the bitmap exists.
        /// </summary>
        public async Task<Bitmap> DrowTextAsBitmap(PrintItemType printItemType, string txt,bool Text1Bold,int Align,bool Text2Bold)
        {
            if (string.IsNullOrEmpty(txt) || string.IsNullOrWhiteSpace(txt) || string.Compare(txt, PRINTASTABLE_EMPTY_COLUMN, true) == 0)
            {
                return null;
            }
            Bitmap bmp = null;
            Android.Graphics.Paint.Align align;
            TypefaceStyle bold;
            Typeface tf;
            Rect rect = null;
            Bitmap.Config conf = null;
            float alignedWidth;
            float wid1=0.50f;
            float wid2=0.33f;
            float addedWidth = 0.0f;
            float actualWidth = 0.0f;
            int lineCount = 0;
            string[] lines = null;
            string[] columnLimeAry = null;
            string strValue;
            float fontScale = 1;

            StringSplitOptions strOptions = StringSplitOptions.RemoveEmptyEntries;

            if (String.IsNullOrEmpty(txt) || String.IsNullOrWhiteSpace(txt))
            {
                return bmp;
            }

            try
            {
                // Both line fields are reset for each row; DrawTextOnCanvas reads lineHeight for
                // its baselines.
                lineHeight = totalHeight = DEFAULT_LINE_HEIGHT;

                Context context = Android.App.Application.Context;
                txt = txt.Trim().TrimEnd(NEWLINE_SEPRATOR);
                // Height follows the tallest column. Columns "Coffee", newline, "Large" and "3.50"
                // give 2 lines, so the bitmap is 48 pixels tall.
                lineCount = GetLineCount(txt);
                totalHeight = lineHeight * lineCount;

                if (context != null)
                {
                    conf = Bitmap.Config.Argb8888;
                    bmp = Bitmap.CreateBitmap(width, totalHeight, conf);

                    Canvas canvas = new Canvas(bmp);
                    canvas.DrawColor(Color.White);
                    Android.Graphics.Paint paint = new Android.Graphics.Paint();
                    paint.SetStyle(Paint.Style.Fill);

                    paint.Color = Color.Black;
                    paint.AntiAlias = true;

                    paint.TextSize = fontScale * fontSize;

                    // Align picks the anchor x and the paint alignment. 0 puts the text's left
                    // edge at 0, 1 puts its centre at width / 2 (250 when width is 500), and any
                    // other value puts its right edge at width (500). Later columns are placed
                    // relative to this anchor.
                    switch (Align)
                    {
                        case 0:
                            {
                                align = Paint.Align.Left;
                                alignedWidth = 0;
                                break;
                            }
                        case 1:
                            {
                                align = Paint.Align.Center;
                                alignedWidth = canvas.Width / 2;
                                break;
                            }
                        default:
                            {
                                align = Paint.Align.Right;
                                alignedWidth = canvas.Width;
                                break;
                            }
                    }
                    paint.TextAlign = align;

                    rect = new Rect();
                    paint.GetTextBounds(txt, 0, txt.Length, rect);

                    // Item types not listed here, such as Barcode, leave the bitmap blank white.
                    switch (printItemType)
                    {
                        default:
                            {
                                break;
                            }
                        case PrintItemType.TextSingleColumn:
                        // In Print, LineBreak rows are sent as raw text rather than drawn, so only
                        // single-column rows arrive here by that path.
                        case PrintItemType.LineBreak:
                            {
                                bold = (Text1Bold) ? TypefaceStyle.Bold : TypefaceStyle.Normal;
                                tf = Typeface.Create(Typeface.SansSerif, bold);
                                paint.SetTypeface(tf);
                                DrawTextOnCanvas(alignedWidth, txt, canvas, paint, rect.Height());
                                break;
                            }
                        case PrintItemType.TextTwoColumns:
                            {

                                bold = (Text1Bold) ? TypefaceStyle.Bold : TypefaceStyle.Normal;
                                tf = Typeface.Create(Typeface.SansSerif, bold);
                                paint.SetTypeface(tf);

                                // RemoveEmptyEntries drops empty columns, so a row that starts
                                // with the separator puts its only text in the first slot. If the
                                // text is nothing but separators, the array is empty and the raw
                                // text is drawn instead.
                                columnLimeAry = txt.Split(COLUMN_SEPRATOR, strOptions);

                                if (columnLimeAry != null && columnLimeAry.Length > 0)
                                {
                                    DrawTextOnCanvas(alignedWidth, columnLimeAry[0], canvas, paint, rect.Height());
                                    if (columnLimeAry.Length > 1)
                                    {
                                        // The second column is anchored at a fixed width / 2
                                        // (250), not through ColumnPosition. With left alignment
                                        // it starts there, and with right alignment its right edge
                                        // sits there.
                                        DrawTextOnCanvas((width / 2), columnLimeAry[1], canvas, paint, rect.Height());
                                    }
                                }
                                else
                                {
                                    DrawTextOnCanvas(alignedWidth, txt, canvas, paint, rect.Height());
                                }
                                break;
                            }
                        case PrintItemType.TextTotal:
                            {

                                bold = (Text1Bold) ? TypefaceStyle.Bold : TypefaceStyle.Normal;
                                tf = Typeface.Create(Typeface.SansSerif, bold);
                                paint.SetTypeface(tf);

                                wid1 = 0.50f;
                                wid2 = 0.33f;
                                // With width 500, addedWidth = 250 and actualWidth = (500 - 250) *
                                // 0.33 = 82.5, so the second column sits at offset 250 + 165 =
                                // 415. That is x 415 when left-aligned, 500 - 415 = 85 when
                                // right-aligned, and 250 - 207.5 = 42.5 when centred.
                                addedWidth = width * wid1;
                                actualWidth = (width - addedWidth) * wid2;

                                columnLimeAry = txt.Split(COLUMN_SEPRATOR, strOptions);

                                if (columnLimeAry != null && columnLimeAry.Length > 0)
                                {
                                    DrawTextOnCanvas(alignedWidth, columnLimeAry[0], canvas, paint, rect.Height());
                                    if (columnLimeAry.Length > 1)
                                    {
                                        // Only the second column of a total row switches to the
                                        // Text2Bold style.
                                        bold = (Text2Bold) ? TypefaceStyle.Bold : TypefaceStyle.Normal;
                                        tf = Typeface.Create(Typeface.SansSerif, bold);
                                        paint.SetTypeface(tf);
                                        DrawTextOnCanvas(ColumnPosition(Align, alignedWidth, addedWidth + (actualWidth * 2)), columnLimeAry[1], canvas, paint, rect.Height());
                                    }

                                }
                                else
                                {
                                    DrawTextOnCanvas(alignedWidth, txt, canvas, paint, rect.Height());
                                }
                                break;
                            }
                        case PrintItemType.TextLineItem:
                            {

                                bold = (Text1Bold) ? TypefaceStyle.Bold : TypefaceStyle.Normal;
                                tf = Typeface.Create(Typeface.SansSerif, bold);
                                paint.SetTypeface(tf);

                                wid1 = 0.50f;
                                wid2 = 0.33f;
                                addedWidth = 0.0f;
                                actualWidth = 0.0f;

                                // Up to four columns sit at offsets 0, 250, 332.5 and 415 from the
                                // anchor when width is 500. Left alignment gives x 0, 250, 332.5
                                // and 415, and right alignment gives 500, 250, 167.5 and 85.
                                // Columns after the fourth are not drawn.
                                addedWidth = width * wid1;
                                actualWidth = (width - addedWidth) * wid2;

                                columnLimeAry = txt.Split(COLUMN_SEPRATOR, strOptions);

                                if (columnLimeAry != null && columnLimeAry.Length > 0)
                                {
                                    // A marker column prints as a single space but still occupies
                                    // its slot after the split. An empty column, by contrast,
                                    // would vanish and shift the later columns one slot left.
                                    if (string.Compare(columnLimeAry[0], PRINTASTABLE_EMPTY_COLUMN, true) == 0)
                                    {
                                        strValue = " ";
                                    }
                                    else
                                    {
                                        strValue = columnLimeAry[0];
                                    }
                                    DrawTextOnCanvas(alignedWidth, strValue, canvas, paint, rect.Height());
                                    if (columnLimeAry.Length > 1)
                                    {
                                        if (string.Compare(columnLimeAry[1], PRINTASTABLE_EMPTY_COLUMN, true) == 0)
                                        {
                                            strValue = " ";
                                        }
                                        else
                                        {
                                            strValue = columnLimeAry[1];
                                        }

                                        DrawTextOnCanvas(ColumnPosition(Align, alignedWidth, addedWidth), strValue, canvas, paint, rect.Height());
                                    }
                                    if (columnLimeAry.Length > 2)
                                    {
                                        if (string.Compare(columnLimeAry[2], PRINTASTABLE_EMPTY_COLUMN, true) == 0)
                                        {
                                            strValue = " ";
                                        }
                                        else
                                        {
                                            strValue = columnLimeAry[2];
                                        }

                                        DrawTextOnCanvas(ColumnPosition(Align, alignedWidth, addedWidth + actualWidth), strValue, canvas, paint, rect.Height());
                                    }
                                    if (columnLimeAry.Length > 3)
                                    {
                                        if (string.Compare(columnLimeAry[3], PRINTASTABLE_EMPTY_COLUMN, true) == 0)
                                        {
                                            strValue = " ";
                                        }
                                        else
                                        {
                                            strValue = columnLimeAry[3];
                                        }

                                        DrawTextOnCanvas(ColumnPosition(Align, alignedWidth, addedWidth + actualWidth * 2), strValue, canvas, paint, rect.Height());
                                    }
                                }
                                else
                                {
                                    DrawTextOnCanvas(alignedWidth, txt, canvas, paint, rect.Height());
                                }
                                break;
                            }
                        case PrintItemType.TextFourColumns:
                            {

                                bold = (Text1Bold) ? TypefaceStyle.Bold : TypefaceStyle.Normal;
                                tf = Typeface.Create(Typeface.SansSerif, bold);
                                paint.SetTypeface(tf);

                                // Four equal quarters: addedWidth1 = 500 * 0.25 = 125, giving
                                // offsets 125, 250 and 375. Left alignment gives x 0, 125, 250 and
                                // 375, while centring halves the offsets to give 250, 187.5, 125
                                // and 62.5.
                                wid1 = 0.25f;
                                float addedWidth1 = 0.0f;

                                addedWidth1 = width * wid1;

                                columnLimeAry = txt.Split(COLUMN_SEPRATOR, strOptions);

                                if (columnLimeAry != null && columnLimeAry.Length > 0)
                                {
                                    DrawTextOnCanvas(alignedWidth, columnLimeAry[0], canvas, paint, rect.Height());
                                    if (columnLimeAry.Length > 1)
                                    {
                                        DrawTextOnCanvas(ColumnPosition(Align, alignedWidth, addedWidth1), columnLimeAry[1], canvas, paint, rect.Height());
                                    }
                                    if (columnLimeAry.Length > 2)
                                    {
                                        DrawTextOnCanvas(ColumnPosition(Align, alignedWidth, addedWidth1 * 2), columnLimeAry[2], canvas, paint, rect.Height());
                                    }
                                    if (columnLimeAry.Length > 3)
                                    {
                                        DrawTextOnCanvas(ColumnPosition(Align, alignedWidth, addedWidth1 * 3), columnLimeAry[3], canvas, paint, rect.Height());
                                    }
                                }
                                else
                                {
                                    DrawTextOnCanvas(alignedWidth, txt, canvas, paint, rect.Height());
                                }

                                break;
                            }
                    }
                }
            }
            catch (Exception um)
            {

            }
            // Any exception while drawing is swallowed. The bitmap is returned as drawn so far, or
            // null if it was never created.
            return bmp;
        }

        /// <summary>
        /// The first line's baseline sits at half a line height, and each further line sits 24
        /// pixels lower. Empty lines are dropped and take no space.
        /// </summary>
        private void DrawTextOnCanvas(float x, string txt, Android.Graphics.Canvas canvas, Android.Graphics.Paint paint, int rectHeight)
        {
            string[] column1Lines;
            int newLineCount = 0;
            StringSplitOptions strOptions = StringSplitOptions.RemoveEmptyEntries;
            if (txt.Contains(NEWLINE_SEPRATOR))
            {
                column1Lines = txt.Split(NEWLINE_SEPRATOR, strOptions);
                newLineCount = column1Lines.Length;
                // Each column places its own lines from the top, so with lineHeight 24 the
                // baselines are 12, 36 and 60. Lines in different columns line up only by index,
                // and only after empty lines are dropped.
                for (int ml = 0; ml < newLineCount; ml++)
                {
                    canvas.DrawText(column1Lines[ml], x, (lineHeight / 2) + (lineHeight * ml), paint);
                }
            }
            else
            {
                canvas.DrawText(txt, x, (lineHeight / 2), paint);
            }
        }

        // Column anchor at the given offset from the alignment anchor; halved for centre so the
        // column stays inside the bitmap.
        private float ColumnPosition(int Align, float alignedWidth, float offset)
        {
            if (Align == (int)PageAlignment.LEFT)
                return alignedWidth + offset;
            if (Align == (int)PageAlignment.CENTER)
                return alignedWidth - offset / 2;
            // Right alignment (any value other than LEFT or CENTER) subtracts the full offset from
            // the right-edge anchor.
            return alignedWidth - offset;
        }

        /// <summary>
        /// Counts the lines a row needs: the largest number of non-empty, newline-separated lines
        /// in any column. Blank text gives 0, and other text gives at least 1; an exception also
        /// gives 1. For example, columns "A" and "B", newline, "C", newline, "D" give 3.
        /// </summary>
        private int GetLineCount(string text)
        {
            string[] arr;
            string[] arrInnerLine;
            int newLineCount = 0;
            StringSplitOptions strOptions = StringSplitOptions.RemoveEmptyEntries;

            if (String.IsNullOrEmpty(text) || String.IsNullOrWhiteSpace(text))
            {
                return newLineCount;
            }
            try
            {
                newLineCount = 1;

                arr = text.Split(COLUMN_SEPRATOR, strOptions);
                if (arr != null && arr.Length > 0)
                {
                    foreach (string strline in arr)
                    {
                        arrInnerLine = strline.Split(NEWLINE_SEPRATOR, strOptions);
                        if (arrInnerLine != null && arrInnerLine.Length > 0 && newLineCount < arrInnerLine.Length)
                        {
                            newLineCount = arrInnerLine.Length;
                        }
                    }
                }
            }
            catch (Exception um)
            {
                newLineCount = 1;
            }
            return newLineCount;
        }

        /// <summary>
        /// Copies from the stream's current position to its end in 16 KB chunks, stopping when Read
        /// returns 0.
        /// </summary>
        public byte[] StreamToByteArray(Stream inputStream)
        {
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = inputStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Three entry points lead to one encoder: a stream (image file), PNG bytes (drawn text) or
        /// an SKBitmap (barcode) each become BitmapData, whose dots go to the band writer.
        /// </summary>
        private IEnumerable<byte> GetImageBytes(Stream inputStream)
        {
            BitmapData data = GetBitmapData(inputStream);
            BitArray dots = data.Dots;
            return GetImageBytes(data, dots);
        }
        private IEnumerable<byte> GetImageBytes(byte[] inputStream)
        {
            var data = GetBitmapData(inputStream);
            BitArray dots = data.Dots;
            return GetImageBytes(data, dots);
        }

        private IEnumerable<byte> GetBarcodeBytes(SKBitmap inputStream)
        {
            BitmapData data = GetBitmapBarcodeData(inputStream);
            BitArray dots = data.Dots;
            return GetImageBytes(data, dots);
        }

        /// <summary>
        /// Applies the same thresholding as GetBitmapData to an already decoded SKBitmap. With
        /// scale fixed at 1, the source pixel is the target pixel, and pixel (x, y) is stored at y
        /// * width + x. Alpha is not read, so only the colour channels decide a dot.
        /// </summary>
        private BitmapData GetBitmapBarcodeData(SKBitmap imageBitmap)
        {
            int offset = 0;
            double scale = 1;
            int height = (int)(imageBitmap.Height * scale);
            int width = (int)(imageBitmap.Width * scale);

            int[] dimensions = { width, height };
            int w = dimensions[0] * dimensions[1];
            BitArray dots = new BitArray(w);

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int _x = (int)(x / scale);
                    int _y = (int)(y / scale);
                    var color = imageBitmap.GetPixel(_x, _y);

                    // A dot prints when the weighted sum is below 127. White gives 255 and stays
                    // blank; black gives 0 and prints.
                    int a = (int)((color.Red) * 0.30 + (color.Green) * 0.587 + (color.Blue) * 0.114);
                    dots[offset] = a < 127;
                    offset++;
                }
            }

            return new BitmapData()
            {
                Dots = dots,
                Height = (int)(imageBitmap.Height * scale),
                Width = (int)(imageBitmap.Width * scale)
            };
        }

        private BitmapData GetBitmapData(Stream inputStream)
        {
            byte[] bytes = StreamToByteArray(inputStream);
            return GetBitmapData(bytes);
        }
        /// <summary>
        /// Decodes the bytes with SkiaSharp and disposes the decoded bitmap once the dots are
        /// taken; it otherwise matches GetBitmapBarcodeData. A 500 by 48 text bitmap yields 24,000
        /// dots.
        /// </summary>
        private BitmapData GetBitmapData(byte[] bytes)
        {
            using (var imageBitmap = SKBitmap.Decode(bytes))
            {
                int offset = 0;
                double scale = 1;
                int height = (int)(imageBitmap.Height * scale);
                int width = (int)(imageBitmap.Width * scale);

                int[] dimensions = { width, height };
                int w = dimensions[0] * dimensions[1];
                BitArray dots = new BitArray(w);

                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        int _x = (int)(x / scale);
                        int _y = (int)(y / scale);
                        var color = imageBitmap.GetPixel(_x, _y);

                        int a = (int)((color.Red) * 0.30 + (color.Green) * 0.587 + (color.Blue) * 0.114);
                        dots[offset] = a < 127;
                        offset++;
                    }
                }

                return new BitmapData()
                {
                    Dots = dots,
                    Height = (int)(imageBitmap.Height * scale),
                    Width = (int)(imageBitmap.Width * scale)
                };
            }
        }
        /// <summary>
        /// Encodes the dots as ESC/POS. ESC @ initialises the printer and ESC 3 sets the line
        /// spacing to 24 dots so that bands touch. Each band of 24 rows is then one ESC * mode 33
        /// command with the width and three bytes per column, followed by a line feed.
        /// </summary>
        private IEnumerable<byte> GetImageBytes(BitmapData data, BitArray dots)
        {
            // The width is written low byte first. On a little-endian device, 500 (0x01F4) gives
            // 0xF4 then 0x01, and only these two bytes are sent.
            byte[] widthBytes = BitConverter.GetBytes(data.Width);

            byte[] bytes;
            using (MemoryStream ms = new MemoryStream())
            using (var w = new BinaryWriter(ms))
            {
                // BinaryWriter writes each of these chars as a single byte because every value is
                // below 0x80.
                w.Write((char)0x1B);
                w.Write((char)0x40);

                w.Write((char)0x1B);
                w.Write('3');
                w.Write((byte)DEFAULT_LINE_HEIGHT);

                // Bands start at rows 0, 24, 48 and so on, so a 150-row image gives seven bands.
                for (int i = 0; i < data.Height; i += DEFAULT_LINE_HEIGHT)
                {
                    w.Write((char)0x1B);
                    w.Write('*');
                    w.Write((byte)33);
                    w.Write(widthBytes[0]);
                    w.Write(widthBytes[1]);

                    for (int x = 0; x < data.Width; ++x)
                    {
                        for (int k = 0; k < 3; ++k)
                        {
                            byte slice = 0;
                            for (int b = 0; b < 8; ++b)
                            {
                                // Row of the bit. For the band at i = 24, k = 0 covers rows 24 to
                                // 31, k = 1 covers rows 32 to 39 and k = 2 covers rows 40 to 47,
                                // with the top row in each byte's highest bit.
                                int y = (((i / 8) + k) * 8) + b;
                                // Calculate the location of the pixel we want in the bit array.
                                // It'll be at (y * width) + x.
                                int i2 = (y * data.Width) + x;
                                bool v = false;
                                // Rows below the image fall past the end of the array and are sent
                                // as blank dots, which pads the last band.
                                if (i2 < dots.Length)
                                    v = dots[i2];
                                slice |= (byte)((v ? 1 : 0) << (7 - b));
                            }
                            w.Write(slice);
                        }
                    }
                    w.Write('\n');
                }
                w.Write((char)0x1B);
                w.Write('3');
                // Leaves the line spacing at 30 dots for whatever follows, such as the barcode
                // caption lines.
                w.Write((byte)30);
                bytes = ms.ToArray();
            }
            return bytes;
        }

        public PrintNetwork()
        {

        }
    }
}
