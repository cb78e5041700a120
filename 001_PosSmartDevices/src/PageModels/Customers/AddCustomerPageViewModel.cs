/*
 * Drives a tabbed screen for adding or editing a customer. The constructor builds five menu
 * entries and picks the starting one. Each assignment to SelectedPage sets the visibility flags
 * for that entry's sub-views and recolours the old and new entries. Save checks the bound
 * CustomerViewModel for a name and at least one address, then sends it with the current POS card's
 * Guid to the customer service. The methods that push the customer and its addresses to SQLite or
 * to the address service are separate calls that Save does not make.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Models;
using PosSmartDevices.Models.AddressModels;
using PosSmartDevices.PageModels.Base;
using PosSmartDevices.Resources;
using PosSmartDevices.Utilities;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PosSmartDevices.PageModels.Customers
{
    public class AddCustomerPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Set once in the constructor. It is an auto-property with no change notification, so
        /// bindings do not see later assignments.
        /// </summary>
        public double LabelFontSize
        {
            get;
            set;
        }

        /// <summary>
        /// LoadData must run first because the starting selection is searched for in
        /// CustomerInfoList. Edit mode opens on the Address entry and otherwise the first entry,
        /// Main, is used. Assigning SelectedPage runs OnSelectedPageChanged before Customer is set,
        /// which works because that handler touches only the menu entries and the flags.
        /// </summary>
        public AddCustomerPageViewModel(CustomerViewModel customer, bool isEditMode = false)
        {
            LoadData();
            SelectedPage = isEditMode ? CustomerInfoList.Where(c => c.MenuItem == CustomerMenuItem.Address).FirstOrDefault() : CustomerInfoList.FirstOrDefault();
            Customer = customer;
            // The extra-large size applies on every platform except UWP.
            LabelFontSize = Device.RuntimePlatform != "UWP" ? ApplicationResourceDictionary.XLargeFontSize : ApplicationResourceDictionary.LargeFontSize;
        }


        private CustomerViewModel _customer;
        public CustomerViewModel Customer
        {
            get { return _customer; }
            set
            {
                SetProperty(ref _customer, value);
            }
        }

        private ObservableCollection<CustomerItemPageModel> _customerInfoList;
        public ObservableCollection<CustomerItemPageModel> CustomerInfoList
        {
            get { return _customerInfoList; }
            set
            {
                SetProperty(ref _customerInfoList, value);
            }
        }

        /// <summary>
        /// Remembers the entry that is currently highlighted, so that only this entry has to be
        /// reset to the unselected colours on the next change.
        /// </summary>
        private CustomerItemPageModel _previouslySelected;
        private CustomerItemPageModel _selectedPage;
        public CustomerItemPageModel SelectedPage
        {
            get { return _selectedPage; }
            set
            {
                // OnSelectedPageChanged runs on every assignment, even when SetProperty sees the
                // same value. Re-selecting an entry therefore re-applies the same flags and the
                // highlight.
                SetProperty(ref _selectedPage, value);
                OnSelectedPageChanged();
            }
        }

        private bool _isGeneralCustomerInfosVisible;
        public bool IsGeneralCustomerInfosVisible
        {
            get { return _isGeneralCustomerInfosVisible; }
            set
            {
                SetProperty(ref _isGeneralCustomerInfosVisible, value);
            }
        }

        private bool _isPersonalCustomerInfoViewVisible;
        public bool IsPersonalCustomerInfoViewVisible
        {
            get { return _isPersonalCustomerInfoViewVisible; }
            set
            {
                SetProperty(ref _isPersonalCustomerInfoViewVisible, value);
            }
        }

        private bool _isMainCustomerViewVisible;
        public bool IsMainCustomerViewVisible
        {
            get { return _isMainCustomerViewVisible; }
            set
            {
                SetProperty(ref _isMainCustomerViewVisible, value);
            }
        }

        private bool _isAddressCustomerInfoViewVisible;
        public bool IsAddressCustomerInfoViewVisible
        {
            get { return _isAddressCustomerInfoViewVisible; }
            set
            {
                SetProperty(ref _isAddressCustomerInfoViewVisible, value);
            }
        }

        private bool _isContactCustomerInfoViewVisible;
        public bool IsContactCustomerInfoViewVisible
        {
            get => _isContactCustomerInfoViewVisible;
            set
            {
                SetProperty(ref _isContactCustomerInfoViewVisible, value);
            }
        }

        private bool _isSaveButtonEnabled = true;
        public bool IsSaveButtonEnabled
        {
            get { return _isSaveButtonEnabled; }
            set
            {
                SetProperty(ref _isSaveButtonEnabled, value);
            }
        }

        /// <summary>
        /// A null selection returns early and keeps the current views and highlight. Main, General
        /// and Address each show only their own view. Personal and Contact also keep
        /// IsGeneralCustomerInfosVisible true, so the general section shows beside them.
        /// </summary>
        void OnSelectedPageChanged()
        {
            if (SelectedPage == null)
                return;

            switch (SelectedPage.MenuItem)
            {
                case CustomerMenuItem.Main:
                    IsMainCustomerViewVisible = true;
                    IsPersonalCustomerInfoViewVisible = false;
                    IsGeneralCustomerInfosVisible = false;
                    IsContactCustomerInfoViewVisible = false;
                    IsAddressCustomerInfoViewVisible = false;
                    break;

                case CustomerMenuItem.General:
                    IsMainCustomerViewVisible = false;
                    IsPersonalCustomerInfoViewVisible = false;
                    IsGeneralCustomerInfosVisible = true;
                    IsContactCustomerInfoViewVisible = false;
                    IsAddressCustomerInfoViewVisible = false;
                    break;

                case CustomerMenuItem.Personal:
                    IsMainCustomerViewVisible = false;
                    IsPersonalCustomerInfoViewVisible = true;
                    IsGeneralCustomerInfosVisible = true;
                    IsContactCustomerInfoViewVisible = false;
                    IsAddressCustomerInfoViewVisible = false;
                    break;

                case CustomerMenuItem.Address:
                    IsMainCustomerViewVisible = false;
                    IsPersonalCustomerInfoViewVisible = false;
                    IsGeneralCustomerInfosVisible = false;
                    IsContactCustomerInfoViewVisible = false;
                    IsAddressCustomerInfoViewVisible = true;
                    break;

                case CustomerMenuItem.Contact:
                    IsMainCustomerViewVisible = false;
                    IsPersonalCustomerInfoViewVisible = false;
                    IsGeneralCustomerInfosVisible = true;
                    IsContactCustomerInfoViewVisible = true;
                    IsAddressCustomerInfoViewVisible = false;
                    break;
            }

            // The previous entry is reset before the new one is highlighted. When both are the
            // same object, this order leaves it highlighted rather than cleared.
            if (_previouslySelected != null)
                SetListItemStyle(_previouslySelected, false);

            SetListItemStyle(SelectedPage, true);

            _previouslySelected = SelectedPage;
        }

        /// <summary>
        /// The colours are written directly onto the list item, so the menu restyles without the
        /// collection being rebuilt.
        /// </summary>
        void SetListItemStyle(CustomerItemPageModel listItem, bool selected)
        {
            if (selected)
            {
                listItem.BackgroundColor = ApplicationResourceDictionary.DarkBlue;
                listItem.TextColor = Color.White;
            }
            else
            {
                listItem.BackgroundColor = Color.White;
                listItem.TextColor = Color.Black;
            }
        }
        
        /// <summary>
        /// The order of the entries decides what FirstOrDefault in the constructor returns. Main is
        /// first, so a new customer opens on Main.
        /// </summary>
        void LoadData()
        {
            CustomerInfoList = new ObservableCollection<CustomerItemPageModel>
            {
                new CustomerItemPageModel {MenuName=AppResources.Main,MenuItem=CustomerMenuItem.Main },
                new CustomerItemPageModel {MenuName=AppResources.General ,MenuItem=CustomerMenuItem.General},
                new CustomerItemPageModel {MenuName=AppResources.Personal,MenuItem=CustomerMenuItem.Personal },
                new CustomerItemPageModel {MenuName=AppResources.Address,MenuItem=CustomerMenuItem.Address },
                new CustomerItemPageModel {MenuName=AppResources.Contact ,MenuItem=CustomerMenuItem.Contact},
            };
        }

        /// <summary>
        /// Returns MissingName when CustomerName is null or empty, and
        /// CustomerDoesNotHaveAnyAddress when the address collection is empty. Neither case calls
        /// the service. Only a new customer has AccountGUID taken from the current POS card's
        /// DebitAccGUID, so edit mode keeps the account it already has. Otherwise the service's
        /// result is returned unchanged.
        /// </summary>
        public async Task<AddCustomerResult> Save(bool isEditMode = false)
        {
            if (string.IsNullOrEmpty(Customer.CustomerName))
                return AddCustomerResult.MissingName;

            if (!IsCustomerHasAddress())
                return AddCustomerResult.CustomerDoesNotHaveAnyAddress;

            if (!isEditMode)
                Customer.AccountGUID = Data.InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.DebitAccGUID.Value;


            // The station Guid sent with the customer is the current POS card's Guid, in both new
            // and edit mode.
            var stationGuid = Data.InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.Guid;
            var result = await DataRepository.CustomersService.AddOrUpdateCustomerAsync(new AddCustomerParameters { Customer = Customer.Customer, StationGuid = stationGuid});

            return result;
        }

        /// <summary>
        /// Stores in SQLite the customer as the remote service returns it for
        /// Customer.Customer.GUID, not the local copy. The service must therefore already hold that
        /// GUID.
        /// </summary>
        public async Task InsertNewCustomerInSqlLite()
        {
            var customer = await DataRepository.CustomersService.GetCustomer(Customer.Customer.GUID);
            Data.SqlLiteDataRepository.CustomersService.AddOrUpdateCustomer(customer);
        }
        /// <summary>
        /// Writes the whole address collection to the local address store in a single call.
        /// </summary>
        public void SaveCustomerAddressesInSqlLite()
        {
            Data.SqlLiteDataRepository.CustomerAddressService.AddOrUpdateCustomerAddress(Customer.CustomerAddresses);
        }

        /// <summary>
        /// Sends a List copy of the address collection to the address service and passes its
        /// success flag through.
        /// </summary>
        public async Task<bool> SaveCustomerAddressesAsync()
        {
            return await DataRepository.AddressService.SaveCustomerAddresses(Customer.CustomerAddresses.ToList());
        }

        /// <summary>
        /// Checks only that at least one address exists, not what the addresses contain.
        /// </summary>
        public bool IsCustomerHasAddress()
        {
            return Customer.CustomerAddresses.Count > 0;
        }
    }
}
