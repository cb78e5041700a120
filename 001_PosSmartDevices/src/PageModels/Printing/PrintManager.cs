/*
 * Prints tickets, return coupons and driver order summaries through the printer manager held by
 * the in-memory repository. The public Print runs the main copy, which includes the return ticket
 * of an exchange and an optional return coupon. It then prints per-station additional copies
 * filtered by material group, and finally stores the ticket's printed flag through the tickets
 * service. Every render goes through the private Print, which loads a PrintDesign into a
 * PrintPageLayout and calls PrintLineMode. When full-copy print-manager mode or socket printing is
 * on, the items the printer manager collects after each render are buffered and sent at the end as
 * one job, either to the rich-text print service on UWP or to a network printer.
 * CheckPrinterSetting must run before rendering so that the printer manager exists and points at
 * the main printer.
 */
using PosSmartDevices.Common;
using PosSmartDevices.Data;
using static PosSmartDevices.Data.SqlLiteDataRepository;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models;
using PosSmartDevices.Models.PrintDesigns;
using PosSmartDevices.Models.Printing;
using PosSmartDevices.Printing;
using PosSmartDevices.Resources;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using PosSmartDevices.Models.Print;
using PosSmartDevices.PageModels.OrdersViewModels;
using PCLStorage;

namespace PosSmartDevices.PageModels.Printing
{
    /// <summary>
    /// Each instance holds one kind of document, chosen by its constructor: a ticket, a driver
    /// summary, or none. Failures are mostly caught and recorded in ErrorMessage rather than thrown
    /// to the caller.
    /// </summary>
    public class PrintManager
    {
        #region "Properities"

        /// <summary>
        /// The ticket printed by Print(bool). PrintMainCopy writes back to it, setting
        /// SaleReturnAmount for exchanges and setting bIsPrinted after the first copy.
        /// </summary>
        public TicketViewModel Document { get; set; }
        /// <summary>
        /// Set only by the driver-summary constructor. PrintDriverSummaryMainCopy returns false
        /// while it is null.
        /// </summary>
        public DriverOrdersSummary DriverSummaryDocument { get; set; }
        /// <summary>
        /// When the ticket is an exchange and this carries a SaleReturnTicket, that return ticket
        /// is printed right after the sale with its own design.
        /// </summary>
        public ExchangeTransactionViewModel ExchangeDocument { get; set; }
        /// <summary>
        /// Source of printers, designs, copy settings and the shared PrinterManager. All three
        /// constructors reject null, so it is set for the life of the instance.
        /// </summary>
        public InMemoryDataRepository memoryData { get; private set; }

        /// <summary>
        /// When true, PrintMainCopy also prints a return coupon. This happens for returned sales,
        /// and for sales that are exchanges, as long as the ticket carries a coupon of type 0 or a
        /// card of type 1.
        /// </summary>
        public bool PrintRetrunCoupon { get; set; }

        #endregion

        #region "Common Properities"

        /// <summary>
        /// Starts empty. Most handlers append "Exception [name]: message" so that several failures
        /// in one run accumulate. PrintToNetworkPrinter, PrintPDFUsingPrintManager and
        /// GeneratePDFFilePath replace the text instead of appending to it.
        /// </summary>
        public string ErrorMessage { get; private set; }

        #endregion

        #region Functions

        /// <summary>
        /// Requires both the ticket and its TicketModel, because the return-coupon checks in
        /// PrintMainCopy read TicketModel without a null test.
        /// </summary>
        public PrintManager(TicketViewModel document, InMemoryDataRepository memoryData, bool printRetrunCoupon = false, ExchangeTransactionViewModel exchangeDocument = null)
        {
           if (document == null || document.TicketModel == null)
                throw new ArgumentNullException("document is null");

            this.memoryData = memoryData ?? throw new ArgumentNullException("memoryData is null");
            this.Document = document;
            this.PrintRetrunCoupon = printRetrunCoupon;
            this.ExchangeDocument = exchangeDocument;
            this.ErrorMessage = string.Empty;
        }

        /// <summary>
        /// Document stays null here, and Print(bool) reads Document, so an instance built this way
        /// is meant for PrintDriverSummary.
        /// </summary>
        public PrintManager(DriverOrdersSummary document, InMemoryDataRepository memoryData)
        {
            if (document == null)
                throw new ArgumentNullException("document is null");

            this.memoryData = memoryData ?? throw new ArgumentNullException("memoryData is null");
            this.DriverSummaryDocument = document;
            this.ErrorMessage = string.Empty;
        }

        /// <summary>
        /// Repository-only instance for work that needs no stored document, such as OpenCashDrawer,
        /// PrintToNetworkPrinter, GetPrintDesignByGuid and SetTicketPrintStatus.
        /// </summary>
        public PrintManager(InMemoryDataRepository memoryData)
        {
            this.memoryData = memoryData ?? throw new ArgumentNullException("memoryData is null");
            this.ErrorMessage = string.Empty;
        }

        /// <summary>
        /// Looks up the related-print-design entries whose PrintDesignGUID matches. It takes the
        /// first matching entry and then that entry's first design. It returns null when the
        /// repository list is missing or empty, when nothing matches, or when the match has no
        /// designs. For example, two entries sharing the GUID means only the first one's designs
        /// are looked at.
        /// </summary>
        public PrintDesign GetPrintDesignByGuid(Guid PDGuid)
        {
            List<RelatedPrintDesign> relatedPrintDesigns = memoryData.RelatedPrintDesigns;
            List<RelatedPrintDesign> result = null;
            List<PrintDesign> printDesigns = null;
            PrintDesign FinalResult = null;
            if (relatedPrintDesigns != null && relatedPrintDesigns.Count > 0)
            {
                result = relatedPrintDesigns.Where(P => P.PrintDesignGUID == PDGuid).ToList();
                if (result != null && result.Count > 0)
                {
                    printDesigns = result[0].PrintDesigns;
                    if (printDesigns != null && printDesigns.Count > 0)
                        FinalResult = printDesigns[0];
                }
            }
            return FinalResult;
        }

        /// <summary>
        /// Maps a TicketType value to the GUID of the current bill type for it. Any other
        /// value gives Guid.Empty.
        /// </summary>
        private Guid GetTicketTypeGuid(int type) {
            Guid TicketTypeGuid = Guid.Empty;
            switch (type)
            {
                case (int)TicketType.Sales:
                    TicketTypeGuid = memoryData.CurrentSalesBillType.GUID;
                    break;
                case (int)TicketType.ReturnedSales:
                    TicketTypeGuid = memoryData.CurrentSalesReturnBillType.GUID;
                    break;
                case (int)TicketType.Purchases:
                    TicketTypeGuid = memoryData.CurrentPurchasesBillType.GUID;
                    break;
                case (int)TicketType.ReturnedPurchases:
                    TicketTypeGuid = memoryData.CurrentPurchasesReturnBillType.GUID;
                    break;
            }
            return TicketTypeGuid;
        }

        /// <summary>
        /// Copy count for the main printout. It is 1 when there is no main printer and for every
        /// type other than Sales and ReturnedSales, so purchases print once. ReturnedSales uses the
        /// printer's RSalesMainCopyCount.
        /// </summary>
        private int GetTicketPrintCopyCount(int type) {
            int PrintCopyCount = 1;
            if (memoryData.MainPrinter == null) return PrintCopyCount;
            switch (type)
            {
                case (int)TicketType.Sales:
                    PrintCopyCount = GetTypePrintCopyCount();
                    break;
                case (int)TicketType.ReturnedSales:
                    PrintCopyCount = memoryData.MainPrinter.RSalesMainCopyCount;
                    break;
            }
            return PrintCopyCount;
        }

        /// <summary>
        /// Chooses the sales count from the order flags. Not an order and not delivery uses
        /// SalesMainCopyCount. Order with delivery uses the delivery count, and order with pickup
        /// uses the pickup count. Any other combination, for example an order with neither flag
        /// set, keeps 1. MainPrinter must be non-null, which GetTicketPrintCopyCount checks before
        /// calling this.
        /// </summary>
        private int GetTypePrintCopyCount()
        {
            int PrintCopyCount = 1;
            
            if (!this.Document.IsOrder && !this.Document.IsDelivery)
                PrintCopyCount = memoryData.MainPrinter.SalesMainCopyCount;
            else if (this.Document.IsOrder && this.Document.IsDelivery)
                PrintCopyCount = memoryData.MainPrinter.SalesOrderDeliveryMainCopyCount;
            else if (this.Document.IsOrder && this.Document.IsPickup)
                PrintCopyCount = memoryData.MainPrinter.SalesOrderPickupMainCopyCount;

            return PrintCopyCount;
        }

        /// <summary>
        /// Renders one model with one design and returns PrintLineMode's result. It returns false
        /// when the design or model is null, when there is no PrinterManager, or when the model is
        /// not a return coupon, ticket or driver summary. pageNo and pageTotal are non-zero only
        /// for additional copies.
        /// </summary>
        private async Task<bool> Print(bool isMainCopy, dynamic Model, PrintDesign PD, bool OpenCashDrawer, int pageNo = 0, int pageTotal = 0, bool IsExchangeForSale = false, string RelatedToTicketNo = "")
        {
            bool Status = false;

            bool printFullCopyUsingPrintManager = memoryData.Properties.PrintFullCopyUsingPrintMgrUI;

            if (PD == null || Model == null)
                return Status;

            // The layout is built with the Arabic flag only when the design's language is Arabic.
            // Every other language is laid out with the flag off.
            bool IsAdArLang = PD.LanguageType == LanguageType.Arabic ? true : false;
            PrintPageLayout PrintDesignLayout = new PrintPageLayout(IsAdArLang);
            PrintDesignLayout.Load(PD);

            if (memoryData.PrinterManager != null && IsValidTickectModel(Model))
            {
                // Loads the customer and default address onto the model before rendering, so the
                // design can print customer fields.
                FillCustomerInfo(Model);

                // Additional copies pass isMainCopy as false, so they always print on the device,
                // even when full-copy print-manager mode is enabled.
                memoryData.PrinterManager.PrintUsingPrintManager = isMainCopy ? printFullCopyUsingPrintManager : false;

                // Return coupons and driver summaries use the overload without exchange arguments.
                // Tickets pass the exchange flag and related ticket number so the layout can show
                // the linked ticket.
                if ((Model is ReturnCouponPrintModel) || (Model is DriverOrdersSummary))
                    Status = await memoryData.PrinterManager.PrintLineMode(PrintDesignLayout, Model, OpenCashDrawer, pageNo, pageTotal);
                else
                    Status = await memoryData.PrinterManager.PrintLineMode(PrintDesignLayout, Model, OpenCashDrawer, pageNo, pageTotal, IsExchangeForSale, RelatedToTicketNo);
            }
            return Status;
        }

        /// <summary>
        /// Returns false when there is no main printer or it has no connection info. Otherwise it
        /// runs CheckPrinterSetting so that the PrinterManager exists and targets the main printer,
        /// then opens the drawer. The value returned is the drawer call's result.
        /// </summary>
        public async Task<bool> OpenCashDrawer()
        {
            bool Status = false;
            if (this.memoryData.MainPrinter == null || this.memoryData.MainPrinter.deviceConnectionInfo == null)
                return Status;

            Status = await CheckPrinterSetting(false);

            Status = await this.memoryData.PrinterManager.OpenCashDrawer();

            return Status;
        }

        /// <summary>
        /// Sends ready-built print items to the platform's network print service, always with an 80
        /// mm paper width. A PortNumber that Convert.ToInt32 cannot parse throws here, outside the
        /// try block, so the caller's handler records it.
        /// </summary>
        public bool PrintToNetworkPrinter(List<PrintItem> printItemList, DeviceConnectionInformation deviceConnectionInfo, bool OpenCashDrawer)
        {
            bool isPrintSuccess = false;
            string NWPrinterIPAddress = deviceConnectionInfo.IpAddress;
            int NWPrinterPort = Convert.ToInt32(deviceConnectionInfo.PortNumber);

            // An empty IP address shows an alert naming the IP and port and returns false without
            // contacting the service.
            if (string.IsNullOrEmpty(NWPrinterIPAddress) || string.IsNullOrEmpty(NWPrinterPort.ToString()))
            {
                AlertManager.DisplayAlert(AppResources.Error, String.Format(AppResources.MissingIpOrPortErrorMsg, NWPrinterIPAddress, NWPrinterPort),
                                          AppResources.Ok);
                return false;
            }

            IPrintNewworkService service = null;
            List<Stream> streams = new List<Stream>();
            List<PrintItem> printItems = new List<PrintItem>();
            int PaperSizeInMM = 80;

            try
            {
                // UWP, iOS and Android all make the same service call. Any other platform sends
                // nothing but still reaches the success flag below.
                switch (Device.RuntimePlatform)
                {
                    case "UWP":
                        {
                            service = DependencyService.Get<IPrintNewworkService>();
                            service.Print(NWPrinterIPAddress, NWPrinterPort, printItemList, PaperSizeInMM, OpenCashDrawer);
                            break;
                        }
                    case "iOS":
                        service = DependencyService.Get<IPrintNewworkService>();
                        service.Print(NWPrinterIPAddress, NWPrinterPort, printItemList, PaperSizeInMM, OpenCashDrawer);
                        break;
                    case "Android":
                        service = DependencyService.Get<IPrintNewworkService>();
                        service.Print(NWPrinterIPAddress, NWPrinterPort, printItemList, PaperSizeInMM, OpenCashDrawer);
                        break;
                }

                // Success here means the service call returned without throwing. It does not
                // confirm that the printer produced output.
                isPrintSuccess = true;
            }
            catch (Exception ex)
            {
                ErrorMessage = "Exception [PrintToNetworkPrinter]: " + ex.Message;
            }

            return isPrintSuccess;
        }

        /// <summary>
        /// Gets the customer GUID from the model, loads that customer and attaches the default
        /// address chosen by the customer's DefaultAddressGUID. With no customer GUID, null is
        /// written to the model, so any customer set earlier is cleared. Driver summaries give an
        /// empty GUID and are ignored by SetCustomerModel.
        /// </summary>
        private void FillCustomerInfo(dynamic Model)
        {
            Guid customerGUID = GetTicketModelCustomerGuid(Model);
            Customer customerModel = null;
            if (!customerGUID.IsNullOrEmpty())
            {
                customerModel = CustomersService.GetCustomer(customerGUID);
                customerModel.CustomerAddressModel = CustomerAddressService.GetDefaultCustomerAddress(customerGUID, customerModel.DefaultAddressGUID);
            }
            SetCustomerModel(Model, customerModel);
        }

        private async Task<bool> PrintPDF(List<PrintItem> printItemList)
        {
            bool result = false;

            if (printItemList == null || printItemList.Count == 0)
                return result;

            int headerFooterIconWidth = 200;
            int headerFooterIconHeight = 125;
            int headerFooterIconLineHeight = 135;
            int textLineHeight = 10;
            int textCount = 0;
            int textIconWidth = 200;
            int textIconHeight = 16;
            int yPosBarcodeIcon = 25;
            int barcodeIconWidth = 160;
            int barcdoeIconHeight = 60;
            int barcodeIconLineHeight = 90;
            int textAsImageLineHeight = 22;
            int xPos = 5;
            int currentLinePosition = 5;
            int pdfPageHeight = 0;

            double fontSize = 12;

            return result;
        }

        /// <summary>
        /// UWP path. It hands the row models to the rich-text print service and marks navigation to
        /// the UWP print page. It returns true once the rows have been handed to the service.
        /// </summary>
        private async Task<bool> PrintPDF(List<PrintItemRowModel> printItemList)
        {
            bool result = false;

            if (printItemList == null || printItemList.Count == 0)
                return result;

            IPrintRichText pMService = DependencyService.Get<IPrintRichText>();

            List<PrintItemRowModel> printItems = printItemList;

            // The navigation flag is set on the repository from GetInMemoryDataRepository before
            // the rows are handed over, so it is already in place while the print service runs.
            InMemoryDataRepository inMemoryRepository = InMemoryDataRepository.GetInMemoryDataRepository();
            inMemoryRepository.IsNavigatingToUWPPrint = true;

            pMService.Print(printItems);
            result = true;

            return result;
        }

        /// <summary>
        /// Print PDF using PrintManager -- Native APIs
        /// </summary>
        private bool PrintPDFUsingPrintManager(string filePath, string fileName)
        {
            bool isPrintSuccess = false;
            IPrintPMService service = null;
            try
            {

                // The using block closes the stream as soon as the service call returns, so the
                // service has to read the file during that call.
                using (Stream fileStream = File.OpenRead(filePath))
                {

                    switch (Device.RuntimePlatform)
                    {
                        case "UWP":
                            {
                                service = DependencyService.Get<IPrintPMService>();
                                service.PrintPDFWithPrintManager(fileStream, fileName);
                                break;
                            }
                        case "iOS":
                            service = DependencyService.Get<IPrintPMService>();
                            service.PrintPDFWithPrintManager(fileStream, fileName);
                            break;
                        case "Android":
                            service = DependencyService.Get<IPrintPMService>();
                            service.PrintPDFWithPrintManager(fileStream, fileName);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = "Exception [PrintPDFUsingPrintManager]: " + ex.Message;
            }
            return isPrintSuccess;
        }

        /// <summary>
        /// Combines the path of the printer manager's TargetModelFolder under local storage with
        /// the file name. On any exception it records the error and returns an empty string.
        /// </summary>
        private async Task<string> GeneratePDFFilePath(string fileName)
        {
            string filePath = string.Empty;
            try
            {
                IFolder rootFolder = FileSystem.Current.LocalStorage;
                IFolder folder = await rootFolder.GetFolderAsync(memoryData.PrinterManager.TargetModelFolder);
                filePath = Path.Combine(folder.Path, fileName);
            }
            catch (Exception ex)
            {
                ErrorMessage = "Exception [GeneratePDFFilePath]: " + ex.Message;
            }
            return filePath;
        }

        /// <summary>
        /// The name is "printPDF" followed by the current local time as year, month, day, 12-hour
        /// hour, minutes, seconds and milliseconds, then ".pdf".
        /// </summary>
        private string GeneratePDFFileName()
        {
            return "printPDF" + DateTime.Now.ToString("yyyyMMddhhmmssfff") + ".pdf";
        }

        /// <summary>
        /// Only these three model types can be rendered. Print returns false for anything else.
        /// </summary>
        private bool IsValidTickectModel(object Model)
        {
            if (Model is ReturnCouponPrintModel)
                return true;
            else if (Model is TicketViewModel)
                return true;
            else if (Model is DriverOrdersSummary)
                return true;
            return false;
        }

        /// <summary>
        /// A return coupon keeps its customer on the inner ReturnModel ticket. A ticket gets it
        /// directly. Driver summaries are left unchanged.
        /// </summary>
        private void SetCustomerModel(object Model, Customer CustomerModel)
        {
            if (Model is ReturnCouponPrintModel)
                (Model as ReturnCouponPrintModel).ReturnModel.CustomerModel = CustomerModel;

            if (Model is TicketViewModel)
                (Model as TicketViewModel).CustomerModel = CustomerModel;
        }

        /// <summary>
        /// Reads CustomerGuid from the ticket, or from the return coupon's inner ticket. A driver
        /// summary, or a null CustomerGuid, gives Guid.Empty through GetValueOrDefault.
        /// </summary>
        private Guid GetTicketModelCustomerGuid(object Model)
        {
            Guid? customerGuid = null;
            if (Model is ReturnCouponPrintModel)
            {
                TicketViewModel returnModel = (Model as ReturnCouponPrintModel).ReturnModel;
                customerGuid = returnModel.CustomerGuid;
            }
            else if (Model is TicketViewModel)
            {
                TicketViewModel template = Model as TicketViewModel;
                customerGuid = template.CustomerGuid;
            }
            return customerGuid.GetValueOrDefault();
        }

        /// <summary>
        /// The coupon is preferred: a ReturnCoupon of type 0 is used first, otherwise a ReturnCard
        /// of type 1. It prints with the design named by ReturnCouponSettings.PrintDesignTypeGUID,
        /// found through the related-design lookup. It returns false when neither is selected, when
        /// the setting has no GUID, or when the design has no sections.
        /// </summary>
        private async Task<bool> PrintSalesReturnCoupon(bool isMainCopy, bool printFullCopyUsingPrintManager, bool OpenCashDrawer)
        {
            bool Status = false;
            ReturnCouponPrintModel RTPrintModel = new ReturnCouponPrintModel();
            if (this.Document.TicketModel.ReturnCoupon != null && this.Document.TicketModel.ReturnCoupon.Type == 0)
                RTPrintModel.ReturnCouponModel = this.Document.TicketModel.ReturnCoupon;
            else if (this.Document.TicketModel.ReturnCard != null && this.Document.TicketModel.ReturnCard.Type == 1)
                RTPrintModel.ReturnCouponModel = this.Document.TicketModel.ReturnCard;

            RTPrintModel.ReturnModel = this.Document;
            if (RTPrintModel != null && RTPrintModel.ReturnCouponModel != null && memoryData != null && memoryData.ReturnCouponSettings != null
                && memoryData.ReturnCouponSettings.PrintDesignTypeGUID.HasValue)
            {
                PrintDesign printDesign = GetPrintDesignByGuid(memoryData.ReturnCouponSettings.PrintDesignTypeGUID.Value);
                if (printDesign != null && printDesign.Sections != null && printDesign.Sections.Count > 0)
                {
                    // Entering with full-copy mode but no PrinterManager still yields false,
                    // because Print itself needs the PrinterManager.
                    if (memoryData.PrinterManager != null || printFullCopyUsingPrintManager)
                        Status = await Print(isMainCopy, RTPrintModel, printDesign, OpenCashDrawer);
                }
            }
            return Status;
        }

        /// <summary>
        /// Prints main document.
        /// </summary>
        /// <returns></returns>
        private async Task<bool> PrintMainCopy(bool OpenCashDrawer)
        {
            bool Status = false;
            int PrintCopyCount = 1;
            TicketViewModel SalesReturnForExchange = null;
            bool IsExchangeForSale = false;
            string RelatedToTicketNo = string.Empty;
            bool isMainCopy = true;
            bool printFullCopyUsingPrintManager = false;
            bool socketPrintingEnabled = false;
            List<PrintItem> printItemList = null;
            List<PrintItemRowModel> printItemRowsList = null;

            try
            {
                if (this.Document == null)
                    return Status;

                // Full-copy print-manager mode is read from the repository's Properties and stays
                // false when they are missing.
                if (this.memoryData != null && this.memoryData.Properties != null)
                    printFullCopyUsingPrintManager = this.memoryData.Properties.PrintFullCopyUsingPrintMgrUI;

                // Outside full-copy mode, printing needs a main printer with connection info.
                // Without one it returns false before anything renders.
                if (!printFullCopyUsingPrintManager && (memoryData.MainPrinter == null || memoryData.MainPrinter.deviceConnectionInfo==null))
                    return Status;

                if (memoryData.MainPrinter != null && memoryData.MainPrinter.deviceConnectionInfo != null)
                    socketPrintingEnabled = memoryData.MainPrinter.deviceConnectionInfo.SocketPrintingEnabled;

                // The buffers exist only in these two modes. In plain device mode they stay null
                // and nothing is collected.
                if (printFullCopyUsingPrintManager || socketPrintingEnabled)
                {
                    printItemList = new List<PrintItem>();
                    printItemRowsList = new List<PrintItemRowModel>();
                }

                ExchangeTransactionViewModel exchangeticket = this.ExchangeDocument;
                ExchangeTransactionViewModel inmemroy = this.memoryData.ExchangeTransaction;
                Guid TicketTypeGuid = GetTicketTypeGuid(Document.Type);

                PrintDesign SalesReturnPrintDesign = null;

                // The design is picked by the bill-type GUID of the ticket's type together with a
                // custom design type derived from the ticket. A type with no bill-type mapping
                // gives Guid.Empty to that lookup.
                CustomePrintDesignType printDesignType = memoryData.GetCustomePrintDesignType(Document);
                PrintDesign printDesign = memoryData.GetPrintDesignByType(TicketTypeGuid, printDesignType);

                StationPrinterSetting MainPrinter = memoryData.MainPrinter;

                // For an exchange that carries a return ticket, the return prints after the sale
                // with its own bill type's design using TypeNone. The sale's SaleReturnAmount is
                // set to the return's Net so the sale layout can show it.
                if ((Document.RelationType == TicketRelationType.ExchangeFromSale || Document.RelationType == TicketRelationType.GeneralExchange)
                    && ExchangeDocument != null && ExchangeDocument.SaleReturnTicket != null)
                {
                    TicketTypeGuid = GetTicketTypeGuid(ExchangeDocument.SaleReturnTicket.Type);
                    SalesReturnPrintDesign = memoryData.GetPrintDesignByType(TicketTypeGuid, CustomePrintDesignType.TypeNone);
                    SalesReturnForExchange = ExchangeDocument.SaleReturnTicket;
                    IsExchangeForSale = true;
                    Document.SaleReturnAmount = ExchangeDocument.SaleReturnTicket.Net;
                }

                // Creates or retargets the PrinterManager. In full-copy mode this returns true
                // without opening the device. Otherwise the result reflects whether the printer
                // could be opened.
                Status = await CheckPrinterSetting(false);

                if (printDesign != null && printDesign.Sections != null && printDesign.Sections.Count > 0)
                {
                    if (Status)
                    {
                        // Clearing before the copy loop keeps items left over from earlier jobs
                        // out of this buffer.
                        if (printFullCopyUsingPrintManager || socketPrintingEnabled)
                            memoryData.PrinterManager.ClearPrintItemList();

                        // MainPrinter can be null here only in full-copy mode, and then one copy
                        // is printed.
                        PrintCopyCount = MainPrinter == null ? 1 : GetTicketPrintCopyCount(Document.Type);

                        for (int x = 0; x < PrintCopyCount; x++)
                        {
                            // Each sale copy names the return ticket's number, and each return
                            // copy below names the sale's number, so the two printouts refer to
                            // each other.
                            if (SalesReturnForExchange != null)
                                RelatedToTicketNo = Convert.ToString(SalesReturnForExchange.Number);

                            Status = await Print(isMainCopy, Document, printDesign, OpenCashDrawer, 0, 0, IsExchangeForSale, RelatedToTicketNo);
                            // bIsPrinted is set after the first copy whatever Status is.
                            // Print(bool) later stores it through SetTicketPrintStatus.
                            if (x == 0)
                                this.Document.bIsPrinted = true;

                            if (printFullCopyUsingPrintManager || socketPrintingEnabled)
                            {
                                // After each render, the printer manager's items are copied into
                                // the buffer field by field, while the rows are added as the same
                                // objects. The Count checks matter because CopyPrintItemList
                                // returns null for an empty source and AddRange rejects null.
                                if (memoryData.PrinterManager.PrintItemList != null && memoryData.PrinterManager.PrintItemList.Count > 0)
                                    printItemList.AddRange(CopyPrintItemList(memoryData.PrinterManager.PrintItemList));

                                if (memoryData.PrinterManager.PrintItemRows != null && memoryData.PrinterManager.PrintItemRows.Count > 0)
                                    printItemRowsList.AddRange(memoryData.PrinterManager.PrintItemRows);
                            }
                        }

                        // Runs only when the exchange's return ticket and its design were both
                        // found, and only inside the branch where the sale's design had sections
                        // and the printer check passed.
                        if (SalesReturnForExchange != null && SalesReturnPrintDesign != null)
                        {
                            if (printFullCopyUsingPrintManager || socketPrintingEnabled)
                                memoryData.PrinterManager.ClearPrintItemList();

                            PrintCopyCount = MainPrinter == null ? 1 : GetTicketPrintCopyCount(SalesReturnForExchange.Type); ;

                            for (int x = 0; x < PrintCopyCount; x++)
                            {
                                if(memoryData != null)
                                RelatedToTicketNo = Convert.ToString(Document.Number);

                                Status = await Print(isMainCopy, SalesReturnForExchange, SalesReturnPrintDesign, OpenCashDrawer, 0, 0, IsExchangeForSale, RelatedToTicketNo);
                                if (x == 0)
                                    SalesReturnForExchange.bIsPrinted = true;

                                if (printFullCopyUsingPrintManager || socketPrintingEnabled)
                                {
                                    if (this.memoryData.PrinterManager.PrintItemList != null && this.memoryData.PrinterManager.PrintItemList.Count > 0)
                                        printItemList.AddRange(CopyPrintItemList(memoryData.PrinterManager.PrintItemList));

                                    if (this.memoryData.PrinterManager.PrintItemRows != null && this.memoryData.PrinterManager.PrintItemRows.Count > 0)
                                        printItemRowsList.AddRange(memoryData.PrinterManager.PrintItemRows);
                                }
                            }
                        }
                    }
                }

                // Because && binds tighter than ||, the type test means returned sales, or sales
                // that are exchanges. For example, a ReturnedSales ticket with a type-1 card and
                // PrintRetrunCoupon set prints a coupon. A plain sale does not.
                if (PrintRetrunCoupon && (this.memoryData.PrinterManager != null || printFullCopyUsingPrintManager)
                    && ((this.Document.TicketModel.ReturnCoupon != null && this.Document.TicketModel.ReturnCoupon.Type == 0) || (this.Document.TicketModel.ReturnCard != null && this.Document.TicketModel.ReturnCard.Type == 1))
                    && (this.Document.Type == (int)TicketType.ReturnedSales || this.Document.Type == (int)TicketType.Sales && IsExchangeForSale))
                {
                    if (printFullCopyUsingPrintManager || socketPrintingEnabled)
                        memoryData.PrinterManager.ClearPrintItemList();

                    // The coupon's result replaces Status, so the method's result then reflects
                    // the coupon rather than the ticket copies.
                    Status = await PrintSalesReturnCoupon(isMainCopy, printFullCopyUsingPrintManager, OpenCashDrawer);
                    if (printFullCopyUsingPrintManager || socketPrintingEnabled)
                    {
                        if (this.memoryData.PrinterManager.PrintItemList != null && this.memoryData.PrinterManager.PrintItemList.Count > 0)
                            printItemList.AddRange(CopyPrintItemList(memoryData.PrinterManager.PrintItemList));

                        if (this.memoryData.PrinterManager.PrintItemRows != null && this.memoryData.PrinterManager.PrintItemRows.Count > 0)
                            printItemRowsList.AddRange(memoryData.PrinterManager.PrintItemRows);
                    }
                }

                // Full-copy mode takes precedence over socket printing. UWP gets the row models
                // for the rich-text service, and other platforms get the PrintItem overload.
                if (printFullCopyUsingPrintManager && isMainCopy)
                {
                    if (Xamarin.Forms.Device.RuntimePlatform == "UWP")
                        Status = await PrintPDF(printItemRowsList);
                    else
                        Status = await PrintPDF(printItemList);
                }
                else if (socketPrintingEnabled && isMainCopy)
                {
                    // Socket printing sends every buffered item, meaning sale copies, return
                    // copies and coupon, to the main printer as one network job.
                    Status = PrintToNetworkPrinter(printItemList, this.memoryData.MainPrinter.deviceConnectionInfo, OpenCashDrawer);
                }
            }
            catch (Exception ex)
            {
                this.ErrorMessage = this.ErrorMessage + "Exception [PrintMainCopy]: " + ex.Message;
                Status = false;
            }

            return Status;
        }

        /// <summary>
        /// Same flow as PrintMainCopy for a driver order summary. It prints one copy using the
        /// sales bill type's DriverSummary design, and in full-copy or socket mode dispatches one
        /// final job.
        /// </summary>
        private async Task<bool> PrintDriverSummaryMainCopy(bool OpenCashDrawer)
        {
            bool Status = false;
            int PrintCopyCount = 1;
            bool isMainCopy = true;
            bool printFullCopyUsingPrintManager = false;
            bool socketPrintingEnabled = false;
            List<PrintItem> printItemList = null;
            List<PrintItemRowModel> printItemRowsList = null;

            try
            {
                if (this.DriverSummaryDocument == null)
                    return Status;

                if (this.memoryData != null && this.memoryData.Properties != null)
                    printFullCopyUsingPrintManager = this.memoryData.Properties.PrintFullCopyUsingPrintMgrUI;

                if (!printFullCopyUsingPrintManager && (memoryData.MainPrinter == null || memoryData.MainPrinter.deviceConnectionInfo==null))
                    return Status;

                if (memoryData.MainPrinter != null && memoryData.MainPrinter.deviceConnectionInfo != null)
                    socketPrintingEnabled = memoryData.MainPrinter.deviceConnectionInfo.SocketPrintingEnabled;

                if (printFullCopyUsingPrintManager || socketPrintingEnabled)
                {
                    printItemList = new List<PrintItem>();
                    printItemRowsList = new List<PrintItemRowModel>();
                }

                // The sales bill type is used for every summary, since the summary carries no
                // ticket type.
                Guid TicketTypeGuid = memoryData.CurrentSalesBillType.GUID;

                CustomePrintDesignType printDesignType = CustomePrintDesignType.DriverSummary;
                PrintDesign printDesign = memoryData.GetPrintDesignByType(TicketTypeGuid, printDesignType);

                StationPrinterSetting MainPrinter = memoryData.MainPrinter;

                Status = await CheckPrinterSetting(false);

                if (printDesign != null && printDesign.Sections != null && printDesign.Sections.Count > 0)
                {
                    if (Status)
                    {
                        if (printFullCopyUsingPrintManager || socketPrintingEnabled)
                            memoryData.PrinterManager.ClearPrintItemList();

                        // PrintCopyCount stays 1 here, so the loop renders the summary once.
                        for (int x = 0; x < PrintCopyCount; x++)
                        {
                            Status = await Print(isMainCopy, DriverSummaryDocument, printDesign, OpenCashDrawer, 0, 0, false, string.Empty);
                            if (printFullCopyUsingPrintManager || socketPrintingEnabled)
                            {
                                if (this.memoryData.PrinterManager.PrintItemList != null && this.memoryData.PrinterManager.PrintItemList.Count > 0)
                                    printItemList.AddRange(CopyPrintItemList(memoryData.PrinterManager.PrintItemList));

                                if (this.memoryData.PrinterManager.PrintItemRows != null && this.memoryData.PrinterManager.PrintItemRows.Count > 0)
                                    printItemRowsList.AddRange(memoryData.PrinterManager.PrintItemRows);
                            }
                        }
                    }
                }

                if (printFullCopyUsingPrintManager && isMainCopy)
                {
                    if (Xamarin.Forms.Device.RuntimePlatform == "UWP")
                        Status = await PrintPDF(printItemRowsList);
                    else
                        Status = await PrintPDF(printItemList);
                }
                else if (socketPrintingEnabled && isMainCopy)
                {
                    Status = PrintToNetworkPrinter(printItemList, this.memoryData.MainPrinter.deviceConnectionInfo, OpenCashDrawer);
                }
            }
            catch (Exception ex)
            {
                this.ErrorMessage = this.ErrorMessage + "Exception [PrintDriverSummary]: " + ex.Message;
                Status = false;
            }

            return Status;
        }

        /// <summary>
        /// Builds new PrintItem objects so that later clearing of the printer manager's list does
        /// not empty the buffer. The byte array and stream values are the same references as in the
        /// source. It returns null for a null or empty source.
        /// </summary>
        private List<PrintItem> CopyPrintItemList(List<PrintItem> source)
        {
            List<PrintItem> printItems = null;

            if (source == null || source.Count == 0)
                return printItems;

            printItems = new List<PrintItem>();
            foreach (var item in source)
            {
                printItems.Add(new PrintItem()
                {
                    ItemType = item.ItemType,
                    ItemValueString = item.ItemValueString,
                    ItemValueByteArray = item.ItemValueByteArray,
                    ItemValueStream = item.ItemValueStream,
                    PrintType = item.PrintType,
                    Align = item.Align,
                    Column1BoldStyle = item.Column1BoldStyle,
                    Column21BoldStyle = item.Column21BoldStyle
                });
            }
            return printItems;
        }

        private List<PrintItemRowModel> CopyPrintItemList(List<PrintItemRowModel> source)
        {
            List<PrintItemRowModel> printItems = null;

            if (source == null || source.Count == 0)
                return printItems;

            printItems = new List<PrintItemRowModel>();
            foreach (var item in source)
            {
                printItems.Add(new PrintItemRowModel(item));
            }

            return printItems;
        }

        /// <summary>
        /// Makes sure the PrinterManager exists and targets the main printer, then reports whether
        /// printing can proceed. Socket-enabled connections use the Bixolon device and others use
        /// CustomWrapper. Only Bixolon is actually opened here, and every other device counts as
        /// ready.
        /// </summary>
        private async Task<bool> CheckPrinterSetting(bool isAdditionalCopy)
        {
            bool status = false;
            StationPrinterSetting MainPrinter = memoryData.MainPrinter;
            bool printFullCopyUsingPrintMgrUI = false;

            try
            {
                printFullCopyUsingPrintMgrUI = memoryData.Properties.PrintFullCopyUsingPrintMgrUI;
                // With no manager yet, one is created for the main printer's connection, or with
                // no connection when there is no main printer.
                if (memoryData.PrinterManager == null)
                {
                    if (MainPrinter != null)
                        memoryData.InitPrintManager(MainPrinter.deviceConnectionInfo, printFullCopyUsingPrintMgrUI);
                    else
                        memoryData.InitPrintManager(null, printFullCopyUsingPrintMgrUI);
                }
                else if (memoryData.PrinterManager.ConnectionInformation == null && MainPrinter != null)
                {
                    // A manager that has no connection gets the main printer attached, its device
                    // type chosen, and the printer initialised.
                    memoryData.PrinterManager.ConnectionInformation = MainPrinter.deviceConnectionInfo;
                    if (MainPrinter.deviceConnectionInfo != null)
                        memoryData.PrinterManager.PrintDeviceName = MainPrinter.deviceConnectionInfo.SocketPrintingEnabled ? PrinterDeviceList.Bixolon : PrinterDeviceList.CustomWrapper;
                    memoryData.PrinterManager.InitPrinter();
                }
                else if (MainPrinter != null && memoryData.PrinterManager.ConnectionInformation.Name != MainPrinter.deviceConnectionInfo.Name)
                {
                    // The manager may point at another station's printer after PrintAdditionalCopy
                    // re-created it, so a different connection name switches it back to the main
                    // printer.
                    memoryData.PrinterManager.ConnectionInformation = MainPrinter.deviceConnectionInfo;
                    if (MainPrinter.deviceConnectionInfo != null)
                        memoryData.PrinterManager.PrintDeviceName = MainPrinter.deviceConnectionInfo.SocketPrintingEnabled ? PrinterDeviceList.Bixolon : PrinterDeviceList.CustomWrapper;
                    memoryData.PrinterManager.InitPrinter();
                }

                // A main copy in full-copy mode prints through the print-manager UI, so no device
                // needs opening. Additional copies pass true and always reach the open step.
                if (isAdditionalCopy == false && memoryData.Properties.PrintFullCopyUsingPrintMgrUI)
                {
                    status = true;
                }
                else
                {
                    // The status is set to Error first, so a missing connection or a failed open
                    // leaves it Error. PrintAdditionalCopy later reads Normal to skip reopening
                    // the main printer.
                    memoryData.MainPrinterStatus = PrinterStatus.Error;
                    if (memoryData.PrinterManager != null && memoryData.PrinterManager.ConnectionInformation != null)
                    {
                        if (memoryData.PrinterManager.PrintDeviceName == PrinterDeviceList.Bixolon)
                            status = await memoryData.PrinterManager.OpenPrinter();
                        else
                            status = true;
                        if (status)
                            memoryData.MainPrinterStatus = PrinterStatus.Normal;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = ErrorMessage + "Exception [CheckPrinterSetting]: " + ex.Message;
                status = false;
            }

            return status;
        }

        /// <summary>
        /// Counts how many of a station's additional copies apply to the ticket, which becomes the
        /// page total shown on each copy. A copy counts when its header matches the ticket's
        /// operation type and at least one of its detail groups appears among the ticket items'
        /// material groups. For example, headers for groups {A}, {B} and {C} against items in A and
        /// C give 2. Missing input gives 0.
        /// </summary>
        private int GetAdditionalCopyPageTotal(List<StationPrinterAdditionalCopy> AdditionalCopies, TicketViewModel TicketModel)
        {
            int NoOfPages = 0;
            int TotalPages = 0;

            try
            {
                if (AdditionalCopies == null || AdditionalCopies.Count == 0
                    || TicketModel == null || TicketModel.TicketItems == null || TicketModel.TicketItems.Count == 0)
                    return NoOfPages;

                // The ticket's distinct material group GUIDs, one entry per group.
                var ticketItemsGroupByGroups = TicketModel.TicketItems.GroupBy(matModel => matModel.Material.GroupGUID)
                    .Select(g => new { GroupId = g.Key })
                    .ToList();

                List<Guid> PageCountModel = new List<Guid>();

                IEnumerable<RelatedAdditionalCopyPrintSetting> relatedAdditionalCopy = memoryData.RelatedAdditionalCopyPrintSettings.Where(psHeaderModel => psHeaderModel.AdditionalCopyPrintSettingHeaders != null
                                                                                                          && psHeaderModel.AdditionalCopyPrintSettingHeaders.Count > 0);

                foreach (var stationAdditionCopyModel in AdditionalCopies)
                {
                    // First throws when no related setting matches. The catch below then records
                    // the error and returns the pages counted so far.
                    RelatedAdditionalCopyPrintSetting relatedCopyModel = relatedAdditionalCopy.Where(m => m.AdditionalCopyPSGUID == stationAdditionCopyModel.AdditionalCopyPrintSettingHeaderGUID).First();
                    if (relatedCopyModel.AdditionalCopyPrintSettingHeaders.Exists(copyHeaderModel => copyHeaderModel.GUID == stationAdditionCopyModel.AdditionalCopyPrintSettingHeaderGUID))
                    {
                        AdditionalCopyPrintSettingHeader additionalCopyHeaderModel = relatedCopyModel.AdditionalCopyPrintSettingHeaders
                            .Where(copyHeaderModel => copyHeaderModel.GUID == stationAdditionCopyModel.AdditionalCopyPrintSettingHeaderGUID).First();

                        if (isValidOperationPrintDesignType(TicketModel, additionalCopyHeaderModel.OperationType))
                        {
                            List<AdditionalCopyPrintSettingDetail> additionalCopyDetailModel = additionalCopyHeaderModel.AdditionalCopyPrintSettingDetails;
                            HashSet<Guid?> groupIds = new HashSet<Guid?>(additionalCopyDetailModel.Select(groupModel => groupModel.GroupGUID));

                            int groupIdsCount = ticketItemsGroupByGroups.Where(matGroupModel => groupIds.Contains(matGroupModel.GroupId)).Count();
                            if (groupIdsCount > 0)
                            {
                                TotalPages = TotalPages + 1;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = ErrorMessage + "Exception [GetAdditionalCopyPageTotal]: " + ex.Message;
            }

            return TotalPages;
        }

        /// <summary>
        /// Prints per-station copies of the ticket, each limited to the items in the groups its
        /// header lists. Stations are taken in PrinterOrderBy order. For each used copy setting, it
        /// builds a reduced ticket, loads the header's design, connects to the station's printer
        /// and prints the configured count with page numbers. It returns true when nothing is
        /// configured. A failure in one copy setting is recorded and the loop continues.
        /// </summary>
        private async Task<bool> PrintAdditionalCopy(TicketViewModel TicketModel, bool OpenCashDrawer)
        {
            bool Status = true;
            bool printerStatus = false;

            int totalPage = 0;
            int pageNo = 0;
            bool isMainCopy = false;
            bool socketPrintingEnabled = false;

            DeviceConnectionInformation prevPrinterSettingModel = new DeviceConnectionInformation();
            List<PrintItem> printItemList = null;

            // With no printer settings or no related copy settings there is nothing to print, and
            // true keeps the caller from treating that as a failure.
            if ((memoryData.PrinterSettings == null || memoryData.RelatedAdditionalCopyPrintSettings == null || memoryData.RelatedAdditionalCopyPrintSettings.Count == 0))
                return Status;

            var additionalCopyPrintSettings = memoryData.PrinterSettings.Where(model => model.AdditionalCopies != null && model.AdditionalCopies.Count > 0);
            if (additionalCopyPrintSettings.Count() == 0)
                return Status;

            // In full-copy mode the main copy never opened the device, so it is opened here as an
            // additional copy before any station prints.
            if (memoryData.Properties.PrintFullCopyUsingPrintMgrUI)
            {
                Status = await CheckPrinterSetting(isAdditionalCopy: true);
                if (!Status)
                    return Status;
            }

            try
            {
                var printerSettingList = memoryData.PrinterSettings
                    .Where(model => model.AdditionalCopies != null && model.AdditionalCopies.Count > 0)
                    .OrderBy(model => model.PrinterOrderBy);

                var relatedAdditionalCopy = memoryData.RelatedAdditionalCopyPrintSettings.Where(psHeaderModel => psHeaderModel.AdditionalCopyPrintSettingHeaders != null
                                                                                                          && psHeaderModel.AdditionalCopyPrintSettingHeaders.Count > 0);
                foreach (var printerSettingModel in printerSettingList)
                {
                    // The page total is computed per station. pageNo increases once for each copy
                    // setting that actually prints.
                    totalPage = GetAdditionalCopyPageTotal(printerSettingModel.AdditionalCopies, TicketModel);
                    for (int i = 0; i < printerSettingModel.AdditionalCopies.Count; i++)
                    {
                        var stationAdditionCopyModel = printerSettingModel.AdditionalCopies[i];
                        // Skips copy settings marked unused and those with no matching related
                        // setting.
                        if (!stationAdditionCopyModel.IsUsed || relatedAdditionalCopy.Where(m => m.AdditionalCopyPSGUID == stationAdditionCopyModel.AdditionalCopyPrintSettingHeaderGUID).Count() == 0)
                            continue;

                        try
                        {
                            RelatedAdditionalCopyPrintSetting relatedCopyModel = relatedAdditionalCopy.Where(m => m.AdditionalCopyPSGUID == stationAdditionCopyModel.AdditionalCopyPrintSettingHeaderGUID).First();
                            // The header must match both the copy setting's GUID and the ticket's
                            // operation type, which isValidOperationPrintDesignType decides.
                            if (relatedCopyModel.AdditionalCopyPrintSettingHeaders.Exists(copyHeaderModel => copyHeaderModel.GUID == stationAdditionCopyModel.AdditionalCopyPrintSettingHeaderGUID
                            && isValidOperationPrintDesignType(TicketModel, copyHeaderModel.OperationType)))
                            {
                                AdditionalCopyPrintSettingHeader additionalCopyHeaderModel = relatedCopyModel.AdditionalCopyPrintSettingHeaders
                                .Where(copyHeaderModel => copyHeaderModel.GUID == stationAdditionCopyModel.AdditionalCopyPrintSettingHeaderGUID
                                && isValidOperationPrintDesignType(TicketModel, copyHeaderModel.OperationType)).First();

                                List<AdditionalCopyPrintSettingDetail> additionalCopyDetailModel = additionalCopyHeaderModel.AdditionalCopyPrintSettingDetails;
                                HashSet<Guid?> groupIds = new HashSet<Guid?>(additionalCopyDetailModel.Select(groupModel => groupModel.GroupGUID));

                                if (groupIds != null && groupIds.Count > 0)
                                {
                                    // Keeps only the items whose material group is listed in the
                                    // header's details. For example, groups {A} against items in A
                                    // and B leaves just the A items.
                                    IEnumerable<TicketItemViewModel> result = TicketModel.TicketItems.Where(itemModel => groupIds.Contains(itemModel.Material.GroupGUID));

                                    if (result != null && result.Count() > 0)
                                    {
                                        ObservableCollection<TicketItemViewModel> items = result.ToObservableCollection();
                                        TicketViewModel CopyTicketModel = TicketModel.Copy(items);
                                        PrintDesign printDesign = memoryData.GetPrintDesignByGuid(additionalCopyHeaderModel.PrintDesignGUID.Value);
                                        // SpecificCopy and CopyHeader are set on the design before
                                        // rendering, so the layout can print the copy's heading in
                                        // the design's language.
                                        printDesign.SpecificCopy = true;
                                        printDesign.CopyHeader = GetCopyHeaderName(printDesign, additionalCopyHeaderModel);
                                        if (CopyTicketModel != null && printDesign != null)
                                        {
                                            // Socket mode is read per station, and a fresh buffer
                                            // is started for each copy setting.
                                            socketPrintingEnabled = printerSettingModel.deviceConnectionInfo.SocketPrintingEnabled;
                                            if (socketPrintingEnabled)
                                                printItemList = new List<PrintItem>();

                                            // With no manager, or one without a connection, a
                                            // manager is created for this station's printer
                                            // outside full-copy mode. It is opened unless the
                                            // station uses socket printing.
                                            if (memoryData.PrinterManager == null || memoryData.PrinterManager.ConnectionInformation == null)
                                            {
                                                memoryData.InitPrintManager(printerSettingModel.deviceConnectionInfo, false);
                                                if (!socketPrintingEnabled)
                                                    printerStatus = await memoryData.PrinterManager.OpenPrinter();
                                                else
                                                    printerStatus = true;
                                            }
                                            else
                                            {
                                                // The station's printer is the main printer. When
                                                // the printer has changed since the previous copy,
                                                // or the last open failed, it is treated as ready if
                                                // the main printer status is already Normal and
                                                // reopened otherwise.
                                                if ((memoryData.MainPrinter != null && memoryData.MainPrinter.deviceConnectionInfo != null)
                                                    && (memoryData.MainPrinter.deviceConnectionInfo.Name == printerSettingModel.deviceConnectionInfo.Name)
                                                    && (prevPrinterSettingModel.Name != printerSettingModel.deviceConnectionInfo.Name || (prevPrinterSettingModel.Name == printerSettingModel.deviceConnectionInfo.Name && printerStatus == false)))
                                                {
                                                    // Remembering the printer just used lets later
                                                    // copies on the same printer skip reconnecting while
                                                    // printerStatus is still true.
                                                    if (prevPrinterSettingModel.Name != printerSettingModel.deviceConnectionInfo.Name)
                                                    {
                                                        prevPrinterSettingModel = printerSettingModel.deviceConnectionInfo;
                                                        printerStatus = false;
                                                    }
                                                    if (!socketPrintingEnabled)
                                                    {
                                                        if (printerStatus == false)
                                                        {
                                                            if (memoryData.MainPrinterStatus == PrinterStatus.Normal)
                                                                printerStatus = true;
                                                            else
                                                                printerStatus = await memoryData.PrinterManager.OpenPrinter();
                                                        }
                                                    }
                                                    else
                                                        printerStatus = true;
                                                }
                                                else if (prevPrinterSettingModel.Name != printerSettingModel.deviceConnectionInfo.Name || (prevPrinterSettingModel.Name == printerSettingModel.deviceConnectionInfo.Name
                                                    && printerStatus == false))
                                                {
                                                    // A different printer from the previous copy: if the
                                                    // manager is connected elsewhere, it is disposed and
                                                    // re-created for this station's printer, then opened
                                                    // unless socket printing is on.
                                                    if (prevPrinterSettingModel.Name != printerSettingModel.deviceConnectionInfo.Name)
                                                    {
                                                        prevPrinterSettingModel = printerSettingModel.deviceConnectionInfo;

                                                        if (memoryData.PrinterManager.ConnectionInformation.Name != printerSettingModel.deviceConnectionInfo.Name)
                                                        {
                                                            Status = await memoryData.PrinterManager.Dispose();
                                                            memoryData.InitPrintManager(printerSettingModel.deviceConnectionInfo, false);
                                                        }
                                                        printerStatus = false;
                                                    }
                                                    if (!socketPrintingEnabled)
                                                    {
                                                        if (printerStatus == false)
                                                            printerStatus = await memoryData.PrinterManager.OpenPrinter();
                                                    }
                                                    else
                                                        printerStatus = true;
                                                }
                                            }

                                            // When the printer is the same as the previous copy
                                            // and it opened, neither branch above runs and the
                                            // earlier printerStatus carries over.
                                            if (memoryData.PrinterManager != null && printerStatus)
                                            {
                                                pageNo = pageNo + 1;
                                                // Renders the reduced ticket
                                                // CopyPrintSettingHeaderCount times. Each render is
                                                // labelled with this copy's page number and the
                                                // station's total.
                                                for (int x = 0; x < stationAdditionCopyModel.CopyPrintSettingHeaderCount; x++)
                                                {
                                                    Status = await Print(isMainCopy, CopyTicketModel, printDesign, OpenCashDrawer, pageNo, totalPage);
                                                    if (memoryData.PrinterManager.PrintItemList.Count > 0 && socketPrintingEnabled)
                                                        printItemList.AddRange(CopyPrintItemList(memoryData.PrinterManager.PrintItemList));

                                                }

                                                // In socket mode the buffered renders of this copy
                                                // setting go to the station's network printer as one
                                                // job.
                                                if (socketPrintingEnabled)
                                                    Status = PrintToNetworkPrinter(printItemList, printerSettingModel.deviceConnectionInfo, OpenCashDrawer);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors here only affect this copy setting. The loop carries on with
                            // the next one.
                            ErrorMessage = ErrorMessage + "Exception [GetAdditionalCopyPageTotal | AdditionalCopies]: " + ex.Message;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = ErrorMessage + "Exception [GetAdditionalCopyPageTotal | Main]: " + ex.Message;
                Status = false;
            }

            return Status;
        }

        /// <summary>
        /// Decides whether an additional-copy header applies to the ticket. Delivery matches
        /// SalesOrderDelivery and pickup matches SalesOrderPickup. A ticket that is not an order matches when its
        /// transaction type equals OperationType.
        /// </summary>
        private bool isValidOperationPrintDesignType(TicketViewModel TicketModel, int? OperationType)
        {
            if (TicketModel.IsDelivery && OperationType == (int)TicketType.SalesOrderDelivery)
                return true;

            if (TicketModel.IsPickup && OperationType == (int)TicketType.SalesOrderPickup)
                return true;

            // A null OperationType never equals the int Type, so a header without an operation
            // type matches no ticket.
            if (TicketModel.IsOrder == false && TicketModel.Type == OperationType)
                return true;

            return false;
        }

        /// <summary>
        /// Arabic designs use the Arabic name and fall back to the Latin name when it is empty.
        /// English designs do the reverse. Any other language uses Name.
        /// </summary>
        private string GetCopyHeaderName(PrintDesign PrintDesignLayout, AdditionalCopyPrintSettingHeader additionalCopyDetailModel)
        {
            switch (PrintDesignLayout.LanguageType)
            {
                case LanguageType.Arabic:
                    return additionalCopyDetailModel.Name.IsNullOrEmpty() ? additionalCopyDetailModel.LatinName : additionalCopyDetailModel.Name;
                case LanguageType.English:
                    return additionalCopyDetailModel.LatinName.IsNullOrEmpty() ? additionalCopyDetailModel.Name : additionalCopyDetailModel.LatinName;
            }

            return additionalCopyDetailModel.Name;
        }

        #endregion
        #region PublicFunctions

        /// <summary>
        /// Call to print ticket and return coupon if any.
        /// </summary>
        /// <param name="OpenCashDrawer"></param>
        /// <returns></returns>
        public async Task<bool> Print(bool OpenCashDrawer = true)
        {
            bool Status = false;
            bool mainPrintStatus = false;
            mainPrintStatus = await PrintMainCopy(OpenCashDrawer);

            if (CheckPrintTicketCustomeCopy())
                Status = await PrintAdditionalCopy(Document, OpenCashDrawer);

            if (mainPrintStatus)
                Status = await SetTicketPrintStatus(Document);

            return mainPrintStatus;
        }

        /// <summary>
        /// Runs the driver-summary print and records any exception that escapes it, returning false
        /// in that case.
        /// </summary>
        public async Task<bool> PrintDriverSummary(bool OpenCashDrawer = true)
        {
            bool Status = false;
            try
            {
                Status = await PrintDriverSummaryMainCopy(OpenCashDrawer);
            }
            catch (Exception ex)
            {
                this.ErrorMessage = this.ErrorMessage + "Exception [PrintDriverSummary]: " + ex.Message;
                Status = false;
            }

            return Status;
        }

        /// <summary>
        /// Additional copies are skipped for closing-out tickets and for tickets in the
        /// ClosingServiceCharge state. All other tickets get them.
        /// </summary>
        private bool CheckPrintTicketCustomeCopy()
        {
            if (Document.IsClosingOut)
                return false;
            if (Document.State == (int)TicketState.ClosingServiceCharge)
                return false;
            return true;
        }

        /// <summary>
        /// Stores the ticket's bIsPrinted value, as bool.ToString's "True" or "False", in its
        /// "PRINT" attribute through the tickets service. It returns false for a null ticket
        /// without calling the service.
        /// </summary>
        public async Task<bool> SetTicketPrintStatus(TicketViewModel ticket)
        {
            if (ticket == null)
                return false;
            bool result = await DataRepository.TicketsService.SetTicketAttributeValue(ticket.Guid, "PRINT", ticket.bIsPrinted.ToString());
            return result;
        }

        #endregion
    }
}
