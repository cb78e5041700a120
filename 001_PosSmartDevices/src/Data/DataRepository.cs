/*
 * Gives the rest of the app one static place to reach its remote-data service objects. Each
 * getter-only property is filled once, by a static initializer that asks the Xamarin.Forms
 * DependencyService for an instance of the named type. With the default fetch target,
 * DependencyService returns a global shared instance, so every reader of a property gets the same
 * object. Because no property has a setter, the object a property holds cannot be swapped once the
 * class has been initialized.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Forms;

using Newtonsoft.Json;

using PosSmartDevices;
using PosSmartDevices.Services.RemoteServices;


namespace PosSmartDevices.Data
{
    /// <summary>
    /// All initializers below run together, in the order written, the first time any member of this
    /// class is read, so reading one property resolves every service. If any Get call throws, that
    /// access and every later access to this class fails with a TypeInitializationException.
    /// </summary>
    public static class DataRepository
    {
        /// <summary>
        /// The property name and the resolved type differ here. UsersService yields the
        /// PosEmployeeService instance, and TypesService on the next line yields PosCardService, so
        /// search by type when tracing callers.
        /// </summary>
        public static PosEmployeeService UsersService { get; } = DependencyService.Get<PosEmployeeService>();
        public static PosCardService TypesService { get; } = DependencyService.Get<PosCardService>();
        public static GroupService GroupsService { get; } = DependencyService.Get<GroupService>();
        public static MaterialService MaterialsService { get; } = DependencyService.Get<MaterialService>();
        public static MaterialBarcodesService MaterialBarcodesService { get; } = DependencyService.Get<MaterialBarcodesService>();
        public static CrossSaleMaterialService CrossSaleMaterialService { get; } = DependencyService.Get<CrossSaleMaterialService>();
        public static UpSaleMaterialService UpSaleMaterialService { get; } = DependencyService.Get<UpSaleMaterialService>();
        public static CustomerService CustomersService { get; } = DependencyService.Get<CustomerService>();
        public static AccountService AccountsService { get; } = DependencyService.Get<AccountService>();
        public static TicketService TicketsService { get; } = DependencyService.Get<TicketService>();
        public static ExternalOperationService ExternalOperationService { get; } = DependencyService.Get<ExternalOperationService>();
        public static ShiftService ShiftService { get; } = DependencyService.Get<ShiftService>();
        public static BillTypeService BillTypeService { get; } = DependencyService.Get<BillTypeService>();
        public static CommonService CommonService { get; } = DependencyService.Get<CommonService>();
        public static DeviceInfoService DeviceInfoService { get; } = DependencyService.Get<DeviceInfoService>();
        public static CollectiveGroupService CollectiveGroupsService { get; } = DependencyService.Get<CollectiveGroupService>();
        public static CurrenciesService CurrenciesService { get; } = DependencyService.Get<CurrenciesService>();
        public static BankCardsService BankCardsService { get; } = DependencyService.Get<BankCardsService>();
        public static RelatedPrintDesignService PrintDesignService { get; } = DependencyService.Get<RelatedPrintDesignService>();
        public static OptionsService OptionsService { get; } = DependencyService.Get<OptionsService>();
        public static ReturnCouponSettingsService StationReturnCouponSettingsService { get; } = DependencyService.Get<ReturnCouponSettingsService>();
        public static SpecialOfferService SpecialOfferService { get; } = DependencyService.Get<SpecialOfferService>();
        public static ReturnCouponsService ReturnCouponsService { get; } = DependencyService.Get<ReturnCouponsService>();
        public static SalesmanService SalesmenService { get; } = DependencyService.Get<SalesmanService>();
        public static RelatedAdditionalCopyPrintSettingService AdditionalCopyPrintSettingService { get; } = DependencyService.Get<RelatedAdditionalCopyPrintSettingService>();
        /// <summary>
        /// SerialNumbersService resolves SNCheckAvailableService, while CheckSerialNumbersService
        /// on the next line resolves SerialNumberService. Each name sounds like the other's type,
        /// so choose by the type you need, not by the name.
        /// </summary>
        public static SNCheckAvailableService SerialNumbersService { get; } = DependencyService.Get<SNCheckAvailableService>();
        public static SerialNumberService CheckSerialNumbersService { get; } = DependencyService.Get<SerialNumberService>();
        public static DeliveryAreaService DeliveryAreasService { get; } = DependencyService.Get<DeliveryAreaService>();
        public static DriverService DriversService { get; } = DependencyService.Get<DriverService>();
        public static EmployeePermissionService EmployeePermissionsService { get; } = DependencyService.Get<EmployeePermissionService>();
        public static ReportService ReportsService { get; } = DependencyService.Get<ReportService>();
        public static TableFieldsService TableFieldsService { get; } = DependencyService.Get<TableFieldsService>();
        public static OperationPermissionService OperationPermissionsService { get; } = DependencyService.Get<OperationPermissionService>();
        public static OrderEventService OrderEventService { get; } = DependencyService.Get<OrderEventService>();
        public static MatSegmentationService MatSegService { get; } = DependencyService.Get<MatSegmentationService>();
        /// <summary>
        /// Unlike its neighbours, the type here is GCCTax, with no Service suffix; only the
        /// property name adds one.
        /// </summary>
        public static GCCTax GCCTaxService { get; } = DependencyService.Get<GCCTax>();
        public static AddressService AddressService { get; } = DependencyService.Get<AddressService>();
        public static MaterialsInventoryService MaterialsInventoryService { get; } = DependencyService.Get<MaterialsInventoryService>();
        public static CodingInfoService CodingInfoService { get; } = DependencyService.Get<CodingInfoService>();
        /// <summary>
        /// This is the last service resolved during static initialization. A property added below
        /// it would be resolved after all the others.
        /// </summary>
        public static ShopService ShopService { get; } = DependencyService.Get<ShopService>();
    }
}
