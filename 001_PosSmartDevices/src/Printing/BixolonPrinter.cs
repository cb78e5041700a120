/*
 * Drives a receipt printer through the BxlMpXamarinSDK plugin: it finds devices by interface type,
 * converts between the SDK's connection records and the app's DeviceConnectionInformation, opens
 * and closes one printer controller, and sends it text, images, barcodes, QR codes and raw byte
 * commands. A connection record must be set by the constructor, the property or InitConnectionInfo
 * before OpenPort can run. OpenPort, ClosePort and CheckPrinterStatus share a one-slot semaphore,
 * so only one of them changes or queries _printer at a time. InitLineModePrinter and
 * InitPageModePrinter open the port and set the mode, and the Reset methods leave it again. While
 * _printer is null, every device call is skipped.
 */
using PosSmartDevices;
using PosSmartDevices.Enum;
using PosSmartDevices.Models.PrintDesigns;
using Plugin.BxlMpXamarinSDK;
using Plugin.BxlMpXamarinSDK.Abstractions;
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace PosSmartDevices.Printing
{
    public class BixolonPrinter : IPrinter
    {
        /// <summary>
        /// Backed by _connectionInfo, which OpenPort reads directly; a new value has no effect on a
        /// printer that is already open until the port is closed and reopened.
        /// </summary>
        public MposConnectionInformation ConnectionInformaiton { get => _connectionInfo; set => _connectionInfo = value; }

        /// <summary>
        /// Lookup used by RefreshDeviceList and GetDeviceList; GetDeviceListNew reads
        /// MPosLookupUtil.Current again instead of this field.
        /// </summary>
        MposLookup mPosLookup = null;
        /// <summary>
        /// Set only by a successful OpenPort and cleared by ClosePort; every device call checks it
        /// for null first.
        /// </summary>
        MPosControllerPrinter _printer = null;
        MposConnectionInformation _connectionInfo = null;
        /// <summary>
        /// One slot, so a second caller of OpenPort, ClosePort or CheckPrinterStatus waits until
        /// ReleasePrintThread frees it.
        /// </summary>
        SemaphoreSlim _printSemaphore = null;
        public BixolonPrinter()
        {
            mPosLookup = MPosLookupUtil.Current;
            _printSemaphore = new SemaphoreSlim(1, 1);
        }

        /// <summary>
        /// Rejects a null record and otherwise stores it, so OpenPort can run without a later
        /// InitConnectionInfo call.
        /// </summary>
        public BixolonPrinter(MposConnectionInformation ConnectionInfo)
        {
            if (ConnectionInfo == null) throw new ArgumentNullException(nameof(ConnectionInfo));
            if (ConnectionInfo != null)
            {
                mPosLookup = MPosLookupUtil.Current;
                _printSemaphore = new SemaphoreSlim(1, 1);
                _connectionInfo = ConnectionInfo;
            }
        }

        /// <summary>
        /// Builds a new SDK record from the app record and replaces any earlier one; the interface
        /// type is carried over by its integer value, so both enums must keep matching numbers.
        /// </summary>
        public void InitConnectionInfo(DeviceConnectionInformation ConnectionInfo)
        {
            if (ConnectionInfo == null) throw new ArgumentNullException(nameof(ConnectionInfo));
            if (ConnectionInfo != null)
            {
                ConnectionInformaiton = new MposConnectionInformation();
                ConnectionInformaiton.BluetoohDeviceId = ConnectionInfo.BluetoohDeviceId;
                ConnectionInformaiton.IntefaceType = (MPosInterfaceType)System.Enum.ToObject(typeof(DeviceConnectionType), (int)ConnectionInfo.IntefaceType);
                ConnectionInformaiton.IpAddress = ConnectionInfo.IpAddress;
                ConnectionInformaiton.MacAddress = ConnectionInfo.MacAddress;
                ConnectionInformaiton.Name = ConnectionInfo.Name;
                ConnectionInformaiton.PortNumber = ConnectionInfo.PortNumber;
            }
        }

        /// <summary>
        /// Returns null for a null input so the list builders can drop it; the interface type is
        /// mapped back by its integer value.
        /// </summary>
        public DeviceConnectionInformation ToDeviceConnectionInformation(MposConnectionInformation DeviceConnection)
        {
            DeviceConnectionInformation ConnInfo = null;
            if (DeviceConnection != null)
            {
                ConnInfo = new DeviceConnectionInformation();
                ConnInfo.BluetoohDeviceId = DeviceConnection.BluetoohDeviceId;
                ConnInfo.IntefaceType = (DeviceConnectionType)System.Enum.ToObject(typeof(MPosInterfaceType), (int)DeviceConnection.IntefaceType);
                ConnInfo.IpAddress = DeviceConnection.IpAddress;
                ConnInfo.MacAddress = DeviceConnection.MacAddress;
                ConnInfo.Name = DeviceConnection.Name;
                ConnInfo.PortNumber = DeviceConnection.PortNumber;
                ConnInfo.Address = DeviceConnection.Address;
            }

            return ConnInfo;
        }

        /// <summary>
        /// Refreshes the lookup for the interface and returns its device list only when the refresh
        /// result is 0. It returns null when no lookup is available or the refresh fails; the
        /// refresh gets 30 where RefreshDeviceList passes 1.
        /// </summary>
        public async Task<ObservableCollection<MposConnectionInformation>> GetDeviceListNew(MPosInterfaceType InterfaceType)
        {
            MposLookup mPosLookup = MPosLookupUtil.Current;
            int Result = -1;
            ObservableCollection<MposConnectionInformation> DeviceList = null;
            if (mPosLookup != null)
            {
                Result = await mPosLookup.refreshDeivcesList((int)InterfaceType, 30);
                if (Result == 0)
                {
                    DeviceList = mPosLookup.getDeviceList((int)InterfaceType);
                }
            }
            return DeviceList;
        }


        /// <summary>
        /// Returns -1 when no lookup is available, otherwise the SDK refresh result, where 0 is
        /// what GetDeviceConnectionList treats as success.
        /// </summary>
        public async Task<int> RefreshDeviceList(MPosInterfaceType InterfaceType)
        {

            int Result = -1;
            if (mPosLookup != null)
                Result = await mPosLookup.refreshDeivcesList((int)InterfaceType, 1);
            return Result;
        }

        /// <summary>
        /// Reads the list left in the lookup without refreshing it, so RefreshDeviceList should run
        /// first.
        /// </summary>
        public ObservableCollection<MposConnectionInformation> GetDeviceList(MPosInterfaceType InterfaceType)
        {
            ObservableCollection<MposConnectionInformation> DeviceList = null;
            if (mPosLookup != null)
            {
                DeviceList = mPosLookup.getDeviceList((int)InterfaceType);
            }
            return DeviceList;

        }


        /// <summary>
        /// Returns null, not an empty list, when no device is found or the refresh fails; each SDK
        /// record is converted, and null conversions are dropped.
        /// </summary>
        public async Task<System.Collections.Generic.List<DeviceConnectionInformation>> GetDeviceConnectionListNew(DeviceConnectionType ConnectionType)
        {
            System.Collections.Generic.List<DeviceConnectionInformation> List = null;
            MPosInterfaceType InterfaceType = (MPosInterfaceType)System.Enum.ToObject(typeof(DeviceConnectionType), (int)ConnectionType);
            var DeviceList = await GetDeviceListNew(InterfaceType);
            if (DeviceList != null && DeviceList.Count > 0)
            {
                List = new System.Collections.Generic.List<DeviceConnectionInformation>();
                foreach (var CurrentConnection in DeviceList)
                {
                    var Connection = ToDeviceConnectionInformation(CurrentConnection);
                    if (Connection != null) List.Add(Connection);
                }
            }
            return List;
        }
        /// <summary>
        /// Gives the same result as GetDeviceConnectionListNew, but goes through RefreshDeviceList
        /// and GetDeviceList on the shared lookup field.
        /// </summary>
        public async Task<System.Collections.Generic.List<DeviceConnectionInformation>> GetDeviceConnectionList(DeviceConnectionType ConnectionType)
        {
            System.Collections.Generic.List<DeviceConnectionInformation> List = null;
            MPosInterfaceType InterfaceType = (MPosInterfaceType)System.Enum.ToObject(typeof(DeviceConnectionType), (int)ConnectionType);
            var Result = await RefreshDeviceList(InterfaceType);
            if (Result == 0)
            {
                var DeviceList = GetDeviceList(InterfaceType);
                if (DeviceList != null && DeviceList.Count > 0)
                {
                    List = new System.Collections.Generic.List<DeviceConnectionInformation>();
                    foreach (var CurrentConnection in DeviceList)
                    {
                        var Connection = ToDeviceConnectionInformation(CurrentConnection);
                        if (Connection != null) List.Add(Connection);
                    }
                }

            }
            return List;
        }

        /// <summary>
        /// Returns true only when an open printer was closed, and false when none was open; finally
        /// releases the semaphore even if closeService throws.
        /// </summary>
        public async Task<bool> ClosePort()
        {
            bool Result = false;
            try
            {
                await _printSemaphore.WaitAsync();

                if (_printer != null)
                {
                    await _printer.closeService(0);
                    _printer = null;
                    Result = true;
                }
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
            finally
            {
                ReleasePrintThread();
            }

            return Result;
        }

        /// <summary>
        /// Returns true at once if a printer is already open; this unlocked check avoids the
        /// semaphore in the common case.
        /// </summary>
        public async Task<bool> OpenPort()
        {
            bool Result = false;

            if (ConnectionInformaiton == null) throw new ArgumentNullException("ConnectionInfo");

            if (_printer != null)
            {
                Result = true;
                return Result;
            }

            // The printer is created and its interface selected while the semaphore is held. The
            // field is set only after openService returns 0, so a failed open leaves
            // _printer null.
            try
            {
                await _printSemaphore.WaitAsync();

                // Covers a caller that opened the printer while this one waited; returning here
                // still runs finally and releases the slot.
                if (_printer != null) return true;

                // For interface types other than Bluetooth, Lan and AndroidAccessory, no interface
                // or command mode is selected before openService.
                var printer = MPosDeviceFactory.Current.createDevice(MPosDeviceType.Printer) as MPosControllerPrinter;
                switch (_connectionInfo.IntefaceType)
                {
                    case MPosInterfaceType.Bluetooth:
                    case MPosInterfaceType.Lan:
                    case MPosInterfaceType.AndroidAccessory:
                        printer.selectInterface((int)_connectionInfo.IntefaceType, _connectionInfo.Address);
                        printer.selectCommandMode(1);
                        break;
                    default:
                        break;
                }

                int result = await printer.openService(3);
                if (result != 0)
                {
                    Result = false;
                }
                else
                {
                    _printer = printer;
                    Result = true;
                }
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
            finally
            {
                ReleasePrintThread();
            }

            return Result;
        }

        /// <summary>
        /// Releases one slot, so each call must follow a wait that succeeded; releasing a slot that
        /// is already free throws SemaphoreFullException.
        /// </summary>
        public void ReleasePrintThread()
        {
            if (_printSemaphore != null)
                _printSemaphore.Release();
        }

        public async void EnterPrintThread()
        {
            if (_printSemaphore != null)
                await _printSemaphore.WaitAsync();
        }

        public Task<bool> InitLineModePrinter()
        {
            return InitPrinterSettings(PrintMode.LineMode);
        }

        public Task<bool> InitPageModePrinter(PrintArea PrintAreaData)
        {
            return InitPrinterSettings(PrintMode.PageMode, PrintAreaData);

        }

        /// <summary>
        /// Opens the port first and returns false if no printer could be opened. Line mode starts a
        /// transaction and then sends a two-byte command; page mode sends that command, enters page
        /// mode and sets the print area, so PrintAreaData must not be null there. The semaphore is
        /// not held during setup.
        /// </summary>
        public async Task<bool> InitPrinterSettings(PrintMode Mode, PrintArea PrintAreaData = null)
        {
            bool Result = false;
            try
            {

                await OpenPort();

                if (_printer == null) return Result;

                switch (Mode)
                {
                    case PrintMode.LineMode:
                        await _printer.setTransaction(1);
                        await _printer.directIO(new byte[] { 0x1B, 0x40 });
                        break;
                    case PrintMode.PageMode:
                        await _printer.directIO(new byte[] { 0x1B, 0x40 });
                        await _printer.setPagemode(1);
                        _printer.setPagemodePrintArea(PrintAreaData.X, PrintAreaData.Y, PrintAreaData.Width, PrintAreaData.Height);
                        break;
                }
                Result = true;
            }
            catch (Exception Ex)
            {
                throw Ex;
            }

            return Result;
        }
        public Task<bool> ResetLineModePrinter()
        {
            return ResetPrinterSettings(PrintMode.LineMode);
        }

        public Task<bool> ResetPageModePrinter()
        {
            return ResetPrinterSettings(PrintMode.PageMode);
        }


        /// <summary>
        /// Returns false when no printer is open. Line mode sends a three-byte command and then
        /// ends the transaction; page mode leaves page mode first and then sends the same command.
        /// </summary>
        public async Task<bool> ResetPrinterSettings(PrintMode Mode)
        {
            bool Result = false;

            if (_printer == null) return Result;

            try
            {
                switch (Mode)
                {
                    case PrintMode.LineMode:
                        await _printer.directIO(new byte[] { 0x1B, 0x4A, 0xAF });
                        await _printer.setTransaction(0);
                        break;
                    case PrintMode.PageMode:
                        await _printer.setPagemode(0);
                        await _printer.directIO(new byte[] { 0x1B, 0x4A, 0xAF });
                        break;
                }
                Result = true;
            }
            catch (Exception Ex)
            {
                throw Ex;
            }

            return Result;
        }

        /// <summary>
        /// Converts the app direction to the SDK enum by integer value; it is ignored when no
        /// printer is open.
        /// </summary>
        public void SetPrintDirection(PageModeDirection Direction)
        {

            if (_printer != null)
                _printer.setPagemodeDirection((int)(MPosPageModeDirection)System.Enum.ToObject(typeof(PageModeDirection), (int)Direction));

        }

        public void SetPrintPosition(int X, int Y)
        {
            if (_printer != null)
                _printer.setPagemodePosition(X, Y);
        }

        /// <summary>
        /// Returns true whenever no exception occurs, including when no printer is open and nothing
        /// is sent.
        /// </summary>
        public async Task<bool> PrintText(string Text, PrintStyle Fontttribute = null)
        {
            bool Result = false;
            try
            {
                if (_printer != null)
                {
                    // A null style falls back to width and height size 1, because
                    // ToMPosFontAttribute would return null for it.
                    await _printer.printText(Text, Fontttribute == null ?
                                              new MPosFontAttribute() { Width = MPosFontSizeWidth.Width1, Height = MPosFontSizeHeight.Height1 } :
                                              ToMPosFontAttribute(Fontttribute));
                }
                Result = true;
            }
            catch (Exception Ex)
            {
                throw Ex;
            }

            return Result;
        }

        /// <summary>
        /// Maps each style field by integer value, so the app enums must share numbers with the SDK
        /// enums; a null style gives null.
        /// </summary>
        private MPosFontAttribute ToMPosFontAttribute(PrintStyle Style)
        {

            MPosFontAttribute Attribute = null;
            if (Style != null)
            {
                Attribute = new MPosFontAttribute();
                Attribute.Bold = Style.Bold;
                Attribute.Alignment = (MPosAlignment)System.Enum.ToObject(typeof(MPosAlignment), (int)Style.Alignment);
                Attribute.Height = (MPosFontSizeHeight)System.Enum.ToObject(typeof(MPosFontSizeHeight), (int)Style.FontHeight);
                Attribute.Width = (MPosFontSizeWidth)System.Enum.ToObject(typeof(MPosFontSizeWidth), (int)Style.FontWidth);
            }
            return Attribute;
        }

        /// <summary>
        /// Skips printing for a null or empty path but still returns true; the default values pass
        /// through unchanged.
        /// </summary>
        public async Task<bool> PrintImage(string Path, int Alignment = 1, int Width = -2, int Brightness = 50, bool IsDithering = true, bool IsCompress = true)
        {
            bool Result = false;
            try
            {
                if (_printer != null && !string.IsNullOrEmpty(Path))
                {
                    // printBitmapFile takes the width before the alignment, the opposite of this
                    // method's parameter order.
                    await _printer.printBitmapFile(Path, Width, Alignment, Brightness, IsDithering, IsCompress);
                }
                Result = true;
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
            return Result;
        }

        /// <summary>
        /// Passes symbology, width, height, alignment and text position to print1DBarcode in that
        /// order; the result is true when no exception is thrown.
        /// </summary>
        public async Task<bool> PrintBarcode(string Text, int Width, int Height, int Alignment = 1, int Symbology = 110, int TextPosition = 2)
        {
            bool Result = false;
            try
            {
                if (_printer != null)
                {
                    await _printer.print1DBarcode(Text, Symbology, Width, Height, Alignment, TextPosition);

                }
                Result = true;
            }
            catch (Exception Ex)
            {
                throw Ex;
            }

            return Result;
        }

        public async Task<bool> PrintQRCode(string Text, int ModuleSize, int QRCodeModel = 204, int Alignment = 1, int EccLevel = 51)
        {
            bool Result = false;
            try
            {
                if (_printer != null)
                {
                    // printQRCode receives model, alignment and module size in that order, not in
                    // this method's parameter order.
                    await _printer.printQRCode(Text, QRCodeModel, Alignment, ModuleSize, EccLevel);
                }
                Result = true;
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
            return Result;
        }

        /// <summary>
        /// OpenPort takes and releases the semaphore itself, so this method takes it again only
        /// after OpenPort returns. Entered makes finally release it only when this call holds it,
        /// which covers the early return of -1 when no printer could be opened.
        /// </summary>
        public async Task<int> CheckPrinterStatus()
        {
            int Result = -1;
            bool Entered = false;
            try
            {
                await OpenPort();
                if (_printer == null) return Result;
                await _printSemaphore.WaitAsync();
                Entered = true;
                Result = Convert.ToInt32(await _printer.checkPrinterStatus());
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
            finally
            {
                if (Entered) ReleasePrintThread();

            }
            return Result;
        }

        /// <summary>
        /// Returns -1 when no printer is open, otherwise the SDK result; the code page is passed by
        /// its integer value.
        /// </summary>
        public async Task<int> SetCharacterSet(CodePage CharacterSet)
        {
            int Result = -1;
            if (_printer != null)
                Result = await _printer.setCharacterset((int)CharacterSet);
            return Result;
        }

        public async Task<int> SetInternationCharacterSet(MPosICS CharacterSet)
        {
            int Result = -1;
            if (_printer != null)
                Result = await _printer.setInternationalCharacterset((int)CharacterSet);
            return Result;
        }

        /// <summary>
        /// Works like the path overload but sends a bitmap object from memory, and the object is
        /// not checked before the call.
        /// </summary>
        public async Task<bool> PrintImage(object ImageBitmap, int Alignment = 1, int Width = -2, int Brightness = 50, bool IsDithering = true, bool IsCompress = true)
        {
            bool Result = false;
            try
            {
                if (_printer != null)
                {
                    await _printer.printBitmap(ImageBitmap, Width, Alignment, Brightness, IsDithering, IsCompress);
                }
                Result = true;
            }
            catch (Exception Ex)
            {
                throw Ex;
            }

            return Result;
        }


        /// <summary>
        /// Sends the given bytes unchanged; it returns false only when no printer is open, and an
        /// SDK failure is rethrown.
        /// </summary>
        public async Task<bool> SetCutCommand(byte[] cutCommand)
        {
            bool Result = false;
            if (_printer == null) return Result;
            {
                try
                {

                    await _printer.directIO(cutCommand);
                    Result = true;
                }
                catch (Exception Ex)
                {
                    throw Ex;
                }
            }

            return Result;
        }

        /// <summary>
        /// Sends the caller's drawer command unchanged to the open printer; it returns false when
        /// no printer is open.
        /// </summary>
        public async Task<bool> OpenCashDrawer(byte[] openCashDrawerCommand)
        {
            bool Result = false;

            if (_printer == null) return Result;
            {
                try
                {

                    await _printer.directIO(openCashDrawerCommand);
                    Result = true;
                }
                catch (Exception Ex)
                {
                    throw Ex;
                }
            }

            return Result;
        }

        /// <summary>
        /// Chooses the setup in InitPrinterSettings and ResetPrinterSettings; PageMode has the
        /// value 1.
        /// </summary>
        public enum PrintMode
        {
            LineMode = 0,
            PageMode
        }


    }
}
