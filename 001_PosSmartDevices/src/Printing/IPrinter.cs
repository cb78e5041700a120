/*
 * Contract for a printer driver: open a port, print text, images and barcodes, switch between page
 * and line mode, list device connections, and set the character set, the cut command and the cash
 * drawer command, then close the port.
 */
using PosSmartDevices.Enum;
using PosSmartDevices.Models.PrintDesigns;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PosSmartDevices.Printing
{
    public interface IPrinter
    {
        Task<bool> OpenPort();
        Task<bool> PrintText(string Text, PrintStyle Fontttribute = null);
        /// <summary>
        /// Both PrintImage overloads share the same optional defaults; one takes a file path, the
        /// other a bitmap passed as object.
        /// </summary>
        Task<bool> PrintImage(string Path, int Alignment = 1, int Width = -2, int Brightness = 50, bool IsDithering = true, bool IsCompress = true);
        Task<bool> PrintImage(object ImageBitmap, int Alignment = 1, int Width = -2, int Brightness = 50, bool IsDithering = true, bool IsCompress = true);
        Task<bool> PrintBarcode(String Text, int Width, int Height, int Alignment = 1, int Symbology = 110, int TextPosition = 2);
        Task<bool> ClosePort();
        Task<bool> InitPageModePrinter(PrintArea PrintAreaData);
        Task<bool> ResetPageModePrinter();
        Task<bool> InitLineModePrinter();
        Task<bool> ResetLineModePrinter();
        void ReleasePrintThread();
        void EnterPrintThread();
        /// <summary>
        /// SetPrintDirection takes a PageModeDirection, the rotation used in page mode.
        /// </summary>
        void SetPrintDirection(PageModeDirection Direction);
        void SetPrintPosition(int x, int y);
        Task<List<DeviceConnectionInformation>> GetDeviceConnectionList(DeviceConnectionType ConnectionType);
        Task<List<DeviceConnectionInformation>> GetDeviceConnectionListNew(DeviceConnectionType ConnectionType);
        Task<int> SetCharacterSet(CodePage CharacterSet);
        /// <summary>
        /// Cut and cash drawer commands are raw byte arrays supplied by the caller.
        /// </summary>
        Task<bool> SetCutCommand(byte[] cutCommand);
        Task<bool> OpenCashDrawer(byte[] openCashDrawerCommand);
    }
}
