/*
 * Drives the cash payment screen for a ticket: it tracks the amount paid and received, gates the
 * Enter action on the paid amount covering the ticket net, and validates and records a full cash
 * payment. PayTciket runs the salesman and shift-cash checks, sets ErrorMsg on failure, and on
 * success replaces every payment entry with one cash entry for the net in the default currency.
 * Saving is delegated to the MaterialViewModel, so that must be supplied for SaveTicket to work.
 * Printing builds a layout from the sales print design and sends the ticket to the printer
 * manager.
 */
using System;
using System.Threading.Tasks;
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models;
using PosSmartDevices.Models.PrintDesigns;
using PosSmartDevices.PageModels.Base;
using PosSmartDevices.Resources;
using PosSmartDevices.Utilities;
using System.Collections.ObjectModel;
using PosSmartDevices.Common;

namespace PosSmartDevices.PageModels
{
    public class CashPageViewModel : ViewModelBase
    {
        #region Fields
        MaterialViewModel _materialViewModel;
        TicketViewModel _currentTicket;
        double _paidValue;
        string _paidValueStr;
        double _received;
        bool _enableEnter = true;
        readonly InMemoryDataRepository _inMemoryRepository = InMemoryDataRepository.GetInMemoryDataRepository();

        #endregion Fields

        #region Properties

        public double LabelFontSize { get; set; }
        public MaterialViewModel MaterialViewModel
        {
            get => _materialViewModel;
            set => SetProperty(ref _materialViewModel, value);
        }

        public TicketViewModel CurrentTicket
        {
            get => _currentTicket;
            set
            {
                SetProperty(ref _currentTicket, value);
                OnPropertyChanged(nameof(Title));
                OnPropertyChanged(nameof(IsSalesmanEnable));
                OnPropertyChanged(nameof(TicketNetButtonWidth));
            }
        }

        public double PaidValue
        {
            get => _paidValue;
            set
            {
                // Assigning true makes EnableEnter recompute its stored flag against the new paid
                // amount.
                SetProperty(ref _paidValue, value);
                if (CurrentTicket != null)
                    EnableEnter = true;
                OnPropertyChanged(nameof(EnableEnter));
            }
        }

        public string PaidValueStr
        {
            get => _paidValueStr;
            set
            {
                SetProperty(ref _paidValueStr, value);
            }
        }

        public double Received
        {
            get => _received;
            set
            {
                SetProperty(ref _received, value);
                OnPropertyChanged(nameof(ReceivedText));
                OnPropertyChanged(nameof(ChangeDueText));
                OnPropertyChanged(nameof(ChangeDueStr));
                OnPropertyChanged(nameof(TotalDueText));
            }
        }
        /// <summary>
        /// Holds the reason the last PayTciket call returned false, for the page to show.
        /// </summary>
        public string ErrorMsg = string.Empty;
        public bool EnableEnter
        {
            // Enter is allowed only while the flag is set and the paid amount covers the net.
            // Example: net 50 with paid 40 gives false; paid 50 gives true.
            get => _enableEnter && CurrentTicket.Net.IsLessThanOrEqual(PaidValue);
            set
            {
                var enableEnter = value && CurrentTicket.Net.IsLessThanOrEqual(PaidValue);
                SetProperty(ref _enableEnter, enableEnter);
            }
        }

        #endregion Properties

        #region Constructors
        /// <summary>
        /// CurrentTicket is assigned before PaidValue because the PaidValue setter evaluates
        /// EnableEnter, which reads the ticket's net.
        /// </summary>
        public CashPageViewModel(MaterialViewModel materialViewModel = null, TicketViewModel currentTicket = null)
        {
            MaterialViewModel = materialViewModel;
            CurrentTicket = currentTicket;
            LabelFontSize = ApplicationResourceDictionary.LargeFontSize;
            // With reduced payment stages the paid amount starts at the full net, so Enter is
            // available at once.
            PaidValue = InMemoryDataRepository.Properties.IsReducingPaymentStages ? CurrentTicket.Net : 0;
        }
        #endregion Constructors

        public void NotifyProperty(string propertyName)
        {
            OnPropertyChanged(propertyName);
        }

        public string Title => CurrentTicket != null && CurrentTicket.IsPayTicket ? AppResources.AmountToPay : AppResources.AmountToReceive;

        public string TotalDueText => AppResources.TotalDue + ": " + (CurrentTicket != null ? CurrentTicket.Net.ToPrice() : "0.00");

        public string ReceivedText => (CurrentTicket.IsPayTicket ? AppResources.Paid : AppResources.Received) + ": " + Received.ToPrice();

        public string ChangeDueText => CurrentTicket.IsPayTicket ? AppResources.ChangeDueFromCustomer : AppResources.ChangeDueToCustomer;

        /// <summary>
        /// Difference between received and net. Example: received 100 on a net of 75 shows 25.
        /// </summary>
        public string ChangeDueStr => (Received - CurrentTicket.Net).ToPrice();

        public bool IsSalesmanEnable => CurrentTicket != null ? CurrentTicket.IsSalesmanChangeable && !IsOnBackground : false;
        /// <summary>
        /// Gives a fixed width of 110 when the net text has at most 6 characters, and -1 otherwise.
        /// </summary>
        public double TicketNetButtonWidth => CurrentTicket != null && CurrentTicket.NetText.Length <= 6 ? 110 : -1;

        public bool IsSalesmanVisible => SqlLiteDataRepository.SalesmenService.StationHasSalesmen() && ((CurrentTicket != null && CurrentTicket.Type == (int)TicketType.Sales) || CurrentTicket.Type == (int)TicketType.ReturnedSales);
        //Check that pay value is less than or equals shift cash .
        async Task<bool> CheckPaymentValue(double paymentValue)
        {
            // Applies only when cash leaves the drawer: sales returns, purchases, or an exchange
            // whose net is negative. In those cases the payment may not exceed the cash currently
            // in the shift.
            if (CurrentTicket.Type == (int)TicketType.ReturnedSales || CurrentTicket.Type == (int)TicketType.Purchases || (CurrentTicket.IsExchangeSaleTicket && CurrentTicket.ExchangeSaleTicketNet < 0))
            {
                var currentShiftCash = await GetShiftCash();
                if (paymentValue > currentShiftCash)
                {
                    ErrorMsg = AppResources.AmountMustBeLessThanCash;
                    return false;
                }
            }
            return true;
        }
        //Get cash value of current shift .
        public virtual async Task<double> GetShiftCash()
        {
            // Reads the cash for the current shift in the default currency only.
            return await DataRepository.ShiftService.GetShiftCashAsync(InMemoryDataRepository.CurrentShift.GUID, InMemoryDataRepository.DefaultCurrencyItem.CurGUID);
        }
        // Check if the user should select a salesman
        bool CheckSalesman()
        {
            if (CurrentTicket.IsValid() == TicketValidationResult.MustSetSalesman)
            {
                ErrorMsg = AppResources.MustSpecifySalesman;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Received is set first, so the received and change texts update even when a check then
        /// fails.
        /// </summary>
        public async Task<bool> PayTciket(double paymentValue)
        {
            Received = paymentValue;
            if (!CheckSalesman())
                return false;

            if (!await CheckPaymentValue(paymentValue))
                return false;

            if (CurrentTicket.CurrencyPaymentMethods == null)
                CurrentTicket.CurrencyPaymentMethods = new ObservableCollection<CurrencyPaymentMethodModel>();

            // From here the ticket is marked fully collected: the whole net is collected, nothing
            // is deferred, and the payment time is now.
            CurrentTicket.State = 0;
            CurrentTicket.CollectedValue = CurrentTicket.Net;
            CurrentTicket.LaterValue = 0;
            CurrentTicket.PaymentDate = DateTime.Now;
            // Removes every earlier bank card, coupon and currency entry, so the single cash entry
            // added next is the only payment.
            ClearBankCardPaymentMethods();
            ClearReturnCouponPaymentMethods();
            ClearCurrencyPaymentMethods();
            // Cash in the default currency at rate 1 for the full net, whatever amount was
            // received.
            CurrentTicket.CurrencyPaymentMethods.Add(new CurrencyPaymentMethodModel()
            {
                GUID = Guid.NewGuid(), Value = CurrentTicket.Net, CurrencyGUID = InMemoryDataRepository.GetInMemoryDataRepository().DefaultCurrencyItem.CurGUID,
                CurrencyVal = 1, PayType = (int)PaymentMethods.Cash
            });
            return true;
        }

        void ClearCurrencyPaymentMethods()
        {
            if (CurrentTicket.CurrencyPaymentMethods != null)
            {
                // Removes items from the end backwards so each remaining index stays valid during
                // removal.
                for (int i = CurrentTicket.CurrencyPaymentMethods.Count - 1; i >= 0; i--)
                {
                    CurrentTicket.CurrencyPaymentMethods.RemoveAt(i);
                }
            }
        }

        void ClearReturnCouponPaymentMethods()
        {
            if (CurrentTicket.ReturnCouponPaymentMethods != null)
            {
                for (int i = CurrentTicket.ReturnCouponPaymentMethods.Count - 1; i >= 0; i--)
                {
                    CurrentTicket.ReturnCouponPaymentMethods.RemoveAt(i);
                }
            }
        }

        void ClearBankCardPaymentMethods()
        {
            if (CurrentTicket.BankCardPaymentMethods != null)
            {
                for (int i = CurrentTicket.BankCardPaymentMethods.Count - 1; i >= 0; i--)
                {
                    CurrentTicket.BankCardPaymentMethods.RemoveAt(i);
                }
            }
        }

        public async Task<ReturnCouponResultStatus> SaveTicket(bool isPrinterSelected)
        {
            var status = await MaterialViewModel.PayCurrentTicket(isPrinterSelected);
            return status;
        }

        void PrintTicket(bool OpenCashDrawer = true)
        {
            // Uses the print design of the current sales bill type, and prints only when that
            // design has sections and a printer manager exists.
            var pd = _inMemoryRepository.GetPrintDesignByType(_inMemoryRepository.CurrentSalesBillType.GUID, CustomePrintDesignType.TypeNone);
            if (pd?.Sections != null && pd.Sections.Count > 0)
            {
                if (_inMemoryRepository.PrinterManager != null)
                    Print(CurrentTicket, pd, OpenCashDrawer);
            }
        }

        /// <summary>
        /// If the printer cannot be opened nothing is printed; only TicketViewModel models are
        /// sent, and dynamic is used to pick the PrintLineMode overload at run time.
        /// </summary>
        async void Print(object model, PrintDesign pd, bool OpenCashDrawer)
        {
            var status = false;
            var pl = new PrintPageLayout(Common.Configuration.IsRtl());
            pl.Load(pd);
            status = await _inMemoryRepository.PrinterManager.OpenPrinter();
            if (!status) return;
            if (model is TicketViewModel)
            {
                _inMemoryRepository.PrinterManager.PrintLineMode(pl, (dynamic)model, OpenCashDrawer);
            }
        }
        /// <summary>
        /// Salesman editing is disabled while the page is in the background, so IsSalesmanEnable is
        /// refreshed here.
        /// </summary>
        public void SetEnableMode(bool enable)
        {
            IsOnBackground = !enable;
            OnPropertyChanged(nameof(IsSalesmanEnable));
        }
    }
}
