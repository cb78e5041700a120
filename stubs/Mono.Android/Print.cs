// Stand-in for Android.Print: the document adapter's side of the print framework.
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
        }
    }
}
