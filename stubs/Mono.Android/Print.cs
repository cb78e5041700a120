// Stand-in for Android.Print: the document adapter's side of the print framework, and the
// device's print service, which spools each job's document to a file (no printer is attached).
using System;
using System.Collections.Generic;
using System.IO;
using Android.OS;

namespace Android.Print
{
    public enum PrintContentType
    {
        Unknown = -1,
        Document = 0
    }

    public class PrintAttributes : Java.Lang.Object
    {
    }

    public class PageRange : Java.Lang.Object
    {
        public PageRange(int start, int end)
        {
            Start = start;
            End = end;
        }

        public int Start { get; }
        public int End { get; }

        public static PageRange AllPages { get; } = new PageRange(0, int.MaxValue);
    }

    public class PrintDocumentInfo : Java.Lang.Object
    {
        private PrintDocumentInfo(string name, PrintContentType contentType)
        {
            Name = name;
            ContentType = contentType;
        }

        public string Name { get; }
        public PrintContentType ContentType { get; }

        public class Builder : Java.Lang.Object
        {
            private readonly string name;
            private PrintContentType contentType = PrintContentType.Unknown;

            public Builder(string name)
            {
                this.name = name;
            }

            public Builder SetContentType(PrintContentType type)
            {
                contentType = type;
                return this;
            }

            public PrintDocumentInfo Build()
            {
                return new PrintDocumentInfo(name, contentType);
            }
        }
    }

    public abstract class PrintDocumentAdapter : Java.Lang.Object
    {
        public abstract void OnLayout(PrintAttributes oldAttributes, PrintAttributes newAttributes, CancellationSignal cancellationSignal, LayoutResultCallback callback, Bundle extras);

        public abstract void OnWrite(PageRange[] pages, ParcelFileDescriptor destination, CancellationSignal cancellationSignal, WriteResultCallback callback);

        public abstract class LayoutResultCallback : Java.Lang.Object
        {
            public virtual void OnLayoutFinished(PrintDocumentInfo info, bool changed)
            {
            }

            public virtual void OnLayoutCancelled()
            {
            }
        }

        public abstract class WriteResultCallback : Java.Lang.Object
        {
            public virtual void OnWriteFinished(PageRange[] pages)
            {
            }

            public virtual void OnWriteFailed(string error)
            {
            }
        }
    }

    /// <summary>
    /// The device's print service. A job is laid out and written by its adapter as the print
    /// dialog would ask, into a PDF file in SpoolFolder; Jobs lists those files, oldest first.
    /// </summary>
    public class PrintManager : Java.Lang.Object
    {
        private static readonly List<string> jobs = new List<string>();

        public static string SpoolFolder { get; set; } = Path.Combine(Path.GetTempPath(), "android-print-spool");

        public static IReadOnlyList<string> Jobs
        {
            get
            {
                lock (jobs)
                    return jobs.ToArray();
            }
        }

        /// <summary>
        /// Returns nothing, whereas Android returns the PrintJob. A layout that never calls
        /// OnLayoutFinished leaves Info null, and nothing is spooled. The Written callback records
        /// neither success nor failure, so the file is added to Jobs whatever the adapter reports.
        /// </summary>
        public void Print(string printJobName, PrintDocumentAdapter documentAdapter, PrintAttributes attributes)
        {
            var layout = new Layout();
            documentAdapter.OnLayout(null, attributes ?? new PrintAttributes(), new CancellationSignal(), layout, new Bundle());
            if (layout.Info == null)
                return;
            Directory.CreateDirectory(SpoolFolder);
            string file = Path.Combine(SpoolFolder, Guid.NewGuid().ToString("N") + "-" + Path.GetFileName(printJobName));
            using (FileStream stream = File.Create(file))
                documentAdapter.OnWrite(new[] { PageRange.AllPages }, new ParcelFileDescriptor(new Java.IO.FileDescriptor(stream)), new CancellationSignal(), new Written());
            lock (jobs)
                jobs.Add(file);
        }

        private sealed class Layout : PrintDocumentAdapter.LayoutResultCallback
        {
            public PrintDocumentInfo Info { get; private set; }

            public override void OnLayoutFinished(PrintDocumentInfo info, bool changed)
            {
                Info = info;
            }
        }

        private sealed class Written : PrintDocumentAdapter.WriteResultCallback
        {
        }
    }
}
