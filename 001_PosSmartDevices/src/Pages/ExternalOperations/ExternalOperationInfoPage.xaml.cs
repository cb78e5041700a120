/*
 * Popup for choosing the transaction type and the account of an external operation, working on the
 * ExternalOperationPageViewModel of the page that opened it. The constructor applies the
 * permission rules for the current transaction and loads the account list. Choosing a transaction
 * clears the account, reapplies the permissions and reloads the accounts. Choosing an account with
 * closeAfterSelected resolves debit and credit and closes the popup. On either way out, a fresh
 * ExternalOperationPage2 is pushed with the same operation and callbacks.
 */
using PosSmartDevices.Common;
using PosSmartDevices.Pages.Base;
using PosSmartDevices.PageModels;
using PosSmartDevices.PageModels.ExternalOperationsViewModels;
using PosSmartDevices.Utilities;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices.Pages.ExternalOperations
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ExternalOperationInfoPage : PopupPageBase
    {
        public ExternalOperationInfoPageViewModel ViewModel { get; set; }
        private bool _isAppeared;
        /// <summary>
        /// Set just before the page closes itself after an account pick, so OnDisappearing does not
        /// push a second ExternalOperationPage2 over the one BackToExternalOperationsPage pushes.
        /// </summary>
        private bool _isAccountChanged;

        /// <summary>
        /// Handed unchanged to every ExternalOperationPage2 this popup creates, so the caller's
        /// completion action survives the page being rebuilt.
        /// </summary>
        private event Action _onMainExternalOperationPageDone;

        public ExternalOperationInfoPage(ExternalOperationPageViewModel externalOperationViewModel,Action onMainExternalOperationPageDone)
        {
            _onMainExternalOperationPageDone = () => { };
            _isAppeared = false;
            _isAccountChanged = false;
            InitializeComponent();
            _onMainExternalOperationPageDone = onMainExternalOperationPageDone;
            // Picks from the list control arrive here, and their closeAfterSelected flag decides
            // whether the popup closes; calls made inside this page pass false.
            accountListView.AccountSelected += OnAccountSelected;
            BindingContext = ViewModel = new ExternalOperationInfoPageViewModel(externalOperationViewModel);
            InitializeOperationTypeSegment();
            InitAccountList();
        }

        private void BackToExternalOperationsPage()
        {
            _isAccountChanged = true;
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(this);
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new ExternalOperationPage2(ViewModel.ExternalOperation.CurrentExternalOperation, ViewModel.ExternalOperation._onDataTransferSuccessCallback, _onMainExternalOperationPageDone));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            InitailizeTransaction();
            _isAppeared = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _isAppeared = false;
            if (!_isAccountChanged)
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new ExternalOperationPage2(ViewModel.ExternalOperation.CurrentExternalOperation, ViewModel.ExternalOperation._onDataTransferSuccessCallback, _onMainExternalOperationPageDone));
        }

        private void InitializeOperationTypeSegment()
        {
            SetSegmentPermissions();
        }

        private void SetSegmentPermissions()
        {
            TransactionPermissions tranPermissions = ViewModel.ExternalOperation.GetTransactionPermissions(ViewModel.ExternalOperation.SelectedTransaction);
            // The type is locked unless the transaction allows both receiving and paying, or the
            // station has supervisors. Receive-only then sets paymentss to 0 and pay-only sets it
            // to 1; with neither permission it keeps its value. For example, receive true, pay
            // false and no supervisors locks the type with paymentss 0.
            if (!(tranPermissions.IsHasRecievePermission && tranPermissions.IsHasPayPermission) && !Supervisor.IsStationContainsSupervisors())
            {
                ViewModel.CanChangeExternalOperationType = false;
                if (tranPermissions.IsHasRecievePermission) ViewModel.paymentss = 0;
                if (tranPermissions.IsHasPayPermission) ViewModel.paymentss = 1;
            }
            else
            {
                ViewModel.CanChangeExternalOperationType = true;
            }
        }

        private async void InitAccountList()
        {
            // A non-null LoadAccounts result has already been applied as the selected account, so
            // the list stays hidden; otherwise the list is shown, searched by the current account
            // name.
            if (await LoadAccounts())
                return;
            ViewModel.ExternalOperation.IsAccountListVisible = true;
            accountListView.ViewModel.SetSearchTerm(ViewModel.ExternalOperation.GetSelectedAccountName());
        }

        private async System.Threading.Tasks.Task<bool> LoadAccounts()
        {
            AccountSelectionHelper result = await accountListView.ViewModel.LoadData(ViewModel.ExternalOperation.GetParentAccountGuid(),false, false);
            if (result != null)
            {
                OnAccountSelected(result.AccountGuid, result.AccountName, result.CustomerGuid, false);
                return true;
            }
            return false;
        }

        private void OnAccountSelected(Guid accountGuid, string accountName, Guid customerGuid, bool closeAfterSelected)
        {
            // The chosen account becomes both the selected account and the operation's credit
            // account; Guid.Empty clears the shown name.
            ViewModel.ExternalOperation.SelectedAccountGuid = ViewModel.ExternalOperation.CurrentExternalOperation.CreditAccount = accountGuid;
            ViewModel.ExternalOperation.CustomerGuid = customerGuid;
            ViewModel.ExternalOperation.CurrentExternalOperation.AccountNameText = accountGuid == Guid.Empty ? string.Empty : accountName;
            ViewModel.ExternalOperation.IsAccountListVisible = false;
            ViewModel.GetExternalOperationIsPayment();
            if (closeAfterSelected)
            {
                // Debit and credit are resolved before the popup closes and ExternalOperationPage2
                // is rebuilt from the operation.
                ViewModel.ExternalOperation.DebitCreditResolution();
                BackToExternalOperationsPage();
            }
        }

        private void InitailizeTransaction()
        {
            transactionRadioButtons.ItemSource = ViewModel.GetTransactionsTypes();
            transactionRadioButtons.InitializeControl(ViewModel.ExternalOperation.SelectedTransaction);
        }

        private async void OnSelectedTransactionChanged(object selectedTransation)
        {
            ViewModel.ExternalOperation.SelectedTransaction = (int)selectedTransation;
            ViewModel.ExternalOperation.IsTranscationsVisible = false;
            // Skipped while OnAppearing is preselecting the stored transaction, so the current
            // account is kept. After that, a new transaction clears the account, rechecks the
            // permissions and reloads the accounts under its parent account.
            if (_isAppeared)
            {
                OnAccountSelected(Guid.Empty, string.Empty, Guid.Empty, false);
                SetSegmentPermissions();
                await LoadAccounts();
            }
            accountListView.DeselectAccount();
            accountListView.EmptySearhedAccount();
        }
    }
}
