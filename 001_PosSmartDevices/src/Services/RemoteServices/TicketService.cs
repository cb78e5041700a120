/*
 * Wraps the server's ticket endpoints for the POS device: it reserves ticket and order numbers,
 * saves single or batched tickets, changes ticket state and attributes, and loads shift tickets,
 * orders, exchange search results and the original sale behind a return. Tickets loaded from the
 * server get each item's Material from the local SQLite material lookup by MatGUID, and items
 * without a local match get a placeholder Material and flag the ticket with
 * IsHasItemWithUnKnownMaterial. Shift, station and POS card context is read from the in-memory
 * repository, so CurrentShift and CurrentPosCard must be set before most calls. Order lookups pass
 * through GetPreparedOrder and PrepareTicketViewModel to become TicketViewModels with their totals
 * recalculated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PosSmartDevices.Common;
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Interfaces;
using PosSmartDevices.Models;
using PosSmartDevices.Models.Orders;
using PosSmartDevices.PageModels;
using PosSmartDevices.PageModels.ExchangeFromSaleViewModels;
using PosSmartDevices.PageModels.OrdersViewModels;
using PosSmartDevices.Services.SqlLiteServices;
using PosSmartDevices.Utilities;
using RestClient.Client;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.RemoteServices.TicketService))]
namespace PosSmartDevices.Services.RemoteServices
{
    /// <summary>
    /// Resolved through Xamarin.Forms DependencyService because of the assembly-level Dependency
    /// attribute above the namespace.
    /// </summary>
    public class TicketService : DataService<TicketModel>
    {
        /// <summary>
        /// The shift GUID is the only input; the returned bool is the server's verdict, passed back
        /// unchanged.
        /// </summary>
        public async Task<bool> IsServerCurrentDateValidAsync(Guid currentShiftGuid)
        {
            var url = string.Format("api/Tickets/IsServerCurrentDateValid?currentShiftGuid={0}", currentShiftGuid);
            var restClient = new ApiClient<Guid, bool>();
            var isServerValid = await restClient.GetAsync(url);
            return isServerValid;
        }

        /// <summary>
        /// Numbers a new ticket, stamps the device ID and, when the POS card enables it, the GCC
        /// tax info, then posts the ticket to api/Tickets/Save and returns the server's status
        /// unchanged.
        /// </summary>
        public async Task<ReturnCouponResultStatus> SaveTicket(TicketModel ticket)
        {
            var inmemoryData = InMemoryDataRepository.GetInMemoryDataRepository(); ;
            var currentDevice = inmemoryData.GetCurrentDeviceInfo();
            var restClient = new ApiClient<TicketModel, ReturnCouponResultStatus>();
            bool isGCCSystemEnabled = false;

            if (inmemoryData != null && inmemoryData.CurrentPosCard != null)
                isGCCSystemEnabled = inmemoryData.CurrentPosCard.IsGCCTaxSystemEnable;

            // A Number of 0 marks a ticket that has not been numbered yet. Plain tickets take the
            // next number for the current shift and their Type; orders take a server-created order
            // number. For example, a ticket with OrderType.None and Type 1 calls
            // GetNextNewTicketNumber(1).
            if (ticket.Number == 0)
            {
                if (ticket.OrderType == OrderType.None)
                   
                    ticket.Number = await GetNextNewTicketNumber(ticket.Type);
                else ticket.Number = ticket.OrderInfo.Number = await GetNextNewOrderNumber();

                // ComposeTicketCode runs only here, after Number has its new value; a ticket that
                // already has a number keeps the code it has.
                ticket.ComposeTicketCode();
            }

            // A plain ticket that is not closing out drops its OrderInfo before it is sent, so
            // only orders and closing-out tickets carry order details to the server.
            if (ticket.OrderInfo != null && ticket.OrderType == OrderType.None && !ticket.IsClosingOut)
                ticket.OrderInfo = null;

            if (currentDevice != null)
            {
                ticket.DeviceID = currentDevice.DeviceIdentifier;
            }

            if (isGCCSystemEnabled)
            {
                ticket.SetTicketGCCInfo(inmemoryData.CurrentPosCard);
            }

            var result = await restClient.SaveAsync(ticket, "api/Tickets/Save");
            
            // The mix-mode record is written to SQLite only after the server reports Success, so a
            // failed save leaves no local mix-mode entry.
            if (result == ReturnCouponResultStatus.Success && inmemoryData.CurrentPosCard.IsMixMode)
            {
                SqlLiteMixModeService mixModeService = DependencyService.Get<SqlLiteMixModeService>();
                await mixModeService.AddOrUpdateMixModeInfo(ticket);
            }

            return result;
        }

        /// <summary>
        /// Batch form of SaveTicket: it stamps the device and GCC info on every ticket and posts
        /// the list in one request, returning the server's per-ticket results. A null or empty list
        /// returns null without a request.
        /// </summary>
        public async Task<List<TransferTicketResult>> SaveTickets(List<TicketModel> tickets)
        {
            List<TransferTicketResult> result = null;
            var inmemoryData = InMemoryDataRepository.GetInMemoryDataRepository();
            var currentDevice = inmemoryData.GetCurrentDeviceInfo();
            bool isGCCSystemEnabled = false;

            // Inside the try block, any exception leaves result null, and that null is what the
            // caller receives.
            try
            {
                if (tickets == null || !tickets.Any()) return result;

                if (inmemoryData != null && inmemoryData.CurrentPosCard != null)
                    isGCCSystemEnabled = inmemoryData.CurrentPosCard.IsGCCTaxSystemEnable;

                // Unlike SaveTicket, no numbers are assigned and OrderInfo is not cleared, so each
                // ticket is sent with the Number and OrderInfo it already has.
                foreach (var ticket in tickets)
                {
                    if (currentDevice != null)
                    {
                        ticket.DeviceID = currentDevice.DeviceIdentifier;
                    }

                    if (isGCCSystemEnabled)
                    {
                        ticket.SetTicketGCCInfo(inmemoryData.CurrentPosCard);
                    }
                }

                var restClient = new ApiClient<TicketModel, List<TransferTicketResult>>();
                result = await restClient.SaveAllAsync(tickets, "api/Tickets/SaveTickets");
                return result;
            }
            catch (Exception ex)
            {
            }

            return result;
        }

        /// <summary>
        /// This method will load the ticket from the server by thc given ticket guid
        /// </summary>
        /// <param name="ticketGuid">The ticket guid to load</param>
        /// <returns>The loaded ticket model</returns>
        public async Task<TicketModel> GetTicket(Guid ticketGuid)
        {
            // The rtl flag comes from Configuration.IsRtl() and is sent together with the ticket
            // GUID.
            var url = string.Format("api/Tickets/GetTicket?ticketGuid={0}&rtl={1}", ticketGuid, Configuration.IsRtl());
            var ticket = await RestClient.GetAsync(url);

            if (ticket != null && ticket.TicketItems != null && ticket.TicketItems.Count > 0)
            {
                // All item material GUIDs are looked up in one SQLite call rather than one call
                // per item.
                var matGuidList = ticket.TicketItems.Select(model => model.MatGUID).ToList();
                var matList = SqlLiteDataRepository.TicketsService.getMaterials(matGuidList);

                foreach (var ticketItem in ticket.TicketItems)
                {
                    // If the lookup returns null or nothing, items keep whatever Material they
                    // were deserialized with, and the ticket is not flagged as having an unknown
                    // material.
                    if (matList != null && matList.Count > 0)
                    {
                        var material = matList.FirstOrDefault(m => m.GUID == ticketItem.MatGUID);
                        if (material != null)
                        {
                            // The clone gives the item its own Material, so writing the item's
                            // TaxRatio onto it leaves the matList entry unchanged.
                            ticketItem.Material = material.Clone();
                            ticketItem.Material.TaxRatio = ticketItem.TaxRatio;
                        }
                        else
                        {
                            ticketItem.Material = new Material();
                            ticket.IsHasItemWithUnKnownMaterial = true;
                            ticketItem.Material.BackgroundImage = null;
                        }
                    }
                }
            }

            return ticket;
        }

        /// <summary>
        /// Sets the attribute value of the given ticket.
        /// </summary>
        /// <param name="ticketGuid">The ticket guid</param>
        /// <param name="fieldName">The name of the field</param>
        /// <param name="fieldValue">The new value of the field</param>
        /// <returns>success/failure</returns>
        public async Task<bool> SetTicketAttributeValue(Guid ticketGuid, string fieldName, string fieldValue)
        {
            // The change is requested with a GET; the three values go into the query string
            // exactly as string.Format renders them.
            var url = string.Format("api/Tickets/SetTicketAttributeValue?ticketGuid={0}&fieldName={1}&fieldValue={2}", ticketGuid, fieldName, fieldValue);
            var restClient = new ApiClient<Guid, bool>();
            var result = await restClient.GetAsync(url);
            return result;
        }

        /// <summary>
        ///  Sets the state of the given ticket.
        /// </summary>
        /// <param name="ticketGuid">The ticket guid</param>
        /// <param name="state">The new ticket state</param>
        /// <returns>success/failure</returns>
        public async Task<bool> SetTicketState(Guid ticketGuid, string state)
        {
            // Configuration.DeviceId is sent with the state change, so the server receives the
            // requesting device along with the new state.
            var url = string.Format("api/Tickets/SetTicketState?ticketGuid={0}&state={1}&deviceID={2}", ticketGuid, state, Configuration.DeviceId);
            var restClient = new ApiClient<Guid, bool>();
            var result = await restClient.GetAsync(url);
            return result;
        }

        /// <summary>
        /// This method will return the shift tickets with optional states
        /// </summary>
        /// <returns>The loaded tickets</returns>
        public async Task<List<TicketModel>> GetShiftTickets(TicketState ticketState = TicketState.Opened)
        {
            // The shift comes from the in-memory repository, so a current shift must be set before
            // this is called.
            var shiftGuid = InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift.GUID;
            var url = string.Format("api/Tickets/GetShiftTickets?shiftGuid={0}&rtl={1}&ticketState={2}", shiftGuid, Configuration.IsRtl(),  ticketState);
          
            var tickets = await RestClient.GetAllAsync(url);
            foreach (var ticket in tickets)
            {
                ticket.IsCameFromOpenTickets = true; //Mark ticket is came from server list
                // Each ticket makes its own SQLite lookup for its items' material GUIDs.
                var matGuidList = ticket.TicketItems.Select(model => model.MatGUID).ToList();
                var matList = SqlLiteDataRepository.TicketsService.getMaterials(matGuidList);

                foreach (var ticketItem in ticket.TicketItems)
                {
                    var material = matList.FirstOrDefault(m => m.GUID == ticketItem.MatGUID);
                    if (material != null)
                    {
                        ticketItem.Material = material.Clone();
                        // BackgroundImage is copied from the looked-up material again after the
                        // clone, so the item shows the same image as that material.
                        ticketItem.Material.BackgroundImage = material.BackgroundImage;
                        ticketItem.Material.TaxRatio = ticketItem.TaxRatio; ;
                    }
                    else
                    {
                        // The placeholder keeps the item's MatGUID as its GUID, so the item can
                        // still be matched to its material; MatGUID.Value requires MatGUID to be
                        // set.
                        ticketItem.Material = new Material();
                        ticketItem.Material.GUID = ticketItem.MatGUID.Value;
                        ticket.IsHasItemWithUnKnownMaterial = true;
                        ticketItem.Material.BackgroundImage = null;
                    }
                }
            }

            return tickets;
        }

        public async Task<List<SaleForExchangeTicketGroup>> GetSearchResultInfo(SearchCriteria criteria)
        {
            //return null if all fields are empty.
            if (criteria != null && criteria.TicketCode == string.Empty && criteria.Customer == string.Empty && criteria.StartDate == null && criteria.EndDate == null)
                return null;

            var url = "api/Tickets/GetSaleForExchangeTickets";
            var restClient = new ApiClient<SearchCriteria, List<SaleForExchangeTicketGroup>>();
            // The return bill type is read once and compared with every ticket in the results
            // below.
            var returnBillType = InMemoryDataRepository.GetInMemoryDataRepository().CurrentSalesReturnBillType;
            var results = await restClient.SaveAsync(criteria, url);
            if (results == null)
                return null;

            foreach (var item in results)
            {
                foreach (var ticket in item.DetailsList)
                {
                    if (ticket.TicketItems != null && ticket.TicketItems.Count > 0)
                    {
                        var matGuidList = ticket.TicketItems.Select(model => model.MatGUID).ToList();
                        var matList = SqlLiteDataRepository.TicketsService.getMaterials(matGuidList);

                        foreach (var ticketItem in ticket.TicketItems)
                        {
                           //Load the material according to the ticket date to ensure that right price will be set.
                             if (matList != null && matList.Count > 0)
                                    ticketItem.Material = matList.FirstOrDefault(m => m.GUID == ticketItem.MatGUID);                     
                            //If material not found, create a default one.
                            if (ticketItem.Material == null)
                            {
                                // This placeholder gets no GUID, unlike the ones built in
                                // GetShiftTickets and GetPreparedOrder.
                                ticketItem.Material = new Material();
                                ticket.IsHasItemWithUnKnownMaterial = true;
                            }
                            else
                                ticketItem.Material.TaxRatio = ticketItem.TaxRatio;
                        }
                    }

                    //Checking Sales Return/ExchangeFromSale, Tax System (2)
                    //ticket and returnBillType Taxtype is equal
                    if (ticket.IsBillTypeMatchWith(returnBillType) == false)
                        if (ticket.IsMaterialsOfTicketHasTax() == true)
                            ticket.IsHasDifferentTaxType = true;
                }
            }            

            return results;
        }

        /// <summary>
        /// Sends all the returned-quantity updates in one request; the bool is the server's success
        /// flag.
        /// </summary>
        public async Task<bool> UpdateReturnedQtyForOriginalSaleTicket(List<ExchangeOriginalSaleTicketItemsInfo> info)
        {
            var restClient = new ApiClient<ExchangeOriginalSaleTicketItemsInfo, bool>();

            var results = await restClient.SaveAllAsync(info, "api/Tickets/UpdateReturnedQtyForOriginalSaleTicket");
            return results;
        }

        /// <summary>
        /// Loads the original sale behind an opened return ticket for this station (the current POS
        /// card GUID), fills each item's material, and flags a tax-type mismatch the same way
        /// GetSearchResultInfo does.
        /// </summary>
        public async Task<TicketModel> GetOrginalSaleForOpenedReturnTicket(Guid ticketGuid)
        {
            var stationGuid = InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.Guid;
            var returnBillType = InMemoryDataRepository.GetInMemoryDataRepository().CurrentSalesReturnBillType;
                       
            var url = string.Format("api/Tickets/GetOrginalSaleForOpenedReturnTicket?stationGuid={0}&ticketGuid={1}&rtl={2}", stationGuid, ticketGuid, Configuration.IsRtl());
            // This local variable hides the RestClient member within this method, so the request
            // uses an ApiClient typed for TicketModel.
            var RestClient = new ApiClient<Guid, TicketModel>();
            var ticket = await RestClient.GetAsync(url);

            if (ticket != null && ticket.TicketItems != null && ticket.TicketItems.Count > 0)
            {
                var matGuidList = ticket.TicketItems.Select(model => model.MatGUID).ToList();
                var matList = SqlLiteDataRepository.TicketsService.getMaterials(matGuidList);

                foreach (var ticketItem in ticket.TicketItems)
                {
                    Material material = null;
                    // Unlike GetTicket, an empty or null lookup here still gives every item a
                    // placeholder and flags the ticket.
                    if (matList != null && matList.Count > 0)
                        material = matList.FirstOrDefault(m => m.GUID == ticketItem.MatGUID);
                    if (material != null)
                    {
                        ticketItem.Material = material.Clone();
                        ticketItem.Material.BackgroundImage = material.BackgroundImage;
                        ticketItem.Material.TaxRatio = ticketItem.TaxRatio;
                    }
                    else
                    {
                        ticketItem.Material = new Material();
                        ticket.IsHasItemWithUnKnownMaterial = true;
                        ticketItem.Material.BackgroundImage = null;
                    }
                    material = null;
                }
            }

            //Checking Sales Return/ExchangeFromSale, Tax System (2)
            //ticket and returnBillType Taxtype is equal

            if (ticket != null && ticket.IsBillTypeMatchWith(returnBillType) == false)
            {
                // The flag is set only when the bill types differ and the ticket's materials carry
                // tax; a mismatched bill type on a ticket whose materials carry no tax is left
                // unflagged.
                if (ticket.IsMaterialsOfTicketHasTax() == true)
                    ticket.IsHasDifferentTaxType = true;
            }

            return ticket;
        }      

        /// <summary>
        /// Ticket numbers are requested per shift and per ticket type, so different ticket types in
        /// the same shift get their own sequences from the server.
        /// </summary>
        public async Task<int> GetNextNewTicketNumber(int ticketType)
        {
            var intRestClient = new ApiClient<int, int>();
            var shiftGuid = InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift.GUID;
            var url = string.Format("api/Tickets/GetNextNewTicketNumber?shiftGuid={0}&ticketType={1}", shiftGuid, ticketType);
            var nextNewTicketNumber = await intRestClient.GetAsync(url, true, false);
            return nextNewTicketNumber;
        }

         /// <summary>
         /// No shift or station is sent, so order numbers come from the server without any shift in
         /// the request.
         /// </summary>
         public async Task<int> GetNextNewOrderNumber()
        {
            var intRestClient = new ApiClient<int, int>();
            var url = "api/Tickets/CreateNewOrderNumber";
            var nextNewOrderNumber = await intRestClient.GetAsync(url, true, false);
            return nextNewOrderNumber;
        }

        /// <summary>
        /// Counts the current shift's opened tickets; includeNewState is passed through to the
        /// server and defaults to false.
        /// </summary>
        public async Task<int> GetOpenedTicketsCount(bool includeNewState = false)
        {
            var shiftGuid = InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift.GUID;
            var url = string.Format("api/Tickets/GetOpenedTicketsCount?shiftGuid={0}&includeNewState={1}", shiftGuid, includeNewState);
            var intRestClient = new ApiClient<int, int>();
            var openedTicketsCount = await intRestClient.GetAsync(url);
            return openedTicketsCount;
        }

        public async Task<bool> CancelAllOpenedTicket()
        {
            // The request body is a newly constructed OpenShiftParameters with none of its
            // properties set in this method.
            var data = new OpenShiftParameters();
            var shiftGuid = InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift.GUID;
            var url = "api/Tickets/CancelAllOpenedTicket";
            var restClient = new ApiClient<OpenShiftParameters, bool>();
            return await restClient.SaveAsync(data, url);
        }

        public async Task<List<DeliveryTripCount>> GetDeliveryTripsCountsAsync(bool isRTL)
        {
            // Trip counts are scoped to this station through the current POS card GUID.
            var stationGuid = InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.Guid;
            // Counts only trips whose tickets are in the InDelivery state, sent as its integer
            // value.
            var url = string.Format("api/Tickets/GetDeliveryTripsCounts?stationGuid={0}&ticketState={1}&isRTL={2}", stationGuid, (int)TicketState.InDelivery, isRTL);
            var restClient = new ApiClient<Guid, List<DeliveryTripCount>>();
            return await restClient.GetAsync(url, true, false);
        }

        /// <summary>
        /// Loads the closing-out orders of one delivery trip and turns them into view models
        /// through GetPreparedOrders.
        /// </summary>
        public async Task<List<TicketViewModel>> GetTripClosingOutOrders(Guid tripGuid)
        {
            var url = string.Format("api/Tickets/GetTripClosingOutOrders?tripGuid={0}", tripGuid);
            var restClient = new ApiClient<Guid, List<TicketModel>>();
            var tickets = await restClient.GetAsync(url);
            return GetPreparedOrders(tickets);
        }

        public async Task<List<TicketViewModel>> GetOrdersAsync(OrderSearchCriteria searchCriteria)
        {
            try
            {
                // The caller's criteria object is changed: its StationGuid is overwritten with the
                // current POS card GUID before it is posted.
                searchCriteria.StationGuid = InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.Guid;
                var restClient = new ApiClient<OrderSearchCriteria, List<TicketModel>>();
                var url = "api/Tickets/GetOrders";
                var tickets = await restClient.SaveAsync(searchCriteria, url);
                return GetPreparedOrders(tickets);
            }
            catch (Exception ex)
            {
                // Any failure, including a null searchCriteria, returns null, whereas an empty
                // server result returns an empty list from GetPreparedOrders.
                return null;
            }
        }

        /// <summary>
        /// Returns null when the request throws, when the server returns no ticket, or when the
        /// ticket has no items.
        /// </summary>
        public async Task<TicketViewModel> GetOrderAsync(Guid ticketGuid)
        {
            try
            {
                var url = string.Format("api/Tickets/GetOrder?ticketGuid={0}", ticketGuid);
                var restClient = new ApiClient<Guid, TicketModel>();
                var ticket = await restClient.GetAsync(url, true, false);
                return GetPreparedOrder(ticket);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private TicketViewModel GetPreparedOrder(TicketModel ticket)
        {
            if (ticket == null) return null;
            // A ticket with no items yields null rather than a view model, so callers must allow
            // for a null result even when the server returned a ticket.
            if (ticket.TicketItems == null || ticket.TicketItems.Count <= 0) return null;
            {
                var matGuidList = ticket.TicketItems.Select(model => model.MatGUID).ToList();
                var matList = SqlLiteDataRepository.TicketsService.getMaterials(matGuidList);

                foreach (var ticketItem in ticket.TicketItems)
                {
                    Material material = matList.FirstOrDefault(m => m.GUID == ticketItem.MatGUID);

                    if (material == null)
                    {
                        ticketItem.Material = new Material();
                        // The placeholder carries the item's MatGUID as its GUID; MatGUID.Value
                        // requires MatGUID to be set.
                        ticketItem.Material.GUID = ticketItem.MatGUID.Value;
                        ticket.IsHasItemWithUnKnownMaterial = true;
                    }
                    else if (material != null)
                    {
                        ticketItem.Material = material.Clone();
                        ticketItem.Material.BackgroundImage = material.BackgroundImage;
                        ticketItem.Material.TaxRatio = ticketItem.TaxRatio;
                    }
                }

                var ticketViewModel = PrepareTicketViewModel(ticket);
                return ticketViewModel;
            }
        }

        /// <summary>
        /// Produces one entry per input ticket, in the same order; a ticket without items gives a
        /// null entry. A null or empty input gives an empty list, never null.
        /// </summary>
        private List<TicketViewModel> GetPreparedOrders(List<TicketModel> tickets)
        {
            var results = new List<TicketViewModel>();
            if (tickets == null || tickets.Count == 0)
                return results;

            foreach (var ticket in tickets)
                results.Add(GetPreparedOrder(ticket));

            return results;
        }

        protected TicketViewModel PrepareTicketViewModel(TicketModel ticket)
        {
            // The bill type is built from the ticket's own tax settings rather than the current
            // POS bill type, so the view model calculates with the rules the ticket was saved
            // with.
            var billType = new BillType();
            billType.TaxType = ticket.TaxType;
            billType.IsTaxCalculationBeforeAddition = ticket.IsTaxCalculationBeforeAddition;
            billType.IsTaxCalculationBeforeDiscount = ticket.IsTaxCalculationBeforeDiscount;
    
            var ticketViewModel = new TicketViewModel(ToastNotification.GetToastNotificator(),
                DependencyService.Get<IRuntimePlatformChecker>(), billType, (TicketType)ticket.Type, ticket);
        
            // Subtotal and item nets are recalculated first; Reset is then called on each item and
            // finally on the ticket.
            ticketViewModel.CalculateSubTotal();
            ticketViewModel.UpdateTicketItemsNet(null);


            foreach (TicketItemViewModel tempTicketItemViewModel in ticketViewModel.TicketItems)
            {               
                    tempTicketItemViewModel.Reset();
            }
   
                 ticketViewModel.Reset();
            

            return ticketViewModel;
        }

        /// <summary>
        /// Returns the materials that have sub-items, read from the local SQLite materials service.
        /// </summary>
        private IList<Material> getMaterialsFromSqlite()
        {
            var materials = SqlLiteDataRepository.MaterialsService.GetMaterialsWihSubItem();
            return materials;
        }
    }
}
