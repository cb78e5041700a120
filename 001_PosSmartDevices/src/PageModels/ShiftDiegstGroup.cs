/*
 * Serves as an expandable header for a group of shift digest detail rows and carries the group's
 * transaction type, count, total, note and a zero-amount per-currency list. Three flags shape its
 * display. IsSumGroup marks a totals row (bold, gray, no expand icon); IsExchangeAverage blanks
 * the count and total and turns the text orange; IsCurrentCashBalance blanks only the count.
 * SetTransactionGroupNote fills Note from the transaction type, and the Is... methods sort
 * transaction types into ticket, deferred, non-cash and external-operation categories for callers.
 */
using System;
using System.Collections.Generic;
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.PageModels.Base;
using PosSmartDevices.Resources;
using PosSmartDevices.Utilities;
using Xamarin.Forms;
using FontAttributes = Xamarin.Forms.FontAttributes;

namespace PosSmartDevices.PageModels
{
    public class ShiftDiegstGroup : ExpandableGroupHeaderBase<ShiftDiegstDetailItem>
    {
        #region Fields

        private bool _isExchangeAverage = false;
        private bool _isCurrentCashBalance = false;

        #endregion
        #region Constructor
        /// <summary>
        /// A call to new ShiftDiegstGroup() binds to this parameterless constructor rather than the
        /// optional-parameter overload, so it leaves Expanded as the base class sets it. Passing an
        /// argument selects the overload below.
        /// </summary>
        public ShiftDiegstGroup()
        {
            intializeCurrencyList();
            IsExchangeAverage = false;

        }

        #region Properties

        public Guid TransactionGuid { get; set; }

        public ShiftDigestTransactionType TransactionType { get; set; }

        public bool IsPayment { get; set; }

        public PosSmartDevices.Enum.ExternalOperationType ExternalTransactionType { get; set; }

        public int TransactionsCount { get; set; }

        public double SumTransactionTotal { get; set; }

        public string Note { get; set; }

        public List<ShiftDiegstCurrency> ListOfCurrency { get; set; }

        public string PartialAmountHeaderText { get; set; }

        /// <summary>
        /// Plain auto-property that does not go through SetProperty, unlike IsExchangeAverage and
        /// IsCurrentCashBalance.
        /// </summary>
        public bool IsSumGroup { get; set; }
        public bool IsExchangeAverage
        {
            get { return _isExchangeAverage; }
            set { SetProperty(ref _isExchangeAverage, value); }
        }

        public bool IsCurrentCashBalance
        {
            get { return _isCurrentCashBalance; }
            set { SetProperty(ref _isCurrentCashBalance, value); }
        }

        #endregion
        #region Text Properties
        public string TransactionsCountText
        {
            // With IsCurrentCashBalance true and IsExchangeAverage false, the count is blank while
            // SumTransactionTotalText still shows the formatted total.
            get => IsExchangeAverage || IsCurrentCashBalance? string.Empty : TransactionsCount.ToString();
        }

        public string SumTransactionTotalText
        {
            get => IsExchangeAverage ? string.Empty : SumTransactionTotal.ToPrice();
        }

        public bool IsNotSumGroup
        {
            get => !IsSumGroup;
        }
        #endregion

        #region Text Color
        public Color SumGroupTextColor
        {
            // A sum row that is not an exchange-average row is dark blue. Any exchange-average row
            // is orange, whether or not it is a sum row. Everything else uses the list text color.
            get => IsSumGroup && !IsExchangeAverage ? ApplicationResourceDictionary.DarkBlue : IsExchangeAverage?ApplicationResourceDictionary.OrangeTheme :ApplicationResourceDictionary.ListItemTextColor;
        }
        #endregion

        #region Font Attribute
        public FontAttributes SumGroupFontAttributes 
        {
            // Depends only on IsSumGroup, so an exchange-average sum row has bold orange text on
            // the normal list background.
            get => IsSumGroup? FontAttributes.Bold : FontAttributes.None;
        }
        #endregion

        #region Background Color
        public Color BackgroundColor
        {
            get => IsSumGroup && !IsExchangeAverage ? ApplicationResourceDictionary.LightGray : ApplicationResourceDictionary.ListItemBackgroundColor ;
        }
        #endregion

        #region Expandable Group Properties
        /// <summary>
        /// Sum rows return null, so no expand/collapse icon is shown. Because this hides the base
        /// member with new, code that reads the object through the base type still gets
        /// base.StateIcon.
        /// </summary>
        public new ImageSource StateIcon
        {
           get=> IsSumGroup ? null : base.StateIcon;
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Sets Expanded from the argument, so passing false builds a collapsed group.
        /// </summary>
        public ShiftDiegstGroup(bool expanded = true)
        {
            intializeCurrencyList();
            Expanded = expanded;
            IsExchangeAverage = false;
        } 
        #endregion

        #region Methods
        /// <summary>
        /// Transaction types without a case, such as BankCard, leave Note unchanged, so call this
        /// after TransactionType is set.
        /// </summary>
        public void SetTransactionGroupNote()
        {
            switch (TransactionType)
            {
                case ShiftDigestTransactionType.SaleTransaction:
                    Note = AppResources.SalesTicketTotal;
                    break;
                case ShiftDigestTransactionType.RSalseTransaction:
                    Note = AppResources.RSalesTicketTotal;
                    break;
                case ShiftDigestTransactionType.GrantingDebit:
                    Note = AppResources.GrantingDebit;
                    break;
                case ShiftDigestTransactionType.ReduceDebit:
                    Note = AppResources.ReduceDebit;
                    break;
                case ShiftDigestTransactionType.ReturnCouponDelivery:
                    Note = AppResources.ReturnCouponDelivery;
                    break;
                case ShiftDigestTransactionType.ReturnCardDelivery:
                    Note = AppResources.ReturnCardDelivery;
                    break;
                case ShiftDigestTransactionType.ReturnCouponReceipt:
                    Note = AppResources.ReturnCouponReceipt;
                    break;
                case ShiftDigestTransactionType.ReturnCardReceipt:
                    Note = AppResources.ReturnCardReceipt;
                    break;
                case ShiftDigestTransactionType.OpeningCash:
                    Note = AppResources.OpeningCash;
                    break;
                case ShiftDigestTransactionType.ExternalPayment:
                    Note = AppResources.ExternalPayment;
                    break;
                case ShiftDigestTransactionType.ExternalRecieve:
                    Note = AppResources.ExternalCollective;
                    break;
                case ShiftDigestTransactionType.CentralCashPayment:
                    Note = AppResources.CentralCashPayment;
                    break;
                case ShiftDigestTransactionType.CashDifference:
                    Note = AppResources.Cashdifference;
                    break;
                case ShiftDigestTransactionType.CentralCashRecieve:
                    Note = AppResources.CentralCashCollective;
                    break;
                case ShiftDigestTransactionType.FloatCash:
                    Note = AppResources.FloatCash;
                    break;
                case ShiftDigestTransactionType.OrderDownPayment:
                    Note = AppResources.DownpaymentClosingOut;
                    break;
            }
        }

        /// <summary>
        /// Seven cash-movement types count as external operations: opening cash, float cash, cash
        /// difference, and external and central-cash payments and receipts.
        /// </summary>
        public bool IsExternalOperation()
        {
            return
             TransactionType == ShiftDigestTransactionType.OpeningCash ||
             TransactionType == ShiftDigestTransactionType.ExternalRecieve ||
             TransactionType == ShiftDigestTransactionType.ExternalPayment ||
             TransactionType == ShiftDigestTransactionType.CentralCashPayment ||
             TransactionType == ShiftDigestTransactionType.CentralCashRecieve ||
             TransactionType == ShiftDigestTransactionType.CashDifference ||
             TransactionType == ShiftDigestTransactionType.FloatCash;
        }

        public bool IsTicket()
        {
            return
            TransactionType == ShiftDigestTransactionType.SaleTransaction ||
            TransactionType == ShiftDigestTransactionType.RSalseTransaction;
        }
        /// <summary>
        /// These three types are a subset of IsNonCashTransactionDeffered, which adds the four
        /// return types and OrderDownPayment.
        /// </summary>
        public bool IsDefferedTicket()
        {
            return
             TransactionType == ShiftDigestTransactionType.GrantingDebit ||
             TransactionType == ShiftDigestTransactionType.ReduceDebit ||
             TransactionType == ShiftDigestTransactionType.BankCard;
        }
        public bool IsNonCashTransactionDeffered()
        {
            return
             TransactionType == ShiftDigestTransactionType.GrantingDebit ||
             TransactionType == ShiftDigestTransactionType.BankCard ||
             TransactionType == ShiftDigestTransactionType.ReduceDebit ||
             TransactionType == ShiftDigestTransactionType.ReturnCouponReceipt ||
             TransactionType == ShiftDigestTransactionType.ReturnCouponDelivery ||
             TransactionType == ShiftDigestTransactionType.ReturnCardDelivery ||
             TransactionType == ShiftDigestTransactionType.OrderDownPayment||
             TransactionType == ShiftDigestTransactionType.ReturnCardReceipt;
        }
        #endregion

        /// <summary>
        /// Builds the same zero-amount per-currency list as ShiftDiegstDetailItem, but the entries
        /// carry only the GUID and localized name, not the currency code.
        /// </summary>
        private void intializeCurrencyList()
        {
            ListOfCurrency = new List<ShiftDiegstCurrency>();
            foreach (var c in InMemoryDataRepository.GetInMemoryDataRepository().Currencies)
            {
                ListOfCurrency.Add(new ShiftDiegstCurrency
                {
                    CurrencyGUID = c.CurGUID,
                    CurrencyName = c.LocalizedName,
                    AmountValue = 0
                });
            }
        }
        #endregion
    }
}
