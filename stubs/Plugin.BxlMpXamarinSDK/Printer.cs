// Stand-in for the Bixolon mPOS printer SDK. There is no printer here: the lookup lists the
// printers a run attaches (MposLookup.Attached), and each printer the factory creates keeps, in
// order, what it is sent (text, images, barcodes and the raw commands that cut the paper or open
// the cash drawer) in MPosControllerPrinter.Sent, reachable through MPosDeviceFactory.Current.Printers.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.BxlMpXamarinSDK.Abstractions;

namespace Plugin.BxlMpXamarinSDK
{
    public static class MPosLookupUtil
    {
        public static MposLookup Current { get; } = new MposLookup();
    }

    public class MPosDeviceFactory
    {
        private readonly List<MPosControllerPrinter> _printers = new List<MPosControllerPrinter>();

        public static MPosDeviceFactory Current { get; } = new MPosDeviceFactory();

        /// <summary>
        /// Every printer created so far, oldest first.
        /// </summary>
        public IReadOnlyList<MPosControllerPrinter> Printers
        {
            get
            {
                lock (_printers)
                    return _printers.ToArray();
            }
        }

        public object createDevice(MPosDeviceType deviceType)
        {
            var printer = new MPosControllerPrinter();
            lock (_printers)
                _printers.Add(printer);
            return printer;
        }
    }
}

namespace Plugin.BxlMpXamarinSDK.Abstractions
{
    public class MposConnectionInformation
    {
        public string BluetoohDeviceId { get; set; }
        public string IpAddress { get; set; }
        public string MacAddress { get; set; }
        public string Name { get; set; }
        public string PortNumber { get; set; }
        public string Address { get; set; }
        public MPosInterfaceType IntefaceType { get; set; }
    }

    public class MposLookup
    {
        private readonly Dictionary<int, ObservableCollection<MposConnectionInformation>> _found = new Dictionary<int, ObservableCollection<MposConnectionInformation>>();

        /// <summary>
        /// The printers within reach of this device.
        /// </summary>
        public List<MposConnectionInformation> Attached { get; } = new List<MposConnectionInformation>();

        /// <summary>
        /// Searches the interface for printers; 0 means the search ran.
        /// </summary>
        public Task<int> refreshDeivcesList(int interfaceType, int searchTime)
        {
            lock (_found)
            {
                lock (Attached)
                    _found[interfaceType] = new ObservableCollection<MposConnectionInformation>(Attached.Where(device => (int)device.IntefaceType == interfaceType));
            }
            return Task.FromResult(0);
        }

        /// <summary>
        /// The printers the last search of the interface found.
        /// </summary>
        public ObservableCollection<MposConnectionInformation> getDeviceList(int interfaceType)
        {
            lock (_found)
                return _found.TryGetValue(interfaceType, out var devices) ? devices : new ObservableCollection<MposConnectionInformation>();
        }
    }

    public class MPosFontAttribute
    {
        public bool Bold { get; set; }
        public MPosAlignment Alignment { get; set; }
        public MPosFontSizeHeight Height { get; set; }
        public MPosFontSizeWidth Width { get; set; }
    }

    /// <summary>
    /// One thing sent to the printer: the SDK call's name, its text (printed text, barcode or QR
    /// data, image file path), its bytes (raw commands, image file contents) and its other
    /// arguments.
    /// </summary>
    public class MPosSentItem
    {
        public string Command { get; set; }
        public string Text { get; set; }
        public byte[] Data { get; set; }
        public object[] Arguments { get; set; }
    }

    public class MPosControllerPrinter
    {
        private readonly List<MPosSentItem> _sent = new List<MPosSentItem>();

        public int InterfaceType { get; private set; }
        public string Address { get; private set; }
        public int CommandMode { get; private set; }
        public bool IsOpen { get; private set; }
        public bool InTransaction { get; private set; }
        public bool InPageMode { get; private set; }

        /// <summary>
        /// What the printer was sent, oldest first.
        /// </summary>
        public IReadOnlyList<MPosSentItem> Sent
        {
            get
            {
                lock (_sent)
                    return _sent.ToArray();
            }
        }

        private Task Keep(string command, string text = null, byte[] data = null, params object[] arguments)
        {
            lock (_sent)
                _sent.Add(new MPosSentItem { Command = command, Text = text, Data = data, Arguments = arguments });
            return Task.CompletedTask;
        }

        public void selectInterface(int interfaceType, string address)
        {
            InterfaceType = interfaceType;
            Address = address;
        }

        public void selectCommandMode(int mode)
        {
            CommandMode = mode;
        }

        /// <summary>
        /// 0 means the printer is open.
        /// </summary>
        public Task<int> openService(int timeout)
        {
            // This stub opens nothing and always reports 0, whatever the timeout. The SDK's
            // openService connects to the printer at the selected interface and address, and gives
            // an error code when that fails.
            IsOpen = true;
            return Task.FromResult(0);
        }

        public Task closeService(int timeout)
        {
            IsOpen = false;
            return Task.CompletedTask;
        }

        public Task setTransaction(int mode)
        {
            InTransaction = mode != 0;
            return Keep(nameof(setTransaction), null, null, mode);
        }

        public Task directIO(byte[] data)
        {
            return Keep(nameof(directIO), null, data?.ToArray());
        }

        public Task setPagemode(int mode)
        {
            InPageMode = mode != 0;
            return Keep(nameof(setPagemode), null, null, mode);
        }

        public void setPagemodePrintArea(int x, int y, int width, int height)
        {
            Keep(nameof(setPagemodePrintArea), null, null, x, y, width, height);
        }

        public void setPagemodeDirection(int direction)
        {
            Keep(nameof(setPagemodeDirection), null, null, direction);
        }

        public void setPagemodePosition(int x, int y)
        {
            Keep(nameof(setPagemodePosition), null, null, x, y);
        }

        public Task printText(string text, MPosFontAttribute fontAttribute)
        {
            return Keep(nameof(printText), text, null, fontAttribute);
        }

        public Task printBitmapFile(string path, int width, int alignment, int brightness, bool dither, bool compress)
        {
            byte[] contents = File.Exists(path) ? File.ReadAllBytes(path) : null;
            return Keep(nameof(printBitmapFile), path, contents, width, alignment, brightness, dither, compress);
        }

        public Task printBitmap(object bitmap, int width, int alignment, int brightness, bool dither, bool compress)
        {
            return Keep(nameof(printBitmap), null, bitmap as byte[], bitmap, width, alignment, brightness, dither, compress);
        }

        public Task print1DBarcode(string data, int symbology, int width, int height, int alignment, int textPosition)
        {
            return Keep(nameof(print1DBarcode), data, null, symbology, width, height, alignment, textPosition);
        }

        public Task printQRCode(string data, int model, int alignment, int moduleSize, int eccLevel)
        {
            return Keep(nameof(printQRCode), data, null, model, alignment, moduleSize, eccLevel);
        }

        /// <summary>
        /// 0 means the printer is ready.
        /// </summary>
        public Task<int> checkPrinterStatus()
        {
            // This stub reads no status from a device: it gives 0 only because openService has run
            // since the last closeService. The SDK asks the printer itself for its status.
            return Task.FromResult(IsOpen ? 0 : -1);
        }

        public Task<int> setCharacterset(int characterSet)
        {
            Keep(nameof(setCharacterset), null, null, characterSet);
            return Task.FromResult(0);
        }

        public Task<int> setInternationalCharacterset(int characterSet)
        {
            Keep(nameof(setInternationalCharacterset), null, null, characterSet);
            return Task.FromResult(0);
        }
    }
}
