/*
 * Drives receipt printing for a point-of-sale app: it picks a printer back end, opens and closes
 * its port, opens the cash drawer and prints a return-coupon layout in line mode. The constructors
 * record the device kind and, through InitPrinter, either create a Bixolon device object or set
 * the socket-printing flag. Each drawer or print call routes by the same test: a Bixolon device
 * driven directly (no print manager, connection info present, socket printing off), a socket
 * connection, or the generic Print path. Layout flags such as right-to-left and material-section
 * mode are copied into fields at the start of PrintLineMode and hold that layout's values for the
 * rest of the run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using System.Threading.Tasks;

using PosSmartDevices.Printing;
using PosSmartDevices.Enum;
using PosSmartDevices.Models.Print;
using PosSmartDevices.Models.PrintDesigns;

using PosSmartDevices.PageModels.Printing;

namespace PosSmartDevices.PageModels
{
    public partial class PrinterController
    {
        #region Local Constants

        /// <summary>
        /// PrintDPI starts at DP96. The width constants below come in one set for each combination
        /// of these two DPI values and the two languages, English and Arabic.
        /// </summary>
        private const float DP96 = 96.0f;
        private const float DP80 = 80.0f;

        #region Property Variables

        #region English variables

        #region 96DPI
        // Single column items padding length
        private const int DP96_EN_SIGNLE_COLUMN = 48;

        // Two column items equally distributed
        private const int DP96_EN_TWO_EQUAL_COLUMN = 24;

        // Four column items equally distributed
        private const int DP96_EN_FOUR_EQUAL_COLUMN = 10;

        /// <summary>
        /// Total line at 96 DPI in English: 36 + 8 = 44 characters, inside the 48-character single
        /// column. Two equal columns fill it exactly (2 × 24 = 48).
        /// </summary>
        private const int DP96_EN_TOTALLINE_COLUMN1 = 36;
        private const int DP96_EN_TOTALLINE_COLUMN2 = 8;

        // Line Items four colums
        private const int DP96_EN_LINEITEM_FOURCOLUMN_COLUMN1 = 22;
        /// <summary>
        /// The first column plus three equal columns gives 22 + 3 × 8 = 46 characters, within the
        /// 48-character single column.
        /// </summary>
        private const int DP96_EN_LINEITEM_FOURCOLUMN_EQUALCOLUMN = 8;
        #endregion

        #region 80DPI

        // Single column items padding length
        private const int DP80_EN_SIGNLE_COLUMN = 58;

        // Two column items equally distributed
        private const int DP80_EN_TWO_EQUAL_COLUMN = 28;

        // Four column items equally distributed
        private const int DP80_EN_FOUR_EQUAL_COLUMN = 10;

        /// <summary>
        /// At 80 DPI in English the total line takes 46 + 8 = 54 characters and two equal columns
        /// take 2 × 28 = 56, both inside the 58-character single column.
        /// </summary>
        private const int DP80_EN_TOTALLINE_COLUMN1 = 46;
        private const int DP80_EN_TOTALLINE_COLUMN2 = 8;

        // Line Items four colums
        private const int DP80_EN_LINEITEM_FOURCOLUMN_COLUMN1 = 28;
        /// <summary>
        /// 28 + 3 × 8 = 52 characters for a line item, under the 58-character single column.
        /// </summary>
        private const int DP80_EN_LINEITEM_FOURCOLUMN_EQUALCOLUMN = 8;

        #endregion

        #endregion

        #region Arabic variables

        #region 96DPI
        // Single column items padding length
        private const int DP96_AR_SIGNLE_COLUMN = 60;

        // Two column items equally distributed
        private const int DP96_AR_TWO_EQUAL_COLUMN = 26;

        // Four column items equally distributed
        private const int DP96_AR_FOUR_EQUAL_COLUMN = 12;

        /// <summary>
        /// Arabic at 96 DPI uses wider limits than English: the total line is 50 + 8 = 58 of 60
        /// characters, and two equal columns take 2 × 26 = 52.
        /// </summary>
        private const int DP96_AR_TOTALLINE_COLUMN1 = 50;
        private const int DP96_AR_TOTALLINE_COLUMN2 = 8;

        // Line Items four colums
        private const int DP96_AR_LINEITEM_FOURCOLUMN_COLUMN1 = 22;
        private const int DP96_AR_LINEITEM_FOURCOLUMN_EQUALCOLUMN = 8;
        #endregion

        #region 80DPI

        // Single column items padding length
        private const int DP80_AR_SIGNLE_COLUMN = 70;

        // Two column items equally distributed
        private const int DP80_AR_TWO_EQUAL_COLUMN = 30;

        // Four column items equally distributed
        private const int DP80_AR_FOUR_EQUAL_COLUMN = 15;

        /// <summary>
        /// Arabic at 80 DPI: the total line is 55 + 8 = 63 and four equal columns take 4 × 15 = 60,
        /// both within the 70-character single column.
        /// </summary>
        private const int DP80_AR_TOTALLINE_COLUMN1 = 55;
        private const int DP80_AR_TOTALLINE_COLUMN2 = 8;

        // Line Items four colums
        private const int DP80_AR_LINEITEM_FOURCOLUMN_COLUMN1 = 28;
        /// <summary>
        /// 28 + 3 × 8 = 52 characters, the same line-item split as English at 80 DPI.
        /// </summary>
        private const int DP80_AR_LINEITEM_FOURCOLUMN_EQUALCOLUMN = 8;
        #endregion

        #endregion

        #endregion

        private const string PRINTASTABLE_EMPTY_COLUMN = "ZZZZZZZZZZ9999999999";
        private const string COLUMN_SEPRATOR = "ZZ@99";

        // Item Alignment 
        private const PrintItemAlignment DEFAULT_IMAGE_ALIGNMENT = PrintItemAlignment.Center;

        // Barcode properties - default
        private const int DEFAULT_BARCODE_WIDTH = 2;
        private const int DEFAULT_BARCODE_HEIGHT = 85;

        // LINE_BREAK_LENGHT DEFINES THE LINE BREAK COUNT IN A LINE. WHEN THIS VALUE IS CHANGES PLEASE MANUALLY CAHNGE THE PrintDesignSampleData.json FILE FOR PREVIWE.
        private const int DEFAULT_LINE_BREAK_LENGHT = 40;
        /// <summary>
        /// The full line length of 48 equals DP96_EN_SIGNLE_COLUMN. The break length of 40 is
        /// shorter, and UWP and PDF dot output have their own break lengths of 20 and 90.
        /// </summary>
        private const int DEFAULT_LINE_TOTAL_LENGHT = 48;
        private const int DEFAULT_LINE_BREAK_LENGHT_UWP = 20;
        private const int DEFAULT_LINE_BREAK_LENGHT_PDF_DOT = 90;

        // Seprator Constants
        private const int DEFAULT_SEPRATOR_COUNT = 1;
        /// <summary>
        /// Extra separators added around sections: 1 after a header, 4 after a footer, and 0 where
        /// no extra spacing is wanted.
        /// </summary>
        private const int DEFAULT_HEADER_EXTRA_SEPRATOR_COUNT = 1;
        private const int DEFAULT_FOTER_EXTRA_SEPRATOR_COUNT = 4;
        private const int DEFAULT_NO_EXTRA_SEPRATOR = 0;

        private const int DEFAULT_HEADER_PADDING_LENGTH = 30;
        private const int DEFAULT_FOOTER_PADDING_LENGTH = 38;
        private const int DEFAULT_MATERIAL_PADDING_LENGTH = 16;



        // TAB SPACE
        private const int TAB_SPACE_COUNT = 3;

        // Default Padding Lenghts
        private const int MATERIAL_LABEL_PADDING_LENGTH = 8;
        private const int MATERIAL_VALUE_PADDING_LENGTH = 5;

        /// <summary>
        /// The generic Print path in PrintLineMode uses these for Header lines, so one label and
        /// value pair takes 10 + 14 = 24 characters.
        /// </summary>
        private const int HEADER_LABEL_PADDING_LENGTH = 10;
        private const int HEADER_VALUE_PADDING_LENGTH = 14;

        private const int FOOTER_LABEL_PADDING_LENGTH = 25;

        private const char DEFAULT_SEPRATOR = ' ';

        #endregion

        private PrintPageLayout _PrintLayout;

        /// <summary>
        /// Line-break styles come in single and double forms. The double solid form is a char,
        /// while all the others are strings.
        /// </summary>
        private string LINE_BREAK_SOLID = "_";
        private char LINE_BREAK_SOLID_DOUBLE = Convert.ToChar(205);
        private string LINE_BREAK_DASH = "-";
        private string LINE_BREAK_DASH_DOUBLE = "=";
        private string LINE_BREAK_DOT = ".";
        private string LINE_BREAK_DOT_DOUBLE = ":";
        private string LINE_BREAK_DASHDOT = "-.";
        private string LINE_BREAK_DASHDOT_DOUBLE = "=:";

        /// <summary>
        /// These are string.Format templates. The page template needs two arguments, for example 2
        /// and 3 give "Part 2 of 3".
        /// </summary>
        private string PRINT_DUPLICATE_COPY_EN = "Duplicate Copy";
        private string PRINT_DUPLICATE_COPY_AR = "نسخة مكررة";
        private string PRINT_PAGENO_EN = "Part {0} of {1}";
        private string PRINT_PAGENO_AR = "الجزء {0} من {1}";
        /// <summary>
        /// The exchange templates take one argument each, filled into the {0} placeholder.
        /// </summary>
        private string PRINT_EXCHANGE_FOR_SALE_EN = "Exchange for Sale Return {0}";
        private string PRINT_EXCHANGE_FOR_SALE_AR = "للتبديل مع عملية مرتجع البيع {0}";
        private string PRINT_EXCHANGE_FOR_SALERETURN_EN = "Exchange for Sale {0}";
        private string PRINT_EXCHANGE_FOR_SALERETURN_AR = "للتبديل مع عملية البيع {0}";

        /// <summary>
        /// Raw command bytes passed unchanged to the Bixolon device. The cut sequence goes to
        /// SetCutCommand at the end of PrintLineMode, and the drawer sequence goes to
        /// OpenCashDrawer.
        /// </summary>
        private byte[] BixolonPrinterDeviceCutCommand = new byte[] { 0x1D, 0x56, 0x01 };
        private byte[] OpenDrawerCmd = new byte[] { 0x1B, 0x70, 0x00, 0x19, 0xFA };


        private float PrintDPI = DP96;

        /// <summary>
        /// InitBixolonPrinter creates this object on demand. While it is null, the port and
        /// connection-list methods return their defaults (false or null) without doing anything.
        /// </summary>
        private IPrinter BixolonPrinterDevice = null;
        public bool PrintUsingPrintManager { get; set; }

        public PrinterDeviceList PrintDeviceName { get; set; }

        public DeviceConnectionInformation ConnectionInformation { get; set; }

        /// <summary>
        /// This only shows that the device object exists. It does not show that a port is open or a
        /// connection is configured.
        /// </summary>
        public bool IsBixolonPrinterInitalized
        {
            get
            {
                return (BixolonPrinterDevice != null);
            }
        }

        /// <summary>
        /// Jobs reuse these lists: PrintLineMode empties them through ClearPrintItemList instead of
        /// creating new ones.
        /// </summary>
        public List<PrintItem> PrintItemList { get; private set; }

        public List<PrintItemRowModel> PrintItemRows { get; private set; }

        public string TargetModelFolder { get { return "PrintDesigns"; } }

        /// <summary>
        /// PrintLineMode overwrites these four flags at the start of every job; printNullValue
        /// comes from the current POS card.
        /// </summary>
        private bool RTLLanguage = false;

        private bool printNullValue = false;

        private bool MaterialSectionAsOneBlock = false;

        private bool MaterialSectionAsTable = false;

        /// <summary>
        /// All three conditions must hold. A null ConnectionInformation makes this false, so a
        /// controller built from only a device name never takes the Bixolon path, even though
        /// InitPrinter created the device.
        /// </summary>
        private bool IsBixolonPrinterEnabled()
        {
            return ((PrintDeviceName == PrinterDeviceList.Bixolon) && (PrintUsingPrintManager == false) && (ConnectionInformation != null && ConnectionInformation.SocketPrintingEnabled == false));
        }

        /// <summary>
        /// InitPrinter sets this for PrinterDeviceList.SocketPrinting. The routing in this file
        /// reads ConnectionInformation.SocketPrintingEnabled instead.
        /// </summary>
        public bool SocketPrintingEnabled { get; set; }

        /// <summary>
        /// InitPrinter is not called here, so no device object exists until InitPrinter or
        /// InitBixolonPrinter runs.
        /// </summary>
        public PrinterController(bool printUsingPrintManager = false)
        {
            this.PrintUsingPrintManager = printUsingPrintManager;
            this.PrintItemList = new List<PrintItem>(0);
            this.PrintItemRows = new List<PrintItemRowModel>(0);
        }

        /// <summary>
        /// ConnectionInformation is still null when InitPrinter runs here, so the Bixolon device is
        /// created without connection details. OpenPrinter applies them later if they are set by
        /// then.
        /// </summary>
        public PrinterController(PrinterDeviceList PrinterName, bool printUsingPrintManager = false)
        {
            this.PrintUsingPrintManager = printUsingPrintManager;

            this.PrintDeviceName = PrinterName;

            this.PrintItemList = new List<PrintItem>(0);
            this.PrintItemRows = new List<PrintItemRowModel>(0);

            this.InitPrinter();
        }

        /// <summary>
        /// If ConnectionInfo is null, the device name is not stored and InitPrinter is skipped, so
        /// the controller has no printer device.
        /// </summary>
        public PrinterController(PrinterDeviceList PrinterName, DeviceConnectionInformation ConnectionInfo, bool printUsingPrintManager = false)
        {
            this.PrintUsingPrintManager = printUsingPrintManager; ;
            this.PrintItemList = new List<PrintItem>(0);

            if (ConnectionInfo != null)
            {
                this.PrintDeviceName = PrinterName;
                this.ConnectionInformation = ConnectionInfo;
                this.InitPrinter();
            }
        }

        /// <summary>
        /// Returns null, not an empty list, when no device object exists.
        /// </summary>
        public async Task<List<DeviceConnectionInformation>> GetDeviceConnectionListNew(DeviceConnectionType ConnectionType)
        {
            List<DeviceConnectionInformation> List = null;

            if (BixolonPrinterDevice != null)
                List = await BixolonPrinterDevice.GetDeviceConnectionListNew(ConnectionType);

            return List;
        }

        /// <summary>
        /// Returns null, not an empty list, when no device object exists, the same as
        /// GetDeviceConnectionListNew.
        /// </summary>
        public async Task<List<DeviceConnectionInformation>> GetDeviceConnectionList(DeviceConnectionType ConnectionType)
        {
            List<DeviceConnectionInformation> List = null;

            if (BixolonPrinterDevice != null)
                List = await BixolonPrinterDevice.GetDeviceConnectionList(ConnectionType);

            return List;
        }

        /// <summary>
        /// Any device kind other than the two handled here leaves the controller unchanged.
        /// </summary>
        public void InitPrinter()
        {
            switch (this.PrintDeviceName)
            {
                case PrinterDeviceList.Bixolon:
                    this.InitBixolonPrinter();
                    break;

                case PrinterDeviceList.SocketPrinting:
                    SocketPrintingEnabled = true;
                    break;
            }
        }

        /// <summary>
        /// Safe to call repeatedly: the device is created once, and the current connection info is
        /// pushed to it on each call.
        /// </summary>
        public void InitBixolonPrinter()
        {
            if (BixolonPrinterDevice == null)
                BixolonPrinterDevice = new PosSmartDevices.Printing.BixolonPrinter();

            if (this.ConnectionInformation != null)
                (BixolonPrinterDevice as PosSmartDevices.Printing.BixolonPrinter).InitConnectionInfo(this.ConnectionInformation);
        }

        public async Task<bool> ClosePort()
        {
            bool Status = false;

            if (BixolonPrinterDevice != null)
                Status = await BixolonPrinterDevice.ClosePort();

            return Status;
        }

        /// <summary>
        /// The connection info is pushed again before the port opens, so details set after
        /// construction still take effect.
        /// </summary>
        public async Task<bool> OpenPrinter()
        {
            bool Status = false;

            if (BixolonPrinterDevice != null)
            {
                if (this.ConnectionInformation != null)
                    (BixolonPrinterDevice as PosSmartDevices.Printing.BixolonPrinter).InitConnectionInfo(this.ConnectionInformation);

                Status = await BixolonPrinterDevice.OpenPort();
            }

            return Status;
        }

        /// <summary>
        /// The print thread is entered first so the drawer command cannot interleave with another
        /// print job on the same device.
        /// </summary>
        public async Task<bool> OpenCashDrawer()
        {
            bool Status = false;

            if (IsBixolonPrinterEnabled())
            {
                BixolonPrinterDevice.EnterPrintThread();

                Status = await BixolonPrinterDevice.InitLineModePrinter();
                // When line-mode initialisation fails, the thread is released before returning
                // false so later jobs are not blocked.
                if (!Status)
                {
                    BixolonPrinterDevice.ReleasePrintThread();
                    return Status;
                }

                Status = await BixolonPrinterDevice.OpenCashDrawer(OpenDrawerCmd);

                // The returned status is the reset step's result, which replaces the drawer
                // command's result.
                Status = await BixolonPrinterDevice.ResetLineModePrinter();

                BixolonPrinterDevice.ReleasePrintThread();
            }
            else if (ConnectionInformation != null && ConnectionInformation.SocketPrintingEnabled)
                Status = this.OpenCashDrawerNetworkPrinter(ConnectionInformation);

            return Status;
        }

        /// <summary>
        /// Opens the drawer over the network through the platform's IPrintNewworkService, using the
        /// address and port from the connection info.
        /// </summary>
        private bool OpenCashDrawerNetworkPrinter(DeviceConnectionInformation deviceConnectionInfo)
        {
            bool Status = false;
            string sPrinterIP = deviceConnectionInfo.IpAddress;
            int iPrinterPort = Convert.ToInt32(deviceConnectionInfo.PortNumber);
            IPrintNewworkService PrintService = null;

            if (string.IsNullOrEmpty(sPrinterIP) || string.IsNullOrEmpty(iPrinterPort.ToString())) return false;
            try
            {
                // The same dependency service is resolved on UWP, iOS and Android. On any other
                // platform no call is made, but Status still becomes true because no exception was
                // thrown.
                switch (Device.RuntimePlatform)
                {
                    case Device.UWP:
                        PrintService = DependencyService.Get<IPrintNewworkService>();
                        PrintService.OpenCashDrawer(sPrinterIP, iPrinterPort);
                        break;
                    case Device.iOS:
                        PrintService = DependencyService.Get<IPrintNewworkService>();
                        PrintService.OpenCashDrawer(sPrinterIP, iPrinterPort);
                        break;
                    case Device.Android:
                        PrintService = DependencyService.Get<IPrintNewworkService>();
                        PrintService.OpenCashDrawer(sPrinterIP, iPrinterPort);
                        break;
                }
                Status = true;
            }
            catch (Exception ex)
            { }
            return Status;
        }

        #region Print Manager Methods

        /// <summary>
        /// Prints the ReportHeader, Header and ReportFooter sections in that fixed order. Inside
        /// each section, lines are printed by ascending DisplayOrder. A null PrintLayout or
        /// DataModel throws before any device work starts.
        /// </summary>
        public async Task<bool> PrintLineMode(PrintPageLayout PrintLayout, ReturnCouponPrintModel DataModel, bool OpenCashDrawer, int PageNo = 0, int PageTotal = 0)
        {
            if (PrintLayout == null)
                throw new ArgumentNullException("PrintLayout");

            if (DataModel == null)
                throw new ArgumentNullException("DataModel");

            string Text = string.Empty;
            bool Status = false;

            bool AppendNewLine = true;
            bool UsePadding = true;
            bool LeftPadding = false;
            TextPaddPosition PaddingPosition = TextPaddPosition.AfterLabelAndValue;
            int Result = -1;
            bool PrintThreadEntered = false;

            try
            {
                // Clears items left over from an earlier job so they are not printed again with
                // this layout.
                ClearPrintItemList();

                this.RTLLanguage = PrintLayout.RTLLanguage;
                this.MaterialSectionAsOneBlock = PrintLayout.MaterialSectionAsOneBlock;
                this.MaterialSectionAsTable = PrintLayout.MaterialSectionAsTable;
                // This reaches through DataModel.ReturnModel to the current POS card. A null
                // anywhere in that chain throws inside the try, and the method then returns false.
                this.printNullValue = DataModel.ReturnModel.InMemoryDataRepository.CurrentPosCard.bPrintNullValue;

                if (IsBixolonPrinterEnabled())
                {
                    // The flag is set straight after entering the thread, so the finally block
                    // releases it even on the early return below.
                    BixolonPrinterDevice.EnterPrintThread();
                    PrintThreadEntered = true;

                    Status = await BixolonPrinterDevice.InitLineModePrinter();
                    // The return passes through finally, which releases the print thread.
                    if (!Status)
                        return Status;

                    if (OpenCashDrawer)
                        Status = await BixolonPrinterDevice.OpenCashDrawer(OpenDrawerCmd);
                }

                #region Print Report Header

                // Lines whose PrintSectionItems is null or empty are skipped without printing
                // anything.
                if (PrintLayout.ReportHeader != null && PrintLayout.ReportHeader.Count > 0)
                {
                    var Lines = from PL in PrintLayout.ReportHeader
                                orderby PL.DisplayOrder ascending
                                select PL;

                    foreach (var Line in Lines)
                    {
                        if (Line.PrintSectionItems != null && Line.PrintSectionItems.Count > 0)
                        {
                            List<PrintSectionItem> PrintItems = Line.PrintSectionItems;

                            // This check is separate from the chain below, so with the print
                            // manager on, one of the three branches below also runs for the same
                            // line.
                            if (PrintUsingPrintManager)
                                Status = PrintReportHeader(PrintItems, DataModel);

                            if (ConnectionInformation != null && ConnectionInformation.SocketPrintingEnabled)
                                Status = PrintReportHeader(PrintItems, DataModel);
                            else if (IsBixolonPrinterEnabled())
                                Status = await PrintReportHeaderSDK(PrintItems, DataModel);
                            else
                                Status = await Print(PrintItems, DataModel, AppendNewLine, false, false, PrinterController.TextPaddPosition.AfterValue, 0, 0, true, false, false);
                        }
                    }
                }
                #endregion

                #region Print Header

                if (PrintLayout.Header != null && PrintLayout.Header.Count > 0)
                {
                    var Lines = from PL in PrintLayout.Header
                                orderby PL.DisplayOrder ascending
                                select PL;

                    // Header values are padded after the value, using label width 10 and value
                    // width 14 on the generic path.
                    PaddingPosition = PrinterController.TextPaddPosition.AfterValue;

                    foreach (var Line in Lines)
                    {
                        if (Line.PrintSectionItems != null && Line.PrintSectionItems.Count > 0)
                        {
                            List<PrintSectionItem> PrintItems = Line.PrintSectionItems;

                            if (PrintUsingPrintManager)
                                Status = PrintHeader(PrintItems, DataModel);

                            if (ConnectionInformation != null && ConnectionInformation.SocketPrintingEnabled)
                                Status = PrintHeader(PrintItems, DataModel);
                            else if (IsBixolonPrinterEnabled())
                                Status = await PrintHeaderSDK(PrintItems, DataModel);
                            else
                                Status = await Print(PrintItems, DataModel, AppendNewLine, UsePadding, LeftPadding, PaddingPosition,
                                                     HEADER_LABEL_PADDING_LENGTH, HEADER_VALUE_PADDING_LENGTH, true, false, false);
                        }
                    }
                }

                #endregion

                #region Report Footer

                // Report footer lines are printed with the same routines and arguments as the
                // report header.
                if (PrintLayout.ReportFooter != null && PrintLayout.ReportFooter.Count > 0)
                {
                    var Lines = from PL in PrintLayout.ReportFooter
                                orderby PL.DisplayOrder ascending
                                select PL;

                    foreach (var Line in Lines)
                    {
                        if (Line.PrintSectionItems != null && Line.PrintSectionItems.Count > 0)
                        {
                            List<PrintSectionItem> PrintItems = Line.PrintSectionItems;

                            if (PrintUsingPrintManager)
                                Status = PrintReportHeader(PrintItems, DataModel);

                            if (ConnectionInformation != null && ConnectionInformation.SocketPrintingEnabled)
                                Status = PrintReportHeader(PrintItems, DataModel);
                            else if (IsBixolonPrinterEnabled())
                                Status = await PrintReportHeaderSDK(PrintItems, DataModel);
                            else
                                Status = await Print(PrintItems, DataModel, AppendNewLine, false, false, PrinterController.TextPaddPosition.AfterValue, 0, 0, true, false, false);
                        }
                    }
                }

                #endregion

                // The printer is reset and the paper cut before the thread is released. Clearing
                // the flag keeps finally from releasing the thread a second time.
                if (IsBixolonPrinterEnabled())
                {
                    Status = await BixolonPrinterDevice.ResetLineModePrinter();

                    Status = await BixolonPrinterDevice.SetCutCommand(BixolonPrinterDeviceCutCommand);

                    BixolonPrinterDevice.ReleasePrintThread();
                    PrintThreadEntered = false;
                }

            }
            catch (Exception ex)
            {
                // Any exception from the device or the section printers ends the job with false.
                Status = false;
            }
            finally
            {
                if (PrintThreadEntered)
                    BixolonPrinterDevice.ReleasePrintThread();
            }

            // Status holds only the result of the last step that ran, not a combined result for
            // every step.
            return Status;
        }
        #endregion
   
    }
}
