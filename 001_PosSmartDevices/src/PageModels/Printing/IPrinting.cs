/*
 * Prints, prints a main copy, sets the ticket's print status, fetches the design, sets up the main
 * printer and loads a design's page layout.
 */
using System.Threading.Tasks;
using PosSmartDevices.Models.PrintDesigns;
using PosSmartDevices.Models.Printing;

namespace PosSmartDevices.PageModels.Printing
{
    public interface IPrinting
    {
        Task<bool> Print();
        Task<bool> PrintMainCopy();
        Task<bool> SetTicketPrintStatus();
        PrintDesign GetDesign();
        bool InitPrintManager(StationPrinterSetting MainPrinter);
        PrintPageLayout LoadPageLayout(PrintDesign printDesign);
    }
}
