// Stand-in for Android.Graphics: bitmaps, canvases, paints and typefaces draw for real through
// SkiaSharp, so a drawn bitmap holds real pixels and Compress writes a real PNG.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int r, int g, int b, int a)
        {
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
            A = (byte)a;
        }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public byte A { get; }

        public static Color White => new Color(255, 255, 255, 255);
        public static Color Black => new Color(0, 0, 0, 255);

        internal SKColor ToSK() => new SKColor(R, G, B, A);
    }

    public class Rect : Java.Lang.Object
    {
        public Rect()
        {
        }

        public Rect(int left, int top, int right, int bottom)
        {
            Set(left, top, right, bottom);
        }

        public int Left { get; set; }
        public int Top { get; set; }
        public int Right { get; set; }
        public int Bottom { get; set; }

        public void Set(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Width() => Right - Left;

        public int Height() => Bottom - Top;
    }

    public class Bitmap : Java.Lang.Object
    {
        public sealed class Config : Java.Lang.Object
        {
            private Config()
            {
            }

            public static Config Argb8888 { get; } = new Config();
        }

        public sealed class CompressFormat : Java.Lang.Object
        {
            private CompressFormat(SKEncodedImageFormat format)
            {
                Format = format;
            }

            internal SKEncodedImageFormat Format { get; }

            public static CompressFormat Png { get; } = new CompressFormat(SKEncodedImageFormat.Png);
        }

        private Bitmap(SKBitmap bitmap)
        {
            SK = bitmap;
        }

        internal SKBitmap SK { get; }

        public int Width => SK.Width;

        public int Height => SK.Height;

        /// <summary>
        /// A mutable bitmap, all pixels transparent.
        /// </summary>
        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            var bitmap = new SKBitmap(new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Premul));
            bitmap.Erase(SKColors.Transparent);
            return new Bitmap(bitmap);
        }

        /// <summary>
        /// An ARGB pixel, as Android packs it.
        /// </summary>
        public int GetPixel(int x, int y)
        {
            return (int)(uint)SK.GetPixel(x, y);
        }

        public void SetPixel(int x, int y, Color color)
        {
            SK.SetPixel(x, y, color.ToSK());
        }

        /// <summary>
        /// Writes the bitmap to the stream in the format given (PNG ignores the quality).
        /// </summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using (SKImage image = SKImage.FromBitmap(SK))
            using (SKData data = image.Encode(format.Format, quality))
            {
                if (data == null)
                    return false;
                data.SaveTo(stream);
                return true;
            }
        }

        public override void Dispose()
        {
            SK.Dispose();
        }
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1
    }

    public class Typeface : Java.Lang.Object
    {
        private readonly string family;

        private Typeface(string family, TypefaceStyle style)
        {
            this.family = family;
            SK = SKTypeface.FromFamilyName(family, style == TypefaceStyle.Bold ? SKFontStyleWeight.Bold : SKFontStyleWeight.Normal,
                SKFontStyleWidth.Normal, SKFontStyleSlant.Upright) ?? SKTypeface.Default;
        }

        internal SKTypeface SK { get; }

        public static Typeface SansSerif { get; } = new Typeface("sans-serif", TypefaceStyle.Normal);

        public static Typeface Monospace { get; } = new Typeface("monospace", TypefaceStyle.Normal);

        public static Typeface Create(Typeface family, TypefaceStyle style)
        {
            return new Typeface((family ?? SansSerif).family, style);
        }
    }

    public class MaskFilter : Java.Lang.Object
    {
    }

    /// <summary>
    /// The raised look of an embossed text is lost on a one-bit receipt: text is drawn flat.
    /// </summary>
    public class EmbossMaskFilter : MaskFilter
    {
        public EmbossMaskFilter(float[] direction, float ambient, float specular, float blurRadius)
        {
        }
    }

    public class Paint : Java.Lang.Object
    {
        public sealed class Style : Java.Lang.Object
        {
            private Style(SKPaintStyle style)
            {
                SK = style;
            }

            internal SKPaintStyle SK { get; }

            public static Style Fill { get; } = new Style(SKPaintStyle.Fill);
        }

        public sealed class Align : Java.Lang.Object
        {
            private Align(SKTextAlign align)
            {
                SK = align;
            }

            internal SKTextAlign SK { get; }

            public static Align Left { get; } = new Align(SKTextAlign.Left);
            public static Align Center { get; } = new Align(SKTextAlign.Center);
            public static Align Right { get; } = new Align(SKTextAlign.Right);
        }

        private Typeface typeface;
        private Style style = Style.Fill;

        public Color Color { get; set; } = Color.Black;
        public bool AntiAlias { get; set; }
        public float TextSize { get; set; } = 12f;
        public Align TextAlign { get; set; } = Align.Left;

        public void SetStyle(Style style)
        {
            this.style = style;
        }

        public Typeface SetTypeface(Typeface typeface)
        {
            this.typeface = typeface;
            return typeface;
        }

        public MaskFilter SetMaskFilter(MaskFilter maskfilter)
        {
            // The filter is handed back but never stored, so it has no effect on drawing. Android
            // keeps it on the paint and applies it.
            return maskfilter;
        }

        /// <summary>
        /// The bounds of text[start..end) drawn at (0, 0), the baseline at y = 0.
        /// </summary>
        public void GetTextBounds(string text, int start, int end, Rect bounds)
        {
            using (SKFont font = Font())
            {
                font.MeasureText(text.Substring(start, end - start), out SKRect rect);
                bounds.Set((int)Math.Floor(rect.Left), (int)Math.Floor(rect.Top), (int)Math.Ceiling(rect.Right), (int)Math.Ceiling(rect.Bottom));
            }
        }

        public float MeasureText(string text)
        {
            using (SKFont font = Font())
                return font.MeasureText(text);
        }

        public float FontSpacing
        {
            get
            {
                using (SKFont font = Font())
                    return font.Spacing;
            }
        }

        internal SKFont Font()
        {
            return new SKFont((typeface ?? Typeface.SansSerif).SK, TextSize) { Edging = AntiAlias ? SKFontEdging.Antialias : SKFontEdging.Alias };
        }

        internal SKPaint ToSK()
        {
            return new SKPaint { Color = Color.ToSK(), IsAntialias = AntiAlias, Style = style.SK };
        }
    }

    public class Canvas : Java.Lang.Object
    {
        private readonly SKCanvas canvas;

        public Canvas(Bitmap bitmap)
        {
            Width = bitmap.Width;
            Height = bitmap.Height;
            canvas = new SKCanvas(bitmap.SK);
        }

        internal Canvas(SKCanvas canvas, int width, int height)
        {
            Width = width;
            Height = height;
            this.canvas = canvas;
        }

        public int Width { get; }

        public int Height { get; }

        public void DrawColor(Color color)
        {
            // Clear replaces the pixels, so a translucent colour leaves the canvas translucent.
            // Android's drawColor blends the colour over the existing pixels in source-over mode.
            canvas.Clear(color.ToSK());
            canvas.Flush();
        }

        /// <summary>
        /// x is where the paint's alignment anchors the text; y is its baseline.
        /// </summary>
        public void DrawText(string text, float x, float y, Paint paint)
        {
            using (SKFont font = paint.Font())
            using (SKPaint skPaint = paint.ToSK())
                canvas.DrawText(text, x, y, paint.TextAlign.SK, font, skPaint);
            canvas.Flush();
        }

        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint)
        {
            using (SKPaint skPaint = paint.ToSK())
                canvas.DrawLine(startX, startY, stopX, stopY, skPaint);
            canvas.Flush();
        }

        public void DrawCircle(float cx, float cy, float radius, Paint paint)
        {
            using (SKPaint skPaint = paint.ToSK())
                canvas.DrawCircle(cx, cy, radius, skPaint);
            canvas.Flush();
        }
    }
}
