/*
 * Code-behind for a popup that records a receive or pay operation against an account. The
 * constructor gets its view model from Factory and wires the transaction and currency radio groups
 * and the account list. It then builds a two-item segment whose index (0 Receive, 1 Pay) is
 * written into CurrentExternalOperation.IsPayment. The segment's index comes from edit mode or the
 * view model's default and is then limited by the selected transaction's permissions. OnAppearing
 * checks the stored transaction and currency, sets the segment and loads accounts, and _isAppeared
 * keeps transaction changes from resetting the account before the page has appeared.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FFImageLoading;
using FFImageLoading.Transformations;
using Newtonsoft.Json.Linq;
using PosSmartDevices.Common;
using PosSmartDevices.Controls.CustomControls;
using PosSmartDevices.Controls.CustomControls.CustomRadioButton;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.PageModels;
using PosSmartDevices.PageModels.MixModeViewModels;
using PosSmartDevices.PageModels.SqlLiteViewModels;
using PosSmartDevices.Pages.Base;
using PosSmartDevices.Resources;
using PosSmartDevices.Utilities;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.XForms.Buttons;
using SelectionChangedEventArgs = Syncfusion.XForms.Buttons.SelectionChangedEventArgs;
using Xamarin.Forms.Internals;

namespace PosSmartDevices.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExternalOperationPage : Base.PopupPageBase
    {
        public ExternalOperationPageViewModel ViewModel { get; set; }
        /// <summary>
        /// Built in code rather than XAML; on UWP it is replaced each time the transaction changes.
        /// </summary>
        CustomSfSegmentControl _segment = null;

        /// <summary>
        /// True from the end of OnAppearing until OnDisappearing. Checking the stored transaction
        /// inside OnAppearing happens before it is set, so that check does not clear the chosen
        /// account.
        /// </summary>
        bool _isAppeared = false;
        public ExternalOperationPage(ExternalOperationViewModel externalOperation = null, Action onDataTransferSuccessCallback = null)
        {
            InitializeComponent();

            ReIntialize(externalOperation, onDataTransferSuccessCallback);


            InitializeSegment(ViewModel.SelectedTransaction);

            SetSegmentSelection(externalOperation);

            SetSegmentPermissions();
        }

        void InitializeSegment(int selectedTransaction)
        {
            // Index 0 is Receive and index 1 is Pay; the rest of the page relies on this order
            // when it reads or sets SelectedIndex.
            _segment = new CustomSfSegmentControl
            {
                Margin = new Thickness(10, 0, 10, 0),
                VisibleSegmentsCount = 2,
                DisplayMode = SegmentDisplayMode.Text,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                ItemsSource = new List<string>()
                            {
                                AppResources.Receive,
                                AppResources.Pay
                            }
            };

            _segment.SelectionChanged += OnSelectedSegmentChanged;

            // Placed in column 0, row 1 of gridControl.
            gridControl.Children.Add(_segment, 0, 1);
        }

        void ReInitializeSegment(int selectedTransaction)
        {
            // Other platforms keep the same segment; only UWP removes and recreates it.
            if (Device.RuntimePlatform != Device.UWP)
                return;

            if (_segment != null)
            {
                // The old control's handler is detached before removal so it can no longer write
                // IsPayment.
                _segment.SelectionChanged -= OnSelectedSegmentChanged;
                gridControl.Children.Remove(_segment);
            }

            InitializeSegment(selectedTransaction);

        }

        public void ReIntialize(ExternalOperationViewModel externalOperation, Action onDataTransferSuccessCallback)
        {
            // The page uses whichever instance Factory returns only through
            // ExternalOperationPageViewModel.
            BindingContext = ViewModel = Factory.CreateViewModel<ExternalOperationPageViewModel, SqlLiteExternalOperatioViewModel, MixModeExternalOperationPageViewModel>(externalOperation, onDataTransferSuccessCallback);
            ViewModel.ErrorMessageEvent += ErrorMessageEventHandler;
            ViewModel.NoInternetConnectionEvent += NoInternetConnectionEventHandler;
            transactionRadioButtons.CheckedChanged += OnSelectedTransactionChanged;
            currenciesRadioButtons.CheckedChanged += OnSelectedCurrencyChanged;
            accountListView.AccountSelected += OnAccountSelected;
        }

        private void SetSegmentSelection(ExternalOperationViewModel externalOperation)
        {
            if (externalOperation != null && !externalOperation.IsEditMode)
            {
                _segment.SelectedIndex = ViewModel.IsPayment() ? 1 : 0;
            }
            if (externalOperation != null)
            {
                // This check also covers non-edit operations, so whenever an operation is passed,
                // IsReceive decides the final index. With null, the segment keeps its default.
                _segment.SelectedIndex = externalOperation.IsReceive ? 0 : 1;
            }

            SetSegmentPermissions();
        }

        void NoInternetConnectionEventHandler()
        {
            ShowNoInternetConnectionAlert();
        }

        void ErrorMessageEventHandler(string message)
        {
            ShowErrorMessage(message);
        }

        void OnAccountSelected(Guid accountGuid, string accountName, Guid customerGuid, bool closeAfterSelected)
        {
            ViewModel.SelectedAccountGuid = accountGuid;
            ViewModel.CustomerGuid = customerGuid;
            // An empty account Guid shows the add-account prompt instead of a name.
            ViewModel.CurrentExternalOperation.AccountNameText = accountGuid == Guid.Empty ? AppResources.AddAccount : accountName;
            ViewModel.IsAccountListVisible = false;
        }

        async void OnAddAccount(object sender, EventArgs e)
        {
            // LoadAccounts returns true when the list resolved an account by itself; only
            // otherwise is the list shown, searching for the current account name.
            if (await LoadAccounts())
                return;

            ViewModel.IsAccountListVisible = true;
            accountListView.ViewModel.SetSearchTerm(ViewModel.GetSelectedAccountName());
        }

        async Task<bool> LoadAccounts()
        {
            var result = await accountListView.ViewModel.LoadData(ViewModel.GetParentAccountGuid(), false, true);
            if (result != null)
            {
                OnAccountSelected(result.AccountGuid, result.AccountName, result.CustomerGuid, closeAfterSelected: false);
                return true;
            }
            return false;
        }

        async void OnSelectedTransactionChanged(object sender, int selectedTransation)
        {
            // On UWP the segment is rebuilt first, so the index set below lands on the new
            // control.
            ReInitializeSegment(selectedTransation);
            ViewModel.SelectedTransaction = selectedTransation;
            ViewModel.IsTranscationsVisible = false;
            if (_isAppeared)
            {
                // After the page has appeared, a transaction change clears the account and resets
                // the direction to the view model's default. It then applies permissions, records
                // the resulting direction and tries to pick an account automatically.
                OnAccountSelected(Guid.Empty, string.Empty, Guid.Empty, false);
                _segment.SelectedIndex = ViewModel.IsPayment() ? 1 : 0;
                SetSegmentPermissions();
                ViewModel.CurrentExternalOperation.IsPayment = _segment.SelectedIndex == 1;
                await LoadAccounts();
            }
            accountListView.DeselectAccount();
        }


        void SetSegmentPermissions()
        {

            var buttonsPermissions = ViewModel.GetTransactionPermissions(ViewModel.SelectedTransaction);

            // With only one permission the segment is disabled and forced to it; for example,
            // receive allowed and pay denied gives index 0. With neither, it is disabled and its
            // index is left unchanged.
            if (!buttonsPermissions.IsHasRecievePermission || !buttonsPermissions.IsHasPayPermission)
            {
                _segment.IsEnabled = false;
                if (buttonsPermissions.IsHasRecievePermission)
                    _segment.SelectedIndex = 0;
                if (buttonsPermissions.IsHasPayPermission)
                    _segment.SelectedIndex = 1;
            }
            else
            {
                _segment.IsEnabled = true;
            }

        }

        void OnSelectedSegmentChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e == null)
                return;

            var index = e.Index;

            // Index 1 means Pay, so any other index records a receive.
            ViewModel.CurrentExternalOperation.IsPayment = index == 1;

        }

        void OnSelectedCurrencyChanged(object sender, int selectedCurrency)
        {
            ViewModel.SelectedCurrencyIndex = selectedCurrency;
            // The currency list closes once a currency is picked.
            ViewModel.IsCurrenciesVisible = false;

        }

        public void OnCurrencyValueEntryCompleted(object sender, EventArgs e)
        {
            Entry entry = sender as Entry;

            if (entry == null)
                return;

            // On completion the entry text is rewritten from the stored value formatted with
            // ToPrice.
            ViewModel.SelectedCurrencyValueText = ViewModel.CurrentExternalOperation.CurrencyValue.ToPrice();

        }

        public void OnAmountEntryCompleted(object sender, EventArgs e)
        {
            Entry entry = sender as Entry;

            if (entry == null)
                return;

            ViewModel.CurrentExternalOperation.AmountValueText = ViewModel.CurrentExternalOperation.Amount.ToPrice();

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            ViewModel.ErrorMessageEvent -= ErrorMessageEventHandler;
            ViewModel.NoInternetConnectionEvent -= NoInternetConnectionEventHandler;
            _isAppeared = false;

            // The first gesture recognizer must be a tap recognizer before its handler is detached
            // and all recognizers are cleared.
            if (BackArrowImage.GestureRecognizers != null && BackArrowImage.GestureRecognizers.Count > 0 &&
                 BackArrowImage.GestureRecognizers[0] != null && BackArrowImage.GestureRecognizers[0] is Xamarin.Forms.TapGestureRecognizer)
            {
                (BackArrowImage.GestureRecognizers[0] as Xamarin.Forms.TapGestureRecognizer).Tapped -= OnBackClicked;
                BackArrowImage.GestureRecognizers.Clear();
            }
        }
        void InitailizeTransaction()
        {

            if (transactionRadioButtons.rads.Count > 0)
                transactionRadioButtons.rads[ViewModel.SelectedTransaction].Checked = true;

            foreach (CustomTwoTextRadioButton rad in transactionRadioButtons.rads)
            {
                // Each radio button is enabled by its own Id.
                rad.IsEnabled = ViewModel.IsItemEnabled(rad.Id);
            }

        }

        void InitailizeCurrencies()
        {

            if (currenciesRadioButtons.rads.Count > 0)
                currenciesRadioButtons.rads[ViewModel.SelectedCurrencyIndex].Checked = true;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            InitailizeTransaction();
            InitailizeCurrencies();

            // For a new operation the direction starts from the view model's default, permissions
            // may force it, and IsPayment is then written from the final index. When editing, the
            // stored direction sets the index.
            if (!ViewModel.CurrentExternalOperation.IsEditMode)
            {
                _segment.SelectedIndex = ViewModel.IsPayment() ? 1 : 0;
                SetSegmentPermissions();
                ViewModel.CurrentExternalOperation.IsPayment = _segment.SelectedIndex == 1;
            }
            else
            {
                _segment.SelectedIndex = ViewModel.CurrentExternalOperation.IsPayment ? 1 : 0;
                SetSegmentPermissions();
            }

            _isAppeared = true;

            // Accounts load only after the flag is set.
            await LoadAccounts();
        }

        void OnBackClicked(object sender, EventArgs e)
        {
            // Back navigation is left to the view model.
            ViewModel.OnBack();
        }
    }
}
