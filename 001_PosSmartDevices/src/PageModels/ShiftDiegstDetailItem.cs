/*
 * Represents one row of a shift digest detail list, either a data row or a header row depending on
 * IsHeader. Raw values such as number, dates, amounts and coupon data sit in plain properties, and
 * the JsonIgnore text properties turn them into display strings. A header row returns whatever
 * text was assigned through the setter, while a data row formats the raw value on each read. The
 * visibility flags depend only on TransactionType and tell the view which columns apply. Each
 * instance builds a zero-amount entry per currency from the in-memory repository, and
 * ConvertToExternalOperationType copies a row into the external-operations subtype.
 */
using System;
using System.Collections.Generic;
using PosSmartDevices.Common;
using Newtonsoft.Json;
using PosSmartDevices.Data;
using PosSmartDevices.Resources;
using PosSmartDevices.Utilities;
using Xamarin.Forms;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;

namespace PosSmartDevices.PageModels
{
   public class ShiftDiegstDetailItem:BindableBase
    {
        #region Properties
        public List<ShiftDiegstCurrency> ListOfCurrency { get; set; }
        public Guid TransactionGuid { get; set; }
        public int ExternalTransactionType { get; set; }
        public bool IsPayment { get; set; }
        public Guid? CustomerGuid { get; set; }
        public ShiftDigestTransactionType TransactionType { get; set; }
        public int Number { get; set; }
        public DateTime OpenDate { get; set; }
        public DateTime CloseDate { get; set; }
        public DateTime? CouponExpireDate { get; set; }
        public string CouponCode { get; set; }
        public double Amount { get; set; }
        public double PartialAmount { get; set; }
        public Guid CurrencyGUID { get; set; }
        public double CurrencyValue { get; set; }
        /// <summary>
        /// Copies identity, amounts, currency and the display texts into a new
        /// ShiftDiegstExternalOperationsDetailItem. The type argument replaces
        /// ExternalTransactionType, and a header row gets the header caption resource instead of
        /// externalTransactionTypeText. Customer and coupon fields are not carried over, and the
        /// copy's ListOfCurrency is the new zero-amount list built by its own constructor.
        /// </summary>
        public ShiftDiegstExternalOperationsDetailItem ConvertToExternalOperationType(string externalTransactionTypeText, int type)
        {
            return new ShiftDiegstExternalOperationsDetailItem
            {
                TransactionGuid = TransactionGuid,
                TransactionType = TransactionType,
                IsHeader=IsHeader,

                ExternalTransactionType = type,
                IsPayment = IsPayment,
                ExternalTransactionTypeText = IsHeader ? AppResources.TypeOfExternalTransaction : externalTransactionTypeText,
                Number = Number,
                OpenDate = OpenDate,
                PartialAmount = PartialAmount,
                Amount = Amount,
                CurrencyGUID = CurrencyGUID,
                CurrencyValue = CurrencyValue,
                CurrencyName = CurrencyName,
                CurrencyValueText = CurrencyValueText,
                NumberText = NumberText,
                AmountText = AmountText,
                PartialAmountText = PartialAmountText,
                OpenDateText = OpenDateText

            };
        }

        #endregion
        #region Text Properties
        /// <summary>
        /// The text properties below share one header/data pattern: the setter always stores, but
        /// for a data row the getter ignores the stored value and formats Number. Assigning text
        /// therefore only changes what header rows show.
        /// </summary>
        [JsonIgnore]
        public string NumberText
        {
            get { return IsHeader ? _numberText : Number.ToString(); }
            set { SetProperty(ref _numberText, value); }
        }
        [JsonIgnore]
        public  string AmountText
        {
            // Data rows of the four return coupon and card types show PartialAmountText instead of
            // Amount. For example, a ReturnCardDelivery row with Amount 50 and PartialAmount 20
            // displays the formatted 20.
            get { return IsHeader ? _amountText :IsReturnCoupon?PartialAmountText: Amount.ToPrice(); }
            set { SetProperty(ref _amountText, value); }
        }

        /// <summary>
        /// True for GrantingDebit, ReduceDebit, OrderDownPayment and the four return types; the
        /// result is the same for header and data rows.
        /// </summary>
        public bool CustomerVisible
        {
            get => TransactionType == ShiftDigestTransactionType.GrantingDebit  || TransactionType == ShiftDigestTransactionType.ReduceDebit  || (IsHeader && TransactionType == ShiftDigestTransactionType.GrantingDebit) || (IsHeader && TransactionType == ShiftDigestTransactionType.ReduceDebit)  || IsReturnCoupon  ||TransactionType==ShiftDigestTransactionType.OrderDownPayment ;

        }
        public bool IsReturnCoupon
        {
            get => TransactionType == ShiftDigestTransactionType.ReturnCouponDelivery || TransactionType == ShiftDigestTransactionType.ReturnCardDelivery || TransactionType==ShiftDigestTransactionType.ReturnCouponReceipt|| TransactionType == ShiftDigestTransactionType.ReturnCardReceipt;

        }
        public bool IsNotReturnCoupon
        {
            get => !IsReturnCoupon;

        }

        /// <summary>
        /// True for GrantingDebit, ReduceDebit and BankCard, for header and data rows alike.
        /// </summary>
        public bool IsPartialAmountVisible

        {
            get => TransactionType == ShiftDigestTransactionType.GrantingDebit || TransactionType == ShiftDigestTransactionType.ReduceDebit  || TransactionType == ShiftDigestTransactionType.BankCard   || (IsHeader && TransactionType == ShiftDigestTransactionType.GrantingDebit)|| (IsHeader && TransactionType == ShiftDigestTransactionType.ReduceDebit )||(IsHeader && TransactionType == ShiftDigestTransactionType.BankCard);

        }
        public bool IsCurrenciesVisible

        {
            // Only the two ticket types, sale and RSalse, show the currency columns.
            get => TransactionType == ShiftDigestTransactionType.SaleTransaction  || TransactionType == ShiftDigestTransactionType.RSalseTransaction ;

        }
        [JsonIgnore]
        public string PartialAmountText
        {
            get { return IsHeader ? _partialAmountText : PartialAmount.ToPrice(); }
            set { SetProperty(ref _partialAmountText, value); }
        }
        [JsonIgnore]
        public string OpenDateText
        {
            get
            {
                return IsHeader ? _openDateText : string.Format("{0:hh:mm    dd/MM/yyyy}", OpenDate).ToLocalizedString();
            }
            set
            {
                SetProperty(ref _openDateText, value);
            }
        }
        [JsonIgnore]
        public string CloseDateText
        {
            get
            {
                return IsHeader ? _closeDateText : string.Format("{0:hh:mm    dd/MM/yyyy}", CloseDate).ToLocalizedString(); 
            }  
            set
            {
                SetProperty(ref _closeDateText, value);
            }
        }
        [JsonIgnore]
        public string CouponExpireDateText
        {
            // A null CouponExpireDate formats to an empty string, because string.Format writes
            // null arguments as empty.
            get { return IsHeader ? _couponExpireDateText : string.Format("{0: dd/MM/yyyy}", CouponExpireDate).ToLocalizedString(); }
            set { SetProperty(ref _couponExpireDateText, value); }
        }
        [JsonIgnore]
        public string CouponCodeText
        {
            get { return IsHeader ? _couponCodeText : CouponCode.ToLocalizedString(); }
            set { SetProperty(ref _couponCodeText, value); }
        }
        [JsonIgnore]
        public string CustomerName
        {
            get { return _customerName; }
            set { SetProperty(ref _customerName, value); }
        }

        [JsonIgnore]
        public string CurrencyName
        {
            get { return _currencyName; }
            set { SetProperty(ref _currencyName, value); }
        }
        [JsonIgnore]
        public string CurrencyValueText
        {
            get { return IsHeader ? _currencyValueText : CurrencyValue.ToPrice(); }
            set { SetProperty(ref _currencyValueText, value); }
        }
        #endregion
        #region Text Color
        [JsonIgnore]
        public Color HeaderTextColor
        {
            // Header rows are drawn in dark blue; data rows use the normal list text color.
            get => IsHeader ? ApplicationResourceDictionary.DarkBlue : ApplicationResourceDictionary.ListItemTextColor;
        }
        #endregion
        #region Fields
        private string _numberText;
        private string _amountText;
        private string _partialAmountText;
        private string _openDateText;
        private string _closeDateText;
        private string _couponExpireDateText;
        private string _couponCodeText;
        private string _customerName;
        private string _currencyName;
        private string _currencyValueText;
        #endregion
        /// <summary>
        /// Excluded from JSON, so rows deserialized with Newtonsoft come back as data rows with
        /// IsHeader false.
        /// </summary>
        [JsonIgnore]
        public bool IsHeader { get; set; }
        #region Constructor
        public ShiftDiegstDetailItem()
        {
            intializeCurrencyList();
        }

        /// <summary>
        /// Adds one entry per currency in the in-memory repository, each with AmountValue 0. With
        /// no currencies the list is empty but not null.
        /// </summary>
        private void intializeCurrencyList()
        {
            ListOfCurrency = new List<ShiftDiegstCurrency>();
            foreach (var c in InMemoryDataRepository.GetInMemoryDataRepository().Currencies)
            {
                ListOfCurrency.Add(new ShiftDiegstCurrency {

                    CurrencyGUID=c.CurGUID,
                    CurrencyName=c.LocalizedName,
                    CurrencyCode=c.Code,
                    AmountValue=0
                });
            }

        }
        #endregion
    }
}
