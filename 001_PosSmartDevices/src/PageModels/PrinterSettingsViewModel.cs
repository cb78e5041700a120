/*
 * Backs a view that offers printer, email and phone delivery options for the current ticket. The
 * customer GUID, read from the current ticket at construction, decides whether the customer's
 * stored email and phone are shown or the placeholder examples are. Reinitialize loads the stored
 * values through CustomersService and raises one batch of notifications, so the dependent flags,
 * images and colours are re-read. The single button command either fires the reprint event or the
 * pay event, depending on PrintViewButtonType.
 */
using PosSmartDevices.PageModels.Base;
using PosSmartDevices.Utilities;
using Xamarin.Forms;
using System;
using PosSmartDevices.MarkupExtensions;
using PosSmartDevices.Resources;
using static PosSmartDevices.Data.SqlLiteDataRepository;
using PosSmartDevices.Enum;
namespace PosSmartDevices.PageModels
{
    public class PrinterSettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// Placeholder values shown when there is no customer or no stored value. The Required
        /// getters treat these placeholders as absent.
        /// </summary>
        private const string _customerEmailExample = "example@mail.com";
        private const string _customerPhoneExample = "5553331";
        /// <summary>
        /// Fallback name used when the repository has no main printer or its name is empty.
        /// </summary>
        private const string _printerName = "SPP-R300";
        private string CustomerEmailFld;
        private string CustomerPhoneFld;
        private Guid _customerGuid;
        private bool isNewTransactionEnabled;
        private bool isEmailRequired;
        private bool isPhoneRequired;
        private bool isPrinterNameRequired;
        private bool isSelectPrinterName;
        private bool isSelectEmail;
        private bool isSelectPhone;
        private PrintViewButtonType _printViewButtonType = PrintViewButtonType.NewTransaction;

        /// <summary>
        /// Raises notifications for every value derived from the customer. The stored email and
        /// phone fields are reloaded only by Reinitialize, not here.
        /// </summary>
        public Guid CustomerGuid { get => _customerGuid; set {                 
                SetProperty(ref _customerGuid, value);
                OnPropertyPrinterChanged();
            } }
        /// <summary>
        /// These properties are computed, so bindings refresh only through these explicit
        /// notifications.
        /// </summary>
        private void OnPropertyPrinterChanged()
        {
            OnPropertyChanged(nameof(CustomerEmail));
            OnPropertyChanged(nameof(CustomerPhone));
            OnPropertyChanged(nameof(IsEmailRequired));
            OnPropertyChanged(nameof(IsPhoneRequired));
            OnPropertyChanged(nameof(IsPrinterNameRequired));
            OnPropertyChanged(nameof(PhoneImage));
            OnPropertyChanged(nameof(PhoneTextColor));
            OnPropertyChanged(nameof(EmailImage));
            OnPropertyChanged(nameof(PrinterImage));
            OnPropertyChanged(nameof(EmailTextColor));            
            OnPropertyChanged(nameof(PrintNameTextColor));
            OnPropertyChanged(nameof(IsSelectPrinterName));
            OnPropertyChanged(nameof(IsSelectEmail));
            OnPropertyChanged(nameof(IsSelectPhone));
        }

        /// <summary>
        /// Both events start with an empty handler, so invoking them with no subscriber does not
        /// throw.
        /// </summary>
        public event Action OnPayCurrentTicket = () => { };

        public event Action OnRePrintCurrentTicket = () => { };

        public PrintViewButtonType PrintViewButtonType { get => _printViewButtonType; set { SetProperty(ref _printViewButtonType, value); OnPropertyChanged(nameof(NewTransactionText)); } }

        /// <summary>
        /// Shows the print label only in Print mode. Every other mode shows the new-transaction
        /// text.
        /// </summary>
        public string NewTransactionText => PrintViewButtonType == PrintViewButtonType.Print ? AppResources.PrintButton : AppResources.NewTransaction;

        public bool IsNewTransactionEnabled { get => isNewTransactionEnabled; set { SetProperty(ref isNewTransactionEnabled, value); } }

        /// <summary>
        /// The getter is computed from CustomerEmail and does not read the field the setter writes.
        /// It is true only for a non-empty value other than the placeholder.
        /// </summary>
        public bool IsEmailRequired { get { var email = CustomerEmail; return !string.IsNullOrEmpty(email) && email != _customerEmailExample; } set { SetProperty(ref isEmailRequired, value); } }

        public bool IsPhoneRequired { get { var phone = CustomerPhone; return !string.IsNullOrEmpty(phone) && phone != _customerPhoneExample; } set { SetProperty(ref isPhoneRequired, value); } }

        /// <summary>
        /// PrinterName falls back to a non-empty constant, so this getter returns true in every
        /// case.
        /// </summary>
        public bool IsPrinterNameRequired { get { return !string.IsNullOrEmpty(PrinterName); } set { SetProperty(ref isPrinterNameRequired, value); } }
        public bool IsSelectPrinterName { get => isSelectPrinterName; set { SetProperty(ref isSelectPrinterName, value); } }
        public bool IsSelectEmail { get => isSelectEmail; set { SetProperty(ref isSelectEmail, value); } }
        public bool IsSelectPhone { get => isSelectPhone; set { SetProperty(ref isSelectPhone, value); } }

        public string PrinterName
        {
            get
            {
                string playerName = string.Empty;
                if (InMemoryDataRepository.MainPrinter != null)
                    playerName = InMemoryDataRepository.MainPrinter.PrinterName;

                return string.IsNullOrEmpty(playerName) ? _printerName : playerName;
            }
        }

        public String CustomerEmail
        {
            // Guid.Empty means there is no customer, so the placeholder is returned without
            // reading the loaded field. A customer with no stored email also gets the placeholder.
            get { if (CustomerGuid == Guid.Empty) return _customerEmailExample; return string.IsNullOrEmpty(CustomerEmailFld) ? _customerEmailExample : CustomerEmailFld; }           
        }

        public string CustomerPhone
        {
            get { if (CustomerGuid == Guid.Empty) return _customerPhoneExample; return string.IsNullOrEmpty(CustomerPhoneFld) ? _customerPhoneExample : CustomerPhoneFld; }
        }

        public bool IsCustomerPhoneEnabled { get; internal set; }

        public bool IsPrinterEnabled { get; internal set; }

        public bool IsCustomerEmailEnabled { get; internal set; }

        /// <summary>
        /// The enabled or disabled icon follows the matching Required flag. The text colours below
        /// follow the same rule.
        /// </summary>
        public ImageSource PrinterImage => IsPrinterNameRequired ? ImageResourceExtension.GetImageSource("Printer.png") : ImageResourceExtension.GetImageSource("DisablePrinter.png");

        public ImageSource EmailImage => IsEmailRequired ? ImageResourceExtension.GetImageSource("Email.png") : ImageResourceExtension.GetImageSource("DisableEmail.png");

        public ImageSource PhoneImage => IsPhoneRequired ? ImageResourceExtension.GetImageSource("Phone.png") : ImageResourceExtension.GetImageSource("DisablePhone.png");

        public Color PrintNameTextColor => IsPrinterNameRequired ? ApplicationResourceDictionary.DarkBlue : ApplicationResourceDictionary.DisableLabelTextColor;

        public Color PhoneTextColor => IsPhoneRequired ? ApplicationResourceDictionary.DarkBlue : ApplicationResourceDictionary.DisableLabelTextColor;

        public Color EmailTextColor => IsEmailRequired ? ApplicationResourceDictionary.DarkBlue : ApplicationResourceDictionary.DisableLabelTextColor;

        #region  Command
        public Command NewTicketComand { get; set; } 
        #endregion

        #region Constructor
        public PrinterSettingsViewModel()
        {
            // Takes the ticket's customer only when a ticket exists and its nullable GUID holds a
            // non-empty value; otherwise Guid.Empty is used. Writing to the field means no
            // notifications are raised during construction.
            _customerGuid = InMemoryDataRepository.CurrentTicket != null && InMemoryDataRepository.CurrentTicket.CustomerGuid.HasValue && InMemoryDataRepository.CurrentTicket.CustomerGuid.Value != Guid.Empty ? InMemoryDataRepository.CurrentTicket.CustomerGuid.Value : Guid.Empty;
            NewTicketComand = new Command(OnNewTicket);
        }
        #endregion

        /// <summary>
        /// Re-enables the button, clears the three selection flags, recreates the command if it is
        /// null, loads email and phone for CustomerGuid, and then raises the notifications. Set
        /// CustomerGuid before calling this so the loaded values match the customer.
        /// </summary>
        public void Reinitialize()
        {
            IsNewTransactionEnabled = true;
            IsSelectPrinterName = false;
            IsSelectEmail = false;
            IsSelectPhone = false;
            if (NewTicketComand == null)
                NewTicketComand = new Command(OnNewTicket);
            CustomerEmailFld = CustomersService.GetCustomerEmail(CustomerGuid);
            CustomerPhoneFld = CustomersService.GetCustomerPhone(CustomerGuid);
            OnPropertyPrinterChanged();
        }

        #region Private Function
        private void OnNewTicket(object obj)
        {
                // In Print mode, IsNewTransactionEnabled is set to false before the reprint event
                // fires, and only Reinitialize sets it back to true. Any other mode raises the pay
                // event.
                if (PrintViewButtonType == PrintViewButtonType.Print)
                {
                    IsNewTransactionEnabled = false;
                    OnRePrintCurrentTicket();
                }
                else
                    OnPayCurrentTicket();
        }
        #endregion
    }

}
