/*
 * Manages the point-of-sale app's local SQLite database through one shared instance that holds a
 * synchronous and an asynchronous sqlite-net connection to the same file.
 * InitializeSqlLiteDataBase is the startup path. It calls IsDbExists to decide whether to build
 * the schema, then runs the options-driven CreateAllTables and CreateFirstInstallationTables, and
 * finally makes sure a Shift table exists when no users are stored. DeleteAllTables empties the
 * rows of the tables chosen by the same kind of synchronization flags, and leaves some
 * print-related data to helper services. Both connection properties are created whenever an
 * instance is created, so every instance opens the file.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PosSmartDevices.Common;
using static PosSmartDevices.Data.SqlLiteDataRepository;
using PosSmartDevices.Models;
using PosSmartDevices.Models.AddressModels;
using PosSmartDevices.Models.MatSegmentation;
using PosSmartDevices.Models.Orders;
using PosSmartDevices.Models.Printing;
using PosSmartDevices.Models.PrintDesigns;
using PosSmartDevices.Models.ShopModels;
using PosSmartDevices.Models.SpecialOffers;
using PosSmartDevices.PageModels;
using SQLite;
using DeviceInfo = PosSmartDevices.Common.DeviceInfo;

namespace PosSmartDevices.SqlLite
{
    public class SqlLiteDatabase
    {
        /// <summary>
        /// Holds the shared instance. It stays null until the first GetSqlLiteDataBase call.
        /// </summary>
        static SqlLiteDatabase _sqlLiteDatabase = null;
        public static SqlLiteDatabase GetSqlLiteDataBase()
        {
            // The null-coalescing assignment creates the instance on the first call and returns
            // the stored one on every later call, so callers of this method share the same two
            // connections.
            return _sqlLiteDatabase ?? (_sqlLiteDatabase = new SqlLiteDatabase());
        }

        /// <summary>
        /// Opens ValvovoPOS.db3 under the local application data folder. The second argument true
        /// makes sqlite-net store DateTime values as ticks, and AsyncConnection passes the same
        /// value so both handles read and write dates the same way.
        /// </summary>
        public SQLiteConnection Connection { get; } = new SQLiteConnection(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "ValvovoPOS.db3"), true);

        /// <summary>
        /// A second handle on the same database file for async callers. Rows written through either
        /// handle land in the same file.
        /// </summary>
        public SQLiteAsyncConnection AsyncConnection { get; } = new SQLiteAsyncConnection(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "ValvovoPOS.db3"), true);

        /// <summary>
        /// Reports whether the schema has been built. It returns true only when the PosEmployee
        /// table exists with at least one column; that is the only table checked.
        /// </summary>
        public bool IsDbExists()
        {
            try
            {
                // GetTableInfo returns an empty list for a table that has not been created, so an
                // empty result and a thrown exception both count as no database.
                var x1 = Connection.GetTableInfo("PosEmployee");
                return (x1.Count != 0);
            }
            catch 
            {
                // Any exception while reading the schema is reported as no database, which sends
                // InitializeSqlLiteDataBase into table creation.
                return false;
            }
        }
	    
        /// <summary>
        /// Creates the tables the app keeps locally whatever the synchronization settings say, such
        /// as shifts, tickets, payments and print settings, plus several that CreateAllTables
        /// creates only under a flag. sqlite-net CreateTable creates a missing table and adds
        /// missing columns to an existing one, so repeating this call keeps existing rows.
        /// </summary>
        public void CreateFirstInstallationTables()
        {
            Connection.CreateTable<POSSDShiftCashCurrency>();
            Connection.CreateTable<Shift>();
            Connection.CreateTable<TicketItemModel>();
            Connection.CreateTable<POSSDTicketReturnCoupon>();
            Connection.CreateTable<POSSDReturnCoupon>();
            Connection.CreateTable<POSSDTicketOrderInfo>();
            Connection.CreateTable<TicketModel>();
            Connection.CreateTable<CurrencyPaymentMethodModel>();
            Connection.CreateTable<BankCardPaymentMethodModel>();
            Connection.CreateTable<ExternalOperationModel>();
            Connection.CreateTable<MixModeInfo>();
            Connection.CreateTable<MixModeShiftCashCurrency>();
            Connection.CreateTable<CurrencyItem>();
            Connection.CreateTable<BankCard>();
            Connection.CreateTable<PrintSectionItem>();
            Connection.CreateTable<PrintSection>();
            Connection.CreateTable<PrintDesign>();
            Connection.CreateTable<RelatedPrintDesign>();
            Connection.CreateTable<PrintDesignsType>();
            Connection.CreateTable<ReturenedSalesOptions>();
            Connection.CreateTable<OrdersOptions>();
            Connection.CreateTable<DeliveryArea>();
            Connection.CreateTable<Options>();
            Connection.CreateTable<DeviceInfo>();
            Connection.CreateTable<LocalTableField>();
            Connection.CreateTable<StationReturnCouponSetting>();
            Connection.CreateTable<SpecialOfferRelatedItem>();
            Connection.CreateTable<SpecialOfferGroup>();
            Connection.CreateTable<SpecialOfferMaterialCondition>();
            Connection.CreateTable<SpecialOffer>();
            Connection.CreateTable<SpecialOfferSlide>();
            Connection.CreateTable<Salesman>();
            Connection.CreateTable<Driver>();
            Connection.CreateTable<SerialNumberModel>();
            Connection.CreateTable<SNTempInserted>();
            Connection.CreateTable<CodingInfoModel>();
            Connection.CreateTable<AdditionalCopyPrintSettingDetail>();
            Connection.CreateTable<AdditionalCopyPrintSettingHeader>();
            Connection.CreateTable<RelatedAdditionalCopyPrintSetting>();
            Connection.CreateTable<DeviceConnectionInformation>();
            Connection.CreateTable<StationPrinterAdditionalCopy>();
            Connection.CreateTable<StationPrinterSetting>();
            Connection.CreateTable<OperationPermission>();
            Connection.CreateTable<Segment>();
            Connection.CreateTable<SegmentElement>();
            Connection.CreateTable<MaterialSegment>();
            Connection.CreateTable<MaterialSegmentElement>();
            Connection.CreateTable<MaterialElement>();
            Connection.CreateTable<GCCTaxCode>();
            Connection.CreateTable<GCCTaxLocation>();
            Connection.CreateTable<AreaModel>();
            Connection.CreateTable<CityModel>();
            Connection.CreateTable<CountryModel>();
            Connection.CreateTable<TicketCustomerDiscount>();
            Connection.CreateTable<SynchronizationException>();
            Connection.CreateTable<SynchronizationPatch>();
        }

        /// <summary>
        /// Creates the tables for each data set enabled in syncOptions. The print-design, coding
        /// info, device info, serial number, additional copy and synchronization tables are created
        /// on every call. Types such as GCCTaxCode, Salesman and CurrencyItem also appear in
        /// CreateFirstInstallationTables, so those tables can exist even when their flag is off.
        /// </summary>
        private void CreateAllTables(SynchronizationOptions syncOptions)
        {
            if (syncOptions.SyncPosStation) Connection.CreateTable<PosCard>();
            if (syncOptions.SyncShopInfo)
            {
                Connection.CreateTable<ShopInfo>();
                Connection.CreateTable<OrderAssociatedShop>();
            }
            if (syncOptions.SyncUser) Connection.CreateTable<PosEmployee>();
            if (syncOptions.SyncUserPermission)
            {
                Connection.CreateTable<EmployeePermission>();
            }
            if (syncOptions.SyncBillTypes)
            {
                // BillType and both GCC tax tables share the SyncBillTypes flag, both here and in
                // DeleteAllTables.
                Connection.CreateTable<BillType>();
                Connection.CreateTable<GCCTaxCode>();
                Connection.CreateTable<GCCTaxLocation>();
            }
            if (syncOptions.SyncReturnSalesOptions) Connection.CreateTable<ReturenedSalesOptions>();
            if (syncOptions.SyncOrderOptions) Connection.CreateTable<OrdersOptions>();
            if (syncOptions.SyncSalesmen) Connection.CreateTable<Salesman>();
            if (syncOptions.SyncDrivers) Connection.CreateTable<Driver>();
            if (syncOptions.SyncDeliveryArea) Connection.CreateTable<DeliveryArea>();
            if (syncOptions.SyncBankCards) Connection.CreateTable<BankCard>();
            if (syncOptions.SyncOptions) Connection.CreateTable<Options>();
            if (syncOptions.SyncCustomerOptions) Connection.CreateTable<LocalTableField>();
            if (syncOptions.SyncReturnCopounSettings) Connection.CreateTable<StationReturnCouponSetting>();
            if (syncOptions.SyncSegment)
            {
                Connection.CreateTable<Segment>();
                Connection.CreateTable<SegmentElement>();
                Connection.CreateTable<MaterialSegment>();
                Connection.CreateTable<MaterialSegmentElement>();
                Connection.CreateTable<MaterialElement>();
            }
            Connection.CreateTable<PrintSectionItem>();
            Connection.CreateTable<PrintSection>();
            Connection.CreateTable<PrintDesign>();
            Connection.CreateTable<RelatedPrintDesign>();
            Connection.CreateTable<PrintDesignsType>();
            Connection.CreateTable<CodingInfoModel>();
            Connection.CreateTable<DeviceInfo>();
            Connection.CreateTable<SerialNumberModel>();
            Connection.CreateTable<SNTempInserted>();
            Connection.CreateTable<AdditionalCopyPrintSettingDetail>();
            Connection.CreateTable<AdditionalCopyPrintSettingHeader>();
            Connection.CreateTable<RelatedAdditionalCopyPrintSetting>();

            //Creating Groups, Customers, and Special Offers, Exchange Rates, and accounts
            if (syncOptions.IsGroupsChecked)
            {
                // MaterialImage and GroupImage are created under IsGroupsChecked, while
                // DeleteAllTables clears them under IsMaterialImageChecked, so image handling
                // depends on both flags.
                Connection.CreateTable<Material>();
                Connection.CreateTable<Group>();
                Connection.CreateTable<CollectiveGroup>();
                Connection.CreateTable<CollectiveGroupItemModel>();
                Connection.CreateTable<MatExBarcode>();
                Connection.CreateTable<MaterialImage>();
                Connection.CreateTable<GroupImage>();
                Connection.CreateTable<CrossSaleMaterial>();
                Connection.CreateTable<UpSaleMaterial>();
            }
            if (syncOptions.IsCustomersChecked)
            {
                Connection.CreateTable<AreaModel>();
                Connection.CreateTable<CityModel>();
                Connection.CreateTable<CountryModel>();
                Connection.CreateTable<Customer>();
                Connection.CreateTable<CustomerAddressModel>();
                Connection.CreateTable<CustomerAddressCustomizeModel>();
            }
            if (syncOptions.IsAccountsChecked) Connection.CreateTable<AccountViewModel>();
            if (syncOptions.IsExchangeChecked) Connection.CreateTable<CurrencyItem>();
            if (syncOptions.IsSpecialOffersChecked)
            {
                Connection.CreateTable<SpecialOfferRelatedItem>();
                Connection.CreateTable<SpecialOfferGroup>();
                Connection.CreateTable<SpecialOfferMaterialCondition>();
                Connection.CreateTable<SpecialOfferSlide>();
                Connection.CreateTable<SpecialOffer>();
            }
            // These two tables are created on every call, whatever was selected.
            Connection.CreateTable<SynchronizationException>();
            Connection.CreateTable<SynchronizationPatch>();

        }

        /// <summary>
        /// Empties, without dropping, the tables for each flag set in syncOptions, following the
        /// grouping used in CreateAllTables. It returns true once every step has run; any exception
        /// is rethrown, so it never returns false. CurrentPOSGuid is used only to decide whether
        /// printer settings are cleared. PrinterSettingService.DeleteAll is the only awaited call,
        /// so every step before it runs before the method first yields.
        /// </summary>
        public async Task<bool> DeleteAllTables(SynchronizationOptions syncOptions,Guid CurrentPOSGuid)
        {
            var result = false;
            try
            {
                // DeleteAll removes every row but keeps the table and its columns, so later
                // inserts need no table creation.
                if (syncOptions.SyncPosStation) Connection.DeleteAll<PosCard>();
                if (syncOptions.SyncShopInfo)
                {
                    Connection.DeleteAll<ShopInfo>();
                    Connection.DeleteAll<OrderAssociatedShop>();
                }
                if (syncOptions.SyncUser) Connection.DeleteAll<PosEmployee>();
                if (syncOptions.SyncUserPermission)
                {
                    Connection.DeleteAll<EmployeePermission>();
                }
                if (syncOptions.SyncBillTypes)
                {
                    Connection.DeleteAll<BillType>();
                    Connection.DeleteAll<GCCTaxCode>();
                    Connection.DeleteAll<GCCTaxLocation>();
                }
                if (syncOptions.SyncReturnSalesOptions) Connection.DeleteAll<ReturenedSalesOptions>();
                if (syncOptions.SyncOrderOptions) Connection.DeleteAll<OrdersOptions>();
                if (syncOptions.SyncSalesmen) Connection.DeleteAll<Salesman>();
                if (syncOptions.SyncDrivers) Connection.DeleteAll<Driver>();
                if (syncOptions.SyncDeliveryArea) Connection.DeleteAll<DeliveryArea>();
                if (syncOptions.SyncBankCards) Connection.DeleteAll<BankCard>();
                if (syncOptions.SyncOptions) Connection.DeleteAll<Options>();
                if (syncOptions.SyncCustomerOptions) Connection.DeleteAll<LocalTableField>();
                if (syncOptions.SyncReturnCopounSettings) Connection.DeleteAll<StationReturnCouponSetting>();
                if (syncOptions.SyncSegment)
                {
                    Connection.DeleteAll<Segment>();
                    Connection.DeleteAll<SegmentElement>();
                    Connection.DeleteAll<MaterialSegment>();
                    Connection.DeleteAll<MaterialSegmentElement>();
                    Connection.DeleteAll<MaterialElement>();
                }
                if (syncOptions.IsGroupsChecked)
                {
                    Connection.DeleteAll<Material>();
                    Connection.DeleteAll<Group>();
                    Connection.DeleteAll<CollectiveGroup>();
                    Connection.DeleteAll<CollectiveGroupItemModel>();
                    Connection.DeleteAll<MatExBarcode>();
                    Connection.DeleteAll<CrossSaleMaterial>();
                    Connection.DeleteAll<UpSaleMaterial>();
                }
                // Image rows have a flag of their own, separate from IsGroupsChecked, so materials
                // can be cleared while their images stay.
                if (syncOptions.IsMaterialImageChecked)
                {
                    Connection.DeleteAll<MaterialImage>();
                    Connection.DeleteAll<GroupImage>();
                }
                if (syncOptions.IsCustomersChecked)
                {
                    Connection.DeleteAll<AreaModel>();
                    Connection.DeleteAll<CityModel>();
                    Connection.DeleteAll<CountryModel>();
                    Connection.DeleteAll<Customer>();
                    Connection.DeleteAll<CustomerAddressModel>();
                    Connection.DeleteAll<CustomerAddressCustomizeModel>();
                }
                if (syncOptions.IsAccountsChecked) Connection.DeleteAll<AccountViewModel>();
                if (syncOptions.IsExchangeChecked) Connection.DeleteAll<CurrencyItem>();
                if (syncOptions.IsSpecialOffersChecked)
                {
                    // SaveSpecialOfffersTemporary runs while the special-offer rows still exist,
                    // before the five deletes below.
                    SpecialOffersService.SaveSpecialOfffersTemporary();
                    Connection.DeleteAll<SpecialOfferRelatedItem>();
                    Connection.DeleteAll<SpecialOfferGroup>();
                    Connection.DeleteAll<SpecialOfferMaterialCondition>();
                    Connection.DeleteAll<SpecialOfferSlide>();
                    Connection.DeleteAll<SpecialOffer>();
                }
                // Coding info is cleared under SyncCodingInfo, a flag CreateAllTables does not
                // check; CreateAllTables creates that table on every call.
                if (syncOptions.SyncCodingInfo) Connection.DeleteAll<CodingInfoModel>();
                if (syncOptions.IsPrintChecked)
                {
                    //// delete relatedprintdesigns for all station
                    RelatedPrintDesignService.DeleteAllRelatedPrintDesigns();
                    // Related print designs and related additional-copy settings are cleared
                    // through their services rather than through Connection directly.
                    AdditionalCopyPrintSettingsService.DeleteAllRelatedAdditionalCopyPrintSettings();

                    var PrinterSettings = PrinterSettingService.GetAllPrinterSettings();
                    if (PrinterSettings != null && PrinterSettings.Count > 0)
                    {
                        // Counts the printer settings that belong to other stations; all settings
                        // are deleted only if at least one such setting exists. For example, one
                        // setting for the current station and one for another gives a count of 1,
                        // and both are removed, including the current station's own. Settings only
                        // for CurrentPOSGuid give 0 and are kept. A null or empty list skips the
                        // check.
                        var count = PrinterSettings.Count(model => model.StationGUID != CurrentPOSGuid);
                        if (count > 0)
                            await PrinterSettingService.DeleteAll();
                    }
                }
                // Synchronization exception and patch rows are cleared on every call that gets
                // this far, whatever flags are set.
                Connection.DeleteAll<SynchronizationException>();
                Connection.DeleteAll<SynchronizationPatch>();
                result = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Builds the schema when IsDbExists reports no PosEmployee table, then makes sure a Shift
        /// table exists when no users are stored.
        /// </summary>
        public void InitializeSqlLiteDataBase()
        {
            // createdb for the first time
            if (!IsDbExists())
            {
                // A newly constructed SynchronizationOptions supplies the flags, so
                // CreateAllTables creates only what its default values enable, and
                // CreateFirstInstallationTables then adds its fixed set. Because PosEmployee is
                // created only when SyncUser is set, this branch runs again on each start until
                // that table exists. Repeating CreateTable keeps existing tables and rows.
                var syncOptions = new SynchronizationOptions();
                CreateAllTables(syncOptions);
                CreateFirstInstallationTables();
            }
            // When GetPosUsers returns an empty list, the Shift table is created through the
            // shared instance. If it already exists, CreateTable only adds missing columns.
            var users = UsersService.GetPosUsers();
            if (users.Count == 0)
                GetSqlLiteDataBase().Connection.CreateTable<Shift>();
        }
    }
}
