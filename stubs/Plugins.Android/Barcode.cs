// Stand-in for SkiaSharp.Views.Android's bitmap conversion and ZXing.Mobile's Android
// BarcodeWriter: the barcode is encoded by ZXing.Net and drawn into an Android bitmap.
using System.IO;
using Android.Graphics;
using SkiaSharp;
using ZXing.Common;
using ZXing.Rendering;

namespace SkiaSharp.Views.Android
{
    public static class AndroidExtensions
    {
        public static SKBitmap ToSKBitmap(this Bitmap bitmap)
        {
            using (var stream = new MemoryStream())
            {
                bitmap.Compress(Bitmap.CompressFormat.Png, 100, stream);
                return SKBitmap.Decode(stream.ToArray());
            }
        }
    }
}

namespace ZXing.Mobile
{
    public class BarcodeWriter : ZXing.BarcodeWriter<Bitmap>
    {
        public BarcodeWriter()
        {
            Renderer = new BitmapRenderer();
        }
    }

    /// <summary>
    /// Black modules on white, one pixel each.
    /// </summary>
    public class BitmapRenderer : IBarcodeRenderer<Bitmap>
    {
        public Bitmap Render(BitMatrix matrix, BarcodeFormat format, string content)
        {
            return Render(matrix, format, content, null);
        }

        public Bitmap Render(BitMatrix matrix, BarcodeFormat format, string content, EncodingOptions options)
        {
            Bitmap bitmap = Bitmap.CreateBitmap(matrix.Width, matrix.Height, Bitmap.Config.Argb8888);
            for (int y = 0; y < matrix.Height; y++)
                for (int x = 0; x < matrix.Width; x++)
                    bitmap.SetPixel(x, y, matrix[x, y] ? Color.Black : Color.White);
            return bitmap;
        }
    }
}
