/*
 * Holds the tax breakdown of one ticket item for display. VatTaxCalculator.Calculate writes the
 * amounts, and each stored property goes through BindableBase.SetProperty. The text, label and
 * row-height properties derive formatted prices, resource strings and grid sizes from those values
 * on every read. The return/exchange flag switches the layout between two mutually exclusive sets
 * of rows, and Reset clears most fields back to zero.
 */
using PosSmartDevices.Common;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Resources;

namespace PosSmartDevices.Tax
{
    public class TaxState: BindableBase
    {
        private double _originalQuantity;
        public double OriginalQuantity
        {
            get => _originalQuantity;
            set => SetProperty(ref _originalQuantity, value);
        }
        private double _returnedQuantity;
        public double ReturnedQuantity
        {
            get => _returnedQuantity;
            set => SetProperty(ref _returnedQuantity, value);
        }

        private double _originalItemValue;
        public double OriginalItemValue
        {
            get => _originalItemValue;
            set => SetProperty(ref _originalItemValue, value);
        }
        private double _itemValue;
        /// <summary>
        /// Calculate sets this to the item's Total, before any discount or addition is separated
        /// out.
        /// </summary>
        public double ItemValue
        {
            get => _itemValue;
            set => SetProperty(ref _itemValue, value);
        }

        private double _itemDiscount;
        /// <summary>
        /// The item's own discount (ValueToDiscount), distinct from its share of the ticket-level
        /// discount below.
        /// </summary>
        public double ItemDiscount
        {
            get => _itemDiscount;
            set => SetProperty(ref _itemDiscount, value);
        }

        private double _itemShareOfTotalDiscount;
        /// <summary>
        /// Portion of the ticket-level discount given to this item by its net value after item
        /// discount; e.g. 60 of 200 net with a ticket discount of 20 gives 6.
        /// </summary>
        public double ItemShareOfTotalDiscount
        {
            get => _itemShareOfTotalDiscount;
            set => SetProperty(ref _itemShareOfTotalDiscount, value);
        }

        private double _itemAddition;
        public double ItemAddition
        {
            get => _itemAddition;
            set => SetProperty(ref _itemAddition, value);
        }

        private double _itemShareOfTotalAddition;
        /// <summary>
        /// Ticket-level addition share, weighted by item value plus item addition.
        /// </summary>
        public double ItemShareOfTotalAddition
        {
            get => _itemShareOfTotalAddition;
            set => SetProperty(ref _itemShareOfTotalAddition, value);
        }

        private double _taxableValue;
        /// <summary>
        /// Base the tax is applied to: quantity × price, less discounts unless the bill type taxes
        /// before discount, plus additions unless it taxes before addition.
        /// </summary>
        public double TaxableValue
        {
            get => _taxableValue;
            set => SetProperty(ref _taxableValue, value);
        }
        private double _taxValue;
        /// <summary>
        /// TaxableValue × TaxRatio / 100, and the value Calculate returns.
        /// </summary>
        public double TaxValue
        {
            get => _taxValue;
            set => SetProperty(ref _taxValue, value);
        }
        private double _ttemValueWithoutTax;
        /// <summary>
        /// Written only by TtcTaxCalculator, as quantity × price with the embedded tax divided out;
        /// the VAT calculation leaves it as is.
        /// </summary>
        public double ItemValueWithoutTax
        {
            get => _ttemValueWithoutTax;
            set => SetProperty(ref _ttemValueWithoutTax, value);
        }
        private double _originalTaxValue;
        /// <summary>
        /// Tax on the value before discounts, with additions included when the bill type taxes
        /// after addition.
        /// </summary>
        public double OriginalTaxValue
        {
            get => _originalTaxValue;
            set => SetProperty(ref _originalTaxValue, value);
        }
        private string _GCCTaxCode;
        public string GCCTaxCode
        {
            get => _GCCTaxCode;
            set => SetProperty(ref _GCCTaxCode, value);
        }

        private bool _isGCCEnableWithReturnTicketOrExchangeFromSale;
        /// <summary>
        /// Chooses the return labels and the GCC row layout instead of the normal one; see the
        /// row-height methods below.
        /// </summary>
        public bool IsGCCEnableWithReturnTicketOrExchangeFromSale
        {
            get => _isGCCEnableWithReturnTicketOrExchangeFromSale;
            set => SetProperty(ref _isGCCEnableWithReturnTicketOrExchangeFromSale, value);
        }

        private bool _isReturnTaxExpire;
        /// <summary>
        /// Set by Calculate for taxed items on return or exchange tickets whose tax was not
        /// returned; it shows the expiry-days message row.
        /// </summary>
        public bool IsReturnTaxExpire
        {
            get => _isReturnTaxExpire;
            set => SetProperty(ref _isReturnTaxExpire, value);
        }

        private double _itemNetWithoutShareOfTotalDiscount;
        public double ItemNetWithoutShareOfTotalDiscount
        {
            get => _itemNetWithoutShareOfTotalDiscount;
            set => SetProperty(ref _itemNetWithoutShareOfTotalDiscount, value);
        }

        private double _itemNetWithoutShareOfTotalAddition;
        public double ItemNetWithoutShareOfTotalAddition
        {
            get => _itemNetWithoutShareOfTotalAddition;
            set => SetProperty(ref _itemNetWithoutShareOfTotalAddition, value);
        }

        private double _itemValueTaxWithDiscount;
        public double ItemValueTaxWithDiscount
        {
            get => _itemValueTaxWithDiscount;
            set => SetProperty(ref _itemValueTaxWithDiscount, value);
        }

        private double _itemValueTaxWithAddition;
        public double ItemValueTaxWithAddition
        {
            get => _itemValueTaxWithAddition;
            set => SetProperty(ref _itemValueTaxWithAddition, value);
        }

        public string OreginalItemValueText => OriginalItemValue.ToPrice();
        public string ItemValueText => ItemValue.ToPrice();
        public string TaxExpireDaysMsg { get; set; }
        /// <summary>
        /// The sign is a literal prefix, so these texts expect the stored discount and addition
        /// amounts to be positive.
        /// </summary>
        public string ItemDiscountText => "-" + ItemDiscount.ToPrice();
        public string ItemShareOfTotalDiscountText => "-" + ItemShareOfTotalDiscount.ToPrice();

        public string ItemAdditionText => "+" + ItemAddition.ToPrice();
        public string ItemShareOfTotalAdditionText => "+" + ItemShareOfTotalAddition.ToPrice();
        public string TaxableValueText => TaxableValue.ToPrice();
        public string ItemValueWithoutTaxText => ItemValueWithoutTax.ToPrice();
        public string OriginalTaxValueText => OriginalTaxValue.ToPrice();
        public string TaxValueText => TaxValue.ToPrice();


        /// <summary>
        /// Return mode swaps the item-value and tax labels for their returned counterparts.
        /// </summary>
        public string ItemValueLableName => GetItemValueName();
        public string TaxValuelableName => GetTaxValueName();

        public string GetItemValueName()
        {
            return IsGCCEnableWithReturnTicketOrExchangeFromSale ? AppResources.ReturnItemValue : AppResources.ItemsValue;
        }
        public string GetTaxValueName()
        {
            return IsGCCEnableWithReturnTicketOrExchangeFromSale ? AppResources.ReturnedTax : AppResources.TaxValue;
        }

        /// <summary>
        /// The GCC row takes the remaining space only in return mode, while CalcRowHight does the
        /// reverse, so exactly one of the two rows is visible.
        /// </summary>
        public Xamarin.Forms.GridLength CalcGCCRowHight()
        {
            return IsGCCEnableWithReturnTicketOrExchangeFromSale ? new Xamarin.Forms.GridLength(1, Xamarin.Forms.GridUnitType.Star) : new Xamarin.Forms.GridLength(0);
        }
        /// <summary>
        /// A fixed two-unit divider, shown only in return mode.
        /// </summary>
        public Xamarin.Forms.GridLength CalcSplitRowHight()
        {
            return IsGCCEnableWithReturnTicketOrExchangeFromSale ? new Xamarin.Forms.GridLength(2) : new Xamarin.Forms.GridLength(0);
        }

        public Xamarin.Forms.GridLength CalcRowHight()
        {
            return IsGCCEnableWithReturnTicketOrExchangeFromSale ?  new Xamarin.Forms.GridLength(0) : new Xamarin.Forms.GridLength(1, Xamarin.Forms.GridUnitType.Star);
        }
        /// <summary>
        /// The expiry message row is visible only while IsReturnTaxExpire is true.
        /// </summary>
        public Xamarin.Forms.GridLength CalcTaxExpireDaysMsgRowHight()
        {
            return IsReturnTaxExpire ? new Xamarin.Forms.GridLength(1, Xamarin.Forms.GridUnitType.Star) : new Xamarin.Forms.GridLength(0);
        }
        /// <summary>
        /// Evaluated on each read from the current flags.
        /// </summary>
        public Xamarin.Forms.GridLength GCCRowHight => CalcGCCRowHight();
        public Xamarin.Forms.GridLength NoGccRowHight => CalcRowHight();
        public Xamarin.Forms.GridLength TaxExpireDaysMsgHight => CalcTaxExpireDaysMsgRowHight();
        public Xamarin.Forms.GridLength splitRowHight => CalcSplitRowHight();

        /// <summary>
        /// Zeroes amounts and quantities and clears the code and return flag; IsReturnTaxExpire,
        /// TaxExpireDaysMsg and the net and ratio fields keep their previous values.
        /// </summary>
        public void Reset()
        {
            OriginalQuantity = 0;
            ReturnedQuantity = 0;
            OriginalItemValue = 0;
            ItemValue = 0;
            ItemDiscount = 0;
            ItemShareOfTotalDiscount = 0;
            ItemAddition = 0;
            ItemShareOfTotalAddition = 0;
            TaxableValue = 0;
            TaxValue = 0;
            ItemValueWithoutTax = 0;
            OriginalTaxValue = 0;
            GCCTaxCode = string.Empty;
            IsGCCEnableWithReturnTicketOrExchangeFromSale = false;

        }
    }
}
