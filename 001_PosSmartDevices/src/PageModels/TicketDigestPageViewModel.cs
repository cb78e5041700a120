/*
 * Builds a read-only digest of one ticket or order for display. The constructor stores the ticket
 * and runs CalculateValues once. That fills the text properties with the total, the item count,
 * and a value plus a percentage of the total for each discount, addition, tax, delivery fee and
 * down payment. These texts are not recomputed if the ticket changes afterwards. The remaining
 * properties are computed on each read from the ticket and the repository's CurrentPosCard:
 * header, customer details, row heights and tax label. With the GCC tax system on, the customer
 * row always shows, and tickets without a customer get a default name and tax location.
 */
using Xamarin.Forms;

using PosSmartDevices.Common;
using PosSmartDevices.Data;
using PosSmartDevices.Extenstions;

using PosSmartDevices.Enum;

using PosSmartDevices.Resources;

namespace PosSmartDevices.PageModels
{
    public class TicketDigestPageViewModel : BindableBase
    {

        #region members
        private readonly TicketViewModel _ticket;

        /// <summary>
        /// Supplies CurrentPosCard, which the tax label, customer row height, customer name and GCC
        /// location all read.
        /// </summary>
        private InMemoryDataRepository _inMemoryDataRepository = InMemoryDataRepository.GetInMemoryDataRepository();
        #endregion

        #region public constructor
        public TicketDigestPageViewModel(TicketViewModel ticket)
        {
            _ticket = ticket;
            CalculateValues();
        }
        #endregion

        #region private methods
        private void CalculateValues()
        {
            // When GetTotal is zero, every percentage shows zero instead of dividing. The
            // percentages themselves divide by GetTotal, not by GetTotalSales.
            bool isItemsDiscountValueZero = _ticket.GetTotal().IsEqual(0);
            // Every percentage below divides by this total. A total of 200 with item discounts of
            // 10 gives GetPercentage of 5.
            double val = _ticket.GetTotal();
            // The zero percentage text is formatted once and reused by every row.
            string zero_P = 0d.GetPercentage();

            TotalText = _ticket.GetTotal().ToPrice();
            TicketItemsCountText = _ticket.TicketItemsCount.ToString().ToLocalizedString();
            // NetText is copied from the ticket once, like the other texts, and is not bound live.
            NetText = _ticket.NetText;

            // The value variable is reused: each block loads one amount, then sets that amount's
            // value text and percentage text.
            double value = _ticket.GetItemsDiscountValue();
            ItemsDiscountValueText = value.GetValue();
            ItemsDiscountPercentageText = isItemsDiscountValueZero ? zero_P : (value / val * 100).GetPercentage();

            value = _ticket.GetItemsAdditionsValue();
            ItemsAdditionValueText = value.GetValue();
            ItemsAdditionPercentageText = isItemsDiscountValueZero ? zero_P : (value / val * 100).GetPercentage();

            // The ticket-level discount and addition come from ValueToDiscount and ValueToAdd
            // rather than from Get methods.
            value = _ticket.ValueToDiscount;
            TicketDiscountValueText = value.GetValue();
            TicketDiscountPercentageText = isItemsDiscountValueZero ? zero_P : (value / val * 100).GetPercentage();

            value = _ticket.ValueToAdd;
            TicketAdditionValueText = value.GetValue();
            TicketAdditionPercentageText = isItemsDiscountValueZero ? zero_P : (value / val * 100).GetPercentage();

            value = _ticket.GetTotalDiscountValue();
            TotalDiscountValueText = value.GetValue();
            TotalDiscountPercentageText = isItemsDiscountValueZero ? zero_P : (value / val * 100).GetPercentage();

            value = _ticket.GetTotalAdditionValue();
            TotalAdditionValueText = value.GetValue();
            TotalAdditionPercentageText = isItemsDiscountValueZero ? zero_P : (value / val * 100).GetPercentage();

            value = _ticket.GetTaxTotalValue();
            TaxTotalValueText = value.GetValue();
            TaxTotalPercentageText = isItemsDiscountValueZero ? zero_P : (value / val * 100).GetPercentage();

            // The delivery fee counts only when IsOrder holds, which also needs OrderInfo.
            // Otherwise it is 0, giving a zero value and a zero percentage.
            value = IsOrder ? _ticket.OrderDeliveryFees : 0;
            DeliveryFeesValueText = value.GetValue();
            DeliveryFeesPercentageText = isItemsDiscountValueZero ? zero_P : (value / val * 100).GetPercentage();

            // The down payment is read whether or not the ticket is an order; whether its row
            // shows is decided by DownPaymentRowHeight.
            value = _ticket.OrderDownPaymentValue;
            DownPaymentValueText = value.GetValue();
            DownPaymentPercentageText = isItemsDiscountValueZero ? zero_P : (value / val * 100).GetPercentage();
        }
        #endregion

        #region public properties

        /// <summary>
        /// A GridLength of 0 collapses a row, and Auto sizes it to its content.
        /// </summary>
        public GridLength CustomerDetailsRowHeight => GetCustomerDetailsGridLength();

        /// <summary>
        /// The delivery time row and the delivery order row use the same condition, so they appear
        /// and disappear together.
        /// </summary>
        public GridLength DeliveryTimeRowHeight => IsDelivery ? new GridLength(1, GridUnitType.Auto) : new GridLength(0);

        public GridLength DeliveryOrderRowHeight => IsDelivery ? new GridLength(1, GridUnitType.Auto) : new GridLength(0);

        public GridLength DownPaymentRowHeight => HasDownPayment ? new GridLength(1, GridUnitType.Auto) : new GridLength(0);

        /// <summary>
        /// Requiring OrderInfo guards the OrderInfo reads in IsEDDDefined and ExpectedDeliveryTime.
        /// </summary>
        public bool IsOrder => _ticket.IsOrder && _ticket.OrderInfo != null;

        public bool IsDelivery => IsOrder && _ticket.OrderType == OrderType.Delivery;

        public bool HasDownPayment => _ticket.HasDownPayment;

        public bool IsEDDDefined => IsOrder && _ticket.OrderInfo.IsEDDDefined;

        private string header;
        public string Header
        {
            // The getter always returns GetHeader and ignores the backing field. Assigning Header
            // only raises a change notification; TypeText and TaxLabel work the same way.
            get { return GetHeader(); }
            set { SetProperty(ref header, value); }
        }
        private string _typeText;
        public string TypeText
        {
            get { return IsOrder ? AppResources.Order : AppResources.Ticket; }
            set { SetProperty(ref _typeText, value); }
        }

        public string CustomerName => GetCustomerName();

        public string CustomerGCCLocation => GetCustomerGCCLocation();

        /// <summary>
        /// Tickets without a customer get an empty address instead of whatever the ticket holds.
        /// </summary>
        public string CustomerAddress => _ticket.CustomerGuid.IsNullOrEmpty() ? string.Empty : _ticket.CustomerAddress;

        /// <summary>
        /// The open date is formatted with both options off, behind the localized time label;
        /// tickets that are not orders get an empty string.
        /// </summary>
        public string OrderTime => IsOrder ? AppResources.Time + ": " + _ticket.OpenDate.ToFormattedDate(false, false) : string.Empty;

        /// <summary>
        /// IsEDDDefined already includes IsOrder, so the extra IsOrder check does not change the
        /// result.
        /// </summary>
        public string ExpectedDeliveryTime => IsOrder && IsEDDDefined ? AppResources.ExpectedTimeOfDelivery + ": " + _ticket.OrderInfo.ExpectedDeliveryDateAndTimeText : string.Empty;

        private string totalText;
        public string TotalText
        {
            get { return totalText; }
            set { SetProperty(ref totalText, value); }
        }
        private string ticketItemsCountText;
        public string TicketItemsCountText
        {
            get { return ticketItemsCountText; }
            set { SetProperty(ref ticketItemsCountText, value); }
        }
        private string itemsDiscountValueText;
        public string ItemsDiscountValueText
        {
            get { return itemsDiscountValueText; }
            set { SetProperty(ref itemsDiscountValueText, value); }
        }
        private string itemsDiscountPercentageText;
        public string ItemsDiscountPercentageText
        {
            get { return itemsDiscountPercentageText; }
            set { SetProperty(ref itemsDiscountPercentageText, value); }
        }
        private string itemsAdditionValueText;
        public string ItemsAdditionValueText
        {
            get { return itemsAdditionValueText; }
            set { SetProperty(ref itemsAdditionValueText, value); }
        }
        private string itemsAdditionPercentageText;
        public string ItemsAdditionPercentageText
        {
            get { return itemsAdditionPercentageText; }
            set { SetProperty(ref itemsAdditionPercentageText, value); }
        }
        private string ticketDiscountValueText;
        public string TicketDiscountValueText
        {
            get { return ticketDiscountValueText; }
            set { SetProperty(ref ticketDiscountValueText, value); }
        }
        private string ticketDiscountPercentageText;
        public string TicketDiscountPercentageText
        {
            get { return ticketDiscountPercentageText; }
            set { SetProperty(ref ticketDiscountPercentageText, value); }
        }
        private string totalDiscountValueText;
        public string TotalDiscountValueText
        {
            get { return totalDiscountValueText; }
            set { SetProperty(ref totalDiscountValueText, value); }
        }
        private string totalDiscountPercentageText;
        public string TotalDiscountPercentageText
        {
            get { return totalDiscountPercentageText; }
            set { SetProperty(ref totalDiscountPercentageText, value); }
        }
        private string ticketAdditionValueText;
        public string TicketAdditionValueText
        {
            get { return ticketAdditionValueText; }
            set { SetProperty(ref ticketAdditionValueText, value); }
        }
        private string ticketAdditionPercentageText;
        public string TicketAdditionPercentageText
        {
            get { return ticketAdditionPercentageText; }
            set { SetProperty(ref ticketAdditionPercentageText, value); }
        }
        private string totalAdditionValueText;
        public string TotalAdditionValueText
        {
            get { return totalAdditionValueText; }
            set { SetProperty(ref totalAdditionValueText, value); }
        }
        private string totalAdditionPercentageText;
        public string TotalAdditionPercentageText
        {
            get { return totalAdditionPercentageText; }
            set { SetProperty(ref totalAdditionPercentageText, value); }
        }
        private string taxTotalValueText;
        public string TaxTotalValueText
        {
            get { return taxTotalValueText; }
            set { SetProperty(ref taxTotalValueText, value); }
        }
        private string taxTotalPercentageText;
        public string TaxTotalPercentageText
        {
            get { return taxTotalPercentageText; }
            set { SetProperty(ref taxTotalPercentageText, value); }
        }
        private string deliveryFeesPercentageText;
        public string DeliveryFeesPercentageText
        {
            get { return deliveryFeesPercentageText; }
            set { SetProperty(ref deliveryFeesPercentageText, value); }
        }
        private string downPaymentPercentageText;
        public string DownPaymentPercentageText
        {
            get { return downPaymentPercentageText; }
            set { SetProperty(ref downPaymentPercentageText, value); }
        }
        private string downPaymentValueText;
        public string DownPaymentValueText
        {
            get { return downPaymentValueText; }
            set { SetProperty(ref downPaymentValueText, value); }
        }
        private string taxLabel;
        public string TaxLabel
        {
            get
            {
                // With the GCC tax system on, the label is VAT whatever the bill type says.
                // Otherwise TaxType.None gives an empty label, VAT gives "VAT", and any other type
                // gives "TTC".
                if (_inMemoryDataRepository.CurrentPosCard.IsGCCTaxSystemEnable)
                    return "VAT";

                return _ticket.BillTypeData.TaxType == TaxType.None ? string.Empty : _ticket.BillTypeData.TaxType == TaxType.VAT ? "VAT" : "TTC";
            }
            set { SetProperty(ref taxLabel, value); }
        }

        private string deliveryFeesValueText;
        public string DeliveryFeesValueText
        {
            get { return deliveryFeesValueText; }
            set { SetProperty(ref deliveryFeesValueText, value); }
        }
        private string netText;
        public string NetText
        {
            get { return netText; }
            set { SetProperty(ref netText, value); }
        }
        #endregion

        #region private methods
        /// <summary>
        /// Reads _ticket.IsOrder directly, so an order without OrderInfo still gets the order
        /// header with its number, while TypeText shows Ticket for it.
        /// </summary>
        private string GetHeader()
        {
            if (_ticket.IsOrder)
                return AppResources.OrderSummary + " (" + _ticket.TicketTypeText + " - " + _ticket.TicketNumberText + ")";

            return AppResources.TicketDigest + " (" + _ticket.TicketTypeText + ")";
        }

        private GridLength GetCustomerDetailsGridLength()
        {
            // Under GCC the row keeps its fixed 80 height even without a customer, because a
            // default name and location are shown instead.
            if (_inMemoryDataRepository.CurrentPosCard.IsGCCTaxSystemEnable)
                return new GridLength(80);

            return _ticket.CustomerGuid.IsNullOrEmpty() ? new GridLength(0) : new GridLength(80);
        }
        private string GetCustomerName()
        {

            // Under GCC a ticket without a customer shows the bill type's default customer name;
            // without GCC it shows an empty name.
            string nameLocale = _inMemoryDataRepository.CurrentPosCard.IsGCCTaxSystemEnable ? _ticket.BillTypeData.GCCTaxDefCustomerNameLocale : string.Empty;
            
            return _ticket.CustomerGuid.IsNullOrEmpty() ? nameLocale : _ticket.CustomerName;
        }

        private string GetCustomerGCCLocation()
        {
            if (!_inMemoryDataRepository.CurrentPosCard.IsGCCTaxSystemEnable)
                return string.Empty;

            // Sales tickets use the card's sale bill type, and all others use the sale return bill
            // type. The GUID is nullable, and .Value needs it set when there is no customer.
            var billTypeGUID = _ticket.IsSales ? _inMemoryDataRepository.CurrentPosCard.SaleBillTypeGUID : _inMemoryDataRepository.CurrentPosCard.SaleReturnBillTypeGUID;
            // Without a customer, the location is looked up from the bill type's GCC location
            // GUID; with one, the customer's own location is used.
            if (_ticket.CustomerGuid.IsNullOrEmpty())
                return AppResources.GCCTaxLocation + Data.SqlLiteDataRepository.GCCTaxLocationDbService.GetGCCTaxLocationName(Data.SqlLiteDataRepository.BillTypeService.GetByGuid(billTypeGUID.Value).GCCLocationGUID);

            return AppResources.GCCTaxLocation + Data.SqlLiteDataRepository.GCCTaxLocationDbService.GetCustomerGCCTaxLocationName(_ticket.CustomerGuid);
        }
        #endregion

    }
}
