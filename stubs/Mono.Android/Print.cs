// Stand-in for Android.Print: the device's print service spools each job, as the document
// adapter writes it, to a file in the print-spool folder of the device's storage.
using System;
using System.IO;
using Android.Content;
using Android.OS;

namespace Android.Print
{
    public enum PrintContentType
    {
        Unknown = -1,
        Document = 0,
        Photo = 1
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
        }
    }

    public class PrintJob : Java.Lang.Object
    {
        internal PrintJob(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// The spooled document, once the adapter has written it.
        /// </summary>
        public string SpoolFile { get; internal set; }

        public bool IsCompleted => SpoolFile != null;
    }

    public class PrintManager : Java.Lang.Object
    {
        internal PrintManager(Context context)
        {
        }

        /// <summary>
        /// The folder the device's print service spools documents to.
        /// </summary>
        public static string SpoolFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "print-spool");

        public PrintJob Print(string printJobName, PrintDocumentAdapter documentAdapter, PrintAttributes attributes)
        {
            var job = new PrintJob(printJobName);
            var layout = new Layout();
            documentAdapter.OnLayout(null, attributes ?? new PrintAttributes(), new CancellationSignal(), layout, null);
            if (layout.Info == null)
                return job;

            Directory.CreateDirectory(SpoolFolder);
            string file = Path.Combine(SpoolFolder, DateTime.Now.ToString("yyyyMMddHHmmssfff") + "-" + Path.GetFileName(printJobName));
            var write = new Write();
            using (var stream = new FileStream(file, FileMode.Create))
                documentAdapter.OnWrite(new[] { PageRange.AllPages }, new ParcelFileDescriptor(new Java.IO.FileDescriptor(stream)), new CancellationSignal(), write);
            if (write.Finished)
                job.SpoolFile = file;
            else
                File.Delete(file);
            return job;
        }

        private class Layout : PrintDocumentAdapter.LayoutResultCallback
        {
            public PrintDocumentInfo Info { get; private set; }

            public override void OnLayoutFinished(PrintDocumentInfo info, bool changed)
            {
                Info = info;
            }
        }

        private class Write : PrintDocumentAdapter.WriteResultCallback
        {
            public bool Finished { get; private set; }

            public override void OnWriteFinished(PageRange[] pages)
            {
                Finished = true;
            }
        }
    }
}
