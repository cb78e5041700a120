/*
 * Prints a PDF stream under a file name through a print manager.
 */
using System.IO;

namespace PosSmartDevices.PageModels.Printing
{
    public interface IPrintPMService
    {
        void PrintPDFWithPrintManager(Stream inputStream, string fileName);
    }
}
