/*
 * Backs a form that adds a new customer address or edits an existing one, and then writes the
 * result into the address collection that the caller passed in. The constructor treats a null
 * address as "new". It loads the area, city and country lists, then selects country, city and area
 * in that order. Each selection narrows the next list and clears the choice below it, so country,
 * city and area stay consistent. Saving runs a fixed chain of checks and then stores a clone in
 * Addresses. It then closes the modal and hands the saved address to the caller's callback.
 */
using Plugin.Connectivity;
using PosSmartDevices.Data;
using static PosSmartDevices.Data.DataRepository;
using static PosSmartDevices.Data.SqlLiteDataRepository;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models;
using PosSmartDevices.Models.AddressModels;
using PosSmartDevices.PageModels.Base;
using PosSmartDevices.Resources;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PosSmartDevices.PageModels.Customers
{
    public class CustomerAddressAddModifyViewModel : ViewModelBase
    {
        /// <summary>
        /// The address being edited. For an existing address this is the caller's own instance; for
        /// a new one it is created in the constructor.
        /// </summary>
        public CustomerAddressModel _customerAddress;
        private CustomerAddressHelper _customerAddressHelper;
        private ObservableCollection<CustomerAddressModel> _addresses;
        private CountryModel _country;
        private CityModel _city;
        private AreaModel _area;
        /// <summary>
        /// Unfiltered master lists loaded once. AreaList and CityList are filtered views built from
        /// them, so filtering never loses entries.
        /// </summary>
        private ObservableCollection<AreaModel> _oreginalAreaList;
        private ObservableCollection<CityModel> _oreginalCityList;
        private ObservableCollection<AreaModel> _areaList;
        private ObservableCollection<CityModel> _cityList;
        private ObservableCollection<CountryModel> _countryList;

        private OrdersOptions OrderOptions
        {
            // Read on every access, so default country, city and area come from whatever the
            // in-memory order options hold when the form is built.
            get { return InMemoryDataRepository.OrdersOptions; }
        }

        public bool IsEmployeeHasEditDefaultFieldsPermission
        {
            // Checked on every read rather than cached, so the permission is evaluated each time a
            // binding asks.
            get { return CurrentUser.IsHasPermission(EmployeePermissionType.ModifyDefaultCustomerValues); }
        }

        public Command SaveAddressCommand { get; set; }

        public CustomerAddressModel CustomerAddress
        {
            get { return _customerAddress; }
            // Plain assignment with no change notification, because the field-level properties
            // below forward straight into this model.
            set { _customerAddress = value; }
        }

        public ObservableCollection<CustomerAddressModel> Addresses
        {
            get { return _addresses; }
            set { SetProperty(ref _addresses, value); }
        }

        /// <summary>
        /// Starts as a no-op so SaveAddress can invoke it unconditionally. The constructor replaces
        /// it only when a non-null callback is given.
        /// </summary>
        private Action<CustomerAddressModel> _lastAddedAddresses = a => { };

        private bool _isNewCustomerAddress = false;

        private string _customerLocalizedName = string.Empty;

        /// <summary>
        /// customerGuid is optional and falls back to Guid.Empty. It is written onto the address
        /// even when an existing address is edited.
        /// </summary>
        public CustomerAddressAddModifyViewModel([Optional]Guid customerGuid, string customerLocalizedName, ObservableCollection<CustomerAddressModel> addresses, Action<CustomerAddressModel> lastAddedAddresses, CustomerAddressModel customerAddress = null)
        {
            _isNewCustomerAddress = customerAddress == null;

            Addresses = addresses;
            _customerAddressHelper = new CustomerAddressHelper();
            CustomerAddress = _isNewCustomerAddress ? new CustomerAddressModel() : customerAddress;
            CustomerAddress.CustomerGUID = customerGuid;
            CustomerLocalizedName = customerLocalizedName;
            // The lists must be loaded before SetAddressData, because the Country and City setters
            // filter _oreginalCityList and _oreginalAreaList.
            FillPOSAddressInfo();
            SetAddressData(_isNewCustomerAddress);
            SaveAddressCommand = new Command(() => SaveAddress());
            // The command is created before this line, but the callback is only used after a
            // successful save, so the assignment order does not matter here.
            _lastAddedAddresses = lastAddedAddresses == null ? _lastAddedAddresses : lastAddedAddresses;
        }

        #region Properties

        public int Number
        {
            get { return CustomerAddress.Number; }
            set { CustomerAddress.Number = value; }
        }

        public Guid GUID
        {
            get { return CustomerAddress.Guid; }
            set { CustomerAddress.Guid = value; }
        }

        public string Name
        {
            get { return CustomerAddress.Name ; }
            set {
             
                // LocalizedName is computed from the model, so changing either name raises its
                // change notification by hand.
                CustomerAddress.Name = value; OnPropertyChanged("LocalizedName"); }
        }

        public string LatinName
        {
            get { return CustomerAddress.LatinName ; }
            set { CustomerAddress.LatinName = value; OnPropertyChanged("LocalizedName"); }
        }

        public string LocalizedName
        {
            // Derived entirely from CustomerAddress.ToString() and has no backing field.
            get { return CustomerAddress.ToString(); }
        }

        public string CustomerLocalizedName
        {
            get { return _customerLocalizedName; }
            set { SetProperty(ref _customerLocalizedName, value); }
        }

        public Guid CustomerGUID
        {
            get { return CustomerAddress.CustomerGUID; }
            set { CustomerAddress.CustomerGUID = value; }
        }

        public string Street
        {
            get { return CustomerAddress.Street; }
            set { CustomerAddress.Street = value; }
        }

        public string BuldingNumber
        {
            get { return CustomerAddress.BulidingNumber; }
            set { CustomerAddress.BulidingNumber = value; }
        }

        public string FloorNumber
        {
            get { return CustomerAddress.FloorNumber; }
            set { CustomerAddress.FloorNumber = value; }
        }

        public string ZipCode
        {
            get { return CustomerAddress.ZipCode; }
            set { CustomerAddress.ZipCode = value; }
        }

        public string MoreDetails
        {
            get { return CustomerAddress.MoreDetails; }
            set { CustomerAddress.MoreDetails = value; }
        }

        public string POBox
        {
            get { return CustomerAddress.POBox; }
            set { CustomerAddress.POBox = value; }
        }

        public double GPSX
        {
            get { return CustomerAddress.GPSX; }
            set { CustomerAddress.GPSX = value; }
        }

        public double GPSY
        {
            get { return CustomerAddress.GPSY; }
            set { CustomerAddress.GPSY = value; }
        }

        public double GPSZ
        {
            get { return CustomerAddress.GPSY; }
            set { CustomerAddress.GPSY = value; }
        }

        public CountryModel Country
        {
            get { return _country; }
            set
            {
                // Re-selecting a country with the same Guid returns early and keeps the current
                // city. Selecting null always proceeds and resets the cities.
                if (value != null && (_country != null) && _country.Guid == value.Guid)
                    return;
                SetProperty(ref _country, value);
                OnPropertyChanged("CountryIsEnabled");
                OnPropertyChanged("CityIsEnabled");
                OnPropertyChanged("CityWatermarkText");
                // The city list is rebuilt for the new country before the city is cleared, so the
                // cleared city triggers an area reset against the new list.
                CityList = _customerAddressHelper.SetCities(Country, _oreginalCityList);
                // Assigning null runs the City setter, which in turn clears Area. One country
                // change therefore resets both levels below it.
                ClearCity();
            }
        }

        public CityModel City
        {
            get { return _city; }
            set
            {
                // Same short-circuit as Country: an equal Guid leaves the area selection
                // untouched.
                if (_city != null && value != null && _city.Guid == value.Guid)
                    return;
                SetProperty(ref _city, value);
                OnPropertyChanged("AreaIsEnabled");
                OnPropertyChanged("AreaWatermarkText");
                // With no city, SetAreas hands back the master area list itself, so every area is
                // offered again.
                AreaList = _customerAddressHelper.SetAreas(_oreginalAreaList, City);
                ClearArea();
            }
        }

        public AreaModel Area
        {
            get { return _area; }
            set
            {
                if (_area != null && value != null && _area.Guid == value.Guid)
                    return;
                SetProperty(ref _area, value);
            }
        }

        public ObservableCollection<AreaModel> AreaList
        {
            get { return _areaList; }
            set { SetProperty(ref _areaList, value); }
        }

        public ObservableCollection<CityModel> CityList
        {
            get { return _cityList; }
            set { SetProperty(ref _cityList, value); }
        }

        public ObservableCollection<CountryModel> CountryList
        {
            get { return _countryList; }
            set { SetProperty(ref _countryList, value); }
        }
        #endregion

        #region Methods

        public void GetAreas()
        {
            // The master list and the bound list are separate collections, so the bound list can
            // later be replaced without altering the master.
            _oreginalAreaList = new ObservableCollection<AreaModel>(AreaService.GetAreas());
            AreaList = new ObservableCollection<AreaModel>(_oreginalAreaList);
        }

        public void GetCities()
        {
            _oreginalCityList = new ObservableCollection<CityModel>(CityService.GetCities());
            CityList = new ObservableCollection<CityModel>(_oreginalCityList);
        }

        public void GetCountries()
        {
            CountryList = new ObservableCollection<CountryModel>(CountryService.GetCountries());
        }

        private void FillPOSAddressInfo()
        {
            GetAreas();
            GetCities();
            GetCountries();
        }

        private void SetAddressData(bool IsNewAddress)
        {
            if (IsNewAddress)
            {
                // A default Guid from the order options wins over whatever the new model holds.
                // Country must come before City and City before Area, because each setter clears
                // the level below it.
                Country = OrderOptions.DefaultCustomerCountryGUID.IsNullOrEmpty() ? CustomerAddress.Country : CustomerAddress.GetCountry(OrderOptions.DefaultCustomerCountryGUID);
                City = OrderOptions.DefaultCustomerCityGUID.IsNullOrEmpty() ? CustomerAddress.City : CustomerAddress.GetCity(OrderOptions.DefaultCustomerCityGUID);
                Area = OrderOptions.DefaultCustomerAreaGUID.IsNullOrEmpty() ? CustomerAddress.Area : CustomerAddress.GetArea(OrderOptions.DefaultCustomerAreaGUID);
            }
            else
            {
                // For an existing address the same top-down order restores the stored country,
                // city and area without one wiping the other.
                Country = CustomerAddress.Country;
                City = CustomerAddress.City;
                Area = CustomerAddress.Area;
            }
        }

        #endregion

        #region  Save Methods

        /// <summary>
        /// Each check shows its own error and stops the save. Cheap local checks run before the
        /// service round trip. The connectivity check comes first, so nothing is validated while
        /// offline.
        /// </summary>
        private async void SaveAddress()
        {
            if (!await CheckInternetConnectionAsync())
                return;

            if (!CheckMissingName())
                return;

            if (!CheckMissingAdressInfo())
                return;

            if (!CheckInMemoryDuplicateAddressName())
                return;

            if (!CheckInMemoryDuplicateAddressLatinName())
                return;

            if (!await CheckDuplicateAddressNameAsync())
                return;

            // Area is known to be non-null here, because CheckMissingAdressInfo rejected any
            // missing area earlier.
            CustomerAddress.AreaGUID = Area.Guid;

            // A matching Guid in Addresses means editing, so that entry is replaced. Any other
            // Guid is appended as a new entry.
            if (Addresses.Where(a => a.Guid == GUID).FirstOrDefault() != null)
                ModifyAddress(CustomerAddress);
            else
                AddAddress(CustomerAddress);

            await App.Navigator.Navigation.PopModalAsync();
            // The callback runs only after the modal is closed and receives the edited instance,
            // not the clone stored in Addresses.
            _lastAddedAddresses(CustomerAddress);
        }

        public async Task<bool> CheckInternetConnectionAsync()
        {

            if (!await IsInternetConnected(false))
            {
                ShowNoInternetConnectionAlert();
                return false;
            }
            return true;
        }

        public bool CheckMissingName()
        {
            if (string.IsNullOrEmpty(Name))
            {
                ErrorMessageRequest(AppResources.MissingNameErrorMessage);                
                return false;
            }
            return true;
        }

        public bool CheckMissingAdressInfo()
        {
            // All three levels need a non-empty Guid. A missing country or city reports the same
            // area error message.
            if (Area == null || Area.Guid.IsNullOrEmpty() || City == null || City.Guid.IsNullOrEmpty() || Country == null || Country.Guid.IsNullOrEmpty())
            {
                ErrorMessageRequest(AppResources.MissingAreaErrorMessage);
                return false;
            }
            return true;
        }

        private async Task<bool> CheckDuplicateAddressNameAsync()
        {
            // The service gets this address's Guid so it can be told apart from others belonging
            // to the same customer.
            CustomerAddressCheckSaveResult DuplicatedResult = await AddressService.CheckDuplicateAddressName(GUID, CustomerGUID, Name, LatinName);
            switch (DuplicatedResult)
            {
                case CustomerAddressCheckSaveResult.DuplicateLatinName:
                    ErrorMessageRequest(AppResources.DuplicateLatinNameErrorMessage);
                    return false;
                case CustomerAddressCheckSaveResult.DuplicateName:
                    ErrorMessageRequest(AppResources.DuplicateNameErrorMessage);
                    return false;
                // Only the two duplicate results block saving. Any other result value lets the
                // save go ahead.
                default:
                    return true;
            }
        }

        private bool CheckInMemoryDuplicateAddressName()
        {
            // Names are compared lowercase and trimmed, skipping the entry with this address's own
            // Guid. For example, " Home" and "home" clash, but editing "Home" itself does not.
            if (Addresses.FirstOrDefault(address => address.Name.ToLower().Trim() == Name.ToLower().Trim() && address.Guid != GUID) != null)
            {
                ErrorMessageRequest(AppResources.DuplicateNameErrorMessage);
                return false;
            }
            return true;
        }

        private bool CheckInMemoryDuplicateAddressLatinName()
        {
            // Entries whose LatinName is the empty string never count as duplicates, so several
            // addresses may leave the Latin name blank.
            if (Addresses.FirstOrDefault(address => address.LatinName != string.Empty && address.LatinName.ToLower().Trim() == LatinName.ToLower().Trim() && address.Guid != GUID) != null)
            {
                ErrorMessageRequest(AppResources.DuplicateLatinNameErrorMessage);
                return false;
            }
            return true;
        }

        private void ModifyAddress(CustomerAddressModel customerAddress)
        {
            for (var a = 0; a < Addresses.Count; a++)
            {
                if (Addresses[a].Guid == GUID)
                {
                    // Index assignment replaces the entry in place, so the collection reports a
                    // replacement rather than a remove and add. The loop stops at the first Guid
                    // match.
                    Addresses[a] = customerAddress.Clone();
                    break;
                }
            }
        }

        private void AddAddress(CustomerAddressModel customerAddress)
        {
            // Stores the result of Clone() rather than the instance bound to this form.
            Addresses.Add(customerAddress.Clone());
        }
        #endregion

        #region Handle Fields Lock Logic
        public bool CountryIsEnabled
        {
            get
            {
                // The country picker depends only on the employee's permission, not on any other
                // selection.
                return IsEmployeeHasEditDefaultFieldsPermission;
            }
        }

        public bool CityIsEnabled
        {
            // Refreshed by the Country setter through a change notification, since the value is
            // computed on read.
            get { return IsCityEnable(); }
        }

        public bool AreaIsEnabled
        {
            // Refreshed by the City setter; the area picker needs no permission, only a chosen
            // city.
            get { return IsAreaEnable(); }
        }

        public string CountryWatermarkText
        {
            get { return CityIsEnabled ? AppResources.StateComboBoxWatermarkText : string.Empty; }
        }

        public string CityWatermarkText
        {
            // The hint shows only while the picker is enabled and is empty otherwise.
            get { return CityIsEnabled ? AppResources.CityComboBoxWatermarkText : string.Empty; }
        }

        public string AreaWatermarkText
        {
            get { return AreaIsEnabled ? AppResources.AreaComboBoxWatermarkText : string.Empty; }
        }

        private bool IsCityEnable()
        {
            // City selection needs the permission and a country with a non-empty Guid. Without
            // either, the picker stays locked.
            if (!IsEmployeeHasEditDefaultFieldsPermission || Country == null || Country.Guid.IsNullOrEmpty())
                return false;
            return true;
        }

        private bool IsAreaEnable()
        {
            if (City == null || City.Guid.IsNullOrEmpty())
                return false;
            return true;
        }

        private void ClearCity()
        {
            // Goes through the setter so the area list and area selection are reset too.
            City = null;
        }

        private void ClearArea()
        {
            Area = null;
        }
        #endregion

        #region IDisposable

        /// <summary>
        /// Empties and drops the lists and the command so bound views release them, then asks the
        /// garbage collector to run.
        /// </summary>
        public void Dispose()
        {
            _oreginalAreaList.Clear();
            _oreginalAreaList = null;
            _oreginalCityList.Clear();
            _oreginalCityList = null;
            CountryList.Clear();
            CountryList = null;
            AreaList.Clear();
            AreaList = null;
            CityList.Clear();
            CityList = null;
            SaveAddressCommand = null;
            GC.Collect();
        }
        #endregion

    }
}
