// Stand-in for Android.Graphics.Pdf: a PDF document whose pages are drawn for real through
// SkiaSharp's PDF backend.
using System.IO;
using SkiaSharp;

namespace Android.Graphics.Pdf
{
    public class PdfDocument : Java.Lang.Object
    {
        private readonly MemoryStream pdf = new MemoryStream();
        private readonly SKDocument document;

        public PdfDocument()
        {
            document = SKDocument.CreatePdf(pdf);
        }

        public Page StartPage(PageInfo pageInfo)
        {
            return new Page(new Canvas(document.BeginPage(pageInfo.PageWidth, pageInfo.PageHeight), pageInfo.PageWidth, pageInfo.PageHeight));
        }

        public void FinishPage(Page page)
        {
            document.EndPage();
        }

        /// <summary>
        /// Writes the finished pages; no page may be started after it.
        /// </summary>
        public void WriteTo(Stream output)
        {
            document.Close();
            pdf.WriteTo(output);
        }

        public void Close()
        {
            document.Dispose();
        }

        public sealed class Page : Java.Lang.Object
        {
            internal Page(Canvas canvas)
            {
                Canvas = canvas;
            }

            public Canvas Canvas { get; }
        }

        public sealed class PageInfo : Java.Lang.Object
        {
            private PageInfo(int pageWidth, int pageHeight)
            {
                PageWidth = pageWidth;
                PageHeight = pageHeight;
            }

            public int PageWidth { get; }
            public int PageHeight { get; }

            public class Builder : Java.Lang.Object
            {
                private readonly int pageWidth, pageHeight;

                /// <summary>
                /// The page number is dropped, so a PageInfo here has no page number, unlike
                /// Android's.
                /// </summary>
                public Builder(int pageWidth, int pageHeight, int pageNumber)
                {
                    this.pageWidth = pageWidth;
                    this.pageHeight = pageHeight;
                }

                public PageInfo Create()
                {
                    return new PageInfo(pageWidth, pageHeight);
                }
            }
        }
    }
}
