/*
 * Validates and saves an order ticket, then records the order's events and down-payment operation
 * and starts a fresh sales ticket. SaveOrder checks connectivity, then CheckOrder, then
 * SaveOrderChangesAsync. That method turns state -1 (a new order) into 5, stamps the shift and
 * material GUIDs, and saves through DataRepository.TicketsService. A successful new order gets an
 * AddOrder event and, when that event saves, a down-payment external operation and a
 * GetDownPayment event numbered one higher. Orders in state 5 or 6 have their down-payment
 * operation updated instead. CurrentTicket and MaterialViewModel must be set before SaveOrder, and
 * the printer and ask-before-printing properties read the same ticket.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PosSmartDevices.Data;
using static PosSmartDevices.Data.SqlLiteDataRepository;
using PosSmartDevices.Enum;
using PosSmartDevices.Interfaces;
using PosSmartDevices.MarkupExtensions;
using PosSmartDevices.Models;
using PosSmartDevices.Models.Orders;
using PosSmartDevices.Models.PrintDesigns;
using PosSmartDevices.PageModels.Base;
using PosSmartDevices.Resources;
using PosSmartDevices.Utilities;
using Xamarin.Forms;

namespace PosSmartDevices.PageModels.OrdersViewModels
{
    public class SaveOrderPageViewModel: ViewModelBase
    {
        /// <summary>
        /// Fallback name, returned by PrinterName when there is no main printer or its name is
        /// empty.
        /// </summary>
        const string _printerName = "SPP-R300";
        bool _isNewTicketButtonEnabled = true;
        bool _isReturnToOrdersTabEnabled = true;

        private MaterialViewModel _materialViewModel;
        private TicketViewModel _currentTicket;
        private bool isSelectPrinterName;
        /// <summary>
        /// Cached result of the last AskBeforePrintingVisible call. It starts as true and is the
        /// value IsSelectPrinterName reads.
        /// </summary>
        bool isAskBeforePrintingVisible = true;
        public MaterialViewModel MaterialViewModel
        {
            get => _materialViewModel;
            set => SetProperty(ref _materialViewModel, value);
        }

        public TicketViewModel CurrentTicket
        {
            get => _currentTicket;
            set => SetProperty(ref _currentTicket, value);
        }

        public bool IsNewTicketButtonEnabled
        {
            get => _isNewTicketButtonEnabled;
            set => SetProperty(ref _isNewTicketButtonEnabled, value);
        }

        public bool IsReturnToOrdersTabEnabled
        {
            get => _isReturnToOrdersTabEnabled;
            set => SetProperty(ref _isReturnToOrdersTabEnabled, value);
        }

        /// <summary>
        /// Evaluated on every read against the current user's permissions; it is not stored.
        /// </summary>
        public bool IsReturnToOrdersTabVisible => CurrentUser.IsHasPermission(EmployeePermissionType.ViewOrdersTab);

        /// <summary>
        /// Reading this property runs the print-design lookup and also refreshes the
        /// isAskBeforePrintingVisible cache.
        /// </summary>
        public bool IsAskBeforePrintingVisible => AskBeforePrintingVisible();
        public ImageSource PrinterImage => IsNewTicketButtonEnabled
            ? ImageResourceExtension.GetImageSource("Printer.png")
            : ImageResourceExtension.GetImageSource("DisablePrinter.png");

        public Color PrintNameTextColor => IsNewTicketButtonEnabled
            ? ApplicationResourceDictionary.DarkBlue
            : ApplicationResourceDictionary.DisableLabelTextColor;

        public string PrinterName
        {
            get
            {
                string printerName = string.Empty;
                if (InMemoryDataRepository.MainPrinter != null)
                    printerName = InMemoryDataRepository.MainPrinter.PrinterName;

                // Example: MainPrinter null gives the fallback; MainPrinter with name "" also
                // gives the fallback; any non-empty name is returned as is.
                return string.IsNullOrEmpty(printerName) ? _printerName : printerName;
            }
        }

        /// <summary>
        /// A new list is built on every read, with No first and Yes second.
        /// </summary>
        public List<string> PrinterChooseOptions => new List<string> { AppResources.No, AppResources.Yes };
        
        /// <summary>
        /// When ask-before-printing is off, this always reports true and the stored selection is
        /// ignored. The setter still stores the value.
        /// </summary>
        public bool IsSelectPrinterName
        {
            get
            {
                if (isAskBeforePrintingVisible)
                    return isSelectPrinterName;
                else
                    return true;
            }
            set
            {
                SetProperty(ref isSelectPrinterName, value);
            }
        }



        public SaveOrderPageViewModel()
        {
        }
        

        public async Task<SaveOrderStatusResult> SaveOrder()
        {
            // Connectivity is checked first, so an offline device gets NoConnectionError even for
            // an order that would fail validation.
            if (!await IsInternetConnected(false))
                return SaveOrderStatusResult.NoConnectionError;

            SaveOrderStatusResult saveOrderResult = CheckOrder();
            if (saveOrderResult != SaveOrderStatusResult.Success)
                return saveOrderResult;
            try
            {
                // The state is captured here because SaveOrderChangesAsync changes it before
                // saving.
                int? stateBeforeSave = CurrentTicket.State;
                saveOrderResult = await SaveOrderChangesAsync();
                if (saveOrderResult != SaveOrderStatusResult.Success)
                {
                    // On a failed save the state is restored to its value before the save so a
                    // retry is treated by SaveOrderChangesAsync as the same new or existing order,
                    // and the view is pointed back at the ticket held in memory.
                    CurrentTicket.State = stateBeforeSave;
                    MaterialViewModel.CurrentTicket = CurrentTicket = InMemoryDataRepository.CurrentTicket;
                }
                return saveOrderResult;
            }
            catch (Exception ex)
            {
                // Any exception is reported as Invalid, and the view is pointed back at the
                // in-memory ticket. Unlike the failed-save path above, the state is not rolled
                // back here.
                MaterialViewModel.CurrentTicket = CurrentTicket = InMemoryDataRepository.CurrentTicket;
                return SaveOrderStatusResult.Invalid;
            }
        }
       
        public async Task DiscardChanges()
        {
            await MaterialViewModel.InitializeNewTicket(TicketType.Sales);
        }
        async Task<SaveOrderStatusResult> SaveOrderChangesAsync()
        {
            // prevState keeps the original value for the post-save branches. Example: -1 is saved
            // as 5 while prevState stays -1. A state of 6 or null passes through unchanged.
            int? prevState = CurrentTicket.State;
            CurrentTicket.State = prevState == -1 ? 5 : prevState;


            // The code is composed before the model is read, so the saved model carries it.
            CurrentTicket.TicketModel.ComposeTicketCode();
            //update ticket data after changes
            TicketModel ticketModel = CurrentTicket.TicketModel;
            CurrentTicket.ShiftGuid = InMemoryDataRepository.CurrentShift.GUID;

            // Each item's MatGUID is copied from its Material, so every item needs a Material. A
            // missing one throws, and SaveOrder catches it as Invalid.
            foreach (TicketItemModel ticketItem in ticketModel.TicketItems)
            {
                ticketItem.MatGUID = ticketItem.Material.GUID;
            }

            ReturnCouponResultStatus saveticketResult = await DataRepository.TicketsService.SaveTicket(CurrentTicket.TicketModel);
            
            SaveOrderStatusResult result = SaveOrderStatusResult.Success;
            switch (saveticketResult)
            {
                case ReturnCouponResultStatus.Success:
                    // Only a new order (originally -1) gets an AddOrder event. Its number comes
                    // from the service before the event is built.
                    if(prevState ==-1 )//CHECK if new ticket
                    {
                        Guid orderGuid = CurrentTicket.OrderInfo.GUID;
                        int orderEventNumber = await GetNextOrderEventNumber(orderGuid);

                        OrderEvent orderEvent = new OrderEvent()
                        {
                            GUID = Guid.NewGuid(),
                            DriverGUID = Guid.Empty,
                            ShiftGUID = InMemoryDataRepository.CurrentShift.GUID,
                            UserGUID = InMemoryDataRepository.CurrentUser.Guid,
                            Date = DateTime.Now,
                            OrderGUID = orderGuid,
                            Event = OrderEventType.AddOrder,
                            Reason = string.Empty,
                            Number = orderEventNumber
                        };

                        // Both follow-ups run only when the AddOrder event was saved. They are
                        // async void and not awaited, so this method neither waits for them nor
                        // sees whether they succeed.
                        if (await saveOrderEvent(orderEvent))
                        {
                            GenerateDownPaymentExternalOperation();
                            // Example: if the AddOrder event takes number 4, the GetDownPayment
                            // event gets 5.
                            SaveGetDownPaymentEvent(orderEventNumber + 1);
                        }
                    }
                    // Never true for a new order, because prevState is then -1. For existing
                    // orders in state 5 or 6, any outcome other than Updated triggers a reload of
                    // the external operation list.
                    if (prevState == 6 || prevState == 5)
                        if (await UpdateDownPaymentExternalOperation() != UpdateDownPaymentExternalOperationResult.Updated)
                            RefreshExternalOperationList();
                    
                    // Permissions are saved from CurrentTicket before InitializeNewTicket replaces
                    // the ticket in MaterialViewModel.
                    await SaveOrderPermissions(CurrentTicket);
                    await MaterialViewModel.InitializeNewTicket(TicketType.Sales);
                    result = SaveOrderStatusResult.Success;
                    break;

                case ReturnCouponResultStatus.OpenDateInavlid:
                    result = SaveOrderStatusResult.OrderDateInvalid;
                    break;

                case ReturnCouponResultStatus.EDDInvalid:
                    result = SaveOrderStatusResult.EDDInvalid;
                    break;

                // A ticket service Error is reported to the page as a connection error.
                case ReturnCouponResultStatus.Error:
                    result = SaveOrderStatusResult.NoConnectionError;
                    break;

                default:
                    result = SaveOrderStatusResult.Invalid;
                    break;

            }

            return result;
        }

        /// <summary>
        /// async void: callers continue at once and do not observe completion or failure.
        /// </summary>
        public async void RefreshExternalOperationList()
        {
            await DataRepository.ExternalOperationService.GetExternalOperations(true);
        }
        /// <summary>
        /// The down-payment check runs before the EDD check, so a negative net is reported even
        /// when the EDD is also invalid. The EDD check requires the current shift to have
        /// OpenDateUTC set.
        /// </summary>
        SaveOrderStatusResult CheckOrder()
        {
            if (!IsDownPaymentValid())
            {
                
                return SaveOrderStatusResult.DownPaymentInvalid;
            }
            
            else if (!CurrentTicket.OrderInfo.IsEDDValid(InMemoryDataRepository.CurrentShift.OpenDateUTC.Value))
            {
                return SaveOrderStatusResult.EDDInvalid;
            }
            return SaveOrderStatusResult.Success;

        }

        /// <summary>
        /// A null ticket counts as valid. A net of 0 passes and any negative net, such as -0.01,
        /// fails.
        /// </summary>
        bool IsDownPaymentValid()
        {
            if (CurrentTicket != null && CurrentTicket.GetNet() < 0)
                return false;
            return true;
        }

        async Task<bool> saveOrderEvent(OrderEvent orderEvent)
        {
            return await DataRepository.OrderEventService.SaveOrderEvent(orderEvent);
        }

        async Task<int> GetNextOrderEventNumber(Guid orderGuid)
        {
            int eventNumber = await DataRepository.OrderEventService.GetNextOrderEventNumber(orderGuid);
            return eventNumber;
        }

        /// <summary>
        /// A null or empty permission list writes nothing.
        /// </summary>
        private async Task SaveOrderPermissions(TicketViewModel order)
        {
            List<OperationPermission> ticketOperationPermissions = OperationPermissionsService.GetTicketOperationPermissions(order);

            if (ticketOperationPermissions != null && ticketOperationPermissions.Count > 0)
                await DataRepository.OperationPermissionsService.SetOperationPermissions(ticketOperationPermissions);
        }

        /// <summary>
        /// A zero down payment creates no operation. Otherwise the amount is debited to the POS
        /// card's shift control account and credited to the orders down-payment account, and the
        /// ticket must have a customer GUID because .Value is read.
        /// </summary>
        async void GenerateDownPaymentExternalOperation()
        {
            if (CurrentTicket.OrderInfo.DownPayment == 0) return;
            ExternalOperationModel externalOperation = new ExternalOperationModel
            {
                Amount = CurrentTicket.OrderInfo.DownPayment,
                IsPayment = false,
                Type = 7,
                RelatedToGUID = CurrentTicket.OrderInfo.GUID,
                RelatedToType = 2,
                GenerateState = 3,
                DebitAccountGUID = InMemoryDataRepository.CurrentPosCard.ShiftControlGUID,
                CreditAccountGUID = InMemoryDataRepository.OrdersOptions.DownPaymentAccountGUID,
                CreditAccountName= AccountsService.GetAccountName(InMemoryDataRepository.OrdersOptions.DownPaymentAccountGUID),
                CustomerGUID = CurrentTicket.CustomerGuid.Value,
                Note = CurrentTicket.CartText + " " + AppResources.Customer + ": " + CurrentTicket.CustomerName
            };
            await DataRepository.ExternalOperationService.SaveExternalOperation(externalOperation,true);
        }

        /// <summary>
        /// The note is built exactly as in GenerateDownPaymentExternalOperation. The lookup is by
        /// the ticket GUID, and the service's result decides whether a refresh follows.
        /// </summary>
        private async Task<UpdateDownPaymentExternalOperationResult> UpdateDownPaymentExternalOperation()
        {
            string Note = CurrentTicket.CartText + " " + AppResources.Customer + ": " + CurrentTicket.CustomerName;
            return await DataRepository.ExternalOperationService.UpdateDownPaymentExternalOperation(CurrentTicket.Guid, Note);
        }

        /// <summary>
        /// Skips on a zero down payment, the same rule as the operation, so the event and the
        /// operation are either both created or both skipped.
        /// </summary>
        async void SaveGetDownPaymentEvent(int eventNumber)
        {
            if (CurrentTicket.OrderInfo.DownPayment == 0) return;
            OrderEvent orderEvent = new OrderEvent()
            {
                GUID = Guid.NewGuid(),
                DriverGUID = Guid.Empty,
                ShiftGUID = InMemoryDataRepository.CurrentShift.GUID,
                UserGUID = InMemoryDataRepository.CurrentUser.Guid,
                Date = DateTime.Now,
                OrderGUID = CurrentTicket.OrderInfo.GUID,
                Event = OrderEventType.GetDownPayment,
                Reason = string.Empty,
                Number = eventNumber
            };
            await saveOrderEvent(orderEvent);
        }

        /// <summary>
        /// Delivery orders map to print design type 1 and all other order types to 2. The bill type
        /// is read from InMemoryDataRepository.CurrentTicket, not from CurrentTicket. The result is
        /// also stored in isAskBeforePrintingVisible.
        /// </summary>
        public bool AskBeforePrintingVisible()
        {

            CustomePrintDesignType printDesigntype = (CustomePrintDesignType)(CurrentTicket.OrderType == OrderType.Delivery ? 1 : 2);
            RelatedPrintDesign relatedPrintDesign = InMemoryDataRepository.GetRelatedPrintDesignByType(InMemoryDataRepository.CurrentTicket.BillTypeData.GUID, printDesigntype);
            if (relatedPrintDesign != null && relatedPrintDesign.AskBeforePrinting)
               isAskBeforePrintingVisible = true;
            else
              isAskBeforePrintingVisible = false;
            return isAskBeforePrintingVisible;
        }

        #region Dispose model methods
        public void Dispose()
        {
            if (CurrentTicket != null)
                ClearCurrentTicket(CurrentTicket);
        }
        /// <summary>
        /// Tracking is turned off first so that the removals below are made with tracking turned
        /// off. Items are deleted through deleteTicketItem, which removes them from CurrentTicket's
        /// lists, so the loop shrinks model.TicketItems only when model is CurrentTicket.
        /// </summary>
        public void ClearCurrentTicket(TicketViewModel model)
        {
            if (model == null) return;

            model.TrackChanges = false;

            if (model.TicketItems != null)
            {
                int ticketItemCount = model.TicketItems.Count;
                int index = 0;
                bool finish = false;

                // The loop ends through the finish flag. Example with 3 items: indexes 2, 1 and 0
                // are removed, then the count is 0, the index becomes -1, and finish is set.
                while (model.TicketItems.Count >= 0 && !finish)
                {
                    index = model.TicketItems.Count - 1;
                    if (index < 0)
                        finish = true;
                    else
                    {
                        TicketItemViewModel itemViewModel = model.TicketItems[index];
                        deleteTicketItem(itemViewModel);
                        itemViewModel.TicketItemModel = null;
                        itemViewModel = null;
                    }
                }
            }

            // Each payment list is emptied and then set to null. Empty lists are skipped and keep
            // their reference.
            if (model.CurrencyPaymentMethods != null && model.CurrencyPaymentMethods.Count > 0)
            {
                for (int i = 0; i < model.CurrencyPaymentMethods.Count; i++)
                {
                    CurrencyPaymentMethodModel currency = model.CurrencyPaymentMethods[i];
                    currency = null;
                }

                model.CurrencyPaymentMethods.Clear();
                model.CurrencyPaymentMethods = null;
            }

            if (model.BankCardPaymentMethods != null && model.BankCardPaymentMethods.Count > 0)
            {
                for (int i = 0; i < model.BankCardPaymentMethods.Count; i++)
                {
                    BankCardPaymentMethodModel bankCard = model.BankCardPaymentMethods[i];
                    bankCard = null;
                }

                model.BankCardPaymentMethods.Clear();
                model.BankCardPaymentMethods = null;
            }

            if (model.ReturnCouponPaymentMethods != null && model.ReturnCouponPaymentMethods.Count > 0)
            {
                for (int i = 0; i < model.ReturnCouponPaymentMethods.Count; i++)
                {
                    POSSDTicketReturnCoupon returnCoupon = model.ReturnCouponPaymentMethods[i];
                    returnCoupon = null;
                }

                model.ReturnCouponPaymentMethods.Clear();
                model.ReturnCouponPaymentMethods = null;
            }

            if (model.ReturnCoupon != null)
                model.ReturnCoupon = null;

            if (model.ReturnCard != null)
                model.ReturnCard = null;

            if (model.OrderInfo != null)
                model.OrderInfo = null;

            // Cleared again, which covers any items the loop above did not remove, and then set to
            // null.
            if (model.TicketItems != null)
            {
                model.TicketItems.Clear();
                model.TicketItems = null;
            }

            model.TicketModel = null;
            model = null;
            // A full collection is forced once all references from the ticket are dropped.
            System.GC.Collect();
        }
        /// <summary>
        /// Removes the item view model and its model from CurrentTicket's two lists, then
        /// unsubscribes the item's events.
        /// </summary>
        void deleteTicketItem(TicketItemViewModel ticketItemToDelete)
        {
            CurrentTicket.TicketItems.Remove(ticketItemToDelete);
            CurrentTicket.TicketModel.TicketItems.Remove(ticketItemToDelete.TicketItemModel);
            ticketItemToDelete.EventsUnSubscribe();
            ticketItemToDelete = null;
        }
        #endregion
    }
}
