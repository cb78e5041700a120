/*
 * Backs the page where a driver hands over the cash of delivered orders. It holds the orders and
 * the driver, and computes totals and a formatted title from Orders each time they are read.
 * Commission and name edits are written through to the Driver object as they change, so Driver
 * carries the entered values. For a transient driver, CheckContent is the gate before continuing.
 * It raises validation flags and turns the label and entry border red for each missing field.
 */
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models.Orders;
using PosSmartDevices.Resources;
using PosSmartDevices.Utilities;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace PosSmartDevices.PageModels.OrdersViewModels
{
    public class CollectOrdersValueFromDriverPageViewModel : PosSmartDevices.PageModels.Base.ViewModelBase
    {

        private ObservableCollection<TicketViewModel> orders;
        private Driver driver;
        private double _driverCommissionValue;
        private string _driverCommissionValueText;
        private string _transientDriverName;
        private Color _driverNameLabelColor;
        private Color _driverNameEntryBorderColor;
        private Color commissionAmountLabelColor;
        private Color _commissionAmountEntryBorderColor;

        public ObservableCollection<TicketViewModel> Orders
        {
            get => orders;
            set
            {
                SetProperty(ref orders, value);
            }
        }

        public Driver Driver
        {
            get => driver;
            set
            {
                SetProperty(ref driver, value);
            }
        }
        /// <summary>
        /// Driver must be set before this runs, because the value is also written into
        /// Driver.DriverCommissionValue. It raises a change for DriverCommissionValueText but does
        /// not rewrite the text field.
        /// </summary>
        public double DriverCommissionValue
        {
            get => _driverCommissionValue;
            set
            {
                SetProperty(ref _driverCommissionValue, value);
                Driver.DriverCommissionValue = value;
                OnPropertyChanged(nameof(DriverCommissionValueText));
            }
        }
        /// <summary>
        /// Null or empty input is ignored, so clearing the entry keeps the previous text and
        /// number. Any other text is converted with ConvertToDouble and pushed through
        /// DriverCommissionValue, which also updates Driver.
        /// </summary>
        public string DriverCommissionValueText
        {
            get => _driverCommissionValueText;
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    SetProperty(ref _driverCommissionValueText, value);
                    var val = _driverCommissionValueText.ConvertToDouble();
                    DriverCommissionValue = val;
                }
            }
        }
        /// <summary>
        /// Input is trimmed and null becomes empty, so "  ab " is stored as "ab". The same value is
        /// written into Driver.TransientDriverName.
        /// </summary>
        public string TransientDriverName
        {
            get => _transientDriverName;
            set
            {
                var val = value?.Trim() ?? string.Empty;
                SetProperty(ref _transientDriverName, val);
                Driver.TransientDriverName = val;
            }
        }


        /// <summary>
        /// These validation flags are only ever set to true in this class. Nothing here clears them
        /// once a field has been filled.
        /// </summary>
        private bool _validateMissingCommissionAmount = false;
        public bool ValidateMissingCommissionAmount
        {
            get => _validateMissingCommissionAmount;
            set
            {
                SetProperty(ref _validateMissingCommissionAmount, value);
            }
        }
        private bool _validateMissingDriverName = false;
        public bool ValidateMissingDriverName
        {
            get => _validateMissingDriverName;
            set
            {
                SetProperty(ref _validateMissingDriverName, value);
            }
        }

        public Color DriverNameLabelColor
        {
            get => _driverNameLabelColor;
            set
            {
                SetProperty(ref _driverNameLabelColor, value);
            }
        }

        public Color DriverNameEntryBorderColor
        {
            get => _driverNameEntryBorderColor;
            set
            {
                SetProperty(ref _driverNameEntryBorderColor, value);
            }
        }

        public Color CommissionAmountLabelColor
        {
            get => commissionAmountLabelColor;
            set
            {
                SetProperty(ref commissionAmountLabelColor, value);
            }
        }
        public Color CommissionAmountEntryBorderColor
        {
            get => _commissionAmountEntryBorderColor;
            set
            {
                SetProperty(ref _commissionAmountEntryBorderColor, value);
            }
        }

        /// <summary>
        /// NetTotalText and DownPaymentTotalText sum over all orders. The next total counts only
        /// orders whose PayType equals the Cash payment method. For example, a cash order with net
        /// 50 and a card order with net 30 give 50.
        /// </summary>
        public string NetTotalText => Orders.Sum(o => o.NetWithOrderDownPayment).ToPrice();
        public string DownPaymentTotalText => Orders.Sum(o => o.OrderDownPaymentValue).ToPrice();
        public string NetWithoutDownPaymentTotalText => Orders.Where(o => o.OrderInfo.PayType == (double)PosSmartDevices.Enum.OrderPaymentMethods.Cash).Sum(o => o.NetValue).ToPrice();

        /// <summary>
        /// A new FormattedString is built on every read, so each read reflects the current totals
        /// and driver.
        /// </summary>
        public FormattedString AmountAndDriverFormattedText => GetTitleFormattedString();

        /// <summary>
        /// Driver.IsTransient is nullable; reading this while it has no value throws
        /// InvalidOperationException.
        /// </summary>
        public bool IsTransientDriver => Driver.IsTransient.Value;

        /// <summary>
        /// The list is copied into a new ObservableCollection. Only the label colours are
        /// initialised; the entry border colours keep their default until validation sets them.
        /// </summary>
        public CollectOrdersValueFromDriverPageViewModel(Driver driver, List<TicketViewModel> orders)
        {
            Driver = driver;
            Orders = new ObservableCollection<TicketViewModel>(orders);
            DriverNameLabelColor = Color.Black;
            CommissionAmountLabelColor = Color.Black;
        }
        /// <summary>
        /// Builds five spans in order: the amount label, the cash-only total, the collected-from
        /// label, the driver's ToString() and the added-to-session text, each ending in a space.
        /// The values are bold in the orange theme colour. Font size is medium except on UWP, where
        /// it is small.
        /// </summary>
        public FormattedString GetTitleFormattedString()
        {
            FormattedString formattedString = new FormattedString();
            formattedString.Spans.Add(new Span { Text = $"{AppResources.OrderAmount} ", ForegroundColor = Color.Black, FontSize = Device.RuntimePlatform != Device.UWP ? ApplicationResourceDictionary.MediumFontSize : ApplicationResourceDictionary.SmallFontSize });
            formattedString.Spans.Add(new Span { Text = $"{NetWithoutDownPaymentTotalText} ", ForegroundColor = ApplicationResourceDictionary.OrangeTheme, FontAttributes = FontAttributes.Bold, FontSize = Device.RuntimePlatform != Device.UWP ? ApplicationResourceDictionary.MediumFontSize : ApplicationResourceDictionary.SmallFontSize });
            formattedString.Spans.Add(new Span { Text = $"{AppResources.CollectedDriver} ", ForegroundColor = Color.Black, FontSize = Device.RuntimePlatform != Device.UWP ? ApplicationResourceDictionary.MediumFontSize : ApplicationResourceDictionary.SmallFontSize });
            formattedString.Spans.Add(new Span { Text = $"{Driver.ToString()} ", ForegroundColor = ApplicationResourceDictionary.OrangeTheme, FontAttributes = FontAttributes.Bold, FontSize = Device.RuntimePlatform != Device.UWP ? ApplicationResourceDictionary.MediumFontSize : ApplicationResourceDictionary.SmallFontSize });
            formattedString.Spans.Add(new Span { Text = $"{AppResources.AddedToTheSession} ", ForegroundColor = Color.Black, FontSize = Device.RuntimePlatform != Device.UWP ? ApplicationResourceDictionary.MediumFontSize : ApplicationResourceDictionary.SmallFontSize });
            return formattedString;
        }

        /// <summary>
        /// A driver who is not transient always passes. For a transient driver both checks run
        /// independently, so both fields can be flagged at once. The result is false if the
        /// commission is zero or negative, or if the name is null or empty.
        /// </summary>
        public bool CheckContent()
        {
            bool ret = true;
            if (!IsTransientDriver)
                return ret;
            if (DriverCommissionValue <= 0)
            {
                ValidateMissingCommissionAmount = true;
                CommissionAmountLabelColor = Color.Red;
                CommissionAmountEntryBorderColor = Color.Red;
                ret = false;
            }
            if (TransientDriverName.IsNullOrEmpty())
            {
                ValidateMissingDriverName = true;
                DriverNameLabelColor = Color.Red;
                DriverNameEntryBorderColor = Color.Red;
                ret = false;
            }
            return ret;
        }
    }
}
