/*
 * Rows are laid out top to bottom in their given order, and y holds the bottom of the last row
 * placed on the current page. A row that would pass the bottom margin starts a new page, and each
 * page is finished before the next one starts. Each column's width comes from the row's spans, and
 * its font from the column's size and weight. The finished document is written to a memory stream
 * and closed, and only then is the stream handed to the print service.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Graphics;
using Android.Graphics.Pdf;
using PosSmartDevices.Droid.Services;
using PosSmartDevices.Enum;
using PosSmartDevices.Models.PrintDesigns;
using PosSmartDevices.PageModels.Printing;
using PosSmartDevices.Printing;

[assembly: Xamarin.Forms.Dependency(typeof(PrintRichText))]
namespace PosSmartDevices.Droid.Services
{
    /// <summary>
    /// Lays the print design's rows out on A4 PDF pages, each column in its share of the row's
    /// spans, and hands the document to the Android print manager through IPrintPMService. Text
    /// rows and line breaks are drawn; image rows are not.
    /// </summary>
    public class PrintRichText : IPrintRichText
    {
        /// <summary>
        /// Sizes are in PDF points (1/72 inch).
        /// </summary>
        private const int PageWidth = 595, PageHeight = 842, Margin = 36;

        public void Print(List<PrintItemRowModel> printItems)
        {
            var document = new PdfDocument();
            PdfDocument.Page page = null;
            int pageNumber = 1;
            float y = 0;
            foreach (PrintItemRowModel row in printItems.Where(r => r.ItemType == PrintSectionItemType.Text || r.ItemType == PrintSectionItemType.LineBreak))
            {
                var columns = new List<(string Value, int Span, TextAlignmentUWP Alignment, double FontSize, string FontWeight)>
                {
                    (row.Column1Value, row.Column1Span, row.Column1Alignment, row.Column1FontSize, row.Column1FontWeight),
                    (row.Column2Value, row.Column2Span, row.Column2Alignment, row.Column2FontSize, row.Column2FontWeight),
                    (row.Column3Value, row.Column3Span, row.Column3Alignment, row.Column3FontSize, row.Column3FontWeight),
                    (row.Column4Value, row.Column4Span, row.Column4Alignment, row.Column4FontSize, row.Column4FontWeight),
                };
                // Reversing puts column 1 at the right edge.
                if (row.IsRTL)
                    columns.Reverse();
                // The tallest font sets the row height: fonts 12 and 20 give 20 * 1.4 = 28.
                float height = (float)columns.Max(c => c.FontSize) * 1.4f;
                // The bottom limit is 842 - 36 = 806: with y at 790, a 28-high row would end at
                // 818, so it starts a new page.
                if (page == null || y + height > PageHeight - Margin)
                {
                    if (page != null)
                        document.FinishPage(page);
                    page = document.StartPage(new PdfDocument.PageInfo.Builder(PageWidth, PageHeight, pageNumber++).Create());
                    y = Margin;
                }
                y += height;
                if (row.ItemType == PrintSectionItemType.LineBreak)
                {
                    // A line break draws a rule across the printable width at the row's vertical
                    // middle and no text.
                    page.Canvas.DrawLine(Margin, y - height / 2, PageWidth - Margin, y - height / 2, new Paint());
                    continue;
                }
                // A column with a value takes at least one span.
                int[] spans = columns.Select(c => c.Value != null ? Math.Max(1, c.Span) : c.Span).ToArray();
                // The width of one span: 523 points over spans 1, 2, 0, 1 gives 130.75 each. The
                // Max guard keeps all-zero spans from dividing by zero.
                float unit = (PageWidth - 2 * Margin) / (float)Math.Max(1, spans.Sum());
                float x = Margin;
                for (int i = 0; i < columns.Count; i++)
                {
                    // An empty but non-null value keeps its span, so it leaves blank space without
                    // drawing.
                    if (!string.IsNullOrEmpty(columns[i].Value))
                    {
                        var paint = new Paint { AntiAlias = true, TextSize = (float)columns[i].FontSize };
                        if (columns[i].FontWeight == "Bold")
                            paint.SetTypeface(Typeface.Create(Typeface.SansSerif, TypefaceStyle.Bold));
                        // Left and any other alignment anchor at the column's left edge.
                        float anchor = x;
                        if (columns[i].Alignment == TextAlignmentUWP.Center)
                        {
                            paint.TextAlign = Paint.Align.Center;
                            anchor = x + spans[i] * unit / 2;
                        }
                        else if (columns[i].Alignment == TextAlignmentUWP.Right)
                        {
                            paint.TextAlign = Paint.Align.Right;
                            anchor = x + spans[i] * unit;
                        }
                        // The baseline sits 30% of the row height above the row's bottom: y 64 and
                        // height 28 give 55.6.
                        page.Canvas.DrawText(columns[i].Value, anchor, y - height * 0.3f, paint);
                    }
                    // x advances even for columns with no text, so later columns keep their place.
                    x += spans[i] * unit;
                }
            }
            // With no text or line-break rows no page exists, so nothing is printed.
            if (page == null)
            {
                document.Close();
                return;
            }
            document.FinishPage(page);
            using (var pdf = new MemoryStream())
            {
                document.WriteTo(pdf);
                document.Close();
                // Rewinds the stream so the print service reads the PDF from its start.
                pdf.Position = 0;
                Xamarin.Forms.DependencyService.Get<IPrintPMService>().PrintPDFWithPrintManager(pdf, "Print-" + DateTime.Now.Ticks + ".pdf");
            }
        }
    }
}
