/*
 * Exposes one static, read-only property per SQLite-backed service, so callers reach each table's
 * service as SqlLiteDataRepository.X instead of resolving it themselves. Every property is filled
 * once, when the class's static initializers run, by asking Xamarin.Forms' DependencyService for
 * that concrete service type. With the default fetch target DependencyService hands back a shared
 * global instance, so all callers of one property get the same object. Whatever DependencyService
 * returns at initialization is kept for the rest of the process, so each service type has to be
 * registered before any member of this class is first read. No property can be replaced
 * afterwards, because each has only a getter.
 */
using PosSmartDevices.Services.SqlLiteServices;
using PosSmartDevices.Services.SqlLiteServices.AddressService;

using Xamarin.Forms;

namespace PosSmartDevices.Data
{
    /// <summary>
    /// Static class with no static constructor, so the runtime may run all these initializers at
    /// any point up to the first property access, together and in the order written.
    /// </summary>
    public static class SqlLiteDataRepository
    {
        /// <summary>
        /// The lookup key is the concrete service class itself, so the same concrete type has to be
        /// what DependencyService can resolve, not only an interface it implements.
        /// </summary>
        public static SqlLiteAccountService AccountsService { get; } = DependencyService.Get<SqlLiteAccountService>();

        /// <summary>
        /// Property names do not always follow the service type: TypesService holds
        /// SqlLitePosCardService and UsersService holds SqlLitePosEmployeeService, so search by
        /// type when tracing callers.
        /// </summary>
        public static SqlLitePosCardService TypesService { get; } = DependencyService.Get<SqlLitePosCardService>();

        public static SqlLitePosEmployeeService UsersService { get; } = DependencyService.Get<SqlLitePosEmployeeService>();


        public static SqlLiteGroupService GroupsService { get; } = DependencyService.Get<SqlLiteGroupService>();

        /// <summary>
        /// MaterialsService, MaterialBarcodesService and the cross-sale and up-sale services are
        /// separate instances; nothing in this class links them, so keeping related rows consistent
        /// is left to the callers.
        /// </summary>
        public static SqlLiteMaterialService MaterialsService { get; } = DependencyService.Get<SqlLiteMaterialService>();

        public static SqlLiteMaterialBarcodesService MaterialBarcodesService { get; } = DependencyService.Get<SqlLiteMaterialBarcodesService>();

        public static SqlLiteCrossSaleMaterialService CrossSaleMaterialService { get; } = DependencyService.Get<SqlLiteCrossSaleMaterialService>();

        public static SqlLiteUpSaleMaterialService UpSaleMaterialService { get; } = DependencyService.Get<SqlLiteUpSaleMaterialService>();

        public static SqlLiteCustomerService CustomersService { get; } = DependencyService.Get<SqlLiteCustomerService>();
        public static SqlLiteBillTypeService BillTypeService { get; } = DependencyService.Get<SqlLiteBillTypeService>();
        public static SqlLiteTicketService TicketsService { get; } = DependencyService.Get<SqlLiteTicketService>();
        public static SqlLiteExternalOperationService ExternalOperationService { get; } = DependencyService.Get<SqlLiteExternalOperationService>();

        public static SqlLiteShiftService ShiftService { get; } = DependencyService.Get<SqlLiteShiftService>();
        public static SqlLiteCollectiveGroupService CollectiveGroupsService { get; } = DependencyService.Get<SqlLiteCollectiveGroupService>();
        public static SqlLiteMixModeService MixModeService { get; } = DependencyService.Get<SqlLiteMixModeService>();
        public static SqlLiteCurrenciesService CurrenciesService { get; } = DependencyService.Get<SqlLiteCurrenciesService>();
        public static SqlLiteBankCardsService BankCardsService { get; } = DependencyService.Get<SqlLiteBankCardsService>();
        public static SqliteRelatedPrintDesignService RelatedPrintDesignService { get; } = DependencyService.Get<SqliteRelatedPrintDesignService>();
        public static SqliteReturnedSalesOptionsService ReturnedSalesOptionsService { get; } = DependencyService.Get<SqliteReturnedSalesOptionsService>();
        public static SqliteOptionsService OptionsService { get; } = DependencyService.Get<SqliteOptionsService>();

        /// <summary>
        /// The type-name prefixes vary between SqlLite, Sqlite, SqLite and Sqllite; these spellings
        /// are part of the class names and have to be matched exactly when referring to them.
        /// </summary>
        public static SqLiteStationReturnCouponSettingsService StationReturnCouponSettingsService { get; } = DependencyService.Get<SqLiteStationReturnCouponSettingsService>();
        
        public static SqliteSpecialOffersService SpecialOffersService { get; } = DependencyService.Get<SqliteSpecialOffersService>();
        public static SqLiteReturnCouponsService ReturnCouponsService { get; } = DependencyService.Get<SqLiteReturnCouponsService>();
        
        public static SqlLiteSalesmanService SalesmenService { get; } = DependencyService.Get<SqlLiteSalesmanService>();

        public static SqliteSNCheckDuplicateService SNCheckDuplicateService { get; } = DependencyService.Get<SqliteSNCheckDuplicateService>();
        
        public static SqliteRelatedAdditionalCopyPrintSettingService AdditionalCopyPrintSettingsService { get; } = DependencyService.Get<SqliteRelatedAdditionalCopyPrintSettingService>();
        public static SqlitePrinterService PrinterService { get; } = DependencyService.Get<SqlitePrinterService>();
        public static SqlitePrinterSettingService PrinterSettingService { get; } = DependencyService.Get<SqlitePrinterSettingService>();
        
        
        public static SqliteDeliveryAreaService DeliveryAreasService { get; } = DependencyService.Get<SqliteDeliveryAreaService>();
        public static SqliteDriverService DriversService { get; } = DependencyService.Get<SqliteDriverService>();
        

        public static SqliteEmployeePermissionService EmployeePermissionsService { get; } = DependencyService.Get<SqliteEmployeePermissionService>();

        public static SqliteTableFieldsService TableFieldsService { get; } = DependencyService.Get<SqliteTableFieldsService>();

        public static SqliteOperationPermissionService OperationPermissionsService { get; } = DependencyService.Get<SqliteOperationPermissionService>();
        public static OrderEventSqlLiteService OrderEventService { get; } = DependencyService.Get<OrderEventSqlLiteService>();

        /// <summary>
        /// SyncExceptionService is the store that SyncException writes its rows to; reading it from
        /// inside that exception also triggers this class's initialization if it has not run yet.
        /// </summary>
        public static SqliteSynchronizationExceptionService SyncExceptionService { get; } = DependencyService.Get<SqliteSynchronizationExceptionService>();
        public static SqliteSynchronizationPatchService SyncPatchService { get; } = DependencyService.Get<SqliteSynchronizationPatchService>();




        /// <summary>
        /// The segment, segment element and material segment services are resolved independently,
        /// like every other property here.
        /// </summary>
        public static SqliteSegmentService SegmentService { get; } = DependencyService.Get<SqliteSegmentService>();
        public static SqliteSegmentElementService SegmentElementService { get; } = DependencyService.Get<SqliteSegmentElementService>();
        public static SqliteMaterialSegmentService MaterialSegmentService { get; } = DependencyService.Get<SqliteMaterialSegmentService>();
        public static SqliteMaterialSegmentElementService MaterialSegmentElementService { get; } = DependencyService.Get<SqliteMaterialSegmentElementService>();
        public static SqliteMaterialElementService MaterialElementService { get; } = DependencyService.Get<SqliteMaterialElementService>();


       public static SqlliteDeviceInfoService DeviceInfoService { get; } = DependencyService.Get<SqlliteDeviceInfoService>();


        /// <summary>
        /// The Db suffix on the GCC tax and collective group item properties is only part of the
        /// property name; they are resolved the same way as the rest.
        /// </summary>
        public static SqliteGCCTaxLocationService GCCTaxLocationDbService { get; } = DependencyService.Get<SqliteGCCTaxLocationService>();
        public static SqliteGCCTaxCodeService GCCTaxCodeDbService { get; } = DependencyService.Get<SqliteGCCTaxCodeService>();

        /// <summary>
        /// Area, city, country and the customer and supplier address services are resolved like the
        /// others, each on its own.
        /// </summary>
        public static SqlLiteAreaService AreaService { get; } = DependencyService.Get<SqlLiteAreaService>();
        public static SqlLiteCityService CityService { get; } = DependencyService.Get<SqlLiteCityService>();

        public static SqlLiteCountryService CountryService { get; } = DependencyService.Get<SqlLiteCountryService>();

        public static SqlLiteCustomerAddressService CustomerAddressService { get; } = DependencyService.Get<SqlLiteCustomerAddressService>();

        public static SqlLiteSuplierAddressService SuplierAddressService { get; } = DependencyService.Get<SqlLiteSuplierAddressService>();

        public static SqlLiteCollectiveGroupItemService CollectiveGroupItemDbService { get; } = DependencyService.Get<SqlLiteCollectiveGroupItemService>();

        public static SqlLiteCodingInfoService CodingInfoService { get; } = DependencyService.Get<SqlLiteCodingInfoService>();

        /// <summary>
        /// ShopService is the last initializer, so it is resolved after every property above it.
        /// </summary>
        public static SqliteShopService ShopService { get; } = DependencyService.Get<SqliteShopService>();






    }
}
