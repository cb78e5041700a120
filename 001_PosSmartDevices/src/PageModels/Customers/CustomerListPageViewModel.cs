/*
 * Loads the locally stored customers once, wraps each one, and exposes the full list and a
 * filtered list for a picker with a search box. The filtered list is the same instance as the full
 * list while no search term is set. An optional placeholder row with an empty Guid, labelled
 * "None" or "All", is kept at the top as FirstItem directs. Button states combine the selection,
 * employee permissions, allowed-action bit flags and a background flag.
 */
using PosSmartDevices.Data;
using static PosSmartDevices.Data.DataRepository;
using static PosSmartDevices.Data.SqlLiteDataRepository;
using PosSmartDevices.Enum;
using PosSmartDevices.PageModels.Base;
using PosSmartDevices.Resources;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace PosSmartDevices.PageModels.Customers
{
    public class CustomerListPageViewModel : ViewModelBase
    {
        #region Defays members

        /// <summary>
        /// Bit flags: 2 allows editing and 4 allows adding. The default 6 allows both, while 4
        /// alone hides editing.
        /// </summary>
        private int _allowedActions;
        private FirstItemInList _firstItem;
        private string _searchTerm;
        private ObservableCollection<CustomerViewModel> _customers;
        private ObservableCollection<CustomerViewModel> _filterdCustomers;
        private CustomerViewModel _selectedCustomer;

        #endregion Defays members

        #region ctor

        public CustomerListPageViewModel(FirstItemInList firstItemInList = FirstItemInList.None, int allowedActions = 6)
        {
            // Runs before any data is loaded, so adding or removing the first item here meets a
            // null collection and does nothing.
            FirstItem = firstItemInList;
            _allowedActions = allowedActions;
        }

        #endregion ctor

        #region properties

        public FirstItemInList FirstItem
        {
            get { return _firstItem; }
            set
            {
                SetProperty(ref _firstItem, value);
                // While no search is active, FilterdCustomers is the Customers instance, so this
                // also changes the full list.
                AddOrRemoveFirstItem(FilterdCustomers);
            }
        }

        public string SearchTerm
        {
            get { return _searchTerm; }
            // Every change of the term filters again straight away.
            set { SetProperty(ref _searchTerm, value); FilterCustomers(SearchTerm); }
        }

        public ObservableCollection<CustomerViewModel> Customers
        {
            get { return _customers; }
            set { SetProperty(ref _customers, value); }
        }

        public ObservableCollection<CustomerViewModel> FilterdCustomers
        {
            get { return _filterdCustomers; }
            set { SetProperty(ref _filterdCustomers, value); }
        }

        public CustomerViewModel SelectedCustomer
        {
            get
            {
                return _selectedCustomer;
            }
            set
            {
                SetProperty(ref _selectedCustomer, value);
                OnPropertyChanged(nameof(IsOkButtonEnable));
                OnPropertyChanged(nameof(IsEditCustomerButtonEnable));
                OnPropertyChanged(nameof(IsCustomerSelected));
            }
        }

        /// <summary>
        /// OK needs either a real customer or the placeholder whose name equals the None or All
        /// text. It is never enabled while IsOnBackground is set.
        /// </summary>
        public bool IsOkButtonEnable => (IsCustomerSelected || SelectedCustomer != null && (SelectedCustomer.LocalizedName == AppResources.NoneCustomer || SelectedCustomer.LocalizedName == AppResources.All)) && !IsOnBackground;

        public bool IsNewCustomerButtonEnable => CurrentUser.IsHasPermission(EmployeePermissionType.AddCustomer) && (_allowedActions & 4) != 0 && !IsOnBackground;

        public bool IsEditCustomerButtonEnable => IsCustomerSelected && CurrentUser.IsHasPermission(EmployeePermissionType.ModifyCustomer) && (_allowedActions & 2) != 0 && !IsOnBackground;

        /// <summary>
        /// The placeholder row has Guid.Empty, so choosing it does not count as a selected
        /// customer.
        /// </summary>
        public bool IsCustomerSelected => SelectedCustomer != null && SelectedCustomer.GUID != Guid.Empty;

        #endregion properties

        #region methods

        public void FilterCustomers(string searchTerm)
        {
            // Before LoadData has run there is nothing to filter, and the call is ignored.
            if (_customers == null)
                return;
            if (string.IsNullOrWhiteSpace(searchTerm))
            {
                // No copy is made; the filtered view becomes the full list itself, placeholder
                // included.
                FilterdCustomers = Customers;
            }
            else
            {
                // Only the name is lowercased, and the fields are joined with no separator. So
                // "SA" finds "Sam", but "info" misses "Info@x". A term may also span the end of
                // one field and the start of the next.
                FilterdCustomers = new ObservableCollection<CustomerViewModel>(Customers.Where(c => (c.LocalizedName.ToLower() + c.Phone1 + c.Phone2 + c.Mobile + c.EMail + c.NSEMail1 + c.NSEMail2 + c.NSMobile1 + c.NSMobile2 + c.FAX + c.TELEX + c.HomePage).Contains(searchTerm.ToLower())));

                // A filtered copy holds the placeholder only if it matched the search, so the
                // placeholder is rebuilt at the top.
                HandledFirstItemInList(FilterdCustomers);
            }
        }

        public void SetSearchTerm(string customerName)
        {
            // Updates the term through SetProperty's four-argument overload with false, then
            // filters explicitly rather than going through the SearchTerm setter.
            SetProperty(ref _searchTerm, customerName, false, nameof(SearchTerm));
            FilterCustomers(_searchTerm);
        }

        public async Task LoadData()
        {
            // Loads only once; later calls keep the existing list and any edits made to it.
            if (_customers == null)
            {
                var localCustomers = await PosSmartDevices.Data.SqlLiteDataRepository.CustomersService.GetLocalCustomersAsync(true);
                Customers = new ObservableCollection<CustomerViewModel>(localCustomers.Select(c => new CustomerViewModel(c)));
                // The placeholder is inserted before the list is shared, so the full and filtered
                // views both start with it.
                HandledFirstItemInList(Customers);
                FilterdCustomers = Customers;
            }
        }

        public void HandledFirstItemInList(ObservableCollection<CustomerViewModel> collection)
        {
            // Removing first and then adding moves any existing placeholder to index 0 with the
            // current label text. AddFirstCustomer alone skips a list that already has one.
            RemoveFirstCustomer(collection);
            if (FirstItem != FirstItemInList.NoItem)
                AddFirstCustomer(collection);
        }

        private void AddOrRemoveFirstItem(ObservableCollection<CustomerViewModel> collection)
        {
            // None and All ensure a placeholder exists. NoItem, and any other value, removes it.
            switch (FirstItem)
            {
                case FirstItemInList.None:
                case FirstItemInList.All:
                    AddFirstCustomer(collection);
                    break;
                case FirstItemInList.NoItem:
                default:
                    RemoveFirstCustomer(collection);
                    break;
            }
        }

        private void RemoveFirstCustomer(ObservableCollection<CustomerViewModel> collection)
        {
            if (collection == null)
                return;
            // The placeholder is recognised only by its empty Guid, and only the first such entry
            // is removed.
            var customer = collection.FirstOrDefault(c => c.GUID == Guid.Empty);
            if (customer != null)
                collection.Remove(customer);
        }

        private void AddFirstCustomer(ObservableCollection<CustomerViewModel> collection)
        {
            if (collection == null)
                return;
            string customerText = FirstItem == FirstItemInList.None ? AppResources.NoneCustomer : AppResources.All;
            var customer = collection.FirstOrDefault(c => c.GUID == Guid.Empty);
            // Inserted only when no empty-Guid entry exists, so repeated calls never add a second
            // placeholder.
            if (customer == null)
                collection.Insert(0, new CustomerViewModel(new Models.Customer() { CustomerName = customerText, GUID = Guid.Empty, AccountGUID = Guid.Empty }));
        }

        public async Task<bool> CanAddNewCustomer()
        {
            var allowManyCustForAcc = await PosSmartDevices.Data.DataRepository.CustomersService.AllowManyCustForAcc();
            // The station's DebitAccGUID must have a value, since reading .Value from an empty
            // nullable throws.
            bool isMainAccount = await PosSmartDevices.Data.DataRepository.CustomersService.IsMainAccount((InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.DebitAccGUID).Value);
            // Adding is allowed only when the two flags differ. A setting of many customers per
            // account combined with a main account fails, as does the single-customer setting with
            // a sub account.
            if (allowManyCustForAcc && isMainAccount)
            {
                ErrorMessageRequest(AppResources.StationDebitAccIsMain);
                return false;
            }
            else if (!allowManyCustForAcc && !isMainAccount)
            {
                ErrorMessageRequest(AppResources.StationDebitAccIsSub);
                return false;
            }
            return true;
        }


        public void SetEnableMode(bool enable)
        {
            // The background flag feeds all three button states, so each is re-announced to the
            // bindings.
            IsOnBackground = !enable;
            OnPropertyChanged(nameof(IsOkButtonEnable));
            OnPropertyChanged(nameof(IsNewCustomerButtonEnable));
            OnPropertyChanged(nameof(IsEditCustomerButtonEnable));
        }

        #endregion methods
    }
}
