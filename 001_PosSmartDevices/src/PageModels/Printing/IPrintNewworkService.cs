/*
 * Sends print items to a printer at an IP address and port, and opens its cash drawer.
 */
using System.Collections.Generic;

namespace PosSmartDevices.PageModels.Printing
{
    public interface IPrintNewworkService
    {
        void PrintImage(string ipAddress, int port, List<PrintItem> printItems);
        void Print(string ipAddress,int port,List<PrintItem> printItems, float dpi, bool OpenCashDrawer);
        void OpenCashDrawer(string ipAddress, int port);
    }
}
