/*
 * Shows the entry form for one payment method and keeps its layout and amounts in step with a
 * bound PaymentMethod view model. The constructor reads the current user's rate-change permission
 * once, then builds a default model and lays out the rows. When a new model is bound,
 * OnBindingContextChanged subscribes to its currency item, adds the stored amount, and redoes the
 * layout. Tap and entry handlers add the remaining change or refund to the entered amount, or
 * reformat the rate. Dispose detaches those handlers and then calls DisposeViewModel to release
 * the model.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;
using PosSmartDevices.Controls;
using PosSmartDevices.PageModels;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Data;
using PosSmartDevices.Enum;

namespace PosSmartDevices.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentMethodView : ContentView
    {

        #region members
        public PaymentMethod ViewModel { get; set; }
        /// <summary>
        /// Set from the user's permission in the constructor and read by SetPageItemsVisiability to
        /// enable or lock the rate entry.
        /// </summary>
        public bool _canChangeCurrencyRate;
        #endregion
        #region Constructors
        public PaymentMethodView()
        {
            // Read before InitializeComponent and the first layout pass, so
            // SetPageItemsVisiability already has the permission to apply.
            _canChangeCurrencyRate = InMemoryDataRepository.GetInMemoryDataRepository().CurrentUser
                                                                                       .IsHasPermission(EmployeePermissionType.ChangeCurrVal);
            // Initialize the XAML components.
            InitializeComponent();

            // Initialize the view model.
            BindingContext = ViewModel = new PaymentMethod();

            SetPageItemsVisiability();

        }

        /// <summary>
        /// Runs whenever a property of the bound currency item changes, but only a CurrencyVal
        /// change makes the model recompute its amounts with the new rate.
        /// </summary>
        private void _paymentMethod_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrencyVal")
            {
                ViewModel.RecalculateValues(ViewModel.CurrencyItem.CurrencyVal);
            }
        }
        #endregion

        #region Methods
        protected override void OnBindingContextChanged()
        {
            // Call the base implementation of OnBindingContextChanged.
            base.OnBindingContextChanged();
            ViewModel = BindingContext as PaymentMethod;
            // The handler is attached to this model's currency item and is removed again in
            // DisposeViewModel.
            ViewModel.CurrencyItem.PropertyChanged += _paymentMethod_PropertyChanged;
            // Adds to the amount already entered instead of replacing it. The stored value goes
            // straight to decimal, rounded to 15 significant digits; for example a
            // stored 10.1 adds 10.1 to an entered 5 and gives 15.1.
            ViewModel.PaymentValueDecimal += Convert.ToDecimal(ViewModel.StoredPaymentValue);
            SetPageItemsVisiability();
            // Runs after the stored amount is added, so the OK button starts disabled for every
            // newly bound model.
            ViewModel.IsOkButtonEnalbe = false;
        }

        /// <summary>
        /// Shows or collapses groups of grid rows by setting their height to 60 or 0. Rows 4 and 5
        /// hold the currency rate, row 6 the customer balance, row 7 the verification number, and
        /// rows 8 to 10 the ticket code. For example, a non-default currency paid by bank card
        /// shows rows 4, 5 and 7.
        /// </summary>
        void SetPageItemsVisiability()
        {
            currencyRateEntry.IsEnabled = _canChangeCurrencyRate;
            if (ViewModel.CurrencyItem.IsDefault)
            {
                currencyRateEntry.IsVisible = false;
                CurrencyDetailView.RowDefinitions[4].Height = 0;
                CurrencyDetailView.RowDefinitions[5].Height = 0;
               
            }
            else
            {
                currencyRateEntry.IsVisible = true;

                CurrencyDetailView.RowDefinitions[4].Height = 60;
                CurrencyDetailView.RowDefinitions[5].Height = 60;
             
            }
            // Row 6 appears only when the model asks for the customer balance.
            if (ViewModel.IsCustomerBalanceVisible)
            {
                customerBalanceLabel.IsVisible = true;
                CurrencyDetailView.RowDefinitions[6].Height = 60;
            }
            else
            {
                customerBalanceLabel.IsVisible = false;
                CurrencyDetailView.RowDefinitions[6].Height = 0;
            }
            if (ViewModel.PaymentMethodType == PaymentMethods.BankCards)
            {
                verificationNumberEntry.IsVisible = true;
                CurrencyDetailView.RowDefinitions[7].Height = 60;
              
            }
            else
            {
                verificationNumberEntry.IsVisible = false;
                CurrencyDetailView.RowDefinitions[7].Height = 0;

            }
            // Both return types show the ticket code in place of the image.
            if (ViewModel.PaymentMethodType == PaymentMethods.ReturnCoupon || ViewModel.PaymentMethodType == PaymentMethods.ReturnCard)
            {
                ticketCode.IsVisible = true;
                Image.IsVisible = false;
                CurrencyDetailView.RowDefinitions[8].Height = 60;
                CurrencyDetailView.RowDefinitions[9].Height = 60;
                CurrencyDetailView.RowDefinitions[10].Height = 60;
            }
            else
            {
                ticketCode.IsVisible = false;
                Image.IsVisible = true;
                CurrencyDetailView.RowDefinitions[8].Height = 0;
                CurrencyDetailView.RowDefinitions[9].Height = 0;
                CurrencyDetailView.RowDefinitions[10].Height = 0;
            }
        }
        void OnRemainTapped(object sender, EventArgs e)
        {
            // G17 prints up to 17 significant digits. decimal.TryParse with its default styles
            // rejects exponent text such as 1E-05, so the plain string conversion is tried next.
            // If both attempts fail, decimalValue stays 0 and the amount does not change.
            string value = ViewModel.ExpectedChange.ToString("G17");
            decimal decimalValue;
            bool isDecimal = decimal.TryParse(value, out decimalValue);
            if (!isDecimal)
                isDecimal =   decimal.TryParse(Convert.ToString(ViewModel.ExpectedChange), out decimalValue);
            ViewModel.PaymentValueDecimal += Convert.ToDecimal(decimalValue);
            // Once the remaining amount has been moved into the payment, the total expected change
            // is reset to zero.
            ViewModel.TotalExpectedChange = 0;
        }

        void OnRefundTapped(object sender, EventArgs e)
        {
            // Parses the refund the same way as OnRemainTapped, but leaves the expected change
            // total untouched.
            string value = ViewModel.Refund.ToString("G17");
            decimal decimalValue;
            bool isDecimal = decimal.TryParse(value, out decimalValue);
            if(!isDecimal)
                isDecimal =  decimal.TryParse(Convert.ToString(ViewModel.Refund), out decimalValue);
            ViewModel.PaymentValueDecimal += Convert.ToDecimal(decimalValue);
        }
        public void OnCurrencyValueEntryCompleted(object sender, EventArgs e)
        {
            var entry = sender as Entry;
            if (entry == null)
                return;
            // Replaces the text the user typed with the rate formatted as a price.
            ViewModel.CurrencyValueText = NumberFormatExtensions.ToPrice(ViewModel.CurrencyItem.CurrencyVal);
        }

        #region Dispose
        public void Dispose(bool clearCurrentTicket)
        {           
            // Only the first gesture recognizer of each label is checked, and its Tapped handler
            // is removed only if it is a TapGestureRecognizer.
            if (expectedChangelbl.GestureRecognizers != null && expectedChangelbl.GestureRecognizers.Count > 0 && expectedChangelbl.GestureRecognizers[0] != null
                && expectedChangelbl.GestureRecognizers[0] is TapGestureRecognizer)
                (expectedChangelbl.GestureRecognizers[0] as TapGestureRecognizer).Tapped -= OnRemainTapped;
            if (Refundlbl.GestureRecognizers != null && Refundlbl.GestureRecognizers.Count > 0 && Refundlbl.GestureRecognizers[0] != null
                && Refundlbl.GestureRecognizers[0] is TapGestureRecognizer)
                (Refundlbl.GestureRecognizers[0] as TapGestureRecognizer).Tapped -= OnRefundTapped;
            currencyRateEntry.Completed -= OnCurrencyValueEntryCompleted;
            DisposeViewModel(clearCurrentTicket);
        }
        /// <summary>
        /// Removes the currency handler first, and clears the current ticket only when the caller
        /// asks for it. Setting both commands to null drops the model's references to the done and
        /// cancel handlers.
        /// </summary>
        public void DisposeViewModel(bool clearCurrentTicket)
        {
            if (ViewModel != null)
            {
                if (ViewModel.CurrencyItem != null)
                    ViewModel.CurrencyItem.PropertyChanged -= _paymentMethod_PropertyChanged;
                if (ViewModel.CurrentTicket != null && clearCurrentTicket)
                    ViewModel.ClearCurrentTicket(ViewModel.CurrentTicket);

                ViewModel.OnDoneCommand = null;
                ViewModel.OnCancelCommand = null;
                
            }
        }
        #endregion
        #endregion
    }
}
