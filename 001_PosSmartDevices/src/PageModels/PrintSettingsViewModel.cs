/*
 * Backs a printer settings screen. It builds one StationPrinterSettingViewModel per stored station
 * printer setting, reconciles each setting's additional-copy entries against the additional-copy
 * headers fetched from InMemoryDataRepository, and selects the first as CurrentPrinter. The add,
 * remove, update and refresh operations go through InMemoryDataRepository and then rerun
 * InitPrinterSettingsModel, so Printers is rebuilt from the repository while IsRefreshing is
 * raised. The Wi-Fi, Bluetooth and Ethernet commands query device lists and write a text summary
 * into PrinterNameInfo. The print-manager flag is mirrored into the shared properties store.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using PosSmartDevices.Data;
using static PosSmartDevices.Data.SqlLiteDataRepository;
using PosSmartDevices.Interfaces;
using PosSmartDevices.Models.PrintDesigns;
using PosSmartDevices.Models.Printing;
using PosSmartDevices.PageModels.Base;
using PosSmartDevices.PageModels.Printing;
using PosSmartDevices.Utilities;
using Xamarin.Forms;
namespace PosSmartDevices.PageModels
{
    public class PrintSettingsViewModel : ViewModelBase
    {
        // Private variable
        private readonly IPropertiesDictionary _properties;
        private bool _printFullCopyUsingPrintMgrUI;
        /// <summary>
        /// The collection bound to the view. After it is first created, rebuilds clear it in place
        /// rather than replace it.
        /// </summary>
        private ObservableCollection<StationPrinterSettingViewModel> printers;
        private StationPrinterSettingViewModel printer;
        private bool isPrinterInfoView;
        private bool isPrintSettingVisible;
        private bool _isRefreshing;
        private string _printerNameInfo;

        #region  Public variables
        public ObservableCollection<StationPrinterSettingViewModel> Printers
        {
            get => printers;
            // Also raises CurrentPrinter, so bindings that read the selection re-evaluate whenever
            // the collection instance is replaced.
            set { SetProperty(ref printers, value); OnPropertyChanged(nameof(CurrentPrinter)); }
        }

        public StationPrinterSettingViewModel CurrentPrinter
        {
            get => printer;
            // Also raises notifications named IsUsed and IsDefault. This class has no such
            // properties, so these reach only bindings that use those names.
            set { SetProperty(ref printer, value); OnPropertyChanged("IsUsed"); OnPropertyChanged("IsDefault"); }
        }

        public bool IsPrinterInfoVisible { get => isPrinterInfoView; set { SetProperty(ref isPrinterInfoView, value); } }
        public bool IsPrintSettingVisible { get => isPrintSettingVisible; set { SetProperty(ref isPrintSettingVisible, value); } }
        #endregion

        #region Command
        public Command OpenCashDrawerCommand { get; set; }
        public Command RefreshCommand { get; set; }

        public Command WifiRefreshCommand { get; set; }

        public Command BluetoothRefreshCommand { get; set; }

        public Command EthernetRefreshCommand { get; set; }

        public bool IsRefreshing { get => _isRefreshing; set { SetProperty(ref _isRefreshing, value); } }
        public string PrinterNameInfo { get => _printerNameInfo; set { SetProperty(ref _printerNameInfo, value); } }

        #endregion

        #region Public interface
        public bool PrintFullCopyUsingPrintMgrUI
        {
            get => _printFullCopyUsingPrintMgrUI;
            set
            {
                SetProperty(ref _printFullCopyUsingPrintMgrUI, value);

                // Writes to the properties store only when the value differs from the stored one.
                // The value is stored in its ToString form, for example "True". Properties are
                // then refetched so InMemoryDataRepository.Properties holds the new value.
                if (_properties.PrintFullCopyUsingPrintMgrUI != value)
                {
                    _properties.Update(Common.Constants.PrintFullCopyWithPrintManagerUI, value.ToString());
                    InMemoryDataRepository.FetchProperties();
                }
            }
        }
        public double EntryFontSize { get; set; }
        public double LabelFontSize { get; set; }
        #endregion

        #region Constructor
        public PrintSettingsViewModel()
        {
            _properties = InMemoryDataRepository.Properties;
            // Assigned to the field rather than the property, so construction does not go through
            // the setter's store update.
            _printFullCopyUsingPrintMgrUI = _properties.PrintFullCopyUsingPrintMgrUI;
            IsPrintSettingVisible = true;
            IsPrinterInfoVisible = false;
            EntryFontSize = ApplicationResourceDictionary.LargeFontSize; LabelFontSize = ApplicationResourceDictionary.MediumFontSize;
            // Fills Printers and sets CurrentPrinter from the repository's current settings before
            // the commands are created.
            InitPrinterSettingsModel();
            //fill the wifi,bluetooth and ethernet printerlist
            WifiRefreshCommand = new Command(OnPrintersWifiRefresh);
            BluetoothRefreshCommand = new Command(OnPrintersBluetoothRefresh);
            EthernetRefreshCommand = new Command(OnPrintersEthernetRefresh);
            OpenCashDrawerCommand = new Command(OnOpenCashDrawer);
        }
        #endregion
        #region On Open Cash Drawer
        // Open Cash Drawer
        public async void OnOpenCashDrawer()
        {
            bool printStatus = false;
            // A new PrintManager is created over the shared repository for each request, and the
            // drawer-open call is awaited.
            PrintManager printMgr = new PrintManager(InMemoryDataRepository);
            printStatus = await printMgr.OpenCashDrawer();
        }
        #endregion
        #region Update All Printer
        /// <summary>
        /// Clears IsDefault on every other printer marked default and saves each one, so
        /// CurrentPrinter is left as the only default. For example, with A default, B default and
        /// current, and C not default, only A is changed and saved. CurrentPrinter must be non-null
        /// here.
        /// </summary>
        public void UpdateAllDefaultPrinter()
        {
            var defaultPrinter = Printers.Where(p => p.IsDefault && p.PrinterId != CurrentPrinter.PrinterId);
            if (defaultPrinter != null)
            {
                foreach (var printer in defaultPrinter)
                {
                    printer.IsDefault = false;
                    PrinterSettingService.UpdatePrintSettings(printer.GetStationPrinterSetting());
                }
            }
        }
        #endregion

        #region Wrapper line
        /// <summary>
        /// Asks the repository singleton to rediscover printers and then rebuilds Printers. If an
        /// exception is caught, false is returned. Because IsRefreshing is reset in finally, it
        /// drops back to false on either path.
        /// </summary>
        public async Task<bool> OnPrintersRefresh()
        {
            var result = false;
            try
            {
                IsRefreshing = true;
                result = await InMemoryDataRepository.GetInMemoryDataRepository().RefreshPrinters();
                InitPrinterSettingsModel();
            }
            catch (Exception ex)
            {
            }
            finally
            {
                IsRefreshing = false;
            }
            return result;
        }

        #region On Add printer
        /// <summary>
        /// Adds the device through the repository and then rebuilds Printers, so the new entry
        /// appears with its reconciled additional copies.
        /// </summary>
        public async Task<bool> OnAddPrinter(DeviceConnectionInformation printerDevice)
        {
            var result = false;
            try
            {
                IsRefreshing = true;
                result = await InMemoryDataRepository.AddPrinter(printerDevice);
                InitPrinterSettingsModel();
            }
            catch (Exception ex)
            {
            }
            finally
            {
                IsRefreshing = false;
            }
            return result;
        }
        #endregion
        #region On Remove Printer
        /// <summary>
        /// Synchronous counterpart of the add: deletes the device's entry, rebuilds Printers, and
        /// returns false if the delete throws.
        /// </summary>
        public bool OnRemovePrinter(DeviceConnectionInformation printerDevice)
        {
            var result = false;
            try
            {
                IsRefreshing = true;
                result = InMemoryDataRepository.DeletePrinter(printerDevice);
                InitPrinterSettingsModel();
            }
            catch (Exception ex)
            {
            }
            finally
            {
                IsRefreshing = false;
            }
            return result;
        }
        #endregion
        /// <summary>
        /// Replaces a printer by deleting the old connection entry and then adding the new one. The
        /// delete result is overwritten, so the value returned is the add's result, or false if
        /// either step throws.
        /// </summary>
        public async Task<bool> OnUpdatePrinter(DeviceConnectionInformation originalPrinterDevice, DeviceConnectionInformation printerDevice)
        {
            var result = false;
            try
            {
                IsRefreshing = true;
                result = InMemoryDataRepository.DeletePrinter(originalPrinterDevice);
                result = await InMemoryDataRepository.AddPrinter(printerDevice);
                InitPrinterSettingsModel();
            }
            catch (Exception ex)
            {
            }
            finally
            {
                IsRefreshing = false;
            }
            return result;
        }
        #endregion

        #region OnPrinterWifiRefresh
        /// <summary>
        /// Appends one Name/IpAddress/MacAddress/Port segment for each printer found. A null or
        /// empty list produces the text "No printer found".
        /// </summary>
        async void OnPrintersWifiRefresh()
        {
            string printernameList = string.Empty;
            var printerList = await InMemoryDataRepository.GetWifiPrinterList();
            if (printerList != null && printerList.Count > 0)
            {
                foreach (DeviceConnectionInformation printer in printerList)
                {
                    printernameList += "Name:" + printer.Name + "--- IpAddress" + printer.IpAddress + "--- MacAddress" + printer.MacAddress + "--- Port" + printer.PortNumber;
                }
            }
            else
                printernameList = "No printer found";
            PrinterNameInfo = printernameList;
        }
        #endregion
        #region OnPrinterBluetoothRefresh
        /// <summary>
        /// Same formatting as the Wi-Fi handler, applied to the Bluetooth device list.
        /// </summary>
        async void OnPrintersBluetoothRefresh()
        {
            string printernameList = string.Empty;
            var printerList = await InMemoryDataRepository.GetBluetoothPrinterList();
            if (printerList != null && printerList.Count > 0)
            {
                foreach (DeviceConnectionInformation printer in printerList)
                {
                    printernameList += "Name:" + printer.Name + "--- IpAddress" + printer.IpAddress + "--- MacAddress" + printer.MacAddress + "--- Port" + printer.PortNumber;
                }
            }
            else
                printernameList = "No printer found";
            PrinterNameInfo = printernameList;
        }
        #endregion
        #region OnPrinterEthernetRefresh
        /// <summary>
        /// Same formatting as the Wi-Fi handler, applied to the Ethernet device list.
        /// </summary>
        async void OnPrintersEthernetRefresh()
        {
            string printernameList = string.Empty;
            var printerList = await InMemoryDataRepository.GetEthernetPrinterList();
            if (printerList != null && printerList.Count > 0)
            {
                foreach (DeviceConnectionInformation printer in printerList)
                {
                    printernameList += "Name:" + printer.Name + "--- IpAddress" + printer.IpAddress + "--- MacAddress" + printer.MacAddress + "--- Port" + printer.PortNumber;
                }
            }
            else
                printernameList = "No printer found";
            PrinterNameInfo = printernameList;
        }
        #endregion

        #region Initialize printer
        /// <summary>
        /// Rebuilds Printers from InMemoryDataRepository.PrinterSettings. Each setting's additional
        /// copies are matched to the header list: a header with no copy gets a new copy with count
        /// 1, a copy whose header no longer exists is deleted from storage and from the list, and
        /// the setting is saved after each kind of change.
        /// </summary>
        private void InitPrinterSettingsModel()
        {
            List<StationPrinterAdditionalCopy> deviceAdditionalCopyList;

            List<StationPrinterSetting> printerList = InMemoryDataRepository.PrinterSettings;
            List<AdditionalCopyPrintSettingHeader> additionalCopyPrintList = InMemoryDataRepository.FetchAdditionalCopyPrintHeader();

            // The collection is created only on the first call. Later calls clear it in place so
            // the view stays bound to the same instance.
            if (Printers == null)
                Printers = new ObservableCollection<StationPrinterSettingViewModel>();
            else if (Printers.Count > 0)
                Printers.Clear();

            // Seeds settings when none are stored. For example, with repository printers Id 3 and
            // Id 7 and no settings, AddPrinter creates two settings, which are then saved in one
            // call.
            if (printerList == null || printerList.Count == 0)
            {
                if (printerList == null)
                    printerList = new List<StationPrinterSetting>();
                var printers = InMemoryDataRepository.Printers;
                foreach (var printer in printers)
                {
                    int printerId = printer.Id;
                    StationPrinterSetting deviceSetting = InMemoryDataRepository.AddPrinter(printer, printerId, true);

                    printerList.Add(deviceSetting);
                }
                PrinterSettingService.SaveAllPrinterSettings(printerList);
            }
            if (printerList != null && printerList.Count > 0)
            {
                foreach (var printer in printerList)
                {
                    deviceAdditionalCopyList = printer.AdditionalCopies;
                    // A null copy list is replaced by an empty list assigned back to the setting,
                    // so the later Add, RemoveAll and Clear calls act on the setting's own list.
                    if (deviceAdditionalCopyList == null)
                        deviceAdditionalCopyList = printer.AdditionalCopies = new List<StationPrinterAdditionalCopy>();
                    if (deviceAdditionalCopyList != null && additionalCopyPrintList != null && additionalCopyPrintList.Count > 0)
                    {
                        // Selects headers that no copy references by GUID. For example, headers H1
                        // and H2 with only a copy for H1 leaves H2. The query is lazy, so both
                        // Count and the loop below evaluate it again.
                        var notFoundAdditionalCopyPrint = additionalCopyPrintList.Where(appAdditionalCopyPrint => !deviceAdditionalCopyList.Any(appPrinterDevice => appPrinterDevice.AdditionalCopyPrintSettingHeaderGUID == appAdditionalCopyPrint.GUID));
                        //if notFoundAdditionalCopyPrint is greater than 0, then add additional printer
                        if (notFoundAdditionalCopyPrint != null && notFoundAdditionalCopyPrint.Count() > 0)
                        {
                            foreach (var additionalModel in notFoundAdditionalCopyPrint)
                            {
                                var additionalCopyModel = new StationPrinterAdditionalCopy()
                                {
                                    GUID = Guid.NewGuid(),
                                    CopyPrintSettingHeaderCount = 1,
                                    StationPrinterSettingsGUID = printer.GUID,
                                    AdditionalCopyPrintSettingHeaderGUID = additionalModel.GUID,
                                };
                                // The header object is attached so the sort below can read
                                // OperationType and Number.
                                additionalCopyModel.AdditionalCopyPrintSettingHeaderModel = additionalModel;
                                // Adds to printer.AdditionalCopies directly; when that list was
                                // null a fresh empty list was assigned to it above.
                                printer.AdditionalCopies.Add(additionalCopyModel);
                            }
                            // Saves once, after all missing copies have been added.
                            PrinterSettingService.UpdatePrintSettings(printer);

                        }
                        //to delete
                        var deleteAdditionalCopyList = deviceAdditionalCopyList.Where(deviceAdditionalCopyPrint => !additionalCopyPrintList.Any(appPrinterDevice => appPrinterDevice.GUID == deviceAdditionalCopyPrint.AdditionalCopyPrintSettingHeaderGUID)).ToList();
                        // Copies whose header GUID is missing from the header list are removed
                        // from storage first, then from the in-memory list, and the setting is
                        // saved.
                        if (deleteAdditionalCopyList != null && deleteAdditionalCopyList.Count() > 0)
                        {
                            var deleteadditionalcopy = printer.AdditionalCopies.Where(pdModel => deleteAdditionalCopyList.Any(pdDeleteModel => pdDeleteModel.AdditionalCopyPrintSettingHeaderGUID == pdModel.AdditionalCopyPrintSettingHeaderGUID)).ToList();
                            PrinterSettingService.DeletePrinterAdditionalCopy(deleteadditionalcopy);
                            printer.AdditionalCopies.RemoveAll(pdModel => deleteAdditionalCopyList.Any(pdDeleteModel => pdDeleteModel.AdditionalCopyPrintSettingHeaderGUID == pdModel.AdditionalCopyPrintSettingHeaderGUID));
                            PrinterSettingService.UpdatePrintSettings(printer);
                        }
                        // Sorts by the header's OperationType and then by Number, but only when
                        // every copy has its header object attached. The sort reads those fields
                        // through the header, so a copy without one would fail; otherwise the
                        // order is left unchanged.
                        if (printer.AdditionalCopies.Count(model => model.AdditionalCopyPrintSettingHeaderModel == null) == 0)
                        {
                            List<StationPrinterAdditionalCopy> listcopy = new List<StationPrinterAdditionalCopy>(printer.AdditionalCopies.OrderBy(model => model.AdditionalCopyPrintSettingHeaderModel.OperationType).ThenBy(cmodel => cmodel.AdditionalCopyPrintSettingHeaderModel.Number));
                            // The sorted copies become a new list instance on the setting.
                            printer.AdditionalCopies = listcopy;
                        }
                    }
                    //none setting from database, 
                    else if (deviceAdditionalCopyList != null && (additionalCopyPrintList == null || additionalCopyPrintList.Count == 0))
                    {
                        // When no headers exist, every copy is removed and the setting is saved.
                        printer.AdditionalCopies.Clear();
                        PrinterSettingService.UpdatePrintSettings(printer);
                    }
                    // Each setting is wrapped only after its copy list has been reconciled and
                    // saved.
                    Printers.Add(new StationPrinterSettingViewModel(printer));
                }

            }
            // Selects the first printer, or null when there are none. The setter then raises the
            // IsUsed and IsDefault notifications as well.
            CurrentPrinter = (Printers == null ||  Printers.Count == 0)?null : Printers[0];
        }
        #endregion
    }
}
