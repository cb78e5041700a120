/*
 * Edits one printer's settings for the current POS station as a list-cell view model. The
 * constructor copies the given StationPrinterSetting into properties whose setters write through
 * to a private setting object. It sets StationGUID to the current POS card from the in-memory
 * repository and wraps each stored additional copy in a StationPrinterAdditionalCopyViewModel.
 * GetStationPrinterSetting rebuilds the additional-copy list from those child view models and
 * returns the private object. The IsExistMainCopy getters ask the repository whether a print
 * design exists, and UpdateAdditionalCopyPrintState pushes each child's IsUsed flag to the
 * matching repository setting and saves it through the services.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Helper;
using PosSmartDevices.Models.Printing;
using PosSmartDevices.Models.PrintDesigns;
using PosSmartDevices.Utilities;
using Rg.Plugins.Popup.Extensions;
using PosSmartDevices.Controls;
using PosSmartDevices.Extenstions;
using System.Collections.Generic;
using System.Linq;
using static PosSmartDevices.Data.DataRepository;
using static PosSmartDevices.Data.SqlLiteDataRepository;

namespace PosSmartDevices.PageModels.Printing
{
    public class StationPrinterSettingViewModel : ViewCellViewModel
    {
        #region Fields
        /// <summary>
        /// The private setting that all setters write into; GetStationPrinterSetting returns this
        /// object, not the instance passed to the constructor.
        /// </summary>
        private StationPrinterSetting _stationPrinterSetting;
        private Guid _Guid;
        private Guid _stationGUID;
        private int _printerId;
        private bool _isDefault;
        private FormattedString _printerName;
        private bool _isUsed;
        private Guid? _salesMainCopyGUID;
        private int _salesMainCopyCount;

        private Guid? _rSalesMainCopyGUID;
        private int _rSalesMainCopyCount;

        private int _sOrderDeliveryMainCopyCount;
        private int _sOrderPickupMainCopyCount;

        private int _sDriverOrdersSummaryMainCopyCount;

        private bool _isExistMainCopyForSalesType;
        private bool _isExistMainCopyForReturnSalesType;
        private bool _isExistMainCopyForSalesOrderDeliveryType;
        private bool _isExistMainCopyForSalesOrderPickupType;
        private bool _isExistMainCopyForDriverOrdersSummaryType;
        private bool _isExistMainCopyForPurchaseSalesType;
        private bool _isExistMainCopyForReturnPurchaseSalesType;
        private List<StationPrinterAdditionalCopyViewModel> additionalCopies;

        private readonly InMemoryDataRepository _inMemoryDataRepository =
               InMemoryDataRepository.GetInMemoryDataRepository();


        #endregion Fields

        #region Constructors

        public StationPrinterSettingViewModel(StationPrinterSetting stationPrinterSetting)
        {
            // Created first because every property setter that follows writes into it.
            _stationPrinterSetting = new StationPrinterSetting();

            SalesMainCopyCount = stationPrinterSetting.SalesMainCopyCount;
            RSalesMainCopyCount = stationPrinterSetting.RSalesMainCopyCount;
            SalesOrderDeliveryMainCopyCount = stationPrinterSetting.SalesOrderDeliveryMainCopyCount;
            SalesOrderPickupMainCopyCount = stationPrinterSetting.SalesOrderPickupMainCopyCount;
            DriverOrdersSummaryMainCopyCount = stationPrinterSetting.DriverOrdersSummaryMainCopyCount;
            SalesMainCopyGUID = stationPrinterSetting.SalesMainCopyGUID;
            RSalesMainCopyGUID = stationPrinterSetting.RSalesMainCopyGUID;
            // IsUsed is assigned before IsDefault: setting IsUsed to false clears IsDefault, and
            // the next line then writes the stored IsDefault value back, so the stored flag is
            // what remains.
            IsUsed = stationPrinterSetting.IsUsed;
            IsDefault = stationPrinterSetting.IsDefault;
            // The connection info is kept both on the private setting and on this view model;
            // PrinterName reads the view-model copy.
            _stationPrinterSetting.deviceConnectionInfo = stationPrinterSetting.deviceConnectionInfo;
            deviceConnectionInfo = stationPrinterSetting.deviceConnectionInfo;
            GUID = stationPrinterSetting.GUID;
            // The source must carry connection info, because its Id is read here without a null
            // check.
            PrinterId = stationPrinterSetting.deviceConnectionInfo.Id;
            // StationGUID is taken from the current POS card instead of the source setting, so the
            // returned setting belongs to this station.
            StationGUID = _inMemoryDataRepository.CurrentPosCard.Guid;

            // A null or empty source list is replaced by a new empty list, so
            // GetStationPrinterSetting can call Clear and Add on it. A non-empty source list is
            // assigned by reference and not copied.
            if (stationPrinterSetting.AdditionalCopies != null && stationPrinterSetting.AdditionalCopies.Count > 0)
                _stationPrinterSetting.AdditionalCopies = stationPrinterSetting.AdditionalCopies;
            else _stationPrinterSetting.AdditionalCopies = new List<StationPrinterAdditionalCopy>();

            var headers = _inMemoryDataRepository.FetchAdditionalCopyPrintHeader();
            AdditionalCopies = new List<StationPrinterAdditionalCopyViewModel>();
            // Creates one child view model per stored copy, in stored order; with no stored
            // copies, AdditionalCopies stays an empty list rather than null.
            if (_stationPrinterSetting.AdditionalCopies!=null && _stationPrinterSetting.AdditionalCopies.Count != 0)
            {
                foreach (var item in _stationPrinterSetting.AdditionalCopies)
                    AdditionalCopies.Add(new StationPrinterAdditionalCopyViewModel(item));
            }
        }
        #endregion Constructors

        #region Properties & Commands

       
        #endregion Properties & Commands

        #region Methods

        /// <summary>
        /// Clears and refills the additional-copy list from the child view models, so edits made on
        /// those children are included in the returned setting, in the children's order.
        /// </summary>
        public StationPrinterSetting GetStationPrinterSetting()
        {
            _stationPrinterSetting.AdditionalCopies.Clear();
            foreach (var item in AdditionalCopies)
                _stationPrinterSetting.AdditionalCopies.Add(GetStationPrinterAdditionalCopies(item));

            return _stationPrinterSetting;
        }

        /// <summary>
        /// Unwraps one child view model to the record that its setters keep up to date.
        /// </summary>
        public StationPrinterAdditionalCopy GetStationPrinterAdditionalCopies(StationPrinterAdditionalCopyViewModel additionalCopyViewModel)
        {
           return additionalCopyViewModel.GetStationPrinterAdditionalCopy();
        }


        public Guid GUID
        {
            get { return _Guid; }
            set
            {
                SetProperty(ref _Guid, value);
                _stationPrinterSetting.GUID = _Guid;
            }
        }
        public Guid StationGUID
        {
            get { return _stationGUID; }
            set
            {
                SetProperty(ref _stationGUID, value);
                _stationPrinterSetting.StationGUID = _stationGUID;
            }
        }
        public int PrinterId
        {
            get { return _printerId; }
            set
            {
                SetProperty(ref _printerId, value);
                _stationPrinterSetting.PrinterId = _printerId;
            }
        }
        /// <summary>
        /// Besides writing the flag through, this notifies PrinterName and the sales, return,
        /// purchase and sales-order IsExistMainCopy flags. Those getters query the repository on
        /// every read, so each notice makes the bindings repeat the lookup.
        /// </summary>
        public bool IsDefault
        {
            get { return _isDefault; }
            set
            {
                SetProperty(ref _isDefault, value);
                _stationPrinterSetting.IsDefault = _isDefault;
                OnPropertyChanged(nameof(PrinterName));
                OnPropertyChanged(nameof(IsExistMainCopyForPurchaseSalesType));
                OnPropertyChanged(nameof(IsExistMainCopyForSalesType));
                OnPropertyChanged(nameof(IsExistMainCopyForReturnSalesType));
                OnPropertyChanged(nameof(IsExistMainCopyForReturnPurchaseSalesType));
                OnPropertyChanged(nameof(IsExistMainCopyForSalesOrderDeliveryType));
                OnPropertyChanged(nameof(IsExistMainCopyForSalesOrderPickupType));


            }
        }

        /// <summary>
        /// The getter builds display text from the connection name and the used and default flags
        /// through StringExtension.GetPrinterName. As a side effect it stores the plain name on the
        /// private setting, or an empty string when there is no connection info. The value given to
        /// the setter goes only to the backing field, which the getter does not read.
        /// </summary>
        public FormattedString PrinterName
        {
            get
            {
                if (deviceConnectionInfo != null)
                {
                    _stationPrinterSetting.PrinterName = deviceConnectionInfo.Name;
                    return StringExtension.GetPrinterName(deviceConnectionInfo.Name,IsUsed,IsDefault);


                }
                _stationPrinterSetting.PrinterName = string.Empty;
                return string.Empty;
            }
            set
            {
                SetProperty(ref _printerName, value);
                _stationPrinterSetting.PrinterName = (deviceConnectionInfo != null) ? deviceConnectionInfo.Name : string.Empty ;
            }
        }
        /// <summary>
        /// Turning a printer off also turns off its default flag through the IsDefault setter,
        /// which raises its own notices; PrinterName is notified because its text depends on both
        /// flags.
        /// </summary>
        public bool IsUsed
        {
            get { return _isUsed; }
            set
            {
                SetProperty(ref _isUsed, value);
                if (!_isUsed)
                    IsDefault = false;
                _stationPrinterSetting.IsUsed = _isUsed;
                OnPropertyChanged(nameof(PrinterName));

            }
        }
        public Guid? SalesMainCopyGUID
        {
            get { return _salesMainCopyGUID; }
            set
            {
                SetProperty(ref _salesMainCopyGUID, value);
                _stationPrinterSetting.SalesMainCopyGUID = _salesMainCopyGUID;
            }
        }
        public int SalesMainCopyCount
        {
            get { return _salesMainCopyCount; }
            set
            {
                SetProperty(ref _salesMainCopyCount, value);
                _stationPrinterSetting.SalesMainCopyCount = _salesMainCopyCount;
            }
        }
        public Guid? RSalesMainCopyGUID
        {
            get { return _rSalesMainCopyGUID; }
            set
            {
                SetProperty(ref _rSalesMainCopyGUID, value);
                _stationPrinterSetting.RSalesMainCopyGUID = _rSalesMainCopyGUID;
            }
        }
        public int RSalesMainCopyCount
        {
            get { return _rSalesMainCopyCount; }
            set
            {
                SetProperty(ref _rSalesMainCopyCount, value);
                _stationPrinterSetting.RSalesMainCopyCount = _rSalesMainCopyCount;
            }
        }
        public int SalesOrderDeliveryMainCopyCount
        {
            get { return _sOrderDeliveryMainCopyCount; }
            set
            {
                SetProperty(ref _sOrderDeliveryMainCopyCount, value);
                _stationPrinterSetting.SalesOrderDeliveryMainCopyCount = _sOrderDeliveryMainCopyCount;
            }
        }
        public int SalesOrderPickupMainCopyCount
        {
            get { return _sOrderPickupMainCopyCount; }
            set
            {
                SetProperty(ref _sOrderPickupMainCopyCount, value);
                _stationPrinterSetting.SalesOrderPickupMainCopyCount = _sOrderPickupMainCopyCount;
            }
        }
        public int DriverOrdersSummaryMainCopyCount
        {
            get { return _sDriverOrdersSummaryMainCopyCount; }
            set
            {
                SetProperty(ref _sDriverOrdersSummaryMainCopyCount, value);
                _stationPrinterSetting.DriverOrdersSummaryMainCopyCount = _sDriverOrdersSummaryMainCopyCount;
            }
        }

        /// <summary>
        /// Computed on each read: false when there is no current sales bill type, otherwise true
        /// when the repository returns a print design of TypeNone for that bill type's GUID. The
        /// getter does not read the backing field that the setter stores.
        /// </summary>
        public bool IsExistMainCopyForSalesType
        {
            get
            {
                if (_inMemoryDataRepository.CurrentSalesBillType == null)
                    return false;
                var PrintDesigns = _inMemoryDataRepository.GetRelatedPrintDesignByType(_inMemoryDataRepository.CurrentSalesBillType.GUID, CustomePrintDesignType.TypeNone);
                if (PrintDesigns != null)
                    return true;
                else
                    return false;

            }
            set
            {
                SetProperty(ref _isExistMainCopyForSalesType, value);
                _stationPrinterSetting.IsExistMainCopyForPurchaseSalesType = _isExistMainCopyForSalesType;
            }
        }

        /// <summary>
        /// The same lookup as the sales flag, keyed on the current sales-return bill type.
        /// </summary>
        public bool IsExistMainCopyForReturnSalesType
        {
            get
            {
                if ((_inMemoryDataRepository.CurrentSalesReturnBillType == null))
                    return false;
                var PrintDesigns = _inMemoryDataRepository.GetRelatedPrintDesignByType(_inMemoryDataRepository.CurrentSalesReturnBillType.GUID, CustomePrintDesignType.TypeNone);
                if (PrintDesigns != null)
                    return true;
                else
                    return false;
            }
            set
            {
                SetProperty(ref _isExistMainCopyForReturnSalesType, value);
                _stationPrinterSetting.IsExistMainCopyForReturnSalesType = _isExistMainCopyForReturnSalesType;
            }
        }

        /// <summary>
        /// True when the repository returns a print design for the SalesOrderDelivery design type;
        /// no bill type is involved, so this flag has no null guard.
        /// </summary>
        public bool IsExistMainCopyForSalesOrderDeliveryType
        {
            get
            {
                var relatedPD = _inMemoryDataRepository.GetRelatedPrintDesignByType(Guid.Empty, CustomePrintDesignType.SalesOrderDelivery);
                if (relatedPD != null)
                    return true;
                else
                    return false;
            }
            set
            {
                SetProperty(ref _isExistMainCopyForSalesOrderDeliveryType, value);
                _stationPrinterSetting.IsExistMainCopyForSalesOrderDeliveryType = _isExistMainCopyForSalesOrderDeliveryType;
            }
        }

        /// <summary>
        /// The same lookup as the delivery flag, using the SalesOrderPickup design type.
        /// </summary>
        public bool IsExistMainCopyForSalesOrderPickupType
        {
            get
            {
                var relatedPD = _inMemoryDataRepository.GetRelatedPrintDesignByType(Guid.Empty, CustomePrintDesignType.SalesOrderPickup);
                if (relatedPD != null)
                    return true;
                else
                    return false;
            }
            set
            {
                SetProperty(ref _isExistMainCopyForSalesOrderPickupType, value);
                _stationPrinterSetting.IsExistMainCopyForSalesOrderPickupType = _isExistMainCopyForSalesOrderPickupType;
            }
        }

        /// <summary>
        /// The same lookup, using the DriverSummary design type; IsDefault does not raise a notice
        /// for this flag.
        /// </summary>
        public bool IsExistMainCopyForDriverOrdersSummaryType
        {
            get
            {
                var relatedPD = _inMemoryDataRepository.GetRelatedPrintDesignByType(Guid.Empty, CustomePrintDesignType.DriverSummary);
                if (relatedPD != null)
                    return true;
                else
                    return false;
            }
            set
            {
                SetProperty(ref _isExistMainCopyForDriverOrdersSummaryType, value);
                _stationPrinterSetting.IsExistMainCopyForDriverOrdersSummaryType = _isExistMainCopyForDriverOrdersSummaryType;
            }
        }


        /// <summary>
        /// False when there is no current purchases bill type; otherwise true when that bill type
        /// has a TypeNone print design.
        /// </summary>
        public bool IsExistMainCopyForPurchaseSalesType
        {
            get
            {

                if (_inMemoryDataRepository.CurrentPurchasesBillType == null)
                    return false;

                var PrintDesigns = _inMemoryDataRepository
                    .GetRelatedPrintDesignByType(_inMemoryDataRepository.CurrentPurchasesBillType.GUID, CustomePrintDesignType.TypeNone);

                if (PrintDesigns != null)
                    return true;
                else
                    return false;
            }
            set
            {
                SetProperty(ref _isExistMainCopyForPurchaseSalesType, value);
                _stationPrinterSetting.IsExistMainCopyForReturnPurchaseSalesType = _isExistMainCopyForPurchaseSalesType;

            }
        }
        /// <summary>
        /// A read-only pass-through to the private setting object; nothing in this view model
        /// assigns it.
        /// </summary>
        public int  PrinterOrderBy
        {
            get { return _stationPrinterSetting.PrinterOrderBy; }
        }
        /// <summary>
        /// False when there is no current purchases-return bill type; otherwise true when that bill
        /// type has a TypeNone print design.
        /// </summary>
        public bool IsExistMainCopyForReturnPurchaseSalesType
        {
            get
            {
                if (_inMemoryDataRepository.CurrentPurchasesReturnBillType == null)
                    return false;

                var PrintDesigns = _inMemoryDataRepository
                    .GetRelatedPrintDesignByType(_inMemoryDataRepository.CurrentPurchasesReturnBillType.GUID, CustomePrintDesignType.TypeNone);
                
                if (PrintDesigns != null)
                    return true;
                else
                    return false;
            }
            set
            {
                SetProperty(ref _isExistMainCopyForReturnPurchaseSalesType, value);
                _stationPrinterSetting.IsExistMainCopyForReturnPurchaseSalesType = IsExistMainCopyForReturnPurchaseSalesType;

            }
        }
        public List<StationPrinterAdditionalCopyViewModel> AdditionalCopies
        {
            get { return additionalCopies; }
            set { SetProperty(ref additionalCopies, value); }
        }

        /// <summary>
        /// True only when the child list exists and holds at least one entry; the AdditionalCopies
        /// setter raises no notice for this property.
        /// </summary>
        public bool HasAdditionalCopies
        {
            get
            {
                 bool result = false;

                if (additionalCopies!=null && additionalCopies.Count > 0)
                      result = true;

                return result;
            }
        }
        /// <summary>
        /// Connection info used by PrinterName; a plain auto-property, so assigning it later raises
        /// no notice for PrinterName.
        /// </summary>
        public DeviceConnectionInformation deviceConnectionInfo { get; set; }

        /// <summary>
        /// Restores this cell's default list colours from the shared resource dictionary.
        /// </summary>
        public override void Reset()
        {
            BackgroundColor = ApplicationResourceDictionary.ListItemBackgroundColor;
            TextColor = ApplicationResourceDictionary.ListItemTextColor;
            SecondaryTextColor = ApplicationResourceDictionary.LightBlue;
        }

        /// <summary>
        /// For each child copy, finds the repository setting whose AdditionalCopyPSGUID equals the
        /// child's header GUID. It copies the child's IsUsed into UsedByPOSPrinter and saves that
        /// setting, and children with no match are skipped. Afterwards the whole related-settings
        /// collection goes to the bulk state update, even when there are no children.
        /// </summary>
        public async Task UpdateAdditionalCopyPrintState()
        {
          
            if (AdditionalCopies != null && AdditionalCopies.Count>0)
            {
                foreach (StationPrinterAdditionalCopyViewModel item in AdditionalCopies)
                {
                    // FirstOrDefault takes only the first match, so if several settings share one
                    // header GUID only the first is changed and saved.
                    var additionalCopy = _inMemoryDataRepository.RelatedAdditionalCopyPrintSettings.FirstOrDefault(setting => setting.AdditionalCopyPSGUID == item.AdditionalCopyPrintSettingHeaderGUID);
                    if (additionalCopy != null)
                    {
                        additionalCopy.UsedByPOSPrinter = item.IsUsed;
                        await AdditionalCopyPrintSettingsService.Update(additionalCopy);
                    }
                }
            }

            // ToList passes the service a new list of the collection's items, including settings
            // that no child matched.
            await AdditionalCopyPrintSettingService.UpdateAdditionalCopyPrintState(_inMemoryDataRepository.RelatedAdditionalCopyPrintSettings.ToList());
        }

        #endregion Methods
    }
}
