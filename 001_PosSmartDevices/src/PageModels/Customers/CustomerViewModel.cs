/*
 * Wraps a Customer for list cells and customer pages. Most properties read and write straight
 * through to the wrapped object, while the computed Text properties build display strings from
 * configured field captions, the default address and the UI direction. When constructed with
 * readCustomerAddresses, it loads the customer's addresses and the address grid settings from
 * local SQLite and flags the default address. Address buttons are enabled through methods that
 * consult the current user's permissions. Only some setters raise change notifications; the rest
 * update the Customer silently.
 */
using PosSmartDevices.Controls;
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.MarkupExtensions;
using PosSmartDevices.Models;
using PosSmartDevices.Models.AddressModels;
using PosSmartDevices.Utilities;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace PosSmartDevices.PageModels.Customers
{
    public class CustomerViewModel : ViewCellViewModel
    {
        /// <summary>
        /// Backing field for Customer; it is public, so outside code can swap the wrapped object
        /// without going through the property.
        /// </summary>
        public Customer _customer;
        /// <summary>
        /// These fields serve only the change notifications of AccountGUID, GUID and
        /// DefaultAddressGUID; the getters read the Customer, and each setter copies the field into
        /// the Customer afterwards.
        /// </summary>
        private Guid? _accountGuid;
        private Guid _guid;
        private Guid? _defaultAddressGUID;
        private ObservableCollection<CustomerAddressModel>  _customerAddresses;

        #region Properties
        public CustomerAddressCustomizeModel _customerAddressCustomizeInfo;
        private OrdersOptions OrderOptions
        {
            get
            {
                return InMemoryDataRepository.OrdersOptions;
            }
        }
        public double LabelFontSize { get; set; }
        public double AddressGridHeaderFontSize { get; set; }

        public Customer Customer
        {
            get
            {
                return _customer;
            }
            set { _customer = value; }
        }
        #endregion
        private string _localizedName =string.Empty;
        private string _hoppies = string.Empty;
        /// <summary>
        /// Both address buttons start disabled until the view calls the matching enabling method.
        /// </summary>
        private bool _setAsDefaultButtonIsEnabled = false;
        private bool _editAddressButtonIsEanble = false;
        public CustomerViewModel(Customer customer = null, bool readCustomerAddresses = false)
        {
            // A null customer becomes an empty Customer, so every pass-through property can
            // dereference Customer without checks.
            Customer = customer == null ? new Customer() : customer;
            CustomerAccountType = new CustomerAccountType();
            // Address loading is optional, and CustomerAddresses stays null without it, so
            // RefreshDefaultAddressGUID needs an instance built with readCustomerAddresses set to
            // true.
            if (readCustomerAddresses)
            {
                GetCustomerAddresses(Customer.GUID);
                GetCustomerAddressCustomizeInfo();
            }

            // UWP gets the larger label font; the header size is the small font on every platform.
            LabelFontSize = Device.RuntimePlatform != Device.UWP ? ApplicationResourceDictionary.MediumFontSize : ApplicationResourceDictionary.LargeFontSize;
            AddressGridHeaderFontSize = Device.RuntimePlatform != Device.UWP ? ApplicationResourceDictionary.SmallFontSize : ApplicationResourceDictionary.SmallFontSize;

        }

        #region  Readonly Properties
        public double? Number
        {
            get
            {
                return Customer.Number;
            }
            // The setter casts to int?, so a cleared value is stored as null and fractions are cut
            // off: 12.9 is stored as 12.
            set { Customer.Number = (int?)value; }
        }

        public string EMail
        {
            get
            {
                return Customer.EMail;
            }
            set { Customer.EMail = value; }
        }

        public string Phone1
        {
            get
            {
                return Customer.Phone1;
            }
            set { Customer.Phone1 = value; }
        }

        public string Phone2
        {
            get
            {
                return Customer.Phone2;
            }
            set { Customer.Phone2 = value; }
        }

        public string NSMobile1
        {
            get
            {
                return Customer.NSMobile1;
            }
            // PhoneText is derived from NSMobile1, so it is announced as well.
            set { Customer.NSMobile1 = value; 
                OnPropertyChanged(nameof(PhoneText));
            }
        }

        public string NSMobile2
        {
            get
            {
                return Customer.NSMobile2;
            }
            set { Customer.NSMobile2 = value; }
        }

        public string NSEMail1
        {
            get
            {
                return Customer.NSEMail1;
            }
            set { Customer.NSEMail1 = value; }
        }

        public string NSEMail2
        {
            get
            {
                return Customer.NSEMail2;
            }
            set { Customer.NSEMail2 = value; }
        }

        public string FAX
        {
            get
            {
                return Customer.FAX;
            }
            set { Customer.FAX = value; }
        }

        public string TELEX
        {
            get
            {
                return Customer.TELEX;
            }
            set { Customer.TELEX = value; }
        }
        public string HomePage
        {
            get
            {
                return Customer.HomePage;
            }
            set { Customer.HomePage = value; }
        }

        public string Pager
        {
            get
            {
                return Customer.Pager;
            }
            set { Customer.Pager = value; }
        }

        public string Mobile
        {
            get
            {
                return Customer.Mobile;
            }
            set { Customer.Mobile = value; }
        }

        public string CustomerName
        {
            get
            {
                return Customer.CustomerName;
            }
            // LocalizedName and CustomerNameText both come from Customer.ToString(), so a name
            // change announces them; the CustomerName property itself is not announced.
            set { Customer.CustomerName = value;
                OnPropertyChanged(nameof(LocalizedName));
                OnPropertyChanged(nameof(CustomerNameText));
            }
        }
        public string Head
        {
            get
            {
                return Customer.Head;
            }
            set { Customer.Head = value; }
        }

        public string LatinName
        {
            get
            {
                return Customer.LatinName;
            }
            // A Latin name change can alter the same derived names, so they are announced here
            // too.
            set { Customer.LatinName = value;
                OnPropertyChanged(nameof(LocalizedName));
                OnPropertyChanged(nameof(CustomerNameText));
            }
        }

        public string LocalizedName
        {
            get { return Customer.ToString(); }
        }

        public string Prefix
        {
            get
            {
                return Customer.Prefix;
            }
            set { Customer.Prefix = value; }
        }

        public string Suffix
        {
            get
            {
                return Customer.Suffix;
            }
            set { Customer.Suffix = value; }
        }

        public string Notes
        {
            get
            {
                return Customer.Notes;
            }
            set { Customer.Notes = value; }
        }

        public string Nationality
        {
            get
            {
                return Customer.Nationality;
            }
            set { Customer.Nationality = value; }
        }

        public string Gender
        {
            get
            {
                return Customer.Gender;
            }
            set { Customer.Gender = value; }
        }

        public string Certificate
        {
            get
            {
                return Customer.Certificate;
            }
            set { Customer.Certificate = value; }
        }

        public string Hoppies
        {
            get
            {
                return Customer.Hoppies;
            }
            set { Customer.Hoppies = value; }
        }

        public string Job
        {
            get
            {
                return Customer.Job;
            }
            set { Customer.Job = value; }
        }

        public string JobCategory
        {
            get
            {
                return Customer.JobCategory;
            }
            set { Customer.JobCategory = value; }
        }

        public Guid? AccountGUID
        {
            get
            {
                return Customer.AccountGUID;
            }
            set
            {
                SetProperty(ref _accountGuid, value, propertyName: nameof(AccountGUID));
                Customer.AccountGUID = _accountGuid;
            }
        }

        public DateTime DateOfBirth
        {
            get
            {
                return Customer.DateOfBirth;
            }
            set {
                // DateOfBirthText is recomputed from this value, so it is announced.
                Customer.DateOfBirth = value;
                OnPropertyChanged(nameof(DateOfBirthText));

            }
        }

        public Guid GUID
        {
            get
            {
                return Customer.GUID;
            }
            set
            {
                SetProperty(ref _guid, value, propertyName: nameof(GUID));
                Customer.GUID = _guid;
            }
        }

        public Guid? DefaultAddressGUID
        {
            get
            {
                return Customer.DefaultAddressGUID;
            }
            set
            {
                SetProperty(ref _defaultAddressGUID, value, propertyName: nameof(DefaultAddressGUID));
                Customer.DefaultAddressGUID = _defaultAddressGUID;
            }
        }
        public bool IsEmployeeHasEditDefaultFieldsPermission
        {
                // The permission is checked against CurrentUser on every read.
                get => CurrentUser.IsHasPermission(Enum.EmployeePermissionType.ModifyDefaultCustomerValues);
        }
        public string CustomerNameText
        {
            get => GetAddressesTabLocalizedName();
        }
        public string PhoneText
        {
            // Returns the mobile number through ToLocalizedString, or an empty string when none is
            // set.
            get => string.IsNullOrEmpty(NSMobile1) ? string.Empty : NSMobile1?.ToLocalizedString();
        }
        public string EmailText
        {
            get => string.IsNullOrEmpty(Customer.NSEMail1) ? string.Empty : Customer.NSEMail1;
        }
        public string AddressText
        {
            get => GetFullAddressText();
        }

        private string GetFullAddressText()
        {
            // SQLite is queried on every read of AddressText or AddressInfoText; when no address
            // is found the text is empty.
            var address = SqlLiteDataRepository.CustomerAddressService.GetDefaultCustomerAddress(Customer.GUID,
                Customer.DefaultAddressGUID);
            return address == null ? string.Empty : address.FullAddressText;
        }

        public string  NotesText
        {
            // Notes get a leading space when Customer.Address is empty and a comma otherwise; this
            // tests Customer.Address, not the SQLite default address. Example: AddressText "Main
            // St" with Customer.Address set and notes "Gate 2" gives "Main St , Gate 2" in
            // AddressInfoText.
            get => string.IsNullOrEmpty(Customer.Notes) ? string.Empty : string.IsNullOrEmpty(Customer.Address) ? " " + Customer.Notes : ", " + Customer.Notes;
        } 
        public string  AddressInfoText
        {
            get => AddressText + " " + NotesText;
        }

        public string StateText
        {
            get => GetFldName(Enum.CustomerTableField.State);
        }
        public string CityText
        {
            get => GetFldName(Enum.CustomerTableField.City);
        }
        public string StreetLableText
        {
            get => GetFldName(Enum.CustomerTableField.Street);
        }
        public string ZipCodeText
        {
            get => GetFldName(Enum.CustomerTableField.ZipCode);
        }
        public string NationalityText
        {
            get => GetFldName(Enum.CustomerTableField.Nationality);
        }
        public string BoxText
        {
            get => GetFldName(Enum.CustomerTableField.Box);
        }
        public string Phone1Text
        {
            get => GetFldName(Enum.CustomerTableField.Phone1);
        }
        public string Phone2Text
        {
            get => GetFldName(Enum.CustomerTableField.Phone2);
        }
        public string MobileText
        {
            get => GetFldName(Enum.CustomerTableField.Mobile);
        }
        public string PagerText
        {
            get => GetFldName(Enum.CustomerTableField.Pager);
        }
        public string FaxText
        {
            get => GetFldName(Enum.CustomerTableField.Fax);
        }
        public string DetailsText
        {
            get => GetFldName(Enum.CustomerTableField.Details);
        }
        public string TelexText
        {
            get => GetFldName(Enum.CustomerTableField.Telex);
        }
        public string AreaLableText
        {
            get => GetFldName(Enum.CustomerTableField.Area);
        }
        public string DateOfBirthText
        {
            get
            {
                // Empty text is shown for the minimum date and for a second fixed date, which is
                // matched against its default string form in two culture-specific patterns; under
                // any other culture that date is formatted normally.
                return DateOfBirth.Date == DateTime.MinValue.Date || DateOfBirth.Date.ToString()== "01/01/1980 12:00:00 ص" || DateOfBirth.Date.ToString() == "1/1/1980 12:00:00 AM" ? string.Empty : DateOfBirth.ToFormattedDate();
            }
        }
        private string GetFldName(CustomerTableField id)
        {
            // Captions come from the repository's configured table fields; a field id that is
            // missing yields an empty caption, not an error.
            var tableField = InMemoryDataRepository.CustomerTableFields.FirstOrDefault(f => f.Id == id);
            return tableField != null ? tableField.Name : string.Empty;
        }

        public CustomerAccountType CustomerAccountType { get; set; }
        #endregion
        /// <summary>
        /// Restores the default list cell colours, with light blue for the secondary text.
        /// </summary>
        public override void Reset()
        {
            BackgroundColor = ApplicationResourceDictionary.ListItemBackgroundColor;
            TextColor = ApplicationResourceDictionary.ListItemTextColor;
            SecondaryTextColor = ApplicationResourceDictionary.LightBlue;
        }
        public GridLength ButtomRowHight
        {
            get
            {
                return CalcRowHight();
            }
        }
        public bool IsAddAddressButtonEanble
        {
            get
            {
                // The permission is checked on every read, so the add button follows whoever is
                // the current user.
                return CurrentUser.IsHasPermission(Enum.EmployeePermissionType.AddCustomerAddress);
            }
        }

        public bool SetAsDefaultButtonIsEnabled
        {
            get { return _setAsDefaultButtonIsEnabled; }
            set { SetProperty(ref _setAsDefaultButtonIsEnabled, value); }
        }
        public bool EditAddressButtonIsEanble
        {
            get { return _editAddressButtonIsEanble; }
            set { SetProperty(ref _editAddressButtonIsEanble, value); }
        }

        public ObservableCollection<CustomerAddressModel> CustomerAddresses
        {
            get { return _customerAddresses; }
            set
            {
                SetProperty(ref _customerAddresses, value);
            }
        }

        private void GetCustomerAddresses(Guid customerGuid)
        {
            // The list is replaced as a whole, which raises one change for CustomerAddresses; then
            // the default entry is flagged.
            CustomerAddresses = new ObservableCollection<CustomerAddressModel>(SqlLiteDataRepository.CustomerAddressService.GetCustomerAddesses(customerGuid));
            SetDefaultAddress(true);
        }
        public CustomerAddressCustomizeModel CustomerAddressCustomizeInfo
        {
            get { return _customerAddressCustomizeInfo; }
            set
            {
                _customerAddressCustomizeInfo = value;
            }
        }

        private void GetCustomerAddressCustomizeInfo()
        {
            CustomerAddressCustomizeInfo = SqlLiteDataRepository.CustomerAddressService.GetCustomerAddressCustomizeInfo();
            // A missing settings row is replaced by a default instance, so
            // CustomerAddressCustomizeInfo is never null after loading.
            if (CustomerAddressCustomizeInfo == null)
                CustomerAddressCustomizeInfo = new CustomerAddressCustomizeModel();
        }
        private void SetDefaultAddress(bool isDefaultAddress)
        {
            for (int i = 0; i < CustomerAddresses.Count; i++)
            {
                if (CustomerAddresses[i].Guid == DefaultAddressGUID)
                {
                    CustomerAddresses[i].IsDefaultAddress = isDefaultAddress;
                    // Replacing the item with its clone raises a collection Replace change, so the
                    // list picks up the new flag; only the first matching address is updated.
                    CustomerAddresses[i] = CustomerAddresses[i].Clone();
                    break;
                }
            }

        }
        public void RefreshCustomerAddressesGridColumn(CustomerAddressCustomizeModel customerAddressCustomizeInfo)
        {
            CustomerAddressCustomizeInfo = customerAddressCustomizeInfo;
            // The setter raises nothing, so the grid columns are refreshed through this explicit
            // notification.
            OnPropertyChanged(nameof(CustomerAddressCustomizeInfo));
        }

        public void RefreshDefaultAddressGUID(Guid? defaultAddressGUID)
        {
            // Order matters: the old default is unflagged while DefaultAddressGUID still points to
            // it, and only then is the new one stored and flagged. Example: switching from A to B
            // clears A's flag, stores B, then sets B's flag.
            SetDefaultAddress(false);
            DefaultAddressGUID = defaultAddressGUID;
            SetDefaultAddress(true);
        }

        public void IsSetAsDefaultButtonEnabled(bool isEnabled)
        {
            SetAsDefaultButtonIsEnabled = isEnabled;
        }
        public void IsEditAddressButtonEanbled(bool isEnabled)
        {
            // Without ModifyCustomerAddress the call is ignored, so the edit button keeps its
            // current state, which starts out disabled.
            if (!CurrentUser.IsHasPermission(Enum.EmployeePermissionType.ModifyCustomerAddress))
                return;
            EditAddressButtonIsEanble = isEnabled;
        }
        #region  Methods
        /// <summary>
        /// tab row has special height Calc depends on platform
        /// </summary>
        public GridLength CalcRowHight()
        {
            // Star heights are proportional: the row takes 0.07 of the star space on most
            // platforms and 0.05 on UWP.
            return Device.RuntimePlatform != Device.UWP ? new GridLength(0.07, GridUnitType.Star)
                                             : new GridLength(0.05, GridUnitType.Star);
        }
        private string GetAddressesTabLocalizedName()
        {
            // An empty name gives empty text, not the caption alone.
            if (string.IsNullOrEmpty(LocalizedName))
                return string.Empty;
            // In right-to-left mode the addresses caption comes before the name; otherwise it
            // follows the name.
            return Common.Configuration.IsRtl() ? Resources.AppResources.CustomerAddresses  + " " + LocalizedName : LocalizedName + " " + Resources.AppResources.CustomerAddresses;
        }
        #endregion
    }
}
