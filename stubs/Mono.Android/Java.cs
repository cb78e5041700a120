// Stand-in for the Java runtime types of Mono.Android (Java.Lang, Java.IO, Java.Util) that the
// Android head calls, backed by .NET.
using System;
using System.Globalization;
using System.IO;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        /// <summary>
        /// Empty in this stub. In Mono.Android, Dispose releases the object's reference to its Java
        /// peer.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }

    public class Throwable : System.Exception
    {
        public Throwable()
        {
        }

        public Throwable(string message) : base(message)
        {
        }

        public void PrintStackTrace()
        {
            Console.Error.WriteLine(ToString());
        }
    }

    /// <summary>
    /// The process's managed heap, in bytes.
    /// </summary>
    public class Runtime : Object
    {
        public static Runtime GetRuntime() => new Runtime();

        public long TotalMemory() => Math.Max(GC.GetGCMemoryInfo().HeapSizeBytes, GC.GetTotalMemory(false));

        public long FreeMemory() => TotalMemory() - GC.GetTotalMemory(false);

        public long MaxMemory() => GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Throwable
    {
        public IOException(string message) : base(message)
        {
        }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// An open file.
    /// </summary>
    public class FileDescriptor : Java.Lang.Object
    {
        internal FileDescriptor(Stream stream)
        {
            Stream = stream;
        }

        internal Stream Stream { get; }
    }

    public abstract class InputStream : Java.Lang.Object
    {
        /// <summary>
        /// Returns the count read, or -1 at the end of the stream.
        /// </summary>
        public abstract int Read(byte[] buffer);

        public virtual void Close()
        {
        }
    }

    public abstract class OutputStream : Java.Lang.Object
    {
        public abstract void Write(byte[] buffer, int offset, int count);

        public virtual void Close()
        {
        }
    }

    public class FileInputStream : InputStream
    {
        private readonly Stream stream;

        public FileInputStream(string path)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException(path);
            stream = File.OpenRead(path);
        }

        public override int Read(byte[] buffer)
        {
            int read = stream.Read(buffer, 0, buffer.Length);
            // An empty buffer reads 0 bytes and so yields -1 here. Java returns 0 when the
            // buffer's length is zero.
            return read == 0 ? -1 : read;
        }

        public override void Close()
        {
            stream.Dispose();
        }
    }

    public class FileOutputStream : OutputStream
    {
        private readonly Stream stream;

        public FileOutputStream(FileDescriptor fd)
        {
            stream = fd.Stream;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            stream.Write(buffer, offset, count);
        }

        public override void Close()
        {
            stream.Dispose();
        }
    }
}

namespace Java.Util
{
    /// <summary>
    /// The device locale is the culture the process runs in.
    /// </summary>
    public class Locale : Java.Lang.Object
    {
        private readonly CultureInfo culture;

        private Locale(CultureInfo culture)
        {
            this.culture = culture;
        }

        public static Locale Default => new Locale(CultureInfo.CurrentCulture);

        /// <summary>
        /// Language and country joined by '_', as "en_US".
        /// </summary>
        public override string ToString()
        {
            return culture.Name.Replace('-', '_');
        }
    }
}
