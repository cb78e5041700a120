/*
 * Hands an existing file on disk to the Android print framework as a print document. The
 * constructor's string serves as both the document name reported in OnLayout and the path that
 * OnWrite reads, so PrintPMService passes the full path of the saved file. After layout, the
 * file's bytes are copied unchanged into the destination the framework supplies.
 */
using Android.Print;
using Android.OS;
using Java.IO;
using System;

namespace PosSmartDevices.Droid
{
    class CustomPrintDocumentAdapter : PrintDocumentAdapter
    {

        internal string FileToPrint { get; set; }

        internal CustomPrintDocumentAdapter(string fileDesc) 
        {
            this.FileToPrint = fileDesc;
        }

        public override void OnLayout(PrintAttributes oldAttributes, PrintAttributes newAttributes,
                        CancellationSignal cancellationSignal, LayoutResultCallback callback, Bundle extras)
        {
            if (cancellationSignal.IsCanceled)
            {
                callback.OnLayoutCancelled();
                return;
            }

            // The page count is left unset, and the layout is reported as changed on every call.
            PrintDocumentInfo pdi = new PrintDocumentInfo.Builder(FileToPrint)
                                        .SetContentType(PrintContentType.Document)
                                        .Build();
            callback.OnLayoutFinished(pdi, true);
        }

        public override void OnWrite(PageRange[] pages, ParcelFileDescriptor destination,
                      CancellationSignal cancellationSignal, WriteResultCallback callback)
        {
            InputStream input = null;
            OutputStream output = null;
            
            try
            {
                input = new FileInputStream(this.FileToPrint);
                output = new FileOutputStream(destination.FileDescriptor);
                
                byte[] buf = new byte[1024];
                int bytesRead;

                // Copies in 1 KB chunks until Read returns a non-positive count at end of file;
                // each pass writes only the bytes actually read.
                while ((bytesRead = input.Read(buf)) > 0)
                {
                    output.Write(buf, 0, bytesRead);
                }

                // Reports every page as written, whatever range was requested, because the file is
                // passed through whole.
                callback.OnWriteFinished(new PageRange[] { PageRange.AllPages });
            }
            catch (FileNotFoundException ee)
            {
                callback.OnWriteFailed(ee.Message);
            }
            catch (Exception e)
            {
                callback.OnWriteFailed(e.Message);
            }
            finally
            {
                try
                {
                    input?.Close();
                    output?.Close();
                }
                catch (IOException e)
                {
                    e.PrintStackTrace();
                }
            }
        }
    }
}
