/*
 * Shows a popup list of accounts and reports the chosen account's Guid to a caller-supplied
 * callback. The constructor stores the flag, applies the search term and subscribes to the list
 * view's selection event. Each time the page appears, it loads accounts for the current POS card's
 * debit account. A pick by the user, or a non-null load result, goes through OnAccountSelected,
 * which invokes the callback and then pops the popup.
 */
using PosSmartDevices.Controls;
using PosSmartDevices.Data;
using PosSmartDevices.Pages;
using PosSmartDevices.Pages.Base;
using PosSmartDevices.Utilities;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static PosSmartDevices.Data.InMemoryDataRepository;

namespace PosSmartDevices.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountsListPage : PopupPageBase
    {
        private bool IsActaulChildernAccount;
        public Action<Guid> ItemSelected = (Guid a) => { };
        public AccountsListPage(string accountName, Action<Guid> AccountSelected , bool isActaulChildernAccount)
        {
            InitializeComponent();
            Initialize(accountName, AccountSelected, isActaulChildernAccount);
        }

        private async Task<bool> LoadAccounts()
        {
            // DebitAccGUID is nullable; when the current card has no debit account set, Guid.Empty
            // is passed.
            var customersAccount = GetInMemoryDataRepository().CurrentPosCard.DebitAccGUID;

            // The last argument is always true here; a non-null result counts as a selection
            // already made, so no user tap is needed.
            AccountSelectionHelper result = await accountListView.ViewModel.LoadData(customersAccount.GetValueOrDefault(), IsActaulChildernAccount , true);
            if (result != null)
            {
                // This reuses the user-selection path, so the callback fires and the popup closes
                // right after the load.
                OnAccountSelected(result.AccountGuid, result.AccountName, result.CustomerGuid, false);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The null checks cover accountListView or its ViewModel not existing yet; in either case
        /// the matching step is skipped.
        /// </summary>
        internal void Initialize(string accountName, Action<Guid> AccountSelected , bool isActaulChildernAccount)
        {
            this.IsActaulChildernAccount = isActaulChildernAccount;
            if (accountListView != null && accountListView.ViewModel != null)
                accountListView.ViewModel.SetSearchTerm(accountName);
            if (accountListView != null)
                accountListView.AccountSelected += OnAccountSelected;
            // This replaces the no-op default, so a null argument would make the Invoke in
            // OnAccountSelected throw.
            ItemSelected = AccountSelected;


        }

        private void OnAccountSelected(Guid accountGuid, string accountName, Guid customerGuid, bool closeAfterSelected)
        {
            // Only the account Guid reaches the caller; the other arguments are not passed on.
            ItemSelected.Invoke(accountGuid);
            Rg.Plugins.Popup.Extensions.NavigationExtension.PopPopupAsync(Navigation, true);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The load runs on every appearance, not just the first.
            await LoadAccounts();
        }
    }
}
