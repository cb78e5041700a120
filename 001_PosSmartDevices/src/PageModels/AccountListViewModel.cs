/*
 * Holds the child accounts of a parent account for a picker screen, loads them from
 * AccountsService, and keeps a second, filtered list for the search box. LoadData fills Accounts,
 * and filtering does nothing until it has run. Each later change to the search term rebuilds
 * FilterdAccounts with a case-insensitive substring match on LocalizedName. Sort orders either
 * collection in place by LocalizedName and, when the last LoadData asked for it, puts a "none"
 * entry with an empty Guid at the top.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using static PosSmartDevices.Data.SqlLiteDataRepository;
using PosSmartDevices.PageModels.Base;
using PosSmartDevices.Resources;
using PosSmartDevices.Utilities;

namespace PosSmartDevices.PageModels
{
    public class AccountListViewModel : ViewModelBase
    {
        private string _searchTerm;
        /// <summary>
        /// Remembers LoadData's withNone so that later Sort calls made while filtering add or leave
        /// out the "none" entry the same way.
        /// </summary>
        bool WithNone;

        public string SearchTerm
        {
            get { return _searchTerm; }
            set
            {
                SetProperty(ref _searchTerm, value);
                // Filtering runs on every assignment, so binding the search box to this property
                // keeps the list in step as the user types.
                FilterCustomers(SearchTerm);
            }
        }

        public void SetSearchTerm(string searchTerm)
        {
            SetProperty(ref _searchTerm, searchTerm);
            FilterCustomers(SearchTerm);
        }

        private ObservableCollection<AccountViewModel> _accounts;
        private ObservableCollection<AccountViewModel> _filterdAccounts;

        public ObservableCollection<AccountViewModel> Accounts
        {
            get { return _accounts; }
            set { SetProperty(ref _accounts, value); }
        }

        public ObservableCollection<AccountViewModel> FilterdAccounts
        {
            get { return _filterdAccounts; }
            set { SetProperty(ref _filterdAccounts, value); }
        }

        public void FilterCustomers(string searchTerm)
        {
            // Before LoadData has run there is nothing to filter, and FilterdAccounts keeps
            // whatever it held.
            if (_accounts == null)
                return;
            if (string.IsNullOrWhiteSpace(searchTerm))
            {
                // A blank term shares the Accounts instance instead of copying it, so later
                // changes to Accounts also show in the filtered list.
                FilterdAccounts = Accounts;
                return;
            }
            // The "none" entry can match here like any other; Sort then takes it out and reinserts
            // it at the top, so it never appears in the middle.
            FilterdAccounts = new ObservableCollection<AccountViewModel>(Accounts.Where(c => c.LocalizedName.ToLower().Contains(searchTerm.ToLower())));
            Sort(FilterdAccounts);
        }

        public async Task<AccountSelectionHelper> LoadData(Guid parentGuid, bool isActaulChildernAccount = false, bool withNone = true)
        {
            // Set first because Sort reads it.
            WithNone = withNone;
            List<AccountViewModel> accountsList;
            if (isActaulChildernAccount)
                accountsList = await AccountsService.GetActualChildrenAccounts(parentGuid);
            else
                accountsList = await AccountsService.GetChildrenAccounts(parentGuid);

            Accounts = new ObservableCollection<AccountViewModel>(accountsList);
            AccountSelectionHelper accountSelectionHelper = null;
            // Checked before Sort adds the "none" entry, so the helper is built only when there is
            // exactly one real child account; otherwise the result is null.
            if (Accounts != null && Accounts.Count == 1)
                accountSelectionHelper = new AccountSelectionHelper
                {
                    AccountGuid = Accounts[0].AccountGuid,
                    AccountName = Accounts[0].ToString(),
                    CustomerName = Accounts[0].CustomerName
                };

            Sort(Accounts);
            FilterdAccounts = Accounts;
            return accountSelectionHelper;
        }

        /// <summary>
        /// Works in place with Move and Insert, so bound lists get item-change notifications
        /// instead of a new collection. Example: [none, B, A] loses none, becomes [A, B], and with
        /// WithNone ends as [none, A, B].
        /// </summary>
        public ObservableCollection<AccountViewModel> Sort(ObservableCollection<AccountViewModel> collection)
        {
            // The first entry with an empty Guid is removed before sorting, so repeated calls do
            // not stack several "none" entries.
            var toUp = collection.FirstOrDefault(c => c.AccountGuid == Guid.Empty);
            if (toUp != null)
                collection.Remove(toUp);

            var sorted = collection.OrderBy(x => x.LocalizedName).ToList();
            for (var i = 0; i < sorted.Count(); i++)
                collection.Move(collection.IndexOf(sorted[i]), i);
            if (WithNone)
                collection.Insert(0, new AccountViewModel { AccountName = AppResources.NoneCustomer, AccountGuid = Guid.Empty, CustomerGuid = Guid.Empty });

            return collection;
        }
    }
}
