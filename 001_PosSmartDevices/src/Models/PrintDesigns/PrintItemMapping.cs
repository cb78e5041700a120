/*
 * Turns a print-layout key into the value printed for it, taken from a ticket, a ticket item, a
 * return coupon or a driver's orders summary. The object overload checks the model's runtime type
 * and hands it to the matching typed overload. Each typed overload switches on the key and reads
 * the model, the in-memory repository's current POS card, user and shift, or salesmen, drivers,
 * accounts and tax locations from the SQLite repository services. A name prints in its Latin form
 * when the layout is left-to-right and a Latin name exists, otherwise in its native form. Money
 * and count keys are formatted into a fixed-width column, and keys that a ticket or coupon
 * overload does not handle drop through to a customer lookup.
 */
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models.Print;
using PosSmartDevices.PageModels;
using PosSmartDevices.PageModels.OrdersViewModels;
using System;

namespace PosSmartDevices.Models.PrintDesigns
{
    public static partial class PrintItemMapping
    {

        /// <summary>
        /// Column width for formatted amounts. It is used both as the alignment inside the {0,10:N}
        /// format string and as the PadRight width, so changing it widens both together.
        /// </summary>
        private const int PADDING_LENGTH = 10;
        private const int MATERIAL_PADDING_LENGTH = 5;
        /// <summary>
        /// Date layout for every date key here: year, zero-padded month and zero-padded day, joined
        /// by hyphens. For example, month 3 and day 5 print as 03 and 05.
        /// </summary>
        private const string DEFAULT_DATE_FORMAT = "yyyy-MM-dd";
        /// <summary>
        /// 12-hour clock with the current culture's AM/PM designator. For example, 14:05:09 prints
        /// as 02:05:09 followed by the PM designator, and hh always zero-pads the hour.
        /// </summary>
        private const string DEFAULT_TIME_FORMAT = "hh:mm:ss tt";

        //Ticket
        public static object GetValue(PrintSectionItemKey FieldName, object DataModel, bool IsRTL, bool hasExchangeReturnNet)
        {
            // Entry point for callers that hold the model only as object. A null model throws at
            // once, before any type test.
            if(DataModel is null)
                throw new ArgumentNullException(nameof(DataModel));

            // Pattern matching gives each call below a typed variable, so it binds at compile time
            // to the overload for that class and never back to this one. hasExchangeReturnNet is
            // passed through unchanged.
            if (DataModel is TicketViewModel _TicketViewModel) // to be used with tickets
                return GetValue(FieldName, _TicketViewModel, IsRTL, hasExchangeReturnNet);
            else if (DataModel is TicketItemViewModel _TicketItemViewModel) // to be used with tickets
                return GetValue(FieldName, _TicketItemViewModel, IsRTL, hasExchangeReturnNet);
            else if (DataModel is ReturnCouponPrintModel _ReturnCouponPrintModel) // to be used with tickets
                return GetValue(FieldName, _ReturnCouponPrintModel, IsRTL, hasExchangeReturnNet);

            // Any other model type yields null here rather than throwing. That includes
            // DriverOrdersSummary, which has its own overload further down.
            return null;
        }

        /// <summary>
        /// Resolves keys for a printed return coupon. The model pairs the return ticket
        /// (ReturnModel, which also carries the in-memory repository) with the coupon itself
        /// (ReturnCouponModel). Coupon keys read the coupon, POS and shift keys read the
        /// repository, and everything else goes to the customer lookup on the return ticket.
        /// </summary>
        public static object GetValue(PrintSectionItemKey FieldName, ReturnCouponPrintModel DataModel, bool IsRTL, bool hasExchangeReturnNet)
        {

            // All four parts are required up front because the cases below dereference them
            // without further checks. Any one of them missing throws ArgumentNullException naming
            // DataModel, not the inner property.
            if (DataModel is null || DataModel.ReturnModel is null || DataModel.ReturnCouponModel is null || DataModel.ReturnModel.InMemoryDataRepository == null)
                throw new ArgumentNullException(nameof(DataModel));

            object Value = null;
            string strFormat = "{0," + PADDING_LENGTH.ToString() + ":N}";

            // These locals start as null so each case can test whether its source was found before
            // reading it.
            var decPaymentMethod = default(POSSDTicketReturnCoupon);
            var posCard = default(PosCard);
            var shift = default(Shift);
            var InMemoryDataRepository = default(Data.InMemoryDataRepository);


            InMemoryDataRepository = DataModel.ReturnModel.InMemoryDataRepository;

            // Only index 0 is read, so any further payment methods have no effect on the printout.
            // A null or empty list leaves decPaymentMethod null.
            if (DataModel.ReturnModel.ReturnCouponPaymentMethods != null && DataModel.ReturnModel.ReturnCouponPaymentMethods.Count > 0)
                decPaymentMethod = DataModel.ReturnModel.ReturnCouponPaymentMethods[0];
            // Card and shift are copied into locals so later cases only null-check the local. If
            // either is absent, the keys that need it break and continue to the customer lookup.
            if (DataModel.ReturnModel.InMemoryDataRepository.CurrentPosCard != null)
                posCard = DataModel.ReturnModel.InMemoryDataRepository.CurrentPosCard;
            if (DataModel.ReturnModel.InMemoryDataRepository.CurrentShift != null)
                shift = DataModel.ReturnModel.InMemoryDataRepository.CurrentShift;


            // Cases that return end the method. Cases that break, and keys with no case here,
            // continue to GetCustomer below, so a coupon layout can also carry customer fields
            // taken from the return ticket.
            switch (FieldName)
            {
                // The logo key and the location image key both print the card's BackgroundImage.
                case PrintSectionItemKey.PosLogo:
                    if (posCard != null)
                        return posCard.BackgroundImage;
                    break;

                case PrintSectionItemKey.PosName:
                    if (posCard != null)
                        return posCard.Name;
                    break;

                // The date and time keys share the coupon's TransactionDate. A coupon without a
                // date leaves both keys to the customer lookup.
                case PrintSectionItemKey.TicketDate:
                    if (DataModel.ReturnCouponModel.TransactionDate.HasValue)
                        return DataModel.ReturnCouponModel.TransactionDate.Value.ToString(DEFAULT_DATE_FORMAT);
                    break;

                case PrintSectionItemKey.TicketTime:
                    if (DataModel.ReturnCouponModel.TransactionDate.HasValue)
                        return DataModel.ReturnCouponModel.TransactionDate.Value.ToString(DEFAULT_TIME_FORMAT);
                    break;

                // The coupon Code serves as the number key and the barcode key as it stands, and
                // is localized for the code key further down.
                case PrintSectionItemKey.TicketNumber:
                    return DataModel.ReturnCouponModel.Code;

                // The salesman comes from the return ticket, not the coupon, and is fetched from
                // the SQLite salesmen service on every call. With IsRTL false and a LatinName set,
                // LatinName prints; with IsRTL true, Name prints even if a LatinName exists.
                case PrintSectionItemKey.SalesPerson:
                    if (!DataModel.ReturnModel.SalesmanGuid.IsNullOrEmpty())
                    {
                        var salesman = Data.SqlLiteDataRepository.SalesmenService.GetSalesman(DataModel.ReturnModel.SalesmanGuid);

                        if (salesman != null)
                            return (!IsRTL && !string.IsNullOrWhiteSpace(salesman.LatinName)) ? salesman.LatinName : salesman.Name;
                    }
                    break;

                case PrintSectionItemKey.PosCode:
                    if (posCard != null)
                        return posCard.Code;
                    break;

                case PrintSectionItemKey.ShiftCode:
                    if (shift != null)
                        return shift.Code;
                    break;


                // When a first payment method exists, its Amount is returned as a raw value, not
                // padded into the amount column the way ticket totals are.
                case PrintSectionItemKey.SRCouponValue:
                    if (decPaymentMethod != null)
                        return decPaymentMethod.Amount;
                    else if (InMemoryDataRepository.DefaultCurrencyItem != null)
                        return Value?.ToString() + " " + InMemoryDataRepository.DefaultCurrencyItem.LocalizedName;
                    break;

                // The expiry days are returned as the raw number, not as text.
                case PrintSectionItemKey.SRCouponExpiryDays:
                    if (DataModel.ReturnCouponModel.ExpiryDays.HasValue)
                        return DataModel.ReturnCouponModel.ExpiryDays.Value;
                    break;

                // The expiry date is the transaction date moved forward by ExpiryDays and cut to
                // its date part. For example, a transaction at 14:00 with 30 expiry days prints
                // the calendar day 30 days later. Without expiry days, the transaction date itself
                // is printed.
                case PrintSectionItemKey.SRCouponExpiryDate:
                    if (DataModel.ReturnCouponModel.TransactionDate.HasValue && DataModel.ReturnCouponModel.ExpiryDays.HasValue)
                        return DataModel.ReturnCouponModel.TransactionDate.Value.AddDays((double)DataModel.ReturnCouponModel.ExpiryDays.Value).Date.ToString(DEFAULT_DATE_FORMAT);
                    else if(DataModel.ReturnCouponModel.TransactionDate.HasValue)
                        return DataModel.ReturnCouponModel.TransactionDate.Value.ToString(DEFAULT_DATE_FORMAT);
                    break;

                case PrintSectionItemKey.TicketCodeBarcode:
                    return DataModel.ReturnCouponModel.Code;

                // The coupon's numeric type is turned into display text by GetTicketTypeText, with
                // IsRTL passed along.
                case PrintSectionItemKey.TicketType:
                    return GetTicketTypeText(DataModel.ReturnCouponModel.Type, IsRTL);

                case PrintSectionItemKey.PosCardLocationImage:
                    if (posCard != null)
                        return posCard.BackgroundImage;
                    break;

                case PrintSectionItemKey.TicketCode:
                    return DataModel.ReturnCouponModel.Code.ToLocalizedString();
            }


            // Reached by every break and by any unhandled key. The customer is read from the
            // return ticket, not from the coupon.
            Value = GetCustomer(FieldName, DataModel.ReturnModel,IsRTL);

            return Value;
        }

        // Ticket Model
        public static object GetValue(PrintSectionItemKey FieldName, TicketViewModel DataModel, bool IsRTL, bool hasExchangeReturnNet)
        {
            // Only a null model is rejected here. Nested parts such as the repository, the current
            // card and OrderInfo are checked case by case, so a missing one just leaves that key
            // to the customer lookup.
            if (DataModel is null)
                throw new ArgumentNullException(nameof(DataModel));

            object Value = null;
            // Builds {0,10:N}: right-align in a 10-character field using the N format, with group
            // separators and the culture's default decimals. For example, 1234.5 becomes two
            // spaces followed by 1,234.50 under an en-US culture.
            string strFormat = "{0," + PADDING_LENGTH.ToString() + ":N}";

            switch (FieldName)
            {
                case PrintSectionItemKey.POS_Num:
                    if (DataModel.InMemoryDataRepository != null && DataModel.InMemoryDataRepository.CurrentPosCard != null)
                        return Data.InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.Number;
                    break;

                // Both name keys print the same text, with a Latin name preferred only when the
                // layout is not right-to-left.
                case PrintSectionItemKey.PosName:
                case PrintSectionItemKey.POS_Name:
                    if (DataModel.InMemoryDataRepository != null && DataModel.InMemoryDataRepository.CurrentPosCard != null)
                        return (!IsRTL && !string.IsNullOrWhiteSpace(Data.InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.LatinName)) ? Data.InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.LatinName : Data.InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.Name;
                    break;

                // Prints the logged-in user's name, chosen between Latin and native by the same
                // rule as the other names.
                case PrintSectionItemKey.PosUser:
                    if (DataModel.InMemoryDataRepository != null && DataModel.InMemoryDataRepository.CurrentUser != null)
                        return (!IsRTL && !string.IsNullOrWhiteSpace(DataModel.InMemoryDataRepository.CurrentUser.LatinName)) ? DataModel.InMemoryDataRepository.CurrentUser.LatinName : DataModel.InMemoryDataRepository.CurrentUser.Name;
                    break;

                // Card and shift codes are localized before printing. A missing card or shift
                // breaks to the customer lookup.
                case PrintSectionItemKey.PosCode:
                    if (DataModel.InMemoryDataRepository != null && DataModel.InMemoryDataRepository.CurrentPosCard != null)
                        return DataModel.InMemoryDataRepository.CurrentPosCard.Code.ToLocalizedString();
                    break;

                case PrintSectionItemKey.ShiftCode:
                    if (DataModel.InMemoryDataRepository != null && DataModel.InMemoryDataRepository.CurrentShift != null)
                        return DataModel.InMemoryDataRepository.CurrentShift.Code.ToLocalizedString();
                    break;

                case PrintSectionItemKey.PosCardAddress:
                    if (DataModel.InMemoryDataRepository != null && DataModel.InMemoryDataRepository.CurrentPosCard != null)
                        return DataModel.InMemoryDataRepository.CurrentPosCard.Address;
                    break;

                case PrintSectionItemKey.PosCardLocationImage:
                    if (DataModel.InMemoryDataRepository != null && DataModel.InMemoryDataRepository.CurrentPosCard != null)
                        return DataModel.InMemoryDataRepository.CurrentPosCard.BackgroundImage;
                    break;

                // Code and Number pass through ToLocalizedString, while the barcode keys below
                // return them without it.
                case PrintSectionItemKey.TicketCode:
                    return DataModel.Code.ToLocalizedString();

                case PrintSectionItemKey.TicketNumber:
                    return DataModel.Number.ToString().ToLocalizedString();

                // Date and time are both formatted from OpenDate.
                case PrintSectionItemKey.TicketDate:
                    return DataModel.OpenDate.ToString(DEFAULT_DATE_FORMAT);

                case PrintSectionItemKey.TicketTime:
                    return DataModel.OpenDate.ToString(DEFAULT_TIME_FORMAT);

                case PrintSectionItemKey.TicketNote:
                    return DataModel.Note;

                case PrintSectionItemKey.TicketCodeBarcode:
                    return DataModel.Code;

                // PadLeft pads to two digits only. For example, number 7 becomes 07 and 123 stays
                // 123.
                case PrintSectionItemKey.TicketNumberBarcode:
                    return DataModel.Number.ToString().PadLeft(2, '0');

                case PrintSectionItemKey.TicketType:
                    return GetTicketTypeText(DataModel.Type, IsRTL);

                // Each amount key is formatted into the fixed column, localized, then padded right
                // to the same width. N with a width of 10 already yields at least ten characters,
                // so PadRight adds spaces only if localizing shortened the text. Longer values
                // such as 12,345,678.00 (13 characters) are not trimmed.
                case PrintSectionItemKey.ItemsTotal:
                    return string.Format(strFormat, DataModel.GetTotal()).ToLocalizedString().PadRight(PADDING_LENGTH);

                case PrintSectionItemKey.ItemsDiscountTotal:
                    return string.Format(strFormat, DataModel.GetItemsDiscountValue()).ToLocalizedString().PadRight(PADDING_LENGTH);

                case PrintSectionItemKey.ItemsAdditionTotal:
                    return string.Format(strFormat, DataModel.GetItemsAdditionsValue()).ToLocalizedString().PadRight(PADDING_LENGTH);

                case PrintSectionItemKey.TicketDiscount:
                    return string.Format(strFormat, DataModel.ValueToDiscount).ToLocalizedString().PadRight(PADDING_LENGTH);

                case PrintSectionItemKey.TicketAddition:
                    return string.Format(strFormat, DataModel.ValueToAdd).ToLocalizedString().PadRight(PADDING_LENGTH);

                case PrintSectionItemKey.TotalDiscount:
                    return string.Format(strFormat, DataModel.GetTotalDiscountValue()).ToLocalizedString().PadRight(PADDING_LENGTH);

                case PrintSectionItemKey.TotalAddition:
                    return string.Format(strFormat, DataModel.GetTotalAdditionValue()).ToLocalizedString().PadRight(PADDING_LENGTH);

                case PrintSectionItemKey.TotalTax:
                    return string.Format(strFormat, DataModel.GetTaxTotalValue()).ToLocalizedString().PadRight(PADDING_LENGTH);

                // For a sales ticket that is in an exchange relation, the caller's flag chooses
                // between the stored Net (hasExchangeReturnNet true) and the value recomputed by
                // GetNet(). Every other ticket prints the stored Net.
                case PrintSectionItemKey.ItemsValueNet:
                    if (DataModel.Type == (int)TicketType.Sales && (DataModel.RelationType == TicketRelationType.ExchangeFromSale || DataModel.RelationType == TicketRelationType.GeneralExchange))
                    {
                        return string.Format(strFormat, hasExchangeReturnNet ? DataModel.Net : DataModel.GetNet()).ToLocalizedString().PadRight(PADDING_LENGTH);
                    }
                    else
                    {
                        return string.Format(strFormat, DataModel.Net).ToLocalizedString().PadRight(PADDING_LENGTH);
                    }

                // Counts and quantities go through the same N format, so they print with decimals.
                // For example, 3 items print as 3.00 under en-US.
                case PrintSectionItemKey.ItemsCount:
                    return string.Format(strFormat, DataModel.TicketItemsCount).ToLocalizedString().PadRight(PADDING_LENGTH);

                case PrintSectionItemKey.ItemsQtyTotal:
                    return string.Format(strFormat, DataModel.GetItemsTotalQty()).ToLocalizedString().PadRight(PADDING_LENGTH);

                // The sale return amount is formatted and padded exactly like the totals above.
                case PrintSectionItemKey.ExchangeSalesReturnNet:
                    return string.Format(strFormat, DataModel.SaleReturnAmount).ToLocalizedString().PadRight(PADDING_LENGTH);

                // An unset SalesmanGuid skips the lookup. Otherwise the salesman is read from the
                // SQLite service on each call, and a missing record leaves the key to the customer
                // lookup.
                case PrintSectionItemKey.TicketSalesmanName:
                    if (!Equals(DataModel.SalesmanGuid, default(Guid)))
                    {
                        var salesman = Data.SqlLiteDataRepository.SalesmenService.GetSalesman(DataModel.SalesmanGuid);

                        if (salesman != null)
                            return (!IsRTL && !string.IsNullOrWhiteSpace(salesman.LatinName)) ? salesman.LatinName : salesman.Name;
                    }
                    break;

                // Uses the same salesman lookup but prints the salesman's cost-center name, Latin
                // or native by the usual rule.
                case PrintSectionItemKey.TicketSalesmanCostCenterName:
                    if (!Equals(DataModel.SalesmanGuid, default(Guid)))
                    {
                        var salesman = Data.SqlLiteDataRepository.SalesmenService.GetSalesman(DataModel.SalesmanGuid);

                        if (salesman != null)
                            return (!IsRTL && !string.IsNullOrWhiteSpace(salesman.CostCenterLatinName)) ? salesman.CostCenterLatinName : salesman.CostCenterName;
                    }
                    break;

                // The four tax keys print only when the current card has IsGCCTaxSystemEnable set.
                // TicketTaxNo and TicketTaxCode let the ticket model derive the value from the
                // card, while TaxNo and TaxNoCode read the card directly.
                case PrintSectionItemKey.TicketTaxNo:
                    if (DataModel.InMemoryDataRepository != null && DataModel.InMemoryDataRepository.CurrentPosCard != null && DataModel.InMemoryDataRepository.CurrentPosCard.IsGCCTaxSystemEnable)
                        return DataModel.TicketModel.GetTaxNumber(DataModel.InMemoryDataRepository.CurrentPosCard);
                    break;

                case PrintSectionItemKey.TicketTaxCode:
                    if (DataModel.InMemoryDataRepository != null && DataModel.InMemoryDataRepository.CurrentPosCard != null && DataModel.InMemoryDataRepository.CurrentPosCard.IsGCCTaxSystemEnable)
                        return DataModel.TicketModel.GetTaxCode(DataModel.InMemoryDataRepository.CurrentPosCard);
                    break;

                case PrintSectionItemKey.TaxNo:
                    if (DataModel.InMemoryDataRepository != null && DataModel.InMemoryDataRepository.CurrentPosCard != null && DataModel.InMemoryDataRepository.CurrentPosCard.IsGCCTaxSystemEnable)
                        return DataModel.InMemoryDataRepository.CurrentPosCard.TaxNumber;
                    break;

                case PrintSectionItemKey.TaxNoCode:
                    if (DataModel.InMemoryDataRepository != null && DataModel.InMemoryDataRepository.CurrentPosCard != null && DataModel.InMemoryDataRepository.CurrentPosCard.IsGCCTaxSystemEnable)
                        return DataModel.InMemoryDataRepository.CurrentPosCard.TaxNumberCode;
                    break;

                // The ticket model derives a location from the card. If it has a value, it is
                // resolved to a display name through the GCC tax location service.
                case PrintSectionItemKey.TaxLocation:
                    if (DataModel.InMemoryDataRepository != null && DataModel.InMemoryDataRepository.CurrentPosCard != null && DataModel.InMemoryDataRepository.CurrentPosCard.IsGCCTaxSystemEnable)
                    {
                        var location = DataModel.TicketModel.GetGCCLocation(DataModel.InMemoryDataRepository.CurrentPosCard);

                        if ((location.HasValue && !(location.IsNullOrEmpty()) && location.HasValue))
                        {
                            var gccLocation = Data.SqlLiteDataRepository.GCCTaxLocationDbService.GetGCCTaxLocation(location);
                            return (!IsRTL && !string.IsNullOrWhiteSpace(gccLocation.LatinName)) ? gccLocation.LatinName : gccLocation.Name;
                        }
                    }
                    break;

                // Order keys need a non-null OrderInfo as well as the current card. Without it
                // they break to the customer lookup.
                case PrintSectionItemKey.OrderType:
                    if (DataModel.InMemoryDataRepository != null && DataModel.InMemoryDataRepository.CurrentPosCard != null && DataModel.OrderInfo != null)
                        return GetOrderTypeText(DataModel, IsRTL);
                    break;

                // Delivery time and date both come from OrderInfo.ETD: the time in the 12-hour
                // format, and the date after its time part is dropped.
                case PrintSectionItemKey.TicketDeliveryTime:
                    if (DataModel.InMemoryDataRepository != null && DataModel.InMemoryDataRepository.CurrentPosCard != null && DataModel.OrderInfo != null)
                        return DataModel.OrderInfo.ETD.ToString(DEFAULT_TIME_FORMAT);
                    break;

                case PrintSectionItemKey.TicketDeliveryDate:
                    if (DataModel.InMemoryDataRepository != null && DataModel.InMemoryDataRepository.CurrentPosCard != null && DataModel.OrderInfo != null)
                        return DataModel.OrderInfo.ETD.Date.ToString(DEFAULT_DATE_FORMAT);
                    break;

                case PrintSectionItemKey.TicketAddressName:
                    if (DataModel.InMemoryDataRepository != null && DataModel.InMemoryDataRepository.CurrentPosCard != null && DataModel.OrderInfo != null)
                        return DataModel.OrderInfo.CustomerAddress;
                    break;

                // The driver is looked up by OrderInfo.DriverGUID on each call. If no driver
                // matches, the key goes to the customer lookup.
                case PrintSectionItemKey.TicketDriverName:
                    if (DataModel.InMemoryDataRepository != null && DataModel.InMemoryDataRepository.CurrentPosCard != null && DataModel.OrderInfo != null)
                    {
                        var driver = Data.SqlLiteDataRepository.DriversService.GetDriver(DataModel.OrderInfo.DriverGUID);
                        if (driver != null)
                            return (!IsRTL && !string.IsNullOrWhiteSpace(driver.LatinName)) ? driver.LatinName : driver.Name;
                    }
                    break;

                case PrintSectionItemKey.TicketDeliveryNumber:
                    if (DataModel.InMemoryDataRepository != null && DataModel.InMemoryDataRepository.CurrentPosCard != null && DataModel.OrderInfo != null)
                        return DataModel.OrderInfo.TripNumber;
                    break;

                // The down payment is returned as its prepared text and the delivery fee as its
                // raw value. Neither is padded into the amount column.
                case PrintSectionItemKey.DownPayment:
                    if (DataModel.InMemoryDataRepository != null && DataModel.InMemoryDataRepository.CurrentPosCard != null && DataModel.OrderInfo != null)
                        return DataModel.OrderInfo.DownPaymentText;
                    break;

                case PrintSectionItemKey.DeliveryFee:
                    if (DataModel.InMemoryDataRepository != null && DataModel.InMemoryDataRepository.CurrentPosCard != null && DataModel.OrderInfo != null)
                        return DataModel.OrderInfo.DeliveryFee;
                    break;

                case PrintSectionItemKey.TicketOrderNumber:
                    if (DataModel.InMemoryDataRepository != null && DataModel.InMemoryDataRepository.CurrentPosCard != null && DataModel.OrderInfo != null)
                        return DataModel.OrderInfo.Number;
                    break;

                // The payment type is printed only for delivery orders. Other order types continue
                // to the customer lookup, which returns null for this key.
                case PrintSectionItemKey.OrderPaymentType:
                    if (DataModel.InMemoryDataRepository != null && DataModel.InMemoryDataRepository.CurrentPosCard != null && DataModel.OrderInfo != null && DataModel.OrderType == OrderType.Delivery)
                        return GetOrderPaymentTypeText(DataModel.OrderInfo.PayType, IsRTL);
                    break;
            }

            // Reached for unhandled keys and for cases whose data was missing. GetCustomer returns
            // null for any key outside its customer cases.
            Value = GetCustomer(FieldName, DataModel, IsRTL);

            return Value;
        }

        /// <summary>
        /// Customer keys read the ticket's CustomerModel, which the print manager loads with its
        /// default address before printing. Other keys, and a ticket without a customer, give null.
        /// </summary>
        private static object GetCustomer(PrintSectionItemKey FieldName, TicketViewModel DataModel, bool IsRTL)
        {
            // The null-conditional access makes a null model behave the same as a ticket without a
            // customer.
            var customer = DataModel?.CustomerModel;
            if (customer == null)
                return null;
            // The address may be null. The street, zip code and PO box keys then fall back to the
            // customer's own fields, while the building, floor and details keys give null.
            var address = customer.CustomerAddressModel;

            switch (FieldName)
            {
                case PrintSectionItemKey.CustomerName:
                    return customer.CustomerName;
                case PrintSectionItemKey.CustomerLatinName:
                    return customer.LatinName;
                case PrintSectionItemKey.CustomerPrefix:
                    return customer.Prefix;
                case PrintSectionItemKey.CustomerSuffix:
                    return customer.Suffix;
                // The three account keys look the account up by AccountGUID in the SQLite accounts
                // service, passing false for CustomerAccountName and true for
                // CustomerAccountLatinName. A customer without an account GUID gives null.
                case PrintSectionItemKey.CustomerAccountCode:
                    return customer.AccountGUID.HasValue ? Data.SqlLiteDataRepository.AccountsService.GetAccountCode(customer.AccountGUID.Value) : null;
                case PrintSectionItemKey.CustomerAccountName:
                    return customer.AccountGUID.HasValue ? Data.SqlLiteDataRepository.AccountsService.GetAccountName(customer.AccountGUID.Value, false) : null;
                case PrintSectionItemKey.CustomerAccountLatinName:
                    return customer.AccountGUID.HasValue ? Data.SqlLiteDataRepository.AccountsService.GetAccountName(customer.AccountGUID.Value, true) : null;
                case PrintSectionItemKey.CustomerNationality:
                    return customer.Nationality;
                // The address name follows the Latin/native rule. With no address, it breaks to
                // the final null.
                case PrintSectionItemKey.CustomerAddressName:
                    if (address != null)
                        return (!IsRTL && !string.IsNullOrWhiteSpace(address.LatinName)) ? address.LatinName : address.Name;
                    break;
                case PrintSectionItemKey.CustomerNotes:
                    return customer.Notes;
                case PrintSectionItemKey.CustomerCountry:
                    return customer.Country;
                case PrintSectionItemKey.CustomerCity:
                    return customer.City;
                case PrintSectionItemKey.CustomerArea:
                    return customer.Area;
                case PrintSectionItemKey.CustomerStreet:
                    return address != null ? address.Street : customer.Street;
                case PrintSectionItemKey.CustomerZipCode:
                    return address != null ? address.ZipCode : customer.ZipCode;
                case PrintSectionItemKey.CustomerPOBox:
                    return address != null ? address.POBox : customer.POBox;
                case PrintSectionItemKey.CustomerBulidingNumber:
                    return address?.BulidingNumber;
                case PrintSectionItemKey.CustomerFloorNumber:
                    return address?.FloorNumber;
                case PrintSectionItemKey.CustomerDetails:
                    return address?.MoreDetails;
                case PrintSectionItemKey.CustomerPhone1:
                    return customer.Phone1;
                case PrintSectionItemKey.CustomerPhone2:
                    return customer.Phone2;
                case PrintSectionItemKey.CustomerMobile:
                    return customer.Mobile;
                case PrintSectionItemKey.CustomerPager:
                    return customer.Pager;
                case PrintSectionItemKey.CustomerFax:
                    return customer.FAX;
                case PrintSectionItemKey.CustomerTelex:
                    return customer.TELEX;
                case PrintSectionItemKey.CustomerEmail:
                    return customer.EMail;
                case PrintSectionItemKey.CustomerTaxNum:
                    return customer.TaxNumber;
                case PrintSectionItemKey.CustomerTaxCode:
                    return customer.TaxCodeCode;
                // The tax location needs a non-empty GUID and an existing record before a name is
                // returned. Otherwise it breaks to the final null.
                case PrintSectionItemKey.CustomerTaxLocation:
                    if (!customer.GCCLocationGUID.IsNullOrEmpty())
                    {
                        var gccLocation = Data.SqlLiteDataRepository.GCCTaxLocationDbService.GetGCCTaxLocation(customer.GCCLocationGUID);
                        if (gccLocation != null)
                            return (!IsRTL && !string.IsNullOrWhiteSpace(gccLocation.LatinName)) ? gccLocation.LatinName : gccLocation.Name;
                    }
                    break;
            }

            // Reached by non-customer keys and by breaks, so an unknown key yields null rather
            // than an exception.
            return null;
        }

        /// <summary>
        /// Resolves keys for a driver's orders summary printout. Unlike the ticket overloads, there
        /// is no customer fallback: unhandled keys, and handled keys whose repository or card is
        /// missing, return null.
        /// </summary>
        public static object GetValue(PrintSectionItemKey FieldName, DriverOrdersSummary DataModel, bool IsRTL, bool hasExchangeReturnNet)
        {
            if (DataModel is null)
                throw new ArgumentNullException(nameof(DataModel));
            // Value is never assigned below, so every path that does not return early ends with
            // null.
            object Value = null;
            string strFormat = "{0," + PADDING_LENGTH.ToString() + ":N}";

            switch (FieldName)
            {
                // The summary's orders value and count are returned raw, not formatted into the
                // amount column.
                case PrintSectionItemKey.OrdersValue:
                    if (DataModel.InMemoryDataRepository != null && DataModel.InMemoryDataRepository.CurrentPosCard != null && DataModel != null)
                        return DataModel.OrdersValue;
                    break;
                case PrintSectionItemKey.OrdersCount:
                    if (DataModel.InMemoryDataRepository != null && DataModel.InMemoryDataRepository.CurrentPosCard != null && DataModel != null)
                        return DataModel.OrdersCount;
                    break;
                // Driver name and trip number come from the summary's SelectedDriver, not from a
                // service lookup as in the ticket's driver key. The name follows the Latin/native
                // rule.
                case PrintSectionItemKey.TicketDriverName:
                    if (DataModel.InMemoryDataRepository != null && DataModel.InMemoryDataRepository.CurrentPosCard != null && DataModel != null)
                        return (!IsRTL && !string.IsNullOrWhiteSpace(DataModel.SelectedDriver.LatinName)) ? DataModel.SelectedDriver.LatinName : DataModel.SelectedDriver.Name;
                    break;
                case PrintSectionItemKey.TicketDeliveryNumber:
                    if (DataModel.InMemoryDataRepository != null && DataModel.InMemoryDataRepository.CurrentPosCard != null && DataModel != null)
                        return DataModel.SelectedDriver.LastTripNumber;
                    break;

                // Card address and location image read the current card the same way the ticket
                // overload does.
                case PrintSectionItemKey.PosCardAddress:
                    if (DataModel.InMemoryDataRepository != null && DataModel.InMemoryDataRepository.CurrentPosCard != null)
                        return DataModel.InMemoryDataRepository.CurrentPosCard.Address;
                    break;

                case PrintSectionItemKey.PosCardLocationImage:
                    if (DataModel.InMemoryDataRepository != null && DataModel.InMemoryDataRepository.CurrentPosCard != null)
                        return DataModel.InMemoryDataRepository.CurrentPosCard.BackgroundImage;
                    break;
            }

            return Value;
        }
    }
}
