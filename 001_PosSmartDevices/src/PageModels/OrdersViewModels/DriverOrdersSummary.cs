/*
 * Collects the tickets handed to one driver into a list with a running count and net total, and
 * prints that list as a driver summary. Each ticket added through FillOrderSummaryFromOrders first
 * gets its customer and default address loaded from the local store and is flagged as a delivery
 * summary entry. It is reprinted at once when the current POS card asks for reprint after delivery
 * start. DriverOrdersSummaryPrint goes through the explicit IPrinting members: the main copy is
 * printed by a PrintManager built around this object, and only after that succeeds is a PRINT
 * attribute written for each collected ticket. Use the constructor with arguments before adding
 * tickets, because the parameterless one leaves the list, repository and iPrint null.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PosSmartDevices.Data;
using static PosSmartDevices.Data.DataRepository;
using static PosSmartDevices.Data.SqlLiteDataRepository;
using PosSmartDevices.Enum;
using PosSmartDevices.Models;
using PosSmartDevices.Models.Orders;
using PosSmartDevices.Models.PrintDesigns;
using PosSmartDevices.Models.Printing;
using PosSmartDevices.PageModels.Base;
using PosSmartDevices.PageModels.Printing;

namespace PosSmartDevices.PageModels.OrdersViewModels
{
    /// <summary>
    /// driver orders summary
    /// </summary>
    public class DriverOrdersSummary : IPrinting
    {
        /// <summary>
        /// Points at this same object, so calls through it reach the explicit IPrinting
        /// implementations below; only the argument constructor sets it.
        /// </summary>
        private IPrinting iPrint;
        public InMemoryDataRepository InMemoryDataRepository;

        //driver data
        public Driver SelectedDriver;

        ///summary orders
        public List<TicketViewModel> orderSummary;
        /// <summary>
        /// Kept in step with orderSummary: each added ticket raises OrdersCount by one and
        /// OrdersValue by its Net, so nets of 12.5 and 7.5 give 2 and 20.0.
        /// </summary>
        public int OrdersCount;
        public double OrdersValue;

        //printing
        public PrintManager printManager;

        public DriverOrdersSummary()
        {

        }

        /// <summary>
        /// Throws ArgumentNullException when the repository is null; the driver is stored as given,
        /// without a check.
        /// </summary>
        public DriverOrdersSummary(InMemoryDataRepository m_InMemoryDataRepository, Driver driver)
        {
            //the assigned driver
            SelectedDriver = driver;

            //order summary list
            orderSummary = new List<TicketViewModel>();
            OrdersCount = 0;
            OrdersValue = 0.0;

            //inmemory data
            InMemoryDataRepository = m_InMemoryDataRepository;

            if (InMemoryDataRepository == null)
                throw new ArgumentNullException("memoryData is null");
            
            //printing
            iPrint = this;
        }

        /// <summary>
        /// The ticket is enriched before it is counted, so the list holds tickets with loaded
        /// customer data. The method returns true unless a reprint is attempted, and then it
        /// returns the reprint result; the ticket stays counted even if the reprint fails.
        /// </summary>
        public async Task<bool> FillOrderSummaryFromOrders(TicketViewModel Ticket)
        {
            PreprocessingDataModel(Ticket);

            orderSummary.Add(Ticket);
            OrdersCount++;
            OrdersValue += Ticket.Net;

            if (InMemoryDataRepository.CurrentPosCard.bReprintAfterDeliveryStart)
                return await RePrintOrder(Ticket);

            return true;
        }

        public async Task<bool> RePrintOrder(TicketViewModel Ticket)
        {
            bool printStatus = false;

            // Prints the single ticket with its own PrintManager, apart from the driver-summary
            // print path.
            PrintManager printMgr = new PrintManager(Ticket, InMemoryDataRepository, true, null);

            printStatus = await printMgr.Print(false);
            return printStatus;
        }

        /// <summary>
        /// Replaces the ticket's customer with the stored record and attaches that customer's
        /// default address; CustomerGuid.Value throws InvalidOperationException when the ticket has
        /// no customer guid.
        /// </summary>
        private void PreprocessingDataModel(TicketViewModel Ticket)
        {
            Ticket.CustomerModel = SqlLiteDataRepository.CustomersService.GetCustomer(Ticket.CustomerGuid);
            Ticket.CustomerModel.CustomerAddressModel = CustomerAddressService.GetDefaultCustomerAddress(Ticket.CustomerGuid.Value, Ticket.CustomerModel.DefaultAddressGUID);
            Ticket.IsDevliveryOrderSummary = true;
        }

        #region Printing

        /// <summary>
        /// The result comes from the explicit Print below, which reports only the main copy's
        /// outcome.
        /// </summary>
        public async Task<bool> DriverOrdersSummaryPrint()
        {
            //print driver order summary

            bool Status = await iPrint.Print();

            if (!Status)
                return false;

            return true;
        }

        /// <summary>
        /// Print attributes are written only after the main copy succeeds, and their outcome is not
        /// part of the returned value.
        /// </summary>
        async Task<bool> IPrinting.Print()
        {
            bool Status = false;

            //print main copy
            bool mainPrintStatus = false;
            mainPrintStatus = await iPrint.PrintMainCopy();

            if (mainPrintStatus)
            {
                Status = await iPrint.SetTicketPrintStatus();
            }

            return mainPrintStatus;
        }

        /// <summary>
        /// Writes each ticket's bIsPrinted flag as text under the PRINT attribute, in list order.
        /// It stops with false at the first null entry or failed write, and an empty list returns
        /// true.
        /// </summary>
        async Task<bool> IPrinting.SetTicketPrintStatus()
        {
            bool result = true;

            foreach (var item in orderSummary)
            {
                if (item == null || !result)
                    return false;

                if(result)
                    result = await DataRepository.TicketsService.SetTicketAttributeValue(item.Guid, "PRINT", item.bIsPrinted.ToString());
            }

            return result;
        }

        /// <summary>
        /// Points the shared printer manager at MainPrinter's connection. It creates the manager
        /// when there is none, or sets the connection and reinitialises when no connection is set
        /// or the connection name differs. It returns true only when a manager with a connection
        /// exists afterwards.
        /// </summary>
        bool IPrinting.InitPrintManager(StationPrinterSetting MainPrinter)
        {
            //stationPrinterSetting already exist in memory
            if (InMemoryDataRepository.PrinterManager == null)
            {
                InMemoryDataRepository.InitPrintManager(MainPrinter.deviceConnectionInfo, false);
            }
            else if (InMemoryDataRepository.PrinterManager.ConnectionInformation == null)
            {
                InMemoryDataRepository.PrinterManager.ConnectionInformation = MainPrinter.deviceConnectionInfo;
                InMemoryDataRepository.PrinterManager.InitPrinter();
            }
            else if (InMemoryDataRepository.PrinterManager.ConnectionInformation.Name != MainPrinter.deviceConnectionInfo.Name)
            {
                InMemoryDataRepository.PrinterManager.ConnectionInformation = MainPrinter.deviceConnectionInfo;
                InMemoryDataRepository.PrinterManager.InitPrinter();
            }

            //test
            if (InMemoryDataRepository.PrinterManager != null && InMemoryDataRepository.PrinterManager.ConnectionInformation != null)
            {
                return true;
            }

            return false;
        }

        PrintDesign IPrinting.GetDesign()
        {
            PrintDesign design = null;

            // The design is chosen by the current sales bill type together with the DriverSummary
            // design type.
            design = InMemoryDataRepository.GetPrintDesignByType(InMemoryDataRepository.CurrentSalesBillType.GUID, 
                CustomePrintDesignType.DriverSummary);
            return design;
        }

        PrintPageLayout IPrinting.LoadPageLayout(PrintDesign printDesign)
        {
            // Arabic designs build the layout with the Arabic flag set; every other language type
            // builds it with false.
            bool isArabicCardLang = printDesign.LanguageType == LanguageType.Arabic ? true : false;

            PrintPageLayout printPageLayout = new PrintPageLayout(isArabicCardLang);
            printPageLayout.Load(printDesign);

            return printPageLayout;
        }

        /// <summary>
        /// Any exception from building the manager or printing is caught and dropped, so callers
        /// get false instead of an error.
        /// </summary>
        async Task<bool> IPrinting.PrintMainCopy()
        {
            bool printStatus = false;

            PrintManager printMgr;
            try
            {
                printMgr = new PrintManager(this, InMemoryDataRepository);
                printStatus = await printMgr.PrintDriverSummary(true);
            }
            catch (Exception)
            {
            }

            return printStatus;
        }

        #endregion
    }
}
