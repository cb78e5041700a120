/*
 * Holds the working state of one point-of-sale station in one shared instance: its POS card, user,
 * shift, options, currencies, bank cards, printers and print designs. Synchronization copies the
 * station's data from the remote services into SQLite. xFetchPosCardInfo fetches the card, clears
 * the local tables and then calls SyncDataFromWebServiceToSqlLite, which moves a progress dialog
 * forward as it goes. KeepProprtiesInMemory then reloads everything from SQLite through
 * FetchDataFromSqlLite and copies the connection settings into Common.Configuration. The printer
 * methods find devices through a PrinterController and keep the Printers and PrinterSettings lists
 * matched with their SQLite tables.
 */
namespace PosSmartDevices.Data
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading.Tasks;
    using Acr.UserDialogs;
    using FFImageLoading;
    using Models;
    using Interfaces;
    using PosSmartDevices.Common;
    using SQLite;
    using SqlLite;
    using Xamarin.Forms;
    using PageModels;
    using Utilities;
    using Extenstions;
    using Resources;
    using Printing;
    using System.IO;
    using System.Collections;
    using System.Threading;
    using Syncfusion.Data.Extensions;
    using Services.RemoteServices;
    using Services.SqlLiteServices;
    using PosSmartDevices.Models.ShopModels;
    using PosSmartDevices.Models.Printing;
    using PosSmartDevices.Models.PrintDesigns;
    using Enum;
    #endregion

    #region Class InMemoryDataRepository

    /// <summary>
    /// Most members are public and can be changed, and many Fetch methods read CurrentPosCard.Guid.
    /// The card must therefore be loaded, through FetchPosCard or a sync, before FetchBillType,
    /// FetchPrintDesigns, FetchCodingInfo or FetchDataFromSqlLite run.
    /// </summary>
    public class InMemoryDataRepository
    {
        #region Fields

        /// <summary>
        /// Gets or sets an instance of <see cref="InMemoryDataRepository"/> Class.
        /// </summary>
        private static InMemoryDataRepository _inMemoryDataRepository;

        /// <summary>
        /// Exchange Transaction info object
        /// </summary>
        public ExchangeTransactionViewModel ExchangeTransaction;

        public bool ManuelBarcodeIsEnable = false;
        #endregion

        #region Properties
        public bool IsNavigatingToUWPPrint { get; set; }

        /// <summary>
        /// Holds the message of the last exception caught by FetchPosCardInfo. A later call that
        /// succeeds does not clear it, so check the return value before reading this.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Creates the instance on the first call and returns that same object on every later call.
        /// Its properties therefore act as state shared by every caller of this accessor.
        /// </summary>
        public static InMemoryDataRepository GetInMemoryDataRepository()
        {
            return _inMemoryDataRepository ?? (_inMemoryDataRepository = new InMemoryDataRepository());
        }

        /// <summary>
        /// Gets or sets exchange Options options.
        /// </summary>
        public ExchangeRateOptions ExchangeOptions { get; set; }

        /// <summary>
        /// Gets or sets Report Permissions options.
        /// </summary>
        public ReportPermissions ReportPermissionsOptions { get; set; }

        /// <summary>
        /// Gets or sets Other Options.
        /// </summary>
        public List<Models.Options> Options { get; set; }
        
        /// <summary>
        /// Gets or sets current device info.
        /// </summary>
        public DeviceInfo CurrentDeviceInfo { get; set; }

        /// <summary>
        /// Gets or sets Sales Return Options options.
        /// </summary>
        public ReturenedSalesOptions ReturenedSalesOptions { get; set; }

        /// <summary>
        /// Gets or sets orders options.
        /// </summary>
        public OrdersOptions OrdersOptions { get; set; }

        /// <summary>
        /// Gets or sets current printer setting.
        /// </summary>
        public List<RelatedAdditionalCopyPrintSetting> RelatedAdditionalCopyPrintSettings { get; set; }

        /// <summary>
        /// Gets or sets station return coupon settings .
        /// </summary>
        public List<StationReturnCouponSetting> StationReturnCouponSettings { get; set; }

        /// <summary>
        /// Gets or sets current ticket info.
        /// </summary>
        public TicketViewModel CurrentTicket { get; set; }

        /// <summary>
        /// Gets or sets current Shift info.
        /// </summary>
        public Shift CurrentShift { get; set; }

        /// <summary>
        /// Gets or sets active POS card object.
        /// </summary>
        public PosCard CurrentPosCard { get; set; }

        /// <summary>
        /// Gets or sets current user.
        /// </summary>
        public PosEmployee CurrentUser { get; set; }

        /// <summary>
        /// Gets or sets the CurrentSaleBillType.
        /// </summary>
        public BillType CurrentSalesBillType { get; set; }

        /// <summary>
        /// Gets or sets the CurrentSaleReturnBillType.
        /// </summary>
        public BillType CurrentSalesReturnBillType { get; set; }

        /// <summary>
        /// Gets or sets the CurrentPurchaseBillType.
        /// </summary>
        public BillType CurrentPurchasesBillType { get; set; }

        /// <summary>
        /// Gets or sets the CurrentPurchaseReturnBillType.
        /// </summary>
        public BillType CurrentPurchasesReturnBillType { get; set; }

        /// <summary>
        /// Gets or sets properties dictionary.
        /// </summary>
        public IPropertiesDictionary Properties { get; set; }

        /// <summary>
        /// Gets or sets Currencies.
        /// </summary>
        public List<CurrencyItem> Currencies { get; set; }

        /// <summary>
        /// Gets or sets Bankcards.
        /// </summary>
        public List<BankCard> Bankcards { get; set; }

        /// <summary>
        /// Gets or sets RelatedPrintDesigns.
        /// </summary>
        public List<RelatedPrintDesign> RelatedPrintDesigns { get; set; }

        /// <summary>
        /// Gets or sets PrintDesignsType.
        /// </summary>
        public List<PrintDesignsType> PrintDesignsType { get; set; }
        /// <summary>
        /// Gets or sets the app SuperVisors.
        /// </summary>
        public List<PosEmployee> SuperVisors { get; set; }
        /// <summary>
        /// Gets or sets customer table fields.
        /// </summary>
        public List<LocalTableField> CustomerTableFields { get; set; }

        public List<OperationPermission> OperationPermissions { get; set; }

        /// <summary>
        /// Gets current station return coupon
        /// </summary>
        public StationReturnCouponSetting ReturnCouponSettings
        {
            get
            {
                // Returns null when the settings list has not been loaded. Otherwise it returns
                // the first entry of type Coupon, or null when there is none. With several Coupon
                // entries, only the first one in list order is used.
                return this.StationReturnCouponSettings == null ? null : this.StationReturnCouponSettings.FirstOrDefault(r => r.Type == CouponType.Coupon);
            }
        }

        /// <summary>
        /// Gets current station return card
        /// </summary>
        public StationReturnCouponSetting ReturnCardSettings
        {
            get
            {
                // Follows the same rule as ReturnCouponSettings but picks the first entry of type
                // Card. It gives null both when the list is missing and when no Card entry exists.
                return this.StationReturnCouponSettings == null ? null : this.StationReturnCouponSettings.FirstOrDefault(r => r.Type == CouponType.Card);
            }
        }

        /// <summary>
        /// Set from the local currencies table by SyncCurrenciesRegularly and by FetchCurrencies,
        /// each time right after the currency list itself is replaced.
        /// </summary>
        public CurrencyItem DefaultCurrencyItem { get; set; }
        /// <summary>
        /// Loaded from the stored default setting by FetchAllPrinterSetting. LoadPrinters resets it
        /// to the first setting flagged IsDefault, or to null when no setting is flagged.
        /// </summary>
        public StationPrinterSetting MainPrinter { get; set; }

        /// <summary>
        /// Kept beside Printers: a setting belongs to the printer whose Id equals its PrinterId.
        /// RefreshPrinters, DeletePrinter and both AddPrinter overloads call methods on this list
        /// directly, so it must already be loaded (FetchAllPrinterSetting) or created
        /// (LoadPrinters).
        /// </summary>
        public List<StationPrinterSetting> PrinterSettings { get; set; }
        /// <summary>
        /// Each entry's Id is its place in the list when it was added (count plus one). That Id is
        /// what links it to PrinterSettings and to the stored printer row.
        /// </summary>
        public List<DeviceConnectionInformation> Printers { get; set; }
        public PrinterStatus MainPrinterStatus { get; set; }
        /// <summary>
        /// Created on demand by InitPrintManager. ConnectPrinters sets it back to null when no
        /// connection of any kind is found, so the next printer call builds a new controller.
        /// </summary>
        public PrinterController PrinterManager = null;

        public CodingInfoModel CodingInfo { get; set; }
        public ShopInfo ShopInfo { get; set; }

        #endregion

        #region Public Methods

        #region Synchronization
        /// <summary>
        /// Base number of progress steps in a sync. UpdateSyncProgressBarState divides 100 by this
        /// value to get the percent each step adds.
        /// </summary>
        private int totalItemsToSync = 8;
        /// <summary>
        /// Adds to the field's current value, one count per step the checked option brings: groups
        /// bring three, the other options one each. With every option checked the total is 8 + 3 +
        /// 6 = 17, so each step adds 100 / 17 = 5 percent.
        /// </summary>
        private void SetTotalItemsToSync(SynchronizationOptions synchronizationOptions)
        {
            if (synchronizationOptions.IsGroupsChecked)
                totalItemsToSync += 3;
            if (synchronizationOptions.IsMaterialImageChecked)
                totalItemsToSync += 1;
            if (synchronizationOptions.IsCustomersChecked)
                totalItemsToSync += 1;
            if (synchronizationOptions.IsAccountsChecked)
                totalItemsToSync += 1;
            if (synchronizationOptions.IsExchangeChecked)
                totalItemsToSync += 1;
            if (synchronizationOptions.IsPrintChecked)
                totalItemsToSync += 1;
            if (synchronizationOptions.IsSpecialOffersChecked)
                totalItemsToSync += 1;
        }

        /// <summary>
        /// Assigned only when special offers are synchronized. It then holds the result of
        /// NotifyifNewSpecialOffersAdded, and otherwise keeps its earlier value.
        /// </summary>
        public bool SpecialOfferAdded { get; set; } = false;
        /// <summary>
        /// Lets SyncManager run the whole station sync, then reloads the in-memory state from
        /// SQLite when a card was found. Exceptions are saved in ErrorMessage. If the reload throws
        /// after the sync returned true, the method still returns true with ErrorMessage set.
        /// </summary>
        public async Task<bool> FetchPosCardInfo(string deviceId, string server, string port, SynchronizationOptions synchronizationOptions)
        {
            var posCardFound = false;
            var syncManager = new SyncManager();
            try
            {
                posCardFound = await syncManager.SyncPOSStationData(deviceId, server, port, synchronizationOptions);


                if (posCardFound)
                {
                    // The card must be loaded first, because KeepProprtiesInMemory calls fetches
                    // that read CurrentPosCard.Guid.
                    FetchPosCard();
                    KeepProprtiesInMemory();
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
            }

            return posCardFound;
        }

        /// <summary>
        /// Fetch POS card from remote DB and save it in Sqlite
        /// </summary>
        public async Task<bool> xFetchPosCardInfo(string deviceId, string server, string port, IProgressDialog dialog, SynchronizationOptions synchronizationOptions)
        {
            var posCardFound = false;
            try
            {
                try
                {
                    // Must run before the first UpdateSyncProgressBarState call, so that the step
                    // size is based on the options checked for this run.
                    SetTotalItemsToSync(synchronizationOptions);
                    // Makes sure device info is loaded, from SQLite or built from the device,
                    // because its PosStationGuid selects which card to fetch.
                    if (this.CurrentDeviceInfo == null)
                        GetInMemoryDataRepository().GetCurrentDeviceInfo();
                    this.CurrentPosCard = await DataRepository.ShiftService.GetPosCardInfo(this.CurrentDeviceInfo.PosStationGuid);
                    if (this.CurrentPosCard != null)
                        await ImageManager.StoreImagesLocallyAndUpdatePath(new List<ImageLoaderModel>() { this.CurrentPosCard });
                    SyncOpenShiftInfo(this.CurrentPosCard.Guid);
                    UpdateSyncProgressBarState(dialog, AppResources.POSCardSync);
                    // A missing card or an empty card Guid ends the sync here. The finally block
                    // still records the device as not synced.
                    if (this.CurrentPosCard == null || this.CurrentPosCard.Guid == Guid.Empty)
                    {
                        return false;
                    }

                    // When groups are selected, a failed remote price check throws here. The
                    // exception is caught below, so the local tables are not deleted and the
                    // result is false.
                    if (synchronizationOptions.IsGroupsChecked && !await DataRepository.MaterialsService.CheckMatPrices(this.CurrentPosCard.Guid))
                        throw new Exception("Invalid Mat Price");
                    // First: Delete all local tables
                    await SqlLiteDatabase.GetSqlLiteDataBase().DeleteAllTables(synchronizationOptions, this.CurrentPosCard.Guid);

                    // Keep preperties
                    KeepProprtiesInMemory();

                    // The sync's success is the method's result. It is also written into
                    // IsDataSyncCompleted in the finally block.
                    posCardFound = await SyncDataFromWebServiceToSqlLite(this.CurrentPosCard, dialog, synchronizationOptions);
                }
                catch (Exception ex)
                {
                    var message = ex.Message;
                }
            }
            finally
            {
                // Runs on every path, including early returns and caught exceptions. It stores
                // IsDataSyncCompleted together with the device info through InsertOrReplace, so a
                // failed sync marks the device as not synced.
                if (CurrentDeviceInfo != null)
                {
                    this.CurrentDeviceInfo.IsDataSyncCompleted = posCardFound;
                    await SqlLiteDataRepository.DeviceInfoService.InsertOrReplace(this.CurrentDeviceInfo);
                }
            }
            return posCardFound;
        }

        /// <summary>
        /// Calls LoadPrinters, which uses PrinterManager without creating it. ConnectPrinters or
        /// InitPrintManager must therefore have set up the controller first.
        /// </summary>
        public async Task<bool> LoadConnectedPrinters()
        {
            return await LoadPrinters();
        }
        /// <summary>
        /// Copies each kind of station data from a remote service into its SQLite table, in a fixed
        /// order. Bill types, options, salesmen and similar data always sync. Groups, images,
        /// customers, accounts, currencies, print designs and special offers sync only when their
        /// option is checked. Any exception returns false, and the tables written before the
        /// failure keep their data.
        /// </summary>
        private async Task<bool> SyncDataFromWebServiceToSqlLite(PosCard posCard, IProgressDialog dialog, SynchronizationOptions synchronizationOptions)
        {
            var totalPage = 0;
            var pageIndex = 0;
            var totalMaterialCount = 0;
            // Page size for group images and material paging. It is set per platform and defaults
            // to 200.
            var pageSize = GetSyncGroupMaterialPageSize();
            var totalMaterialPageCount = 0;
            var startTime = DateTime.Now;
            var endTime = DateTime.Now;
            // An empty Material used only to supply the materials image folder and as the target
            // for image paths. No material data is stored in it.
            var materialModel = new Material();
            try
            {
                var posGuid = posCard.Guid;

                //Add POSCard object to SQLLite
                await SqlLiteDataRepository.TypesService.Add(posCard);

                //Fetch Users for the specific POS from Web Service
                var users = await DataRepository.UsersService.GetPosUsersAsync(posGuid);
                // The permissions fetched here are stored through their EmployeesPermissions list
                // just below, together with the users fetched above.
                var userPermissions = await DataRepository.EmployeePermissionsService.GetEmployeePermissionsAsync(posGuid);

                //Add Users objects to SQLLite
                await SqlLiteDataRepository.UsersService.AddAll(users);
                await SqlLiteDataRepository.EmployeePermissionsService.AddAll(userPermissions.EmployeesPermissions);
                UpdateSyncProgressBarState(dialog, AppResources.UserSync);

                //Get Bill Types
                await SyncBillTypes(posCard);
                UpdateSyncProgressBarState(dialog, AppResources.BillTypeSync);

                //Get Returened Sales Options
                ReturenedSalesOptions = await DataRepository.OptionsService.GetPosReturnedSalesOptions(posGuid);
                await SqlLiteDataRepository.ReturnedSalesOptionsService.Add(ReturenedSalesOptions);

                //Get Orders Options
                OrdersOptions = await DataRepository.OptionsService.GetOrdersOptions(posGuid);
                // The in-memory OrdersOptions is set even when the service returns null, but only
                // a non-null result is written to SQLite.
                if (OrdersOptions != null)
                    await SqlLiteDataRepository.OptionsService.AddOrdersOptions(OrdersOptions);

                //Fetch Salesmen
                var salesmen = await DataRepository.SalesmenService.GetPosSalesmen(CurrentPosCard.Guid);
                // This and several later calls read CurrentPosCard.Guid rather than posGuid. They
                // name the same card when called from xFetchPosCardInfo, so any other caller must
                // set CurrentPosCard to posCard first.
                await SqlLiteDataRepository.SalesmenService.AddAll(salesmen);

                //Fetch Drivers
                var drivers = await DataRepository.DriversService.GetDriversAsync(CurrentPosCard.Guid);
                await SqlLiteDataRepository.DriversService.AddAll(drivers);

                //Fetch Delivery Areas
                var deliveryAreas = await DataRepository.DeliveryAreasService.GetDeliveryAreasAsync(CurrentPosCard.Guid);
                // Delivery areas are stored only when the service returns a list. A null result
                // leaves the table as the earlier delete left it.
                if (deliveryAreas != null)
                    await SqlLiteDataRepository.DeliveryAreasService.AddDeliveryAreas(deliveryAreas);

                // Sync Cross Sale Materials
                await SyncCrossSaleMaterials(CurrentPosCard.Guid);

                // Sync Up Sale Materials
                await SyncUpSaleMaterials(CurrentPosCard.Guid);

                // Coding info is fetched on every sync. SyncCodingInfo skips an empty Guid or a
                // null result.
                await SyncCodingInfo(CurrentPosCard.Guid);

                TimeSpan timeSpan;
                //Fetch Active Groups
                if (synchronizationOptions.IsGroupsChecked)
                {
                    // Clears the image loader's memory cache before group and material images are
                    // downloaded again, so images already cached in memory are not shown in place
                    // of the new files.
                    ImageService.Instance.InvalidateMemoryCache();

                    var groups = await DataRepository.GroupsService.GetGroupsAsync(posGuid);

                    #region Set resource path images
                    var groupModel = new Group();

                    // The image folder must exist before group images are written into it page by
                    // page.
                    await ImageManager.CreateFolder(groupModel.TargetModelFolder);

                    if (groups != null && groups.Count > 0)
                    {
                        // Works out the number of image pages. For example, 450 groups with a page
                        // size of 200 give ceil(2.25) = 3 pages, stored as indices 0, 1 and 2.
                        totalPage = (int)Math.Ceiling((double)groups.Count / pageSize);
                        pageIndex = 0;

                        while (pageIndex < totalPage)
                        {
                            // The post-increment passes the current index to the call and then
                            // moves to the next page, so the loop ends after the last page.
                            await ImageManager.StoreImagesLocallyAndUpdatePath(groups, posGuid, pageSize, pageIndex++);
                        }
                    }
                    #endregion
                    // Add all not archived groups
                    await SqlLiteDataRepository.GroupsService.AddAll(groups);

                    //Get Collective Groups
                    var collectiveGroups = await DataRepository.CollectiveGroupsService.GetCollectiveGroupsAsync(posGuid);
                    await SqlLiteDataRepository.CollectiveGroupsService.AddAll(collectiveGroups);
                    // Advances the progress dialog once for the groups and collective groups
                    // together.
                    UpdateSyncProgressBarState(dialog, AppResources.GroupSync);


                    #region Add Active Materials

                    //Fetch Materials based on posCard GUID and selected Groups GUIDS
                    pageIndex = 0;
                    startTime = DateTime.Now;
                    endTime = DateTime.Now;
                    // This first material message also adds one progress step. The page messages
                    // after it change only the text.
                    UpdateSyncProgressBarState(dialog, AppResources.MaterialsSync + string.Format(AppResources.SynchronizeMaterialPage, (pageIndex + 1)));
                    // Pages through materials until a page comes back empty. With 450 materials
                    // and a page size of 200, pages 0, 1 and 2 return 200, 200 and 50 rows, and
                    // page 3 returns none. The loop stops there with totalMaterialCount at 450.
                    var materials = await DataRepository.MaterialsService.GetMaterialsAsync(posGuid, pageSize, pageIndex);
                    while (materials.Count() > 0)
                    {
                        await SqlLiteDataRepository.MaterialsService.AddAll(materials);
                        totalMaterialCount += materials.Count;
                        // The page is emptied after it is stored, and the variable then takes the
                        // next page's result.
                        materials.Clear();
                        pageIndex++;
                        // Passes false for the percent, so the material pages together use only
                        // the single step added above.
                        UpdateSyncProgressBarState(dialog, AppResources.MaterialsSync + string.Format(AppResources.SynchronizeMaterialPage, (pageIndex + 1)), false);

                        materials = await DataRepository.MaterialsService.GetMaterialsAsync(posGuid, pageSize, pageIndex);
                    }
                    endTime = DateTime.Now;
                    timeSpan = endTime - startTime;
                    #endregion

                    #region Add Active Materials Barcodes
                    //Fetch Materials barcodes
                    var materialsBarcodes = await DataRepository.MaterialBarcodesService.GetMaterialsBarcodesAsync(posGuid);
                    // Barcodes are fetched for the whole station at once, not page by page like
                    // the materials.
                    await SqlLiteDataRepository.MaterialBarcodesService.AddAll(materialsBarcodes);
                    UpdateSyncProgressBarState(dialog, AppResources.MaterialsSync);
                    #endregion
                }
                #region Start - Sync Materials Images

                if (synchronizationOptions.IsMaterialImageChecked)
                {
                    // When materials were not fetched in this run, the count comes from the local
                    // table, using the "GROUP" argument as written, so that images can still be
                    // paged.
                    if (totalMaterialCount == 0)
                    {
                        totalMaterialCount = SqlLiteDataRepository.MaterialsService.GetMaterialCount("GROUP");
                    }
                    // Falls back to the platform page size if the size is not positive, so the
                    // division below never uses zero.
                    if (pageSize <= 0)
                    {
                        pageSize = GetSyncGroupMaterialPageSize();
                    }

                    totalMaterialPageCount = 0;
                    // For example, 450 materials with a page size of 200 give 3. Because the loop
                    // uses <=, it runs four times (indices 0 to 3), and the label shows pages 1 to
                    // 4 of 4.
                    totalMaterialPageCount = (int)Math.Ceiling((double)totalMaterialCount / pageSize);
                    pageIndex = 0;
                    startTime = DateTime.Now;
                    endTime = DateTime.Now;
                    while (pageIndex <= totalMaterialPageCount)
                    {
                        var imageStartTime = DateTime.Now;
                        var imageEndTime = DateTime.Now;
                        imageStartTime = DateTime.Now;
                        // Only the first image page adds a progress step. The later pages update
                        // the text alone, so the image sync counts as one step.
                        if (pageIndex == 0)
                            UpdateSyncProgressBarState(dialog, AppResources.MaterialsImageSync + string.Format(AppResources.SynchronizeMaterialImagePage, (pageIndex + 1), (totalMaterialPageCount + 1)), true);
                        else
                            UpdateSyncProgressBarState(dialog, AppResources.MaterialsImageSync + string.Format(AppResources.SynchronizeMaterialImagePage, (pageIndex + 1), (totalMaterialPageCount + 1)), false);
                        await ImageManager.StoreImagesLocallyAndUpdatePath(materialModel, posGuid, pageSize, pageIndex++);
                        imageEndTime = DateTime.Now;
                        var imageTimeSpan = imageEndTime - imageStartTime;
                    }
                    endTime = DateTime.Now;
                    timeSpan = endTime - startTime;
                    // Runs after every image page has been handled, so materials get a default
                    // image path in place of any missing images.
                    await ImageManager.SetDefaultImagePath(materialModel);
                }
                // Groups were synced but their images were not, so the folder is created if it is
                // missing and materials still get default image paths. An exception from the
                // folder check is written to debug output and skipped.
                if (synchronizationOptions.IsGroupsChecked && !synchronizationOptions.IsMaterialImageChecked)
                {

                    try
                    {
                        var isExist = await ImageManager.IsFolderExist(materialModel.TargetModelFolder);
                        if (!isExist)
                            await ImageManager.CreateFolder(materialModel.TargetModelFolder);
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine("ImageManager : Directory already exist");
                    }
                    await ImageManager.SetDefaultImagePath(materialModel);
                }
                #endregion

                #region Customers Synchronization
                // Areas, cities and countries are stored before customers and suppliers, and
                // addresses after them. Customer images and the progress step run only when there
                // are customers. Suppliers are fetched and stored whether or not any customers
                // came back.
                if (synchronizationOptions.IsCustomersChecked)
                {
                    await SyncAreas(CurrentPosCard.Guid);
                    await SyncCities(CurrentPosCard.Guid);
                    await SyncCountries(CurrentPosCard.Guid);
                    //Fetch Customers and Suppliers based on POSCard GUID
                    var customers = await DataRepository.CustomersService.GetCustomersAsync(CurrentPosCard.Guid);
                    if (customers != null && customers.Count > 0)
                    {
                        await ImageManager.StoreImagesLocallyAndUpdatePath(customers);
                        await SqlLiteDataRepository.CustomersService.AddAllCustomers(customers);
                        UpdateSyncProgressBarState(dialog, AppResources.CustomersSync);
                    }

                    var suppliers = await DataRepository.CustomersService.GetSuppliersAsync(CurrentPosCard.Guid);
                    await ImageManager.StoreImagesLocallyAndUpdatePath(suppliers);
                    await SqlLiteDataRepository.CustomersService.AddAllSuppliers(suppliers);
                    await SyncCustomerAddresses(CurrentPosCard.Guid);
                    await SyncSuppliersAddresses(CurrentPosCard.Guid);

                }
                #endregion

                #region Accounts Synchronization
                // Each account GUID on the card is optional. Central, expense and income accounts
                // load their child accounts. Credit and debit accounts load credit or debit
                // children for this card, and the debit ones also need AllowDebitAcc. The card's
                // parent accounts are always added at the end.
                if (synchronizationOptions.IsAccountsChecked)
                {
                    //Fetch POS Main Accounts
                    if (!CurrentPosCard.CentralAccGUID.IsNullOrEmpty())
                    {
                        //Account Mode -- Main
                        var centralAccountChildren = await DataRepository.AccountsService.GetPosChildrenAccounts(CurrentPosCard.CentralAccGUID.Value);
                        await SqlLiteDataRepository.AccountsService.AddAll(centralAccountChildren);
                    }

                    //Fetch POS Credit Account
                    if (!CurrentPosCard.CreditAccGUID.IsNullOrEmpty())
                    {
                        //Account Mode -- CreditDebit
                        var creditAccountChildren = await DataRepository.AccountsService.GetPosCreditOrDebitAccountsChildren(CurrentPosCard.CreditAccGUID.Value, CurrentPosCard.Guid);
                        await SqlLiteDataRepository.AccountsService.AddAll(creditAccountChildren);
                    }

                    //Fetch POS Debit Account
                    if (!CurrentPosCard.DebitAccGUID.IsNullOrEmpty() && CurrentPosCard.AllowDebitAcc)
                    {
                        //Account Mode -- CreditDebit
                        var debitAccountChildren = await DataRepository.AccountsService.GetPosCreditOrDebitAccountsChildren(CurrentPosCard.DebitAccGUID.Value, CurrentPosCard.Guid);
                        await SqlLiteDataRepository.AccountsService.AddAll(debitAccountChildren);
                    }

                    //Fetch POS Expense Account
                    if (!CurrentPosCard.ExpenseAccGUID.IsNullOrEmpty())
                    {
                        //Account Mode -- Main
                        var expenseAccountChildren = await DataRepository.AccountsService.GetPosChildrenAccounts(CurrentPosCard.ExpenseAccGUID.Value);
                        await SqlLiteDataRepository.AccountsService.AddAll(expenseAccountChildren);
                    }

                    //Fetch POS Income Account
                    if (!CurrentPosCard.IncomeAccGUID.IsNullOrEmpty())
                    {
                        //Account Mode -- Main
                        var incomeAccountChildren = await DataRepository.AccountsService.GetPosChildrenAccounts(CurrentPosCard.IncomeAccGUID.Value);
                        await SqlLiteDataRepository.AccountsService.AddAll(incomeAccountChildren);
                    }

                    #region Get Parent Accounts
                    //Get POS Parent Accounts
                    var posAccounts = await DataRepository.AccountsService.GetPosAccounts(posGuid);
                    await SqlLiteDataRepository.AccountsService.AddAll(posAccounts);
                    UpdateSyncProgressBarState(dialog, AppResources.AccountsSync);
                    #endregion
                }
                #endregion

                #region Currency Synchronization
                // SyncCurrenciesRegularly returns early when the service is unreachable. Currency
                // accounts are still fetched after that, and that fetch may throw and end the
                // sync.
                if (synchronizationOptions.IsExchangeChecked)
                {
                    //Fetch Currencies
                    await SyncCurrenciesRegularly();
                    //Get Currencies Accounts
                    await AddCurrencyAccountsAsync();
                    UpdateSyncProgressBarState(dialog, AppResources.CurrencySync);
                }
                #endregion

                #region Print Synchronization
                // Print designs, the related additional copy settings and the design types are
                // each stored in memory as well as in SQLite, so print lookups work straight after
                // sync. The design types are added through a call that is not awaited.
                if (synchronizationOptions.IsPrintChecked)
                {
                    //Get Print Designs
                    RelatedPrintDesigns = await DataRepository.PrintDesignService.GetRelatedPrintDesignsAsync(posGuid);
                    await SqlLiteDataRepository.RelatedPrintDesignService.AddRelatedPrintDesign(RelatedPrintDesigns);
                    UpdateSyncProgressBarState(dialog, AppResources.PrintDesignsSync);

                    //Get related Additional Copy Print Settings
                    RelatedAdditionalCopyPrintSettings = await DataRepository.AdditionalCopyPrintSettingService.GetRelatedRelatedAdditionalCopyPrintSettingsAsync(posGuid);
                    await SqlLiteDataRepository.AdditionalCopyPrintSettingsService.AddRelatedAdditionalCopyPrintSetting(RelatedAdditionalCopyPrintSettings);
                    UpdateSyncProgressBarState(dialog, AppResources.CustomizedCopyPrintSettings);

                    //Get Print Design Types
                    PrintDesignsType = await DataRepository.PrintDesignService.GetPrintDesignsTypeAsync();
                    SqlLiteDataRepository.RelatedPrintDesignService.AddAllPrintDesignsType(PrintDesignsType);
                }
                #endregion

                //Get Bank cards
                Bankcards = await DataRepository.BankCardsService.GetRelatedBankCards(posGuid);
                // Bank card images are stored locally before the cards are saved, so that the
                // saved rows carry the local image paths.
                await ImageManager.StoreImagesLocallyAndUpdatePath(Bankcards);
                await SqlLiteDataRepository.BankCardsService.AddAll(Bankcards);


                //Fetch Options
                Options = await DataRepository.OptionsService.GetOptions(posGuid);
                // SetOptions reads the Options list set here later in this method. It is filled
                // before that point and is also saved to SQLite.
                await SqlLiteDataRepository.OptionsService.AddAll(Options);

                //Fetch CustomerTableFields
                var customerTableFields = await DataRepository.TableFieldsService.GetTableFldsName();

                await SqlLiteDataRepository.TableFieldsService.AddCustomerTableFields(customerTableFields);
                // The option and table-field steps together advance the progress dialog once.
                UpdateSyncProgressBarState(dialog, AppResources.OptionsSync);

                //Get Station Return Coupon Settings
                StationReturnCouponSettings = await DataRepository.StationReturnCouponSettingsService.GetRelatedReturnCouponSettings(posGuid);
                // Replaces the in-memory return coupon settings. ReturnCouponSettings and
                // ReturnCardSettings read them at once.
                await SqlLiteDataRepository.StationReturnCouponSettingsService.AddAll(StationReturnCouponSettings);

                #region Start - Sync Special Offers
                // Special offers are saved to SQLite, SpecialOfferAdded records whether any new
                // offer was added, and then the remote service is told which offers were synced
                // for this station.
                if (synchronizationOptions.IsSpecialOffersChecked)
                {
                    var SpecialOffers = await DataRepository.SpecialOfferService.GetRelatedSpecialOffer(posGuid);
                    SqlLiteDataRepository.SpecialOffersService.AddSpecialOffers(SpecialOffers);
                    UpdateSyncProgressBarState(dialog, AppResources.SpecialOffersSync); 
                    SpecialOfferAdded = SqlLiteDataRepository.SpecialOffersService.NotifyifNewSpecialOffersAdded();
                    await DataRepository.SpecialOfferService.UpdateOfferSyncState(SpecialOffers, posGuid);
                }
                #endregion

                //Fetch SuperVisors
                SuperVisors = await DataRepository.UsersService.GetSuperVisors(posGuid);

                var superVisorsPermissions = await DataRepository.EmployeePermissionsService.GetSuperVisorPermissionAsync(posGuid);

                //Add Users objects to SQLLite
                await SqlLiteDataRepository.UsersService.AddAll(SuperVisors);
                // Supervisors go into the same users table as the station's users, and their
                // permissions come from the SuperVisorsPermissions list of the result.
                await SqlLiteDataRepository.EmployeePermissionsService.AddAll(superVisorsPermissions.SuperVisorsPermissions);

                //Set properties For App
                SetOptions();
                UpdateSyncProgressBarState(dialog, AppResources.UserSync);

                //Add Mat Segmentation
                var segmentList = await DataRepository.MatSegService.GetSegmentList(posGuid);
                // Each of the five segmentation lists is written only when it has entries. Null or
                // empty results leave that table untouched.
                if (segmentList != null && segmentList.Count > 0)
                    await SqlLiteDataRepository.SegmentService.AddAll(segmentList);

                var segmentElementList = await DataRepository.MatSegService.GetSegmentElementsList(posGuid);
                if (segmentElementList != null && segmentElementList.Count > 0)
                    await SqlLiteDataRepository.SegmentElementService.AddAll(segmentElementList);

                var materialSegmentsList = await DataRepository.MatSegService.GetMaterialSegmentsList(posGuid);
                if (materialSegmentsList != null && materialSegmentsList.Count > 0)
                    await SqlLiteDataRepository.MaterialSegmentService.AddAll(materialSegmentsList);

                var materialSegmentElementsList = await DataRepository.MatSegService.GetMaterialSegmentElementsList(posGuid);
                if (materialSegmentElementsList != null && materialSegmentElementsList.Count > 0)
                    await SqlLiteDataRepository.MaterialSegmentElementService.AddAll(materialSegmentElementsList);

                var materialElementsList = await DataRepository.MatSegService.GetMaterialElementsList(posGuid);
                if (materialElementsList != null && materialElementsList.Count > 0)
                    await SqlLiteDataRepository.MaterialElementService.AddAll(materialElementsList);
                UpdateSyncProgressBarState(dialog, AppResources.MatSegmentationSync);

                var status = await SqlLiteDataRepository.TicketsService.DeleteNewTickets();

                // Because of the integer step size the dialog can stop short of 100. For example,
                // 14 steps of 5 reach 70, so 30 is added here to finish at exactly 100.
                var dialogPercentComplete = dialog.PercentComplete;
                if (dialogPercentComplete < 100)
                {
                    var x = 100 - dialogPercentComplete;
                    dialog.PercentComplete += x;
                }
            }
            catch (Exception ex)
            {
                // Any failure in the steps above ends here with false. Data already written to
                // SQLite stays, and the caller records the device as not synced.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the page size constant for UWP, iOS or Android, and 200 for any other platform.
        /// </summary>
        private int GetSyncGroupMaterialPageSize()
        {
            var pageSize = 200;
            switch (Device.RuntimePlatform)
            {
                case "UWP":
                    pageSize = Common.Constants.PageSizeUWP;
                    break;
                case "iOS":
                    pageSize = Common.Constants.PageSizeIOS;
                    break;
                case "Android":
                    pageSize = Common.Constants.PageSizeAndriod;
                    break;
            }
            return pageSize;
        }
        /// <summary>
        /// Stores the station's cross-sale materials. This runs on every sync, whatever options are
        /// checked.
        /// </summary>
        private async Task SyncCrossSaleMaterials(Guid stationGuid)
        {
            var crossSaleMaterial = await DataRepository.CrossSaleMaterialService.GetCrossSaleMaterialsAsync(stationGuid);
            await SqlLiteDataRepository.CrossSaleMaterialService.AddAll(crossSaleMaterial);
        }

        /// <summary>
        /// Stores the station's up-sale materials. Like cross-sale, this runs on every sync.
        /// </summary>
        private async Task SyncUpSaleMaterials(Guid stationGuid)
        {
            var upSaleMaterial = await DataRepository.UpSaleMaterialService.GetUpSaleMaterialsAsync(stationGuid);
            await SqlLiteDataRepository.UpSaleMaterialService.AddAll(upSaleMaterial);
        }

        /// <summary>
        /// Brings the app's printer list in line with the printers the system finds, with names
        /// used to match them. If the app list is empty, every system printer is added. If the
        /// system finds none, printers without socket printing are removed together with their
        /// settings. If both lists have printers, new names are added and non-socket printers the
        /// system no longer lists are removed. An exception gives false.
        /// </summary>
        public async Task<bool> RefreshPrinters()
        {
            // GetPrinterList creates or sets up the controller as needed and returns an empty
            // list, not null, when nothing is found.
            List<DeviceConnectionInformation> systemPrinterList = await GetPrinterList();
            List<DeviceConnectionInformation> appPrinterList = this.Printers;
            List<StationPrinterSetting> posPrinterSettings = new List<StationPrinterSetting>();
            List<DeviceConnectionInformation> appDeletedPrinterList = new List<DeviceConnectionInformation>();
            List<StationPrinterSetting> posDeletedPrinterSettings = new List<StationPrinterSetting>();
            int orderIndex = 0;
            bool status = false;
            try
            {
                if ((appPrinterList == null || appPrinterList.Count == 0) && (systemPrinterList != null && systemPrinterList.Count > 0))
                {
                    if (appPrinterList == null)
                        appPrinterList = new List<DeviceConnectionInformation>();

                    orderIndex = 0;
                    for (int i = 0; i < systemPrinterList.Count; i++)
                    {
                        orderIndex = i;
                        DeviceConnectionInformation printerDevice = systemPrinterList[i];
                        appPrinterList.Add(printerDevice);
                        // Ids follow list order from 1. Three system printers get Ids 1, 2 and 3,
                        // and each gets a new setting.
                        StationPrinterSetting posPrinterSetting = AddPrinter(printerDevice, (i + 1), true);
                        PrinterSettings.Add(posPrinterSetting);
                    }
                    systemPrinterList.Clear();

                    status = await SqlLiteDataRepository.PrinterService.SaveAllModels(Printers);
                    SqlLiteDataRepository.PrinterSettingService.SaveAllPrinterSettings(PrinterSettings);
                }
                else if ((systemPrinterList == null || systemPrinterList.Count == 0) && (appPrinterList != null && appPrinterList.Count > 0))
                {

                    // Only printers without socket printing are removed. Printers using socket
                    // printing stay even when the system reports nothing.
                    IEnumerable<DeviceConnectionInformation> appPrinterToDeleteList = appPrinterList.Where(appPrinterDevice => appPrinterDevice.SocketPrintingEnabled == false);
                    if (appPrinterToDeleteList != null && appPrinterToDeleteList.Count() > 0)
                    {
                        foreach (DeviceConnectionInformation printerDevice in appPrinterToDeleteList)
                        {
                            if(!printerDevice.SocketPrintingEnabled)
                            {
                                appDeletedPrinterList.Add(printerDevice);
                                // A setting belongs to the printer whose Id equals its PrinterId,
                                // so every setting for a removed printer is removed too.
                                IEnumerable<StationPrinterSetting> currentPrinterSetting = PrinterSettings.Where(psModel => psModel.PrinterId == printerDevice.Id);
                                foreach (StationPrinterSetting printerSettingModel in currentPrinterSetting)
                                {
                                    posDeletedPrinterSettings.Add(printerSettingModel);
                                }
                            }
                        }

                        foreach (StationPrinterSetting printerSettingModel in posDeletedPrinterSettings)
                        {
                            // Settings are deleted from SQLite before their printer rows, then
                            // both lists in memory are cut to match.
                            SqlLiteDataRepository.PrinterSettingService.DeletePrinterSettings(printerSettingModel.PrinterId);
                        }
                        foreach (DeviceConnectionInformation printerDevice in appPrinterToDeleteList)
                        {
                            if (!printerDevice.SocketPrintingEnabled)
                                SqlLiteDataRepository.PrinterService.DeleteModel(printerDevice.Id);
                        }

                        appPrinterList.RemoveAll(pdModel => appPrinterToDeleteList.Any(pdDeleteModel => pdDeleteModel.Id == pdModel.Id && pdDeleteModel.SocketPrintingEnabled == false));
                        // Settings are removed from memory by GUID, against the list gathered
                        // above.
                        PrinterSettings.RemoveAll(pdsModel => posDeletedPrinterSettings.Any(pdsDeleteModel => pdsDeleteModel.GUID == pdsModel.GUID));
                    }
                }
                else if ((appPrinterList != null && appPrinterList.Count > 0)  && (systemPrinterList != null && systemPrinterList.Count > 0))
                {
                    // New printers are those whose Name does not match any printer the app already
                    // has.
                    var newSystemPrinterList = systemPrinterList.Where(systemPrinterDevice => !(appPrinterList.Any(appPrinterDevice => appPrinterDevice.Name == systemPrinterDevice.Name)));
                    if (newSystemPrinterList != null && newSystemPrinterList.Count() > 0)
                    {
                        // New Ids continue after the existing ones. Two existing printers mean new
                        // ones get Ids 3, 4 and so on.
                        orderIndex = appPrinterList.Count == 0 ? 1 : appPrinterList.Count + 1;
                        foreach (DeviceConnectionInformation printerDevice in newSystemPrinterList)
                        {
                            appPrinterList.Add(printerDevice);
                            StationPrinterSetting posPrinterSetting = AddPrinter(printerDevice, orderIndex, true);
                            PrinterSettings.Add(posPrinterSetting);
                            orderIndex++;
                        }

                        status = await SqlLiteDataRepository.PrinterService.SaveAllModels(Printers);
                        SqlLiteDataRepository.PrinterSettingService.SaveAllPrinterSettings(PrinterSettings);
                    }
                   

                    // Printers the app knows but the system no longer lists by name are removed,
                    // as long as they do not use socket printing.
                    IEnumerable<DeviceConnectionInformation> appPrinterToDeleteList = appPrinterList.Where(appPrinterDevice => !(systemPrinterList.Any(systemPrinterDevice => systemPrinterDevice.Name == appPrinterDevice.Name)) && appPrinterDevice.SocketPrintingEnabled == false);
                    if (appPrinterToDeleteList != null && appPrinterToDeleteList.Count() > 0)
                    {
                        foreach (DeviceConnectionInformation printerDevice in appPrinterToDeleteList)
                        {
                            if (!printerDevice.SocketPrintingEnabled)
                            {
                                appDeletedPrinterList.Add(printerDevice);
                                IEnumerable<StationPrinterSetting> currentPrinterSetting = PrinterSettings.Where(psModel => psModel.PrinterId == printerDevice.Id);
                                foreach (StationPrinterSetting printerSettingModel in currentPrinterSetting)
                                {
                                    posDeletedPrinterSettings.Add(printerSettingModel);
                                }
                            }
                        }
                        
                        foreach (StationPrinterSetting printerSettingModel in posDeletedPrinterSettings)
                        {
                            SqlLiteDataRepository.PrinterSettingService.DeletePrinterSettings(printerSettingModel.PrinterId);
                        }
                        foreach (DeviceConnectionInformation printerDevice in appPrinterToDeleteList)
                        {
                            if (!printerDevice.SocketPrintingEnabled)
                                SqlLiteDataRepository.PrinterService.DeleteModel(printerDevice.Id);
                        }

                        appPrinterList.RemoveAll(pdModel => appPrinterToDeleteList.Any(pdDeleteModel => pdDeleteModel.Id == pdModel.Id && pdDeleteModel.SocketPrintingEnabled == false));
                        PrinterSettings.RemoveAll(pdsModel => posDeletedPrinterSettings.Any(pdsDeleteModel => pdsDeleteModel.GUID == pdsModel.GUID));
                    }

                }
                status = true;
            }
            catch (Exception ex)
            {
                status = false;
            }
            return status;
        }

        /// <summary>
        /// Writes the given printer row to SQLite with InsertOrReplaceNoAsync. A null argument does
        /// nothing, and the in-memory lists are left unchanged.
        /// </summary>
        public bool UpdatePrinter(DeviceConnectionInformation printerConnInfo)
        {
            bool status = false;
            if(printerConnInfo != null)
            {
                SqlLiteDataRepository.PrinterService.InsertOrReplaceNoAsync(printerConnInfo);
            }
            return status;
        }

        /// <summary>
        /// Deletes the printer's settings by PrinterId, then its row by Id, then removes both from
        /// memory. Unlike RefreshPrinters, this also removes printers that use socket printing.
        /// Exceptions are caught and ignored.
        /// </summary>
        public bool DeletePrinter(DeviceConnectionInformation printerConnInfo)
        {
            bool status = false;
            if (printerConnInfo == null)
                return status;
            List<DeviceConnectionInformation> appDeletedPrinterList = new List<DeviceConnectionInformation>();
            List<StationPrinterSetting> posDeletedPrinterSettings = new List<StationPrinterSetting>();

            DeviceConnectionInformation printerDevice = printerConnInfo;
            try
            {
                appDeletedPrinterList.Add(printerDevice);
                IEnumerable<StationPrinterSetting> currentPrinterSetting = PrinterSettings.Where(psModel => psModel.PrinterId == printerDevice.Id);
                foreach (StationPrinterSetting printerSettingModel in currentPrinterSetting)
                {
                    posDeletedPrinterSettings.Add(printerSettingModel);
                }
                foreach (StationPrinterSetting printerSettingModel in posDeletedPrinterSettings)
                {
                    SqlLiteDataRepository.PrinterSettingService.DeletePrinterSettings(printerSettingModel.PrinterId);
                }
                SqlLiteDataRepository.PrinterService.DeleteModel(printerDevice.Id);
                Printers.RemoveAll(pdModel => pdModel.Id == printerDevice.Id);
                PrinterSettings.RemoveAll(pdsModel => posDeletedPrinterSettings.Any(pdsDeleteModel => pdsDeleteModel.GUID == pdsModel.GUID));
            }
            catch (Exception ex)
            {

            }
            return status;
        }

        /// <summary>
        /// Adds one printer found by the user. If the app list is empty it gets Id 1. Otherwise it
        /// gets count plus one, but only when no existing printer has the same Name. Its setting is
        /// built with the library init flag set to false, and all settings are saved again.
        /// </summary>
        public async Task<bool> AddPrinter(DeviceConnectionInformation systemPrinter)
        {
            List<DeviceConnectionInformation> appPrinterList = this.Printers;
            List<StationPrinterSetting> posPrinterSettings = new List<StationPrinterSetting>();
            List<DeviceConnectionInformation> appDeletedPrinterList = new List<DeviceConnectionInformation>();
            List<StationPrinterSetting> posDeletedPrinterSettings = new List<StationPrinterSetting>();
            int orderIndex = 0;
            bool status = false;

            if ((appPrinterList == null || appPrinterList.Count == 0) && systemPrinter != null)
            {
                if (appPrinterList == null)
                    appPrinterList = new List<DeviceConnectionInformation>();

                appPrinterList.Add(systemPrinter);
                StationPrinterSetting posPrinterSetting = AddPrinter(systemPrinter, orderIndex + 1, false);
                PrinterSettings.Add(posPrinterSetting);

                status = await SqlLiteDataRepository.PrinterService.SaveModel(systemPrinter);
                SqlLiteDataRepository.PrinterSettingService.SaveAllPrinterSettings(PrinterSettings);
            }
            else if (appPrinterList != null && appPrinterList.Count > 0 && systemPrinter != null)
            {
                // A printer is added only when no existing printer shares its Name, so adding the
                // same printer twice does nothing.
                var newSystemPrinterList = appPrinterList.Where(appPrinterDevice => (appPrinterDevice.Name == systemPrinter.Name));
                if (newSystemPrinterList != null && newSystemPrinterList.Count() == 0)
                {
                    orderIndex = appPrinterList.Count == 0 ? 1 : appPrinterList.Count + 1;
                    appPrinterList.Add(systemPrinter);
                    StationPrinterSetting posPrinterSetting = AddPrinter(systemPrinter, orderIndex, false);
                    PrinterSettings.Add(posPrinterSetting);

                    status = await SqlLiteDataRepository.PrinterService.SaveModel(systemPrinter);
                    SqlLiteDataRepository.PrinterSettingService.SaveAllPrinterSettings(PrinterSettings);
                }
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Set Options
        /// </summary>
        private void SetOptions()
        {
            if (Options != null)
            {
                ExchangeOptions = new ExchangeRateOptions();
                ReportPermissionsOptions = new ReportPermissions();
                foreach (var option in Options)
                {
                    if (option.Name == Common.Constants.ExchangeRate)
                        ExchangeOptions.IsEnableExchangeRate = option.Value == "0" ? false : true;
                    else if (option.Name == Common.Constants.Duration)
                        ExchangeOptions.Duration = Convert.ToInt32(option.Value);
                    else if (option.Name == Common.Constants.TimeType)
                        ExchangeOptions.TimeType = Convert.ToInt32(option.Value);
                    else if (option.Name == Common.Constants.StationShiftDigestReport)
                        ReportPermissionsOptions.StationViewShiftDigestReport = option.Value == "1";
                    else if (option.Name == Common.Constants.StationPreviousShiftDigestReport)
                        ReportPermissionsOptions.StationViewPreviousShiftDigestReport = option.Value == "1";
                    else if (option.Name == Common.Constants.StationSalesAnalysisReport)
                        ReportPermissionsOptions.StationViewSalesAnalysisReport = option.Value == "1";
                    else if (option.Name == Common.Constants.StationWorkingHoursReport)
                        ReportPermissionsOptions.StationViewWorkingHoursReport = option.Value == "1";
                    else if (option.Name == Common.Constants.StationMaterialsInventory)
                        ReportPermissionsOptions.StationViewMaterialsInventoryReport = option.Value == "1";
                }
            }
        }

        /// <summary>
        /// Start Exchange Rate regular timer
        /// </summary>
        internal void StartSyncExchangeRateRegular()
        {
            if (ExchangeOptions.IsEnableExchangeRate)
            {
                if (App.Timer == null)
                    App.Timer = DependencyService.Get<IAdvancedTimer>(DependencyFetchTarget.NewInstance);
                App.Timer.InitTimer(ExchangeOptions.Interval, timerElapsed, true);
                App.Timer.StartTimer();
            }
        }

        /// <summary>
        /// Whenver timer calls its delegate we sync the currenceis from the webserive to local database
        /// </summary>
        /// <param name="o">Object sennder</param>
        /// <param name="e">Events</param>
        private void timerElapsed(object o, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await SyncCurrenciesRegularly();
            });
        }

        /// <summary>
        /// Sync Currenceis regularly:
        /// - Get Currenncies
        /// - Remove all Currencies from local database
        /// - Insert newly fetched Currencies to local database
        /// </summary>
        private async Task SyncCurrenciesRegularly()
        {
            if (!await DataRepository.CommonService.IsAvailable())
            {
                return;
            }
            //Fetch Currencies
            this.Currencies = await DataRepository.CurrenciesService.GetRelatedCurrencies(this.CurrentPosCard.Guid);
            var currencyModel = new CurrencyItem();
            //Set resource path images
            await ImageManager.CreateFolder(currencyModel.TargetModelFolder);

            if (this.Currencies != null && this.Currencies.Count > 0)
            {
                // Pages currency images by Constants.PageSize. For example, 5 currencies with a
                // page size of 2 give ceil(2.5) = 3 pages.
                var totalPage = (int)Math.Ceiling((double)this.Currencies.Count / Constants.PageSize);
                var pageIndex = 0;
                while (pageIndex < totalPage)
                {
                    await ImageManager.StoreImagesLocallyAndUpdatePath(this.Currencies, this.CurrentPosCard.Guid, Constants.PageSize, pageIndex++);
                }
            }

            // Delete all from Currency table
            SqlLiteDataRepository.CurrenciesService.DeleteAll();
            //Add All fetched Currencies to local database
            await SqlLiteDataRepository.CurrenciesService.AddAll(this.Currencies);

            //Fetch Default Currency
            this.DefaultCurrencyItem = SqlLiteDataRepository.CurrenciesService.GetDefaultCurrency();
        }

        /// <summary>
        /// Updates currency accounts whenever currencies are synced
        /// </summary>
        public async void AddCurrencyAccounts()
        {
            await AddCurrencyAccountsAsync();
        }

        /// <summary>
        /// Fetches the currency accounts linked to the current card and adds them to the local
        /// accounts table. CurrentPosCard must be set.
        /// </summary>
        private async Task AddCurrencyAccountsAsync()
        {
            //Get Currencies Accounts
            List<AccountViewModel> currAccounts = await DataRepository.AccountsService.GetCurrencyAccounts(CurrentPosCard.Guid);
            await SqlLiteDataRepository.AccountsService.AddAll(currAccounts);
        }

        /// <summary>
        /// Updates sync progress bar state
        /// </summary>
        /// <param name="dialdog">ProgressDialog</param>
        /// <param name="text">Text to show</param>
        public void UpdateSyncProgressBarState(IProgressDialog dialdog, string text, bool updatePercent = true, bool updateText = true)
        {
            if (updatePercent)
            {
                var x = 100 / totalItemsToSync;
                dialdog.PercentComplete += x;
            }
            if(updateText)
                dialdog.Title = text;
        }

        /// <summary>
        /// Synchronizes Bill Types
        /// </summary>
        private async Task SyncBillTypes(PosCard posCard)
        {
            if (posCard == null)
                return;
            //Fetch Bill Type based on the Posguid and material types
            var billList = await DataRepository.BillTypeService.GetBillTypeList(posCard.Guid);
            if (billList != null && billList.Count > 0)
            {
                // Add bill types to local database
                await SqlLiteDataRepository.BillTypeService.AddAll(billList);
            }

            if (posCard.IsGCCTaxSystemEnable)
            {
                // ... If GCC enabled, fetch GCC locations and GCC Tax code also
                var gccTaxLocation = await DataRepository.GCCTaxService.GetGCCLocationList(posCard.Guid);
                if (gccTaxLocation != null && gccTaxLocation.Count > 0)
                {
                    // Add GCC Locations to local database
                    await SqlLiteDataRepository.GCCTaxLocationDbService.AddAll(gccTaxLocation);
                }

                var gccTaxCode = await DataRepository.GCCTaxService.GetGCCTaxCodeList(posCard.Guid);
                if (gccTaxCode != null && gccTaxCode.Count > 0)
                {
                    // Add GCC Tax Codes to local database
                    await SqlLiteDataRepository.GCCTaxCodeDbService.AddAll(gccTaxCode);
                }
            }
        }

        /// <summary>
        /// Synchronizes open shift information
        /// </summary>
        private async void SyncOpenShiftInfo(Guid stationGuid)
        {
            if (stationGuid.IsNullOrEmpty())
                return;

            var openShift = await DataRepository.ShiftService.GetOpenShift(stationGuid);
            if (openShift != null)
            {
                SqlLiteDataRepository.ShiftService.DeleteAll();
                await SqlLiteDataRepository.ShiftService.Add(openShift);
            }
        }

        /// <summary>
        /// An empty station Guid does nothing. Areas are added only when the service returns a
        /// non-empty list, so a null or empty result leaves the table untouched.
        /// </summary>
        private async Task SyncAreas(Guid stationGUID)
        {
            if (stationGUID.IsNullOrEmpty())
                return;
            var areaList = await DataRepository.AddressService.GetAreas(stationGUID);
            if (areaList != null && areaList.Count > 0)
            {
                // Add Areas to Local database
                await SqlLiteDataRepository.AreaService.AddAll(areaList);
            }
        }

        /// <summary>
        /// Follows the same rule as SyncAreas for cities: an empty Guid or an empty result changes
        /// nothing.
        /// </summary>
        private async Task SyncCities(Guid stationGUID)
        {
            if (stationGUID.IsNullOrEmpty())
                return;
            var CityList = await DataRepository.AddressService.GetCities(stationGUID);
            if (CityList != null && CityList.Count > 0)
            {
                // Add Cities to Local database
                await SqlLiteDataRepository.CityService.AddAll(CityList);
            }
        }

        /// <summary>
        /// Follows the same rule for countries, which are stored after areas and cities and before
        /// customers during sync.
        /// </summary>
        private async Task SyncCountries(Guid stationGUID)
        {
            if (stationGUID.IsNullOrEmpty())
                return;
            var countryList = await DataRepository.AddressService.GetCountries(stationGUID);
            if (countryList != null && countryList.Count > 0)
            {
                // Add Countries to Local database
                await SqlLiteDataRepository.CountryService.AddAll(countryList);
            }
        }

        /// <summary>
        /// Stores customer addresses through AddAllCustomerAddessess. It runs after customers are
        /// stored, and an empty Guid or empty result changes nothing.
        /// </summary>
        private async Task SyncCustomerAddresses(Guid stationGUID)
        {
            if (stationGUID.IsNullOrEmpty())
                return;
            var CustomerAddressList = await DataRepository.AddressService.GetCustomerAddresses(stationGUID);
            if (CustomerAddressList != null && CustomerAddressList.Count > 0)
            {
                // Add Customer Addresses to Local database
                await SqlLiteDataRepository.CustomerAddressService.AddAllCustomerAddessess(CustomerAddressList);
            }
        }

        /// <summary>
        /// Stores supplier addresses through AddAllSupplierAddessess. It runs after suppliers are
        /// stored, under the same empty-input rules.
        /// </summary>
        private async Task SyncSuppliersAddresses(Guid stationGUID)
        {
            if (stationGUID.IsNullOrEmpty())
                return;
            var SupplierAddressList = await DataRepository.AddressService.GetSupplierAddresses(stationGUID);
            if (SupplierAddressList != null && SupplierAddressList.Count > 0)
            {
                // Add Supplier Addresses to Local database
                await SqlLiteDataRepository.SuplierAddressService.AddAllSupplierAddessess(SupplierAddressList);
            }
        }

        /// <summary>
        /// Finds the first local user whose Password equals the input, and loads permissions only
        /// if that user has none yet. No match sets CurrentUser to null, so a failed login also
        /// logs out the previous user. It also returns false when the users table is empty.
        /// </summary>
        public bool LogIn(string password)
        {
            var posUsers = SqlLiteDataRepository.UsersService.GetPosUsers();
            if (posUsers == null || posUsers.Count == 0)
                return false;

            this.CurrentUser = posUsers.FirstOrDefault(u => u.Password == password);
            if (this.CurrentUser != null && this.CurrentUser.Permissions == null)
                FetchEmployeePermissions();

            return this.CurrentUser == null ? false : true;
        }

        /// <summary>
        /// Stores this station's coding info when the service returns one. An empty Guid or a null
        /// result changes nothing.
        /// </summary>
        private async Task SyncCodingInfo(Guid stationGUID)
        {
            if (stationGUID.IsNullOrEmpty())
                return;
            var codingInfo = await DataRepository.CodingInfoService.GetCodingInfo(stationGUID);
            if (codingInfo != null)
            {
                await SqlLiteDataRepository.CodingInfoService.Add(codingInfo);
            }
        }

        /// <summary>
        /// Reads coding info for the current card's Guid, so CurrentPosCard must already be loaded.
        /// </summary>
        public void FetchCodingInfo()
        {
            this.CodingInfo = SqlLiteDataRepository.CodingInfoService.GetCodingInfo(this.CurrentPosCard.Guid);
        }

        /// <summary>
        /// Replaces ShopInfo with whatever the shop service reads from SQLite.
        /// </summary>
        public void FetchShopInfo()
        {
            this.ShopInfo = SqlLiteDataRepository.ShopService.GetShopInfo();
        }

        /// <summary>
        /// Fetch data from Sqlite
        /// </summary>
        public void FetchDataFromSqlLite()
        {
            this.FetchProperties();
            this.FetchBillType();
            this.FetchCurrencies();
            this.FetchBankCards();
            this.FetchPrintDesigns();
            this.FetchOptions();
            this.FetchSpecialOffers();
            this.FetchRelatedAdditionalCopyPrintSettings();
            this.FetchAllPrinterSetting();
            this.FetchCurrentUser();
            this.FetchEmployeePermissions();
            this.FetchSuperVisors();
            this.FetchReturnCouponSettings();
            this.FetchCodingInfo();
            this.FetchShopInfo();
        }

        /// <summary>
        /// Loads every stored printer and printer setting, and the default setting as MainPrinter,
        /// replacing the in-memory lists.
        /// </summary>
        public void FetchAllPrinterSetting()
        {
            Printers = SqlLiteDataRepository.PrinterService.GetAllModels().ToList();
            PrinterSettings = SqlLiteDataRepository.PrinterSettingService.GetAllPrinterSettings();
            MainPrinter = SqlLiteDataRepository.PrinterSettingService.GetDefaultPrinterSettings();            
        }

        /// <summary>
        /// Gets or sets server Ip.
        /// </summary>
        public string ServerIP
        {
            // Each of these connection getters loads Properties from SQLite on first use, so
            // reading one before any explicit FetchProperties still works.
            get
            {
                if (this.Properties == null)
                    FetchProperties();

                return this.Properties.Server;
            }
        }

        /// <summary>
        /// Gets or sets Connection Type.
        /// </summary>
        public string ConnectionType
        {
            get
            {
                if (this.Properties == null)
                    FetchProperties();

                return this.Properties.ConnectionType;
            }
        }

        /// <summary>
        /// Gets or sets current select Device Id.
        /// </summary>
        public string DeviceId
        {
            get
            {
                if (this.Properties == null)
                    FetchProperties();

                return this.Properties.DeviceId;
            }
        }

        /// <summary>
        /// Gets or sets the port to be used by the WebSaerver
        /// </summary>
        public string Port
        {
            get
            {
                if (this.Properties == null)
                    FetchProperties();

                return this.Properties.Port;
            }
        }

        /// <summary>
        /// Fetch Properties from  database.
        /// </summary>
        public void FetchProperties()
        {
            this.Properties = new PropertiesDictionary(SqlLiteDatabase.GetSqlLiteDataBase().Connection);
            this.Properties.FetchProperties();
        }

        /// <summary>
        /// Keep Config Properties in memory.
        /// </summary>
        public void KeepProprtiesInMemory()
        {
            this.FetchDataFromSqlLite();

            Common.Configuration.DeviceId = Properties.DeviceId;
            Common.Configuration.ServerName = Properties.Server;
            Common.Configuration.ServiceConnectionType = Properties.ConnectionType;
            Common.Configuration.Port = Properties.Port;
        }

        /// <summary>
        /// Keep Config Properties in memory.
        /// </summary>
        public void FetchProperties02()
        {
            FetchProperties();
            Common.Configuration.DeviceId = Properties.DeviceId;
            Common.Configuration.ServerName = Properties.Server;
            Common.Configuration.ServiceConnectionType = Properties.ConnectionType;
            Common.Configuration.Port = Properties.Port;
        }

        /// <summary>
        /// Fetch current user from sqlite
        /// </summary>
        public void FetchCurrentUser()
        {
            if (this.CurrentUser == null || this.CurrentUser.Guid.IsNullOrEmpty())
                return;

            var posUsers = SqlLiteDataRepository.UsersService.GetPosUsers();
            if (posUsers == null || posUsers.Count == 0)
                return;
            this.CurrentUser = posUsers.FirstOrDefault(u => u.Guid == this.CurrentUser.Guid);
        }

        /// <summary>
        /// Fetch employee permissions
        /// </summary>
        public void FetchEmployeePermissions()
        {
            if (this.CurrentUser != null)
                this.CurrentUser.Permissions = SqlLiteDataRepository.EmployeePermissionsService.GetEmployeePermissions();
        }

        /// <summary>
        /// Fetch customer table fields
        /// </summary>
        public void FetchCustomerTableFields()
        {
            this.CustomerTableFields = SqlLiteDataRepository.TableFieldsService.GetTableFields().ToList();
        }

        /// <summary>
        /// Fetch Station related bill type information from sqlite.
        /// </summary>
        public void FetchBillType()
        {
            var liteDataBase = SqlLiteDatabase.GetSqlLiteDataBase();
            if (liteDataBase == null)
                throw new NullReferenceException("Cannot get sqlite database");

            var sqLiteConnection = liteDataBase.Connection;
            if (sqLiteConnection == null)
                throw new NullReferenceException("Cannot get connection to sqlite data base");

            var billtypeTable = sqLiteConnection.Table<BillType>();
            if (billtypeTable == null)
                throw new NullReferenceException("BillType table cannot be null");



            this.CurrentSalesBillType = this.CurrentPosCard.SaleBillTypeGUID.IsNullOrEmpty() ? new BillType() : new BillType(this.CurrentPosCard.SaleBillTypeGUID.Value);
            this.CurrentSalesReturnBillType = this.CurrentPosCard.SaleReturnBillTypeGUID.IsNullOrEmpty() ? new BillType() : new BillType(this.CurrentPosCard.SaleReturnBillTypeGUID.Value);

            this.CurrentPurchasesBillType = this.CurrentPosCard.PurchaseBillTypeGUID.IsNullOrEmpty() ? new BillType() : new BillType(this.CurrentPosCard.PurchaseBillTypeGUID.Value);
            this.CurrentPurchasesReturnBillType = this.CurrentPosCard.PurchaseReturnBillTypeGUID.IsNullOrEmpty() ? new BillType() : new BillType(this.CurrentPosCard.PurchaseReturnBillTypeGUID.Value);
        }

        /// <summary>
        /// Fetch currencies from Sqlite
        /// </summary>
        private void FetchCurrencies()
        {
            this.Currencies = SqlLiteDatabase.GetSqlLiteDataBase().Connection.Table<CurrencyItem>().ToList();

            //Fetch Default Currency
            this.DefaultCurrencyItem = SqlLiteDataRepository.CurrenciesService.GetDefaultCurrency();
        }

        /// <summary>
        /// Fetch bank cards from Sqlite
        /// </summary>
        private void FetchBankCards()
        {
            this.Bankcards = SqlLiteDatabase.GetSqlLiteDataBase().Connection.Table<BankCard>().ToList();
        }

        /// <summary>
        /// Builds the print design tree for this station one level at a time: related designs by
        /// StationGUID, the design matching each PrintDesignGUID, its sections by ParentGUID, then
        /// each section's items by ParentGUID. All design types are loaded afterwards.
        /// </summary>
        private void FetchPrintDesigns()
        {
            this.RelatedPrintDesigns = SqlLiteDatabase.GetSqlLiteDataBase().Connection.Table<RelatedPrintDesign>().Where(rPrintDesign => rPrintDesign.StationGUID == this.CurrentPosCard.Guid).ToList();

            if (RelatedPrintDesigns != null)
            {
                foreach (var relatedPrintDesign in RelatedPrintDesigns)
                {
                    relatedPrintDesign.PrintDesigns = SqlLiteDatabase.GetSqlLiteDataBase().Connection.Table<PrintDesign>().Where(pDesign => pDesign.GUID == relatedPrintDesign.PrintDesignGUID).ToList();

                    foreach (var printDesign in relatedPrintDesign.PrintDesigns)
                    {
                        printDesign.Sections = FetchPrintSection(printDesign.GUID);
                        foreach (var section in printDesign.Sections)
                            section.Items = FetchPrintItems(section.GUID);
                    }
                }
            }

            this.PrintDesignsType = SqlLiteDatabase.GetSqlLiteDataBase().Connection.Table<PrintDesignsType>().ToList();

        }

        /// <summary>
        /// Returns the sections whose ParentGUID is the given design's GUID, or an empty list when
        /// there are none.
        /// </summary>
        private List<PrintSection> FetchPrintSection(Guid printDesignGuid)
        {
            return SqlLiteDatabase.GetSqlLiteDataBase().Connection.Table<PrintSection>().Where(section => section.ParentGUID == printDesignGuid).ToList();
        }

        /// <summary>
        /// Returns the items whose ParentGUID is the given section's GUID.
        /// </summary>
        private List<PrintSectionItem> FetchPrintItems(Guid sectionGuid)
        {
            return SqlLiteDatabase.GetSqlLiteDataBase().Connection.Table<PrintSectionItem>().Where(item => item.ParentGUID == sectionGuid).ToList();
        }

        /// <summary>
        /// Fetch Options
        /// </summary>
        private void FetchOptions()
        {
            this.Options = SqlLiteDatabase.GetSqlLiteDataBase().Connection.Table<PosSmartDevices.Models.Options>().ToList();
            SetOptions();
            //Fetch Sales Return Options
            FetchReturenedSalesOptions();

            //Fetch Orders Options
            FetchOrdersOptions();

            // Fetch CustomerTableFields
            FetchCustomerTableFields();
        }
        /// <summary>
        /// Fetch POS card from sqlite and set it for in-memory usage
        /// </summary>
        public void FetchPosCard()
        {
            this.CurrentPosCard = SqlLiteDataRepository.TypesService.GetPOSCard();
        }

        /// <summary>
        /// Gets current device information
        /// </summary>
        /// <returns></returns>
        public DeviceInfo GetCurrentDeviceInfo()
        {
            if (this.CurrentDeviceInfo == null)
                InitDeviceInfo();

            return this.CurrentDeviceInfo;
        }

        /// <summary>
        /// Whether the device has entered agreement code to start application
        /// </summary>
        /// <returns></returns>
        public bool InitDeviceInfo()
        {
            var status = false;
            try
            {
                this.CurrentDeviceInfo = SqlLiteDataRepository.DeviceInfoService.Get();
                if (this.CurrentDeviceInfo == null)
                {
                    this.CurrentDeviceInfo = new DeviceInfo();
                    var device = DependencyService.Get<IDevice>();
                    if (Device.RuntimePlatform == "UWP")
                        this.CurrentDeviceInfo.DeviceIdentifier = Plugin.DeviceInfo.CrossDeviceInfo.Current.Id;
                    else
                        this.CurrentDeviceInfo.DeviceIdentifier = device.GetIdentifier();

                    this.CurrentDeviceInfo.DeviceModel = Plugin.DeviceInfo.CrossDeviceInfo.Current.Model;
                    this.CurrentDeviceInfo.Manufacturer = Plugin.DeviceInfo.CrossDeviceInfo.Current.Manufacturer;
                    this.CurrentDeviceInfo.DeviceName = Plugin.DeviceInfo.CrossDeviceInfo.Current.DeviceName;
                    this.CurrentDeviceInfo.DeviceVersion = Plugin.DeviceInfo.CrossDeviceInfo.Current.Version;
                    this.CurrentDeviceInfo.DevicePlatform = Convert.ToString(Plugin.DeviceInfo.CrossDeviceInfo.Current.Platform);
                    this.CurrentDeviceInfo.DeviceIdiom = Convert.ToString(Plugin.DeviceInfo.CrossDeviceInfo.Current.Idiom);
                    this.CurrentDeviceInfo.DeviceAuthenticationURL = PosSmartDevices.Common.Constants.POSAuthURL;
                }
                else
                    status = true;
            }
            catch (Exception ex)
            {
                status = false;
            }
            return status;
        }

        /// <summary>
        /// Hands special offer loading to the station special offer manager. This class keeps no
        /// offers itself.
        /// </summary>
        public void FetchSpecialOffers()
        {
            PosSmartDevices.SpecialOffers.StationSpecialOfferManager.GetStationSpecialOfferManager().FetchSpecialOffers();
        }

        /// <summary>
        /// Fetch returned sales options
        /// </summary>
        private void FetchReturenedSalesOptions()
        {
            // Replaces the returned-sales options with the stored ones.
            this.ReturenedSalesOptions = SqlLiteDataRepository.ReturnedSalesOptionsService.GetReturnedSalesOptions();
        }

        /// <summary>
        /// Fetch orders options
        /// </summary>
        private void FetchOrdersOptions()
        {
            // Replaces the orders options with the stored ones. IsPosHasOrderType reads their
            // OrderType bits.
            this.OrdersOptions = SqlLiteDataRepository.OptionsService.GetOrdersOptions();
        }

        /// <summary>
        /// Fetch Station Return Coupon Settings
        /// </summary>
        public void FetchReturnCouponSettings()
        {
            // Replaces the return coupon settings that ReturnCouponSettings and ReturnCardSettings
            // filter.
            this.StationReturnCouponSettings = SqlLiteDataRepository.StationReturnCouponSettingsService.GetReturnCouponSettings();
        }

        /// <summary>
        /// Fetch additional copy print settings
        /// </summary>
        private void FetchRelatedAdditionalCopyPrintSettings()
        {
            // Replaces the additional copy print settings with the stored list.
            this.RelatedAdditionalCopyPrintSettings = SqlLiteDataRepository.AdditionalCopyPrintSettingsService.GetRelatedAdditionalCopyPrintSetting();
        }

        /// <summary>
        /// Fetch Station SupervVisors from Sqlite
        /// </summary>
        public void FetchSuperVisors()
        {
            // Selects stored employees flagged IsSuperVisor, then loads each one's permissions.
            this.SuperVisors = SqlLiteDatabase.GetSqlLiteDataBase().Connection.Table<PosEmployee>().Where(e => e.IsSuperVisor == true).ToList();
            FetchSuperVisorsPermissions();
        }

        /// <summary>
        /// Fetch Station SupervVisors permissions From Sqlite
        /// </summary>
        public void FetchSuperVisorsPermissions()
        {
            // Does nothing for a missing or empty supervisor list. Otherwise it gives every
            // supervisor its own permissions.
            if (this.SuperVisors != null && this.SuperVisors.Count != 0)
            {
                foreach (var superVisor in this.SuperVisors)
                    superVisor.Permissions = SqlLiteDataRepository.EmployeePermissionsService.GetSuperVisorPermissions(superVisor);
            }
        }

        public List<AdditionalCopyPrintSettingHeader> FetchAdditionalCopyPrintHeader()
        {
            // Reads the additional copy print headers from the printer settings service. Nothing
            // is cached here.
            return SqlLiteDataRepository.PrinterSettingService.GetAdditionalCopyPrintHeader();
        }

        /// <summary>
        /// Initalize properties table
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="server"></param>
        /// <param name="port"></param>
        /// <param name="connectionType"></param>
        public void InitializePropertiesTable(string deviceId, string server, string port, ServiceConnectionType connectionType)
        {
            var connection = SqlLiteDatabase.GetSqlLiteDataBase().Connection;

            // Table "Properties" already created
            if (connection.IsTableExist("Properties"))
            {
                connection.Update(new Properties() { Key = Common.Constants.DeviceId, Value = deviceId });
                connection.Update(new Properties() { Key = Common.Constants.Server, Value = server });
                connection.Update(new Properties() { Key = Common.Constants.Port, Value = port });
                connection.Update(new Properties() { Key = Common.Constants.ServiceConnectionType, Value = connectionType.ToString() });
            }
            else // -- Create "Properties" table with default values
            {
                // First: Create Properties table
                connection.CreateTable<Properties>();

                connection.Insert(new Properties() { Key = Common.Constants.DeviceId, Value = deviceId });
                connection.Insert(new Properties() { Key = Common.Constants.Server, Value = server });
                connection.Insert(new Properties() { Key = Common.Constants.Port, Value = port });
                connection.Insert(new Properties() { Key = Common.Constants.ServiceConnectionType, Value = connectionType.ToString() });
                connection.Insert(new Properties() { Key = Common.Constants.NumberPrecsion, Value = "2" });

                connection.Insert(new Properties() { Key = Common.Constants.IsShowZero, Value = true.ToString() });
                connection.Insert(new Properties() { Key = Common.Constants.IsArabicNumbers, Value = true.ToString() });
                connection.Insert(new Properties() { Key = Common.Constants.AutoLockDuration, Value = "2" });
                connection.Insert(new Properties() { Key = Common.Constants.PrintFullCopyWithPrintManagerUI, Value = false.ToString() });
                connection.Insert(new Properties() { Key = Common.Constants.IsReducingPaymentStages, Value = false.ToString() });
                connection.Insert(new Properties() { Key = Common.Constants.IsSearchOnlyInSelectedMatGroup, Value = true.ToString() });
                connection.Insert(new Properties() { Key = Common.Constants.Language, Value = Common.Constants.DefaultLanguageCode });
                connection.Insert(new Properties() { Key = Common.Constants.CurrentLoginPassword, Value = string.Empty });
            }
        }

        /// <summary>
        /// Checks whether the Pos has OrderType
        /// </summary>
        /// <returns></returns>
        public bool IsPosHasOrderType(OrderType type)
        {
            // OrderType is a bit mask. Pickup checks bit 1 and any other type checks bit 2, so a
            // value of 3 allows both and 2 allows only the non-pickup type. OrdersOptions must be
            // loaded.
            var posHasOrderType = type == OrderType.Pickup ? (OrdersOptions.OrderType & 1) != 0 : (OrdersOptions.OrderType & 2) != 0;

            var permission = type == OrderType.Delivery ? PosSmartDevices.Enum.EmployeePermissionType.AddDeliveryOrder : PosSmartDevices.Enum.EmployeePermissionType.AddPickupOrder;

            // The user must also hold the matching add permission: delivery orders need
            // AddDeliveryOrder and any other type AddPickupOrder. CurrentUser must be set.
            var CurrentUserHasPermission = this.CurrentUser.IsHasPermission(permission);

            return posHasOrderType && CurrentUserHasPermission;
        }

        #endregion

        #region Printer methods
        /// <summary>
        /// Creates the controller when needed and gathers wifi, bluetooth and ethernet connections.
        /// It returns true when any are found. If none are found it drops the controller, so the
        /// next call starts again.
        /// </summary>
        public async Task<bool> ConnectPrinters()
        {
            bool Status = false;
            if (PrinterManager == null)
                InitPrintManager();
            if (PrinterManager != null)
            {
                var wifiList = await PrinterManager.GetDeviceConnectionList(DeviceConnectionType.CONNECTION_WIFI);
                var bluetoothList = await PrinterManager.GetDeviceConnectionList(DeviceConnectionType.CONNECTION_BLUETOOTH);
                var ethernetList = await PrinterManager.GetDeviceConnectionList(DeviceConnectionType.CONNECTION_ETHERNET);
                var ConnectionList = new List<DeviceConnectionInformation>();
                if (wifiList != null && wifiList.Count > 0)
                    ConnectionList.AddRange(wifiList);
                if (bluetoothList != null && bluetoothList.Count > 0)
                    ConnectionList.AddRange(bluetoothList);
                if (ethernetList != null && ethernetList.Count > 0)
                    ConnectionList.AddRange(ethernetList);

                if (ConnectionList != null && ConnectionList.Count > 0)
                    Status = true;
                else
                    PrinterManager = null;
            }
            return Status;
        }
        /// <summary>
        /// With connection info and printUsingPrintManager false, the device kind follows
        /// SocketPrintingEnabled and the controller gets that connection. In every other case the
        /// controller is built without a connection: printUsingPrintManager true picks the same
        /// kind as socket printing, and false picks Others.
        /// </summary>
        public void InitPrintManager(DeviceConnectionInformation ConnectionInfo = null, bool printUsingPrintManager = false)
        {
            var printerDevice = PrinterDeviceList.Bixolon;
            if (ConnectionInfo != null && !printUsingPrintManager)
            {
                printerDevice = (ConnectionInfo.SocketPrintingEnabled == true) ? PrinterDeviceList.Bixolon : PrinterDeviceList.Others;

                PrinterManager = new PrinterController(printerDevice, ConnectionInfo, printUsingPrintManager);
            }
            else
            {
                PrinterManager = new PrinterController(printUsingPrintManager ? PrinterDeviceList.Bixolon : PrinterDeviceList.Others, printUsingPrintManager);
            }
        }

        /// <summary>
        /// Creates the controller if needed and returns its wifi device list from
        /// GetDeviceConnectionListNew.
        /// </summary>
        public async Task<List<DeviceConnectionInformation>> GetWifiPrinterList()
        {
            if (PrinterManager == null)
                InitPrintManager();
            var printerList = await PrinterManager.GetDeviceConnectionListNew(DeviceConnectionType.CONNECTION_WIFI);
            return printerList;
        }
        /// <summary>
        /// Same as the wifi version, but for ethernet devices.
        /// </summary>
        public async Task<List<DeviceConnectionInformation>> GetEthernetPrinterList()
        {
            if (PrinterManager == null)
                InitPrintManager();
            var printerList = await PrinterManager.GetDeviceConnectionListNew(DeviceConnectionType.CONNECTION_ETHERNET);
            return printerList;
        }
        /// <summary>
        /// Same as the wifi version, but for bluetooth devices.
        /// </summary>
        public async Task<List<DeviceConnectionInformation>> GetBluetoothPrinterList()
        {
            if (PrinterManager == null)
                InitPrintManager();
            var printerList = await PrinterManager.GetDeviceConnectionListNew(DeviceConnectionType.CONNECTION_BLUETOOTH);
            return printerList;
        }

        /// <summary>
        /// Creates the controller if it is missing, or starts its printer library when that is not
        /// yet set up. It then merges the wifi, bluetooth and ethernet results in that order, and
        /// returns an empty list rather than null when nothing is found.
        /// </summary>
        public async Task<List<DeviceConnectionInformation>> GetPrinterList()
        {
            if (PrinterManager == null)
                InitPrintManager();
            else if (!PrinterManager.IsBixolonPrinterInitalized)
                PrinterManager.InitBixolonPrinter();

            var ConnectionList = new List<DeviceConnectionInformation>();

            if (PrinterManager != null)
            {
                var wifiList = await PrinterManager.GetDeviceConnectionList(DeviceConnectionType.CONNECTION_WIFI);
                var bluetoothList = await PrinterManager.GetDeviceConnectionList(DeviceConnectionType.CONNECTION_BLUETOOTH);
                var ethernetList = await PrinterManager.GetDeviceConnectionList(DeviceConnectionType.CONNECTION_ETHERNET);

                if (wifiList != null && wifiList.Count > 0)
                    ConnectionList.AddRange(wifiList);
                if (bluetoothList != null && bluetoothList.Count > 0)
                    ConnectionList.AddRange(bluetoothList);
                if (ethernetList != null && ethernetList.Count > 0)
                    ConnectionList.AddRange(ethernetList);

                if (ConnectionList == null && ConnectionList.Count == 0)
                    PrinterManager = null;
            }
            return ConnectionList;
        }

        /// <summary>
        /// Requires PrinterManager. Creates the printer lists if they are missing and adds each
        /// discovered printer whose name is new. It returns true when any connection type found
        /// devices, then sets MainPrinter to the first default setting or to null.
        /// </summary>
        private async Task<bool> LoadPrinters()
        {
            bool Status = false;
            if (Printers == null)
                Printers = new List<DeviceConnectionInformation>();
            if (PrinterSettings == null)
                PrinterSettings = new List<StationPrinterSetting>();

            var wifiList = await PrinterManager.GetDeviceConnectionList(DeviceConnectionType.CONNECTION_WIFI);
            var bluetoothList = await PrinterManager.GetDeviceConnectionList(DeviceConnectionType.CONNECTION_BLUETOOTH);
            var ethernetList = await PrinterManager.GetDeviceConnectionList(DeviceConnectionType.CONNECTION_ETHERNET);

            if (wifiList != null && wifiList.Count > 0)
            {
                if (Status == false) { Status = true; }
                AddPrinters(wifiList, true);
            }
            if (bluetoothList != null && bluetoothList.Count > 0)
            {
                if (Status == false) { Status = true; }
                AddPrinters(bluetoothList, true);
            }
            if (ethernetList != null && ethernetList.Count > 0)
            {
                if (Status == false) { Status = true; }
                AddPrinters(ethernetList, true);
            }

            if (Printers != null && Printers.Count > 0)
            {
                if (PrinterSettings.Exists(model => model.IsDefault == true))
                    MainPrinter = PrinterSettings.Where(model => model.IsDefault == true).First();
                else
                    MainPrinter = null;
            }
            return Status;
        }

        /// <summary>
        /// Changes the Id on the passed object itself, so the caller's printer and the new setting
        /// share that Id. When the flag is set, a printer object from the printing library is set
        /// up with the connection before the setting is built.
        /// </summary>
        public StationPrinterSetting AddPrinter(DeviceConnectionInformation printer, int id, bool isBixolonPrinter)
        {
            var deviceConnectionInfo = printer;
            deviceConnectionInfo.Id = id;
            if (isBixolonPrinter)
            {
                var bixolonPrinter = new BixolonPrinter();
                bixolonPrinter.InitConnectionInfo(deviceConnectionInfo);
            }

            var posPrinterSetting = new StationPrinterSetting(deviceConnectionInfo);
            posPrinterSetting.deviceConnectionInfo = deviceConnectionInfo;
            return posPrinterSetting;
        }


        /// <summary>
        /// Skips printers whose Name already exists. A new printer gets count plus one as its Id
        /// before it is added: into an empty list it gets 1, and with two present it gets 3.
        /// </summary>
        private void AddPrinters(List<DeviceConnectionInformation> printerList, bool isBixolonPrinter)
        {
            foreach (var printer in printerList)
            {
                if (!Printers.Any(p => p.Name == printer.Name))
                {
                    var connectionInfo = printer;
                    connectionInfo.Id = (Printers.Count == 0) ? 1 : Printers.Count + 1;

                    Printers.Add(printer);
                    AddPrinterSetting(connectionInfo, isBixolonPrinter);
                }
            }
        }

        /// <summary>
        /// Sets up the printing library's printer when the flag is set, then appends a setting tied
        /// to this connection to PrinterSettings.
        /// </summary>
        private void AddPrinterSetting(DeviceConnectionInformation deviceConnection, bool isBixolonPrinter)
        {
            if (isBixolonPrinter)
            {
                var bixolonPrinter = new BixolonPrinter();
                bixolonPrinter.InitConnectionInfo(deviceConnection);
            }
            var posPrinterSetting = new StationPrinterSetting(deviceConnection);
            posPrinterSetting.deviceConnectionInfo = deviceConnection;
            PrinterSettings.Add(posPrinterSetting);
        }
        #endregion

        #region Related print designs

        /// <summary>
        /// Get Print Design By Given Type
        /// </summary>
        /// <param name="TransactionType"></param>
        /// <param name="printDesignType"></param>
        /// <returns></returns>
        public PrintDesign GetPrintDesignByType(Guid TransactionType, PosSmartDevices.Enum.CustomePrintDesignType printDesignType = PosSmartDevices.Enum.CustomePrintDesignType.TypeNone)
        {
            var RpdList = RelatedPrintDesigns;
            List<RelatedPrintDesign> RpdTypeList = null;
            List<PrintDesign> printDesignsList = null;
            PrintDesign printDesign = null;

            if (RpdList != null && RpdList.Count > 0)
            {
                if (RelatedPrintDesigns != null && RelatedPrintDesigns.Count > 0 && printDesignType != PosSmartDevices.Enum.CustomePrintDesignType.TypeNone)
                {
                    printDesign = GetNonBillTypeDesignType(RelatedPrintDesigns, printDesignType);
                    if (printDesign != null)
                        return printDesign;
                }

                RpdTypeList = RpdList.Where(P => P.BillTypeGUID == TransactionType && printDesignType == PosSmartDevices.Enum.CustomePrintDesignType.TypeNone).ToList();

                if (RpdTypeList != null && RpdTypeList.Count > 0)
                {
                    printDesignsList = RpdTypeList[0].PrintDesigns;
                    if (printDesignsList != null && printDesignsList.Count > 0)
                        printDesign = printDesignsList[0];
                }
            }
            return printDesign;
        }
        /// <summary>
        /// Get Custome Print Design Type
        /// </summary>
        /// <param name="Document"></param>
        /// <returns></returns>
        public PosSmartDevices.Enum.CustomePrintDesignType GetCustomePrintDesignType(TicketViewModel Document)
        {
            var designType = PosSmartDevices.Enum.CustomePrintDesignType.TypeNone;

            if (!Document.IsOrder)
                return PosSmartDevices.Enum.CustomePrintDesignType.TypeNone;
            else if (Document.IsOrder && Document.IsDelivery)
                return PosSmartDevices.Enum.CustomePrintDesignType.SalesOrderDelivery;
            else if (Document.IsOrder && Document.IsPickup)
                return PosSmartDevices.Enum.CustomePrintDesignType.SalesOrderPickup;

            return designType;
        }

        /// <summary>
        /// Get Non BillType Based Design Type
        /// </summary>
        /// <param name="CurrentRPDList"></param>
        /// <param name="printDesignType"></param>
        /// <returns></returns>
        private PrintDesign GetNonBillTypeDesignType(List<RelatedPrintDesign> CurrentRPDList, PosSmartDevices.Enum.CustomePrintDesignType printDesignType = PosSmartDevices.Enum.CustomePrintDesignType.TypeNone)
        {
            foreach (var RPD in CurrentRPDList)
            {
                if (PrintDesignsType.Exists(P => P.Guid == RPD.BillTypeGUID && P.DesignType == (int)printDesignType))
                {
                    return RPD.PrintDesigns[0];
                }
            }
            return null;
        }
        /// <summary>
        /// Get Print Design For material Details
        /// </summary>
        /// <param name="PDGuid"></param>
        /// <returns></returns>
        public PrintDesign GetPrintDesignByGuid(Guid PDGuid)
        {
            var RpdList = RelatedPrintDesigns;
            List<RelatedPrintDesign> RpdTypeList = null;
            List<PrintDesign> printDesignsList = null;
            PrintDesign printDesign = null;

            if (RpdList != null && RpdList.Count > 0)
            {
                RpdTypeList = RpdList.Where(P => P.PrintDesignGUID == PDGuid).ToList();
                if (RpdTypeList != null && RpdTypeList.Count > 0)
                {
                    printDesignsList = RpdTypeList[0].PrintDesigns;
                    if (printDesignsList != null && printDesignsList.Count > 0)
                        printDesign = printDesignsList[0];
                }
            }
            return printDesign;
        }

        /// <summary>
        /// Gets Related print design In Case Need To Access It`s Type
        /// </summary>
        /// <param name="BillTypeGUID"></param>
        /// <returns></returns>
        public RelatedPrintDesign GetRelatedPrintDesignByType(Guid BillTypeGUID, PosSmartDevices.Enum.CustomePrintDesignType printDesignType = PosSmartDevices.Enum.CustomePrintDesignType.TypeNone)
        {
            foreach (var printDesign in RelatedPrintDesigns)
            {
                if (printDesignType != PosSmartDevices.Enum.CustomePrintDesignType.TypeNone)
                {
                    if (PrintDesignsType.Exists(x => x.Guid == printDesign.BillTypeGUID && x.DesignType == (int)printDesignType))
                    {
                        return printDesign;
                    }
                }
                else if (printDesign.BillTypeGUID == BillTypeGUID)
                {
                    return printDesign;
                }
            }
            return null;
        }
        #endregion
    }

    #endregion
}
