/*
 * Turns receipt images and barcode text into raw printer bytes and sends them to a network printer
 * over TCP. For each item, an image stream is decoded, scaled to 570 dots wide and reduced to one
 * bit per pixel by GetBitmapData. Barcode text is rendered with ZXing and reduced at its own size
 * by GetBitmapBarcodeData. Each bitmap is then encoded in 24-row bands by GetImageBytes or
 * GetBarcodeBytes. Line feeds and the cut bytes are appended, and the whole buffer goes out in one
 * Send. Each PrintImage call sets the shared _ipAddress and _port before connecting.
 */
using Android.Graphics;
using System;
using System.IO;
using ZXing.Mobile;
using System.Text;
using ZXing.Common;
using ZXing;
using SkiaSharp.Views.Android;
using SkiaSharp;
using PosSmartDevices.PageModels.Printing;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Collections;
using PosSmartDevices.Common;
using BitArray = System.Collections.BitArray;

namespace PosSmartDevices.Droid
{
    /// <summary>
    /// A one-bit image. Dots is row-major with index y * Width + x, and true means a dot is
    /// printed. Height and Width are in printer dots after any scaling.
    /// </summary>
    public class BitmapData
    {
        public BitArray Dots { get; set; }
        public int Height { get; set; }
        public int Width { get; set; }
    }

    public class PrintNetworkService
    {
        /// <summary>
        /// Each PrintImage call overwrites these and uses them for its connect and for the error
        /// text.
        /// </summary>
        private string _ipAddress;
        private int _port;
        /// <summary>
        /// Renders the text as a 500 by 150 CODE_128 image and converts the Android bitmap to
        /// SkiaSharp, because the encoders below read pixels through SKBitmap.
        /// </summary>
        private SKBitmap convertBarcodeToSKBitmap(string text)
        {
            var writer = new BarcodeWriter()
            {
                Format = BarcodeFormat.CODE_128, // barcode format
                Options = new EncodingOptions
                {
                    Width = 500, // barcode width
                    Height = 150 // barcode height
                }
            };
            Android.Graphics.Bitmap barcodeBitmap = writer.Write(text); // generate image
            SKBitmap skBitmap = barcodeBitmap.ToSKBitmap();
            return skBitmap;
        }
        public void PrintImage(string ipAddress, int port, List<PrintItem> printItems)
        {
            _ipAddress = ipAddress;
            _port = port;

            // Five seconds, applied as send and receive timeouts of 5000 ms on the socket.
            TimeSpan span = TimeSpan.FromSeconds(5);

            //Create the printer connection
            int extraSpaces = 0;
            try
            {
                // A stream socket that is disposed on leaving the block, which closes the
                // connection after the single Send.
                using (Socket printJob = new Socket(SocketType.Stream, ProtocolType.IP) { SendTimeout = (int)span.TotalMilliseconds, ReceiveTimeout = (int)span.TotalMilliseconds })
                {
                    try
                    {
                        // A failed connect only shows an alert and returns normally, so an
                        // unreachable printer raises no exception to the caller. Errors after
                        // connecting reach the outer catch and are rethrown.
                        printJob.Connect(_ipAddress, _port);
                    }
                    catch (SocketException se)
                    {
                        AlertManager.DisplayAlert("Error", string.Format("Unable to connect to The Network Printer:{0}:{1}", _ipAddress, _port), "Ok");
                        return;
                    }
                    byte[] cut = { 0x1d, 0x56, 0x01 };
                    byte[] newLine = { 0x0A };
                    List<byte> imgBytes = new List<byte>();
                    // Items are appended to one buffer in list order. Item types other than Image
                    // and Barcode add no bytes.
                    foreach (PrintItem printItem in printItems)
                    {
                        switch (printItem.ItemType)
                        {
                            case Enum.PrintSectionItemType.Image:
                                imgBytes.AddRange(GetImageBytes(printItem.ItemValueStream));
                                break;
                            case Enum.PrintSectionItemType.Barcode:
                                var barcodeImage = convertBarcodeToSKBitmap(printItem.ItemValueString);
                                if (barcodeImage != null)
                                {
                                    // The barcode image is encoded first, and its text is printed
                                    // beneath it as ASCII.
                                    imgBytes.AddRange(GetBarcodeBytes(barcodeImage));
                                
                                    //add space at the start of the barcode
                                    extraSpaces = Math.Max(0, (40-printItem.ItemValueString.Length)/2);
                                    // Centres the human-readable text on about 40 characters: a
                                    // 10-character code gets 15 spaces on each side; codes over 40
                                    // characters get no padding.
                                    imgBytes.AddRange(Encoding.ASCII.GetBytes(string.Empty.PadLeft(extraSpaces) + printItem.ItemValueString + string.Empty.PadRight(extraSpaces)));

                                    // Two line feeds end the text line before the next item. Odd
                                    // lengths round down: 11 characters give (40 - 11) / 2 = 14
                                    // spaces on each side.
                                    imgBytes.AddRange(newLine);             
                                    imgBytes.AddRange(newLine);
                                }
                                break;
                            default:
                                break;
                        }
                    }
                    //Avoid Barcode Cut
                    imgBytes.AddRange(newLine);
                    imgBytes.AddRange(newLine);
                    imgBytes.AddRange(newLine);
                    imgBytes.AddRange(newLine);
                    imgBytes.AddRange(newLine);
                    // The cut bytes go last, so one buffer holding every item ends with a single
                    // cut.
                    imgBytes.AddRange(cut);
                
                    printJob.Send(imgBytes.ToArray());
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void PrintImage(string ipAddress, int port, List<Stream> stream)
        {

        }

        /// <summary>
        /// Prints one image stream. Unlike the list overload, a failed connect throws the
        /// SocketException to the caller, and ten line feeds precede the cut.
        /// </summary>
        public void PrintImage(string ipAddress, int port, Stream stream)
        {
            _ipAddress = ipAddress;
            _port = port;

            TimeSpan span = TimeSpan.FromSeconds(5);

            //Create the printer connection
            using (Socket printJob = new Socket(SocketType.Stream, ProtocolType.IP) { SendTimeout = (int)span.TotalMilliseconds, ReceiveTimeout = (int)span.TotalMilliseconds })
            {
                printJob.Connect(_ipAddress, _port);
                byte[] cut = { 0x1d, 0x56, 0x01 };
                byte[] newLine = { 0x0A };
                List<byte> imgBytes = new List<byte>();
                imgBytes.AddRange(GetImageBytes(stream));
                imgBytes.AddRange(newLine);
                imgBytes.AddRange(newLine);
                imgBytes.AddRange(newLine);
                imgBytes.AddRange(newLine);
                imgBytes.AddRange(newLine);
                imgBytes.AddRange(newLine);
                imgBytes.AddRange(newLine);
                imgBytes.AddRange(newLine);
                imgBytes.AddRange(newLine);
                imgBytes.AddRange(newLine);
                imgBytes.AddRange(cut);

                printJob.Send(imgBytes.ToArray());
            }
        }

        /// <summary>
        /// Encodes one bitmap as a run of 24-row bands. The preamble sets the line spacing to 24
        /// dots, the band height, so consecutive bands print with no gap; the trailer restores 30.
        /// Every char written here is below 0x80, so the writer's default UTF-8 encoding emits
        /// exactly one byte per char.
        /// </summary>
        private IEnumerable<byte> GetImageBytes(Stream inputStream)
        {
            BitmapData bitmapImageData = GetBitmapData(inputStream);
            BitArray bitArray = bitmapImageData.Dots;
            // Only the two low bytes are sent as the band width, which relies on a little-endian
            // device and a width under 65536. The usual width of 570 gives 0x3A then 0x02.
            byte[] toBytes = BitConverter.GetBytes(bitmapImageData.Width);
            byte[] indexedPixels;
            // write the bitmap bytes
            using (MemoryStream memStream = new MemoryStream())
            {
                using (BinaryWriter binWriter = new BinaryWriter(memStream))
                {
                    binWriter.Write((char)0x1B);
                    binWriter.Write('@');
                    binWriter.Write((char)0x1B);
                    binWriter.Write((char)0x33);
                    binWriter.Write((byte)24);

                    var offset = 0;
                    // One pass per band: a 150-row image gives bands at offsets 0, 24, ..., 144,
                    // seven in all.
                    while (offset < bitmapImageData.Height)
                    {
                        binWriter.Write((char)0x1B);
                        binWriter.Write('*');         // bit-image mode
                        binWriter.Write((byte)33);    // 24-dot double-density
                        binWriter.Write(toBytes[0]);  // width low byte
                        binWriter.Write(toBytes[1]);  // width high byte

                        for (int x = 0; x < bitmapImageData.Width; ++x)
                        {
                            // Each column of a band is three bytes, each covering eight rows, for
                            // 24 rows per column.
                            for (int k = 0; k < 3; ++k)
                            {
                                byte slice = 0;
                                for (int b = 0; b < 8; ++b)
                                {
                                    // offset is a multiple of 24, so offset / 8 divides exactly.
                                    // At offset 24 with k = 1 and b = 5, this gives row (3 + 1) *
                                    // 8 + 5 = 37.
                                    int y = (((offset / 8) + k) * 8) + b;
                                    int i = (y * bitmapImageData.Width) + x;
                                    bool v = false;
                                    // Rows below the image bottom index past the array and print
                                    // blank, which pads the last band to 24 rows.
                                    if (i < bitArray.Length)
                                    {
                                        v = bitArray[i];
                                    }
                                    // The top row of each group of eight goes in the most
                                    // significant bit, because b = 0 shifts by 7.
                                    slice |= (byte)((v ? 1 : 0) << (7 - b));
                                }

                                binWriter.Write(slice);
                            }
                        }
                        offset += 24;
                        // A line feed after each band advances the paper by the 24-dot spacing set
                        // above.
                        binWriter.Write((char)0x0A);
                    }
                    // Restore the line spacing to the default of 30 dots
                    binWriter.Write((char)0x1B);
                    binWriter.Write((char)0x33);
                    binWriter.Write((byte)30);
                    var newLine = (byte)0x0A;
                    binWriter.Write(newLine);
                    binWriter.Write(newLine);
                    binWriter.Write(newLine);
                    binWriter.Write(newLine);
                }
                indexedPixels = memStream.ToArray();
            }
            return indexedPixels;
        }

        /// <summary>
        /// Decodes the stream with SkiaSharp, scales it to 570 dots wide by nearest-neighbour
        /// sampling, and thresholds it to one bit per pixel. A 285-pixel-wide source gets a scale
        /// of 2.0, so 285 by 100 becomes 570 by 200, and output pixel (x, y) samples source pixel
        /// (x / 2, y / 2). Wider sources are reduced to the same width.
        /// </summary>
        private BitmapData GetBitmapData(Stream inputStream)
        {
            byte [] readByte = StreamToByteArray(inputStream); 
            using (SKBitmap imageBitmap = SKBitmap.Decode(readByte))
            {
                var threshold = 127;
                double scale = 570.0 / imageBitmap.Width;

                int xheight = (int)(imageBitmap.Height * scale);
                int xwidth = (int)(imageBitmap.Width * scale);

                // Set to 1 Bpp
                var totalBytes = xwidth * xheight;
                BitArray bits = new BitArray(totalBytes);

                var indexPixel = 0;
                for (int y = 0; y < xheight; y++)
                {
                    for (int x = 0; x < xwidth; x++)
                    {
                        int pure_x = (int)(x / scale);
                        int pure_y = (int)(y / scale);
                        var p = imageBitmap.GetPixel(pure_x, pure_y);
                        // A weighted grey level from 0 to 255. White gives 255 and no dot, and
                        // black gives 0 and a dot. Mid grey 127 gives no dot, because the test is
                        // strictly less than.
                        var value = (int)(p.Red * 0.3 + p.Green * 0.587 + p.Blue * 0.114);
                        bits[indexPixel] = value < threshold;
                        indexPixel++;
                    }
                }

                // Height and Width repeat the expressions for xheight and xwidth, so they match
                // the size of the bit array.
                return new BitmapData() { Dots = bits, Height = (int)(imageBitmap.Height * scale), Width = (int)(imageBitmap.Width * scale) };
            }
        }

        /// <summary>
        /// Reads from the stream's current position to its end in 16 KB chunks. The stream is
        /// neither rewound nor closed here.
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
        /// Uses exactly the same preamble, band layout and trailer as GetImageBytes. A change to
        /// one affects the other only if it is copied across.
        /// </summary>
        private IEnumerable<byte> GetBarcodeBytes(SKBitmap inputStream)
        {
            BitmapData bitmapImageData = GetBitmapBarcodeData(inputStream);
            BitArray bitArray = bitmapImageData.Dots;
            byte[] toBytes = BitConverter.GetBytes(bitmapImageData.Width);
            byte[] indexedPixels;
            // write the bitmap bytes
            using (MemoryStream memStream = new MemoryStream())
            {
                using (BinaryWriter binWriter = new BinaryWriter(memStream))
                {
                    binWriter.Write((char)0x1B);
                    binWriter.Write('@');
                    binWriter.Write((char)0x1B);
                    binWriter.Write((char)0x33);
                    binWriter.Write((byte)24);

                    var offset = 0;
                    while (offset < bitmapImageData.Height)
                    {
                        binWriter.Write((char)0x1B);
                        binWriter.Write('*');         // bit-image mode
                        binWriter.Write((byte)33);    // 24-dot double-density
                        binWriter.Write(toBytes[0]);  // width low byte
                        binWriter.Write(toBytes[1]);  // width high byte

                        for (int x = 0; x < bitmapImageData.Width; ++x)
                        {
                            for (int k = 0; k < 3; ++k)
                            {
                                byte slice = 0;
                                for (int b = 0; b < 8; ++b)
                                {
                                    int y = (((offset / 8) + k) * 8) + b;
                                    int i = (y * bitmapImageData.Width) + x;
                                    bool v = false;
                                    if (i < bitArray.Length)
                                    {
                                        v = bitArray[i];
                                    }
                                    slice |= (byte)((v ? 1 : 0) << (7 - b));
                                }

                                binWriter.Write(slice);
                            }
                        }
                        offset += 24;
                        binWriter.Write((char)0x0A);
                    }
                    // Restore the line spacing to the default of 30 dots
                    binWriter.Write((char)0x1B);
                    binWriter.Write((char)0x33);
                    binWriter.Write((byte)30);
                    var newLine = (byte)0x0A;
                    binWriter.Write(newLine);
                    binWriter.Write(newLine);
                    binWriter.Write(newLine);
                    binWriter.Write(newLine);
                }
                indexedPixels = memStream.ToArray();
            }
            return indexedPixels;
        }

        /// <summary>
        /// Thresholds the barcode at its own size. With a scale of 1, each dot is the source pixel
        /// at the same position, so the 500 by 150 barcode stays 500 dots wide, narrower than the
        /// 570 used for images.
        /// </summary>
        private BitmapData GetBitmapBarcodeData(SKBitmap imageBitmap)
        {
            var threshold = 127;
            float scale = (float)1;

            int xheight = (int)(imageBitmap.Height * scale);
            int xwidth = (int)(imageBitmap.Width * scale);

            var totalBytes = xwidth * xheight;
            var indexPixel = 0;
            BitArray bits = new BitArray(totalBytes);
            for (int y = 0; y < xheight; y++)
            {
                for (int x = 0; x < xwidth; x++)
                {
                    int pure_x = (int)(x / scale);
                    int pure_y = (int)(y / scale);
                    var p = imageBitmap.GetPixel(pure_x, pure_y);
                    var value = (int)(p.Red * 0.3 + p.Green * 0.587 + p.Blue * 0.114);
                    bits[indexPixel] = value < threshold;
                    indexPixel++;
                }
            }

            return new BitmapData() { Dots = bits, Height = (int)(imageBitmap.Height * scale), Width = (int)(imageBitmap.Width * scale) };
        }
    }
}
