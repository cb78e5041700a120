/*
 * Pulls a POS station's settings and master data from the server through DataRepository and writes
 * them to the local SQLite store through SqlLiteDataRepository, reporting each step to a progress
 * popup. SyncPOSStationData drives a run: it resolves which options apply, loads the station card,
 * checks material prices, clears old tables and then calls the patch groups in a fixed order.
 * Every step reads the shared synchronizationOptions and CurrentPosCard fields, so both must be
 * set before any step runs. Steps turn a false write into an exception through SaveDataResult and
 * rewrap failures as SyncException. Each group records its success in the sync patch table, and
 * GetSyncOptions reads failed patches back to narrow the next run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PosSmartDevices.Common;
using PosSmartDevices.Controls.Progress;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models;
using PosSmartDevices.Models.AddressModels;
using PosSmartDevices.Models.MatSegmentation;
using PosSmartDevices.Models.Orders;
using PosSmartDevices.Models.PrintDesigns;
using PosSmartDevices.Models.Printing;
using PosSmartDevices.Models.ShopModels;
using PosSmartDevices.Models.SpecialOffers;
using PosSmartDevices.PageModels;
using PosSmartDevices.Resources;
using PosSmartDevices.Services;
using PosSmartDevices.SqlLite;
using PosSmartDevices.Utilities;
using Xamarin.Forms;


namespace PosSmartDevices.Data
{
    /// <summary>
    /// An instance carries state across a run: the loaded card and shop, the material counter and
    /// the has-new flags. Nothing at the start of SyncPOSStationData resets totalItemCount, so it
    /// keeps growing if the same instance runs again.
    /// </summary>
    public class SyncManager
    {
        private double totalItemsToSync = 16d;
        private double percentCompleted = 0d;
        /// <summary>
        /// Set by SyncModifiedGroup to whether its latest call stored any groups. The incremental
        /// material paths read it to decide whether collective groups and their items must be
        /// fetched again.
        /// </summary>
        private bool hasNewModifiedGroup = false;
        /// <summary>
        /// Set by SyncModifiedMaterial to whether its latest call stored any materials. The
        /// incremental paths read it to decide whether barcodes are fetched again.
        /// </summary>
        private bool hasNewModifiedMaterial = false;

        /// <summary>
        /// Assigned once at the start of SyncPOSStationData from GetSyncOptions. Every step method
        /// reads its on/off switch from here, so no step may run before that assignment.
        /// </summary>
        private SynchronizationOptions synchronizationOptions;
        /// <summary>
        /// Null until StartSyncProgress runs. Steps inside the patch groups call StartSync on it,
        /// and the groups call ErrorSync on it. The finally block in SyncPOSStationData checks for
        /// null, because the run can fail before the popup is created.
        /// </summary>
        private Controls.Progress.Progress m_SyncProgress;
        /// <summary>
        /// Created once per instance. It checks the counts the server reports for materials and
        /// permissions. Its AllSyncIsSuccess, together with syncFailed, decides both the result of
        /// SyncPOSStationData and whether the user is logged out.
        /// </summary>
        private SyncValidation syncValidation;
        /// <summary>
        /// Running count of materials stored by SyncMaterial and SyncModifiedMaterial.
        /// SyncMaterialImage sizes its paging from it and reads the local material count only while
        /// it is zero.
        /// </summary>
        private int totalItemCount;

        private bool _saveDataResult;
        private bool _syncValidateResult;

        public DeviceInfo CurrentDeviceInfo { get; set; }
        public PosCard CurrentPosCard { get; set; }
        public PosSmartDevices.Models.ShopModels.ShopInfo ShopInfo { get; set; }
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Assigning false throws a bare Exception; assigning true stores the value. Every
        /// `SaveDataResult = await ...` line depends on this. A store or image call that reports
        /// failure becomes an exception, which the enclosing step catches and rewraps as a
        /// SyncException tied to its option.
        /// </summary>
        private bool SaveDataResult
        {
            get => _saveDataResult;
            set
            {
                if (!value)
                {
                    throw new Exception();
                }
                _saveDataResult = value;
            }
        }

        /// <summary>
        /// Same guard as SaveDataResult, applied to syncValidation's count checks. A count the
        /// validator rejects throws, and the surrounding step reports it as a failure of its own
        /// option.
        /// </summary>
        private bool SyncValidateResult
        {
            get => _syncValidateResult;
            set
            {
                if (!value)
                {
                    throw new Exception();
                }
                _syncValidateResult = value;
            }
        }
        public SyncManager()
        {
            syncValidation = new SyncValidation();
        }

        /// <summary>
        /// Page size for paged group and material downloads, taken per platform from Constants. Any
        /// other platform keeps 200. SyncGroupImage also uses this size to work out its page count.
        /// </summary>
        private int GetSyncGroupMaterialPageSize()
        {
            var pageSize = 200;
            switch (Device.RuntimePlatform)
            {
                case Device.UWP:
                    pageSize = Constants.PageSizeUWP;
                    break;
                case Device.iOS:
                    pageSize = Constants.PageSizeIOS;
                    break;
                case Device.Android:
                    pageSize = Constants.PageSizeAndriod;
                    break;
            }
            return pageSize;
        }

        /// <summary>
        /// Used only when paging material images. Group images and the group and material downloads
        /// use the platform size above.
        /// </summary>
        private int GetSyncGroupMaterialImagePageSize()
        {
            var pageSize = Constants.PageSize;
            return pageSize;
        }

        private void SetTotalItemsToSync()
        {
            if (CurrentDeviceInfo == null)
                CurrentDeviceInfo = InMemoryDataRepository.GetInMemoryDataRepository().GetCurrentDeviceInfo();

            if (CurrentDeviceInfo.PosStationGuid.IsNullOrEmpty())
                throw new SyncException($"[GetCurrentDeviceInfo] {AppResources.POSStationIsNull}", false);
        }

        /// <summary>
        /// The caller does not wait for Start to finish, because the method is async void.
        /// m_SyncProgress is assigned before the first await, so StationPatch, called right after,
        /// already sees the field set.
        /// </summary>
        private async void StartSyncProgress()
        {
            m_SyncProgress = new Controls.Progress.Progress();
            await m_SyncProgress.Start();
        }

        /// <summary>
        /// Passes the resolved options and the station GUID to DeleteAllTables. A false result
        /// throws through SaveDataResult. That failure, like any other here, becomes a
        /// SyncException whose message starts with the method name, and it ends the run before any
        /// patch group starts.
        /// </summary>
        private async Task DeleteAllOldDataTable()
        {
            try
            {
                SaveDataResult = await SqlLiteDatabase.GetSqlLiteDataBase().DeleteAllTables(synchronizationOptions, CurrentDeviceInfo.PosStationGuid);
            }
            catch (Exception ex)
            {
                throw new SyncException("DeleteAllOldDataTable" + ex.Message, false);
            }
        }

        /// <summary>
        /// Runs after SyncPOSStation has loaded the card. A missing card or card GUID ends the run
        /// here. CheckMatPrice can then end it with its own reason.
        /// </summary>
        private async Task SyncChecks()
        {
            if (CurrentPosCard == null || CurrentPosCard.Guid.IsNullOrEmpty())
                throw new SyncException("[SyncChecks]" + AppResources.POSStationIsNull, false);

            if (CurrentDeviceInfo == null)
                throw new SyncException("[SyncChecks]CurrentDeviceInfo is empty", false);

            await CheckMatPrice();
        }

        /// <summary>
        /// Called as the very last step of a run. SyncPOSStationData does not look at the returned
        /// value.
        /// </summary>
        private async Task<bool> DeleteNewTicket()
        {
            return await SqlLiteDataRepository.TicketsService.DeleteNewTickets();
        }

        /// <summary>
        /// Keeps a device info that the caller already set, and otherwise takes it from the
        /// in-memory repository. A null or empty station GUID stops the run, because
        /// SyncPOSStation, DeleteAllOldDataTable and CheckMatPrice all pass that GUID to their
        /// calls.
        /// </summary>
        private void GetCurrentDeviceInfo()
        {
            if (CurrentDeviceInfo == null)
                CurrentDeviceInfo = InMemoryDataRepository.GetInMemoryDataRepository().GetCurrentDeviceInfo();

            if (CurrentDeviceInfo.PosStationGuid.IsNullOrEmpty())
                throw new SyncException($"[GetCurrentDeviceInfo] {AppResources.POSStationIsNull}", false);
        }

        /// <summary>
        /// Runs the whole sync. Steps before the patch groups throw and end the run. Each patch
        /// group instead catches its own failure and reports it to the progress popup, so the
        /// remaining groups still run. The result is false when a step outside the patch groups
        /// failed, and otherwise whatever syncValidation reports. The user is logged out when the
        /// result is false, except after the price-check failure.
        /// </summary>
        public async Task<bool> SyncPOSStationData(string deviceId, string server, string port, SynchronizationOptions syncOptions)
        {
            // Set only for failures other than the price check. Both the return value and the
            // logout decision in finally depend on it.
            var syncFailed = false;
            try
            {
                // Captured before GetSyncOptions runs. The early exit below therefore depends on
                // what the caller asked for, not on the options GetSyncOptions hands back.
                var originalIsMaterialImageChecked = syncOptions.IsMaterialImageChecked;

                // Stored in the field before any step, since every step method reads its switches
                // from there.
                synchronizationOptions = GetSyncOptions(syncOptions);

                GetCurrentDeviceInfo();

                // Marked complete up front. Only the price-check branch in the catch sets it back
                // to false, and finally saves whichever value is left.
                CurrentDeviceInfo.IsDataSyncCompleted = true;

                // These four steps run before the progress popup exists and sit outside any patch
                // group's catch. An exception from any of them goes straight to the catch below
                // and fails the whole run, except for the price-check case.
                await SyncPOSStation();
                await SyncChecks();
                await DeleteAllOldDataTable();
                // Records which patch groups this run covers, derived from the resolved options,
                // before any group runs. Each group later marks its own entry successful if all of
                // its steps return.
                await SqlLiteDataRepository.SyncPatchService.InsertAllSyncPatchTypes(GetPatchTypes(synchronizationOptions));

                // When images were requested, the application is closed and false is returned
                // right after the tables are cleared and the patch types recorded. The finally
                // block still runs: it saves the device info and, with no popup yet, skips
                // EndSync.
                if (originalIsMaterialImageChecked)
                {
                    CloseApplication();
                    return false;
                }

                // Drops the image loader's in-memory cache, so images shown after the sync are
                // loaded again instead of being served from memory.
                FFImageLoading.ImageService.Instance.InvalidateMemoryCache();

                // Not awaited. It still sets m_SyncProgress before returning, which the patch
                // groups below need.
                StartSyncProgress();

                // StationPatch runs first. The properties table is then written whether or not
                // StationPatch succeeded, because the patch group swallows its own errors.
                await StationPatch();
                InitializePropertiesTable(deviceId, server, port);
                await UserPatch();
                await BillPatch();
                await OrderPatch();
                await GeneralPatch();
                await CustomerPatch();
                // MaterialPatch runs before MaterialImagePatch, so totalItemCount already holds
                // the materials stored in this run when SyncMaterialImage sizes its paging.
                await MaterialPatch();
                await MaterialImagePatch();
                await ExchangePatch();
                await PrintPatch();
                await SpecialOfferPatch();
                // Its result is ignored, and a throw from it counts as a failed run like the steps
                // before the patches.
                await DeleteNewTicket();
            }
            catch (Exception ex)
            {
                // CheckMatPrice is the only step that sets this reason, so a price failure is told
                // apart from every other SyncException.
                if(ex is SyncException)
                {
                    var syncException = ex as SyncException;
                    if (syncException.m_Reason == "CheckMatPrice")
                    {
                        // The run stops without setting syncFailed. finally saves the device info
                        // with the completion flag cleared, and logs out only if syncValidation
                        // also reports a failure.
                        CurrentDeviceInfo.IsDataSyncCompleted = false;
                        return false;
                    }
                }
                syncFailed = true;
            }
            finally
            {
                // Runs on every exit path, including both early returns, so the device info is
                // written back with the completion flag as it stands at that point.
                await SqlLiteDataRepository.DeviceInfoService.InsertOrReplace(CurrentDeviceInfo);

                // Null when the run ended before StartSyncProgress. Otherwise
                // CloseSyncProgressOnSyncComplete is passed through to EndSync.
                if (m_SyncProgress != null)
                    await m_SyncProgress.EndSync(synchronizationOptions.CloseSyncProgressOnSyncComplete);

                if (syncFailed || !syncValidation.AllSyncIsSuccess())
                    await Logout();
            }
           
            // AllSyncIsSuccess is read again here. It is therefore the same check that decided the
            // logout in finally, unless the validator changes between the two calls.
            return !syncFailed && syncValidation.AllSyncIsSuccess();
        }

        /// <summary>
        /// SavePOSStation, SyncOpenShiftInfo, SyncShop, SyncOptions and
        /// SyncCloseShiftDifferencesAccount run in this order. The first one that throws skips the
        /// rest of the group and the Station success mark, and only its message reaches ErrorSync.
        /// </summary>
        private async Task StationPatch()
        {
            try
            {
                await SavePOSStation();
                await SyncOpenShiftInfo();
                await SyncShop();
                await SyncOptions();
                await SyncCloseShiftDifferencesAccount();
                await SqlLiteDataRepository.SyncPatchService.SetSyncPatchSuccess(SyncPatchType.Station);
            }
            catch (Exception exception)
            {
                m_SyncProgress.ErrorSync(exception.Message);
            }
        }

        /// <summary>
        /// Employees are stored before permissions. SyncSupervisorPermission saves supervisor
        /// permissions only when the local users table already holds a supervisor, and SyncEmployee
        /// is what puts supervisors there.
        /// </summary>
        private async Task UserPatch()
        {
            try
            {
                await SyncEmployee();
                await SyncPermission();
                await SqlLiteDataRepository.SyncPatchService.SetSyncPatchSuccess(SyncPatchType.User);
            }
            catch (Exception exception)
            {
                m_SyncProgress.ErrorSync(exception.Message);
            }
        }

        /// <summary>
        /// All three bill steps share one try. A failed bill-type fetch therefore also skips
        /// return-sales options and return coupon settings for this run.
        /// </summary>
        private async Task BillPatch()
        {
            try
            {
                await SyncBillTypes();
                await SyncReturnSalesOptions();
                await SyncReturnCopounSettings();
                await SqlLiteDataRepository.SyncPatchService.SetSyncPatchSuccess(SyncPatchType.Bill);
            }
            catch (Exception exception)
            {
                m_SyncProgress.ErrorSync(exception.Message);
            }
        }

        /// <summary>
        /// Order options, drivers and delivery areas are fetched in that order. The Order patch is
        /// marked only if none of them throws.
        /// </summary>
        private async Task OrderPatch()
        {
            try
            {
                await SyncOrderOptions();
                await SyncDrivers();
                await SyncDeliveryArea();
                await SqlLiteDataRepository.SyncPatchService.SetSyncPatchSuccess(SyncPatchType.Order);
            }
            catch (Exception exception)
            {
                m_SyncProgress.ErrorSync(exception.Message);
            }
        }

        /// <summary>
        /// Coding info, bank cards, salesmen and the material segment tables are fetched in that
        /// order. A failure in any of them leaves the General patch unmarked.
        /// </summary>
        private async Task GeneralPatch()
        {
            try
            {
                await SyncCodingInfo();
                await SyncBankCards();
                await SyncSalesmen();
                await SyncMaterialSegment();
                await SqlLiteDataRepository.SyncPatchService.SetSyncPatchSuccess(SyncPatchType.General);
            }
            catch (Exception exception)
            {
                m_SyncProgress.ErrorSync(exception.Message);
            }
        }

        /// <summary>
        /// Currencies and their accounts form one group. A connectivity failure in SyncCurrencies
        /// keeps the Exchange patch unmarked.
        /// </summary>
        private async Task ExchangePatch()
        {
            try
            {
                await SyncCurrencyAll();
                await SqlLiteDataRepository.SyncPatchService.SetSyncPatchSuccess(SyncPatchType.Exchange);
            }
            catch (Exception exception)
            {
                m_SyncProgress.ErrorSync(exception.Message);
            }
        }

        /// <summary>
        /// Print design types, related designs and additional copy settings form the Print patch.
        /// </summary>
        private async Task PrintPatch()
        {
            try
            {
                await SyncPrintAll();
                await SqlLiteDataRepository.SyncPatchService.SetSyncPatchSuccess(SyncPatchType.Print);
            }
            catch (Exception exception)
            {
                m_SyncProgress.ErrorSync(exception.Message);
            }
        }

        /// <summary>
        /// Special offers are stored locally and then reported back to the server inside
        /// SyncSpecialOffer, before the patch is marked.
        /// </summary>
        private async Task SpecialOfferPatch()
        {
            try
            {
                await SyncSpecialOffer();
                await SqlLiteDataRepository.SyncPatchService.SetSyncPatchSuccess(SyncPatchType.SpecialOffers);
            }
            catch (Exception exception)
            {
                m_SyncProgress.ErrorSync(exception.Message);
            }
        }

        /// <summary>
        /// Customer field options, customers with suppliers and their addresses, and the station's
        /// accounts all share the Customer patch entry, matching the grouping in GetPatchTypes.
        /// </summary>
        private async Task CustomerPatch()
        {
            try
            {
                await SyncCustomerOptions();
                await SyncPOSCustomer();
                await SyncAccountAll();
                await SqlLiteDataRepository.SyncPatchService.SetSyncPatchSuccess(SyncPatchType.Customer);
            }
            catch (Exception exception)
            {
                m_SyncProgress.ErrorSync(exception.Message);
            }
        }

        /// <summary>
        /// Runs either the full group and material load (IsGroupsChecked) or the incremental new
        /// and modified loads, which return at once when IsGroupsChecked is on. The modified pass
        /// keeps its errors in ErrorMessage instead of throwing, so a failure there does not
        /// prevent the Material mark.
        /// </summary>
        private async Task MaterialPatch()
        {
            try
            {
                await SyncGroupMaterial();
                await SyncNewGroupMaterialData(Constants.DataActionNew);
                await SyncModifiedGroupMaterialData(Constants.DataActionModify);
                await SqlLiteDataRepository.SyncPatchService.SetSyncPatchSuccess(SyncPatchType.Material);
            }
            catch (Exception exception)
            {
                m_SyncProgress.ErrorSync(exception.Message);
            }
        }

        /// <summary>
        /// SyncGroupMaterialImage keeps its errors in ErrorMessage instead of throwing. This group
        /// therefore reaches SetSyncPatchSuccess even when the image download failed, and also when
        /// the image option is off.
        /// </summary>
        private async Task MaterialImagePatch()
        {
            try
            {
                await SyncGroupMaterialImage();
                await SqlLiteDataRepository.SyncPatchService.SetSyncPatchSuccess(SyncPatchType.MaterialImages);
            }
            catch (Exception exception)
            {
                m_SyncProgress.ErrorSync(exception.Message);
            }
        }

        /// <summary>
        /// Loads the card by the device's station GUID. Every later step passes CurrentPosCard.Guid
        /// to its server calls, so this must run first. A null card is not rejected here;
        /// SyncChecks does that.
        /// </summary>
        private async Task SyncPOSStation()
        {
            try
            {
                CurrentPosCard = await DataRepository.ShiftService.GetPosCardInfo(CurrentDeviceInfo.PosStationGuid);
            }
            catch (Exception ex)
            {
                throw new SyncException($"Exception [SyncPOSStation]: {ex.Message}", false);
            }
        }

        /// <summary>
        /// Passes the card through ImageManager.StoreImagesLocallyAndUpdatePath before adding it.
        /// Whatever that call sets on the card is what gets stored.
        /// </summary>
        private async Task SavePOSStation()
        {
            if (!synchronizationOptions.SyncPosStation) return;

            try
            {
                await m_SyncProgress.StartSync(SynchronizationOptionType.SyncPosStation);

                await ImageManager.StoreImagesLocallyAndUpdatePath(new List<ImageLoaderModel>() { CurrentPosCard });

                SaveDataResult = await SqlLiteDataRepository.TypesService.Add(CurrentPosCard);
            }
            catch (Exception ex)
            {
                throw new SyncException(SynchronizationOptionType.SyncPosStation, $"Exception [SyncPOSStation]: {ex.Message}");
            }
        }

        /// <summary>
        /// SyncShopInfo must run first, because SyncAssociatedShops reads the ShopInfo property it
        /// sets and fails when that is missing. Errors from either step keep their own
        /// SyncException.
        /// </summary>
        private async Task SyncShop()
        {
            if (!synchronizationOptions.SyncShopInfo) return;

            try
            {
                await m_SyncProgress.StartSync(SynchronizationOptionType.SyncShopInfo);

                await SyncShopInfo();
                await SyncAssociatedShops();
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Any failure, including a false store result, is reported under the SyncShopInfo option
        /// with an empty message. The server's message is not carried along.
        /// </summary>
        private async Task SyncShopInfo()
        {
            try
            {
                ShopInfo = await DataRepository.ShopService.GetShopInfo(CurrentPosCard.Guid);

                SaveDataResult = await SqlLiteDataRepository.ShopService.Add(ShopInfo);
            }
            catch (Exception)
            {
                throw new SyncException(SynchronizationOptionType.SyncShopInfo, "");
            }
        }

        /// <summary>
        /// Relies on ShopInfo from SyncShopInfo. A missing shop or shop GUID fails the step before
        /// any server call.
        /// </summary>
        private async Task SyncAssociatedShops()
        {
            if (ShopInfo == null || ShopInfo.Guid.IsNullOrEmpty())
                throw new SyncException(SynchronizationOptionType.SyncShopInfo, "");

            try
            {
                List<OrderAssociatedShop> AssociatedShops = await DataRepository.ShopService.GetOrderAssociatedShops(ShopInfo.Guid);

                // A null answer counts as no associated shops, so the stored list still holds the
                // station's own shop.
                if (AssociatedShops == null) AssociatedShops = new List<OrderAssociatedShop>();

                // The station's own shop is appended as the default entry. If the server returns
                // two associated shops, three rows are stored and only the appended one has
                // IsDefault set.
                AssociatedShops.Add(new OrderAssociatedShop() { Guid = ShopInfo.Guid, LatinName = ShopInfo.LatinName, Name = ShopInfo.Name , IsDefault = true});

                SaveDataResult = await SqlLiteDataRepository.ShopService.AddAllOrderAssociatedShops(AssociatedShops);
            }
            catch (Exception)
            {
                throw new SyncException(SynchronizationOptionType.SyncShopInfo, "");
            }
        }

        /// <summary>
        /// Public, and also reached through SyncChecks. It checks prices on the server only when
        /// some material option is selected. A false answer, and every other failure inside
        /// including the server call itself, becomes a SyncException with reason CheckMatPrice.
        /// SyncPOSStationData handles that reason by returning false without setting syncFailed.
        /// </summary>
        public async Task CheckMatPrice()
        {
            try
            {
                if (!synchronizationOptions.IsGroupsChecked &&
                    !synchronizationOptions.SyncNewMaterials &&
                    !synchronizationOptions.SyncModifiedMaterials)
                    return;

                var result = await DataRepository.MaterialsService.CheckMatPrices(CurrentDeviceInfo.PosStationGuid);

                if (!result)
                    throw new Exception(AppResources.NoMatPrice);
            }
            catch (Exception ex)
            {
                throw new SyncException(ex.Message, true, "CheckMatPrice");
            }
        }

        /// <summary>
        /// Not gated by an option; it runs whenever StationPatch runs. The local shift table is
        /// cleared before the open shift is added. When the server reports no open shift, the local
        /// shifts are left as they were. Failures are reported under SyncPosStation.
        /// </summary>
        private async Task SyncOpenShiftInfo()
        {
            try
            {
                Shift openShift = await DataRepository.ShiftService.GetOpenShift(CurrentPosCard.Guid);

                if (openShift != null)
                {
                    SaveDataResult = await SqlLiteDataRepository.ShiftService.DeleteAll();
                    SaveDataResult = await SqlLiteDataRepository.ShiftService.Add(openShift);
                }
            }
            catch (Exception ex)
            {
                throw new SyncException(SynchronizationOptionType.SyncPosStation, $"Exception [SyncOpenShiftInfo]: {ex.Message}");
            }
        }

        /// <summary>
        /// Station users are stored first, then supervisors, both through UsersService.AddAll. A
        /// failure in either is reported under SyncUser with an empty message.
        /// </summary>
        private async Task SyncEmployee()
        {
            if (!synchronizationOptions.SyncUser) return;

            try
            {
                await m_SyncProgress.StartSync(SynchronizationOptionType.SyncUser);

                await SyncUserInfo();
                await SyncSupervisorInfo();
            }
            catch (Exception)
            {
                throw new SyncException(SynchronizationOptionType.SyncUser, "");
            }
        }

        /// <summary>
        /// Stores the station users as returned. A null or failed answer surfaces as a SyncUser
        /// failure through the catch.
        /// </summary>
        private async Task SyncUserInfo()
        {
            try
            {
                List<PosEmployee> users = await DataRepository.UsersService.GetPosUsersAsync(CurrentPosCard.Guid);
                SaveDataResult = await SqlLiteDataRepository.UsersService.AddAll(users);
            }
            catch (Exception)
            {
                throw new SyncException(SynchronizationOptionType.SyncUser, "");
            }
        }

        /// <summary>
        /// Employee permissions are stored and validated before supervisor permissions. A throw
        /// from the first skips the second.
        /// </summary>
        private async Task SyncPermission()
        {
            if (!synchronizationOptions.SyncUserPermission) return;

            try
            {
                await m_SyncProgress.StartSync(SynchronizationOptionType.SyncUserPermission);

                await SyncUserPermission();
                await SyncSupervisorPermission();
            }
            catch (Exception)
            {
                throw new SyncException(SynchronizationOptionType.SyncUserPermission, "");
            }
        }

        /// <summary>
        /// Stores the permissions and then checks the count the server reported. A rejected count
        /// throws through SyncValidateResult and is reported as a permission failure, even though
        /// the permissions are already stored.
        /// </summary>
        private async Task SyncUserPermission()
        {
            try
            {
                StationEmployeesPermissions userPermissions = await DataRepository.EmployeePermissionsService.GetEmployeePermissionsAsync(CurrentPosCard.Guid);
                SaveDataResult = await SqlLiteDataRepository.EmployeePermissionsService.AddAll(userPermissions.EmployeesPermissions);
                SyncValidateResult = syncValidation.IsEmployeePermissionSyncValidation(userPermissions.SyncedEmployeesPermissionsCount);
            }
            catch (Exception)
            {
                throw new SyncException(SynchronizationOptionType.SyncUserPermission, "");
            }
        }

        /// <summary>
        /// Bill types are always stored when the option is on. GCC tax locations and tax codes, in
        /// that order, are fetched only when the card has the GCC tax system enabled.
        /// </summary>
        private async Task SyncBillTypes()
        {
            if (!synchronizationOptions.SyncBillTypes) return;

            try
            {
                await m_SyncProgress.StartSync(SynchronizationOptionType.SyncBillTypes);

                List<BillType> billList = await DataRepository.BillTypeService.GetBillTypeList(CurrentPosCard.Guid);
                SaveDataResult = await SqlLiteDataRepository.BillTypeService.AddAll(billList);

                if (CurrentPosCard.IsGCCTaxSystemEnable)
                {
                    List<GCCTaxLocation> gccTaxLocation = await DataRepository.GCCTaxService.GetGCCLocationList(CurrentPosCard.Guid);
                    SaveDataResult = await SqlLiteDataRepository.GCCTaxLocationDbService.AddAll(gccTaxLocation);

                    List<GCCTaxCode> gccTaxCode = await DataRepository.GCCTaxService.GetGCCTaxCodeList(CurrentPosCard.Guid);
                    SaveDataResult = await SqlLiteDataRepository.GCCTaxCodeDbService.AddAll(gccTaxCode);
                }
            }
            catch (Exception)
            {
                throw new SyncException(SynchronizationOptionType.SyncBillTypes, "");
            }
        }
        /// <summary>
        /// A single options object for returned sales, stored with Add. A false store result fails
        /// the step.
        /// </summary>
        private async Task SyncReturnSalesOptions()
        {
            if (!synchronizationOptions.SyncReturnSalesOptions) return;

            try
            {
                await m_SyncProgress.StartSync(SynchronizationOptionType.SyncReturnSalesOptions);

                ReturenedSalesOptions returenedSalesOptions = await DataRepository.OptionsService.GetPosReturnedSalesOptions(CurrentPosCard.Guid);
                SaveDataResult = await SqlLiteDataRepository.ReturnedSalesOptionsService.Add(returenedSalesOptions);
            }
            catch (Exception)
            {
                throw new SyncException(SynchronizationOptionType.SyncReturnSalesOptions, "");
            }
        }
        /// <summary>
        /// Order options are a single object stored with AddOrdersOptions, under the
        /// SyncOrderOptions option.
        /// </summary>
        private async Task SyncOrderOptions()
        {
            if (!synchronizationOptions.SyncOrderOptions) return;

            try
            {
                await m_SyncProgress.StartSync(SynchronizationOptionType.SyncOrderOptions);

                OrdersOptions ordersOptions = await DataRepository.OptionsService.GetOrdersOptions(CurrentPosCard.Guid);
                SaveDataResult = await SqlLiteDataRepository.OptionsService.AddOrdersOptions(ordersOptions);
            }
            catch (Exception)
            {
                throw new SyncException(SynchronizationOptionType.SyncOrderOptions, "");
            }
        }
        /// <summary>
        /// A null list skips the write without failing. An empty list is still passed to AddAll,
        /// and its result is checked.
        /// </summary>
        private async Task SyncSalesmen()
        {
            if (!synchronizationOptions.SyncSalesmen) return;

            try
            {
                await m_SyncProgress.StartSync(SynchronizationOptionType.SyncSalesmen);

                List<Salesman> salesmen = await DataRepository.SalesmenService.GetPosSalesmen(CurrentPosCard.Guid); ;

                if (salesmen != null)
                    SaveDataResult = await SqlLiteDataRepository.SalesmenService.AddAll(salesmen);
            }
            catch (Exception)
            {
                throw new SyncException(SynchronizationOptionType.SyncSalesmen, "");
            }
        }
        /// <summary>
        /// Same null handling as salesmen: no drivers from the server means nothing is written and
        /// the step succeeds.
        /// </summary>
        private async Task SyncDrivers()
        {
            if (!synchronizationOptions.SyncDrivers) return;

            try
            {
                await m_SyncProgress.StartSync(SynchronizationOptionType.SyncDrivers);

                List<Driver> drivers = await DataRepository.DriversService.GetDriversAsync(CurrentPosCard.Guid);
                if (drivers != null)
                    SaveDataResult = await SqlLiteDataRepository.DriversService.AddAll(drivers);
            }
            catch (Exception)
            {
                throw new SyncException(SynchronizationOptionType.SyncDrivers, "");
            }
        }
        /// <summary>
        /// Delivery areas use their own AddDeliveryAreas writer. A null list leaves the step
        /// successful with nothing written.
        /// </summary>
        private async Task SyncDeliveryArea()
        {
            if (!synchronizationOptions.SyncDeliveryArea) return;

            try
            {
                await m_SyncProgress.StartSync(SynchronizationOptionType.SyncDeliveryArea);

                List<DeliveryArea> deliveryAreas = await DataRepository.DeliveryAreasService.GetDeliveryAreasAsync(CurrentPosCard.Guid);
                if (deliveryAreas != null)
                    SaveDataResult = await SqlLiteDataRepository.DeliveryAreasService.AddDeliveryAreas(deliveryAreas);
            }
            catch (Exception)
            {
                throw new SyncException(SynchronizationOptionType.SyncDeliveryArea, "");
            }
        }

        /// <summary>
        /// Not gated by its own option. SyncPOSCustomer calls it only when IsCustomersChecked is
        /// on, so failures are reported under that option.
        /// </summary>
        private async Task SyncAreas()
        {
            try
            {
                List<AreaModel> areaList = await DataRepository.AddressService.GetAreas(CurrentPosCard.Guid);
                SaveDataResult = await SqlLiteDataRepository.AreaService.AddAll(areaList);
            }
            catch (Exception)
            {
                throw new SyncException(SynchronizationOptionType.IsCustomersChecked, "");
            }
        }

        /// <summary>
        /// Cities follow areas and precede countries in SyncPOSCustomer. All three address lookups
        /// run before any customer data.
        /// </summary>
        private async Task SyncCities()
        {
            try
            {
                List<CityModel> CityList = await DataRepository.AddressService.GetCities(CurrentPosCard.Guid);
                SaveDataResult = await SqlLiteDataRepository.CityService.AddAll(CityList);
            }
            catch (Exception)
            {
                throw new SyncException(SynchronizationOptionType.IsCustomersChecked, "");
            }
        }

        /// <summary>
        /// Last of the address lookup tables. A failure here skips customers and suppliers for this
        /// run.
        /// </summary>
        private async Task SyncCountries()
        {
            try
            {
                List<CountryModel> countryList = await DataRepository.AddressService.GetCountries(CurrentPosCard.Guid);
                SaveDataResult = await SqlLiteDataRepository.CountryService.AddAll(countryList);
            }
            catch (Exception)
            {
                throw new SyncException(SynchronizationOptionType.IsCustomersChecked, "");
            }
        }

        /// <summary>
        /// Called only from the full group and material load. A null list writes nothing, and
        /// failures are reported under IsGroupsChecked with the server message.
        /// </summary>
        private async Task SyncCrossSaleMaterials()
        {
            try
            {
                List<CrossSaleMaterial> crossSaleMaterial = await DataRepository.CrossSaleMaterialService.GetCrossSaleMaterialsAsync(CurrentPosCard.Guid); ;
                if (crossSaleMaterial != null)
                    SaveDataResult = await SqlLiteDataRepository.CrossSaleMaterialService.AddAll(crossSaleMaterial);
            }
            catch (Exception ex)
            {
                throw new SyncException(SynchronizationOptionType.IsGroupsChecked, $"Exception [SyncCrossSaleMaterials]: {ex.Message}");
            }
        }

        /// <summary>
        /// Follows cross-sale materials at the end of the full load. It has the same null handling
        /// and error reporting.
        /// </summary>
        private async Task SyncUpSaleMaterials()
        {
            try
            {
                List<UpSaleMaterial> upSaleMaterial = await DataRepository.UpSaleMaterialService.GetUpSaleMaterialsAsync(CurrentPosCard.Guid); ;
                if (upSaleMaterial != null)
                    SaveDataResult = await SqlLiteDataRepository.UpSaleMaterialService.AddAll(upSaleMaterial);
            }
            catch (Exception ex)
            {
                throw new SyncException(SynchronizationOptionType.IsGroupsChecked, $"Exception [SyncUpSaleMaterials]: {ex.Message}");
            }
        }

        /// <summary>
        /// Bank card images go through ImageManager before the cards are stored, so the stored rows
        /// carry whatever that call set. A null list skips both.
        /// </summary>
        private async Task SyncBankCards()
        {
            if (!synchronizationOptions.SyncBankCards) return;

            try
            {
                await m_SyncProgress.StartSync(SynchronizationOptionType.SyncBankCards);

                List<BankCard> bankcards = await DataRepository.BankCardsService.GetRelatedBankCards(CurrentPosCard.Guid);
                if (bankcards != null)
                {
                    await ImageManager.StoreImagesLocallyAndUpdatePath(bankcards);

                    SaveDataResult = await SqlLiteDataRepository.BankCardsService.AddAll(bankcards);
                }
            }
            catch (Exception)
            {
                throw new SyncException(SynchronizationOptionType.SyncBankCards, "");
            }
        }

        /// <summary>
        /// Station options are stored with AddAll. A false result fails the step under SyncOptions.
        /// </summary>
        private async Task SyncOptions()
        {
            if (!synchronizationOptions.SyncOptions) return;

            try
            {
                await m_SyncProgress.StartSync(SynchronizationOptionType.SyncOptions);

                List<Options> options = await DataRepository.OptionsService.GetOptions(CurrentPosCard.Guid);
                SaveDataResult = await SqlLiteDataRepository.OptionsService.AddAll(options);
            }
            catch (Exception)
            {
                throw new SyncException(SynchronizationOptionType.SyncOptions, "");
            }
        }

        /// <summary>
        /// The server call takes no station key, and the write's return value is not assigned to
        /// SaveDataResult. Only an exception fails this step.
        /// </summary>
        private async Task SyncCustomerOptions()
        {
            if (!synchronizationOptions.SyncCustomerOptions) return;

            try
            {
                await m_SyncProgress.StartSync(SynchronizationOptionType.SyncCustomerOptions);

                List<TableField> customerTableFields = await DataRepository.TableFieldsService.GetTableFldsName();
                await SqlLiteDataRepository.TableFieldsService.AddCustomerTableFields(customerTableFields);
            }
            catch (Exception)
            {
                throw new SyncException(SynchronizationOptionType.SyncCustomerOptions, "");
            }
        }

        /// <summary>
        /// A single coding info object. A null answer writes nothing and is not an error.
        /// </summary>
        private async Task SyncCodingInfo()
        {
            if (!synchronizationOptions.SyncCodingInfo) return;

            try
            {
                await m_SyncProgress.StartSync(SynchronizationOptionType.SyncCodingInfo);

                CodingInfoModel codingInfo = await DataRepository.CodingInfoService.GetCodingInfo(CurrentPosCard.Guid);
                if (codingInfo != null)
                    SaveDataResult = await SqlLiteDataRepository.CodingInfoService.Add(codingInfo);
            }
            catch (Exception)
            {
                throw new SyncException(SynchronizationOptionType.SyncCodingInfo, "");
            }
        }

        /// <summary>
        /// Return coupon settings for the station. A null list writes nothing.
        /// </summary>
        private async Task SyncReturnCopounSettings()
        {
            if (!synchronizationOptions.SyncReturnCopounSettings) return;

            try
            {
                await m_SyncProgress.StartSync(SynchronizationOptionType.SyncReturnCopounSettings);

                List<StationReturnCouponSetting> stationReturnCouponSettings = await DataRepository.StationReturnCouponSettingsService.GetRelatedReturnCouponSettings(CurrentPosCard.Guid);
                if (stationReturnCouponSettings != null)
                    SaveDataResult = await SqlLiteDataRepository.StationReturnCouponSettingsService.AddAll(stationReturnCouponSettings);
            }
            catch (Exception)
            {
                throw new SyncException(SynchronizationOptionType.SyncReturnCopounSettings, "");
            }
        }

        /// <summary>
        /// Supervisors go into the same users table as the station users, added after them. A null
        /// list leaves only the station users.
        /// </summary>
        private async Task SyncSupervisorInfo()
        {
            try
            {
                List<PosEmployee> superVisors = await DataRepository.UsersService.GetSuperVisors(CurrentPosCard.Guid);
                if (superVisors != null)
                    SaveDataResult = await SqlLiteDataRepository.UsersService.AddAll(superVisors);
            }
            catch (Exception)
            {
                throw new SyncException(SynchronizationOptionType.SyncUser, "");
            }

        }

        /// <summary>
        /// Fetches first, then saves and validates only when the local users table has a supervisor
        /// and the server returned permissions. Otherwise the step does nothing, and the supervisor
        /// count check is never run.
        /// </summary>
        private async Task SyncSupervisorPermission()
        {
            try
            {
                StationSuperVisorsPermissions superVisorsPermissions = await DataRepository.EmployeePermissionsService.GetSuperVisorPermissionAsync(CurrentPosCard.Guid);
                if (SqlLiteDataRepository.UsersService.AnySupervisorExist() && superVisorsPermissions != null)
                {
                    SaveDataResult = await SqlLiteDataRepository.EmployeePermissionsService.AddAll(superVisorsPermissions.SuperVisorsPermissions);
                    SyncValidateResult = syncValidation.IsSuperVisorPermissionSyncValidation(superVisorsPermissions.SyncedSuperVisorsPermissionsCount);
                }
            }
            catch (Exception)
            {
                throw new SyncException(SynchronizationOptionType.SyncUserPermission, "");
            }
        }

        /// <summary>
        /// Segments, segment elements, material segments, material segment elements and material
        /// elements are fetched in that order, and any null list is skipped. The first failure
        /// stops the rest and is reported under SyncSegment.
        /// </summary>
        private async Task SyncMaterialSegment()
        {
            if (!synchronizationOptions.SyncSegment) return;

            try
            {
                await m_SyncProgress.StartSync(SynchronizationOptionType.SyncSegment);

                List<Segment> segmentList = await DataRepository.MatSegService.GetSegmentList(CurrentPosCard.Guid);
                if (segmentList != null)
                    SaveDataResult = await SqlLiteDataRepository.SegmentService.AddAll(segmentList);

                List<SegmentElement> segmentElementList = await DataRepository.MatSegService.GetSegmentElementsList(CurrentPosCard.Guid);
                if (segmentElementList != null)
                    SaveDataResult = await SqlLiteDataRepository.SegmentElementService.AddAll(segmentElementList);

                List<MaterialSegment> materialSegmentsList = await DataRepository.MatSegService.GetMaterialSegmentsList(CurrentPosCard.Guid);
                if (materialSegmentsList != null)
                    SaveDataResult = await SqlLiteDataRepository.MaterialSegmentService.AddAll(materialSegmentsList);

                List<MaterialSegmentElement> materialSegmentElementsList = await DataRepository.MatSegService.GetMaterialSegmentElementsList(CurrentPosCard.Guid);
                if (materialSegmentElementsList != null)
                    SaveDataResult = await SqlLiteDataRepository.MaterialSegmentElementService.AddAll(materialSegmentElementsList);

                List<MaterialElement> materialElementsList = await DataRepository.MatSegService.GetMaterialElementsList(CurrentPosCard.Guid);
                if (materialElementsList != null)
                    SaveDataResult = await SqlLiteDataRepository.MaterialElementService.AddAll(materialElementsList);
            }
            catch (Exception)
            {
                throw new SyncException(SynchronizationOptionType.SyncSegment, "");
            }
        }

        /// <summary>
        /// Full load: groups, collective groups and their items, all materials, then the New and
        /// Modify material passes, then barcodes, cross-sale and up-sale materials. A false from
        /// either material pass throws. The exceptions keep their own option or message up to
        /// MaterialPatch.
        /// </summary>
        private async Task SyncGroupMaterial()
        {
            if (!synchronizationOptions.IsGroupsChecked) return;

            try
            {
                await m_SyncProgress.StartSync(SynchronizationOptionType.IsGroupsChecked);

                await SyncGroup();

                await SyncGroupCollective();
                await SyncGroupCollectiveItem();

                await SyncMaterial();

                var resultNewMaterial = await SyncModifiedMaterial(Constants.DataActionNew);
                if (!resultNewMaterial)
                    throw new SyncException($"[Exception]: {nameof(SyncGroupMaterial)} - { nameof(SyncModifiedMaterial) } - {nameof(Constants.DataActionNew)}", false);

                var resultModifiedMaterial = await SyncModifiedMaterial(Constants.DataActionModify);
                if (!resultModifiedMaterial)
                    throw new SyncException($"[Exception]: {nameof(SyncGroupMaterial)} - { nameof(SyncModifiedMaterial) } - {nameof(Constants.DataActionModify)}", false);

                await SyncMaterialBarcode();
                await SyncCrossSaleMaterials();
                await SyncUpSaleMaterials();
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Makes sure the group image folder exists and stores all groups. It then sets default
        /// image paths with a null GUID list. Any failure is rewrapped with the method name and the
        /// inner message.
        /// </summary>
        private async Task SyncGroup()
        {
            var model = new Group();
            try
            {
                var isExist = await ImageManager.IsFolderExist(model.TargetModelFolder);
                if (!isExist)
                    await ImageManager.CreateFolder(model.TargetModelFolder);

                List<Group> groups = await DataRepository.GroupsService.GetGroupsAsync(CurrentPosCard.Guid);
                SaveDataResult = await SqlLiteDataRepository.GroupsService.AddAll(groups);
                SaveDataResult = await SetDefaultImagePath(model, null);
            }
            catch (Exception ex)
            {
                throw new SyncException($"Exception [SyncGroup]: {ex.Message}", false);
            }

        }

        /// <summary>
        /// InsertOrReplaceAllNoSync returns a bool directly, which still goes through the
        /// SaveDataResult guard.
        /// </summary>
        private async Task SyncGroupCollective()
        {
            try
            {
                List<CollectiveGroup> collectiveGroups = await DataRepository.CollectiveGroupsService.GetCollectiveGroupsAsync(CurrentPosCard.Guid);
                SaveDataResult = SqlLiteDataRepository.CollectiveGroupsService.InsertOrReplaceAllNoSync(collectiveGroups);
            }
            catch (Exception ex)
            {
                throw new SyncException(SynchronizationOptionType.IsGroupsChecked, $"Exception [SyncGroupCollective]: {ex.Message}");
            }
        }

        /// <summary>
        /// Collective group items are stored after the collective groups, with the same
        /// insert-or-replace writer and the same guard.
        /// </summary>
        private async Task SyncGroupCollectiveItem()
        {
            try
            {
                List<CollectiveGroupItemModel> collectiveGroups = await DataRepository.CollectiveGroupsService.GetCollectiveGroupItem(CurrentPosCard.Guid);
                SaveDataResult = SqlLiteDataRepository.CollectiveGroupItemDbService.InsertOrReplaceAllNoSync(collectiveGroups);
            }
            catch (Exception ex)
            {
                throw new SyncException(SynchronizationOptionType.IsGroupsChecked, $"Exception [SyncGroupCollectiveItem]: {ex.Message}");
            }
        }

        /// <summary>
        /// Pages through the station's materials from page 0 until a page comes back empty. With a
        /// page size of 200 and 450 materials, pages 0, 1 and 2 return 200, 200 and 50, and page 3
        /// ends the loop. totalItemCount grows by 450, and materialGetFromServerCount sums the
        /// three SyncedMaterialCount values.
        /// </summary>
        private async Task SyncMaterial()
        {
            int pageIndex = 0;
            int pageSize = GetSyncGroupMaterialPageSize();
            int materialGetFromServerCount = 0;

            try
            {
                StationMaterials stationMaterials = await DataRepository.MaterialsService.GetMaterials(CurrentPosCard.Guid, pageSize, pageIndex);
                List<Material> materials = stationMaterials.Materials;

                while (materials.Count > 0)
                {
                    materialGetFromServerCount += stationMaterials.SyncedMaterialCount;
                    SaveDataResult = SqlLiteDataRepository.MaterialsService.InsertOrReplaceAllNoSync(materials);
                    totalItemCount = totalItemCount + materials.Count;
                    materials.Clear();

                    pageIndex++;
                    stationMaterials = await DataRepository.MaterialsService.GetMaterials(CurrentPosCard.Guid, pageSize, pageIndex);
                    materials = stationMaterials.Materials;
                }

                // Default image paths are set with a null GUID list after all pages are stored,
                // and before the count check.
                SaveDataResult = await SetDefaultImagePath(new Material(), null);
                // The summed server count goes to syncValidation. A rejected count throws through
                // SyncValidateResult, and the step is reported as failed under IsGroupsChecked.
                SyncValidateResult = syncValidation.IsMaterialSyncValidation(materialGetFromServerCount);
            }
            catch (Exception ex)
            {
                throw new SyncException(SynchronizationOptionType.IsGroupsChecked, $"Exception [SyncMaterial]: {ex.Message}");
            }
        }

        /// <summary>
        /// Incremental path, used only when the full group load is off. Groups come first, so
        /// collective groups and their items are fetched again only when SyncModifiedGroup stored
        /// new groups. Barcodes are fetched only when new materials were stored.
        /// </summary>
        private async Task SyncNewGroupMaterialData(string dataAction)
        {
            if (synchronizationOptions.IsGroupsChecked) return;
            if (!synchronizationOptions.SyncNewMaterials) return;

            try
            {
                await m_SyncProgress.StartSync(SynchronizationOptionType.SyncNewMaterials);
                var groupResult = await SyncModifiedGroup(dataAction);
                if (!groupResult)
                    throw new SyncException($"[Exception]: {nameof(SyncNewGroupMaterialData)} - {nameof(SyncModifiedGroup)}", false);

                if(hasNewModifiedGroup)
                await SyncGroupCollective();

                if (hasNewModifiedGroup)
                    await SyncGroupCollectiveItem();

                var resultMaterial = await SyncModifiedMaterial(dataAction);
                if (!resultMaterial)
                    throw new SyncException($"[Exception]: {nameof(SyncNewGroupMaterialData)} - {nameof(SyncModifiedMaterial)} - {nameof(dataAction)}", false);

                if (hasNewModifiedMaterial)
                    await SyncMaterialBarcode();
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Same sequence as the new-data path, but both the group and material passes use
        /// DataActionNewModify. Unlike that path, failures end up in ErrorMessage and are not
        /// thrown to MaterialPatch.
        /// </summary>
        private async Task SyncModifiedGroupMaterialData(string dataAction)
        {
            if (synchronizationOptions.IsGroupsChecked) return;
            if (!synchronizationOptions.SyncModifiedMaterials) return;

            try
            {
                await m_SyncProgress.StartSync(SynchronizationOptionType.SyncModifiedMaterials);
                var groupResult = await SyncModifiedGroup(Constants.DataActionNewModify);
                if (!groupResult)
                    throw new SyncException($"[Exception]: {nameof(SyncNewGroupMaterialData)} - {nameof(SyncModifiedGroup)}", false);

                if (hasNewModifiedGroup)
                    await SyncGroupCollective();

                if (hasNewModifiedGroup)
                    await SyncGroupCollectiveItem();

                var result = await SyncModifiedMaterial(Constants.DataActionNewModify);
                if (!result)
                    throw new SyncException($"[Exception]: {nameof(SyncModifiedGroupMaterialData)} - {nameof(SyncModifiedMaterial)} - {nameof(Constants.DataActionNewModify)}", false);

                if (hasNewModifiedMaterial)
                    await SyncMaterialBarcode();
            }
            catch (Exception ex)
            {
                ErrorMessage = $"Exception [SyncGroupMaterial]: {ex.Message}";
            }
        }

        /// <summary>
        /// Stores every material the server lists for the given action, page by page, and tells the
        /// server the action's sync status. It sets default image paths for the stored GUIDs and
        /// records in hasNewModifiedMaterial whether anything came back.
        /// </summary>
        private async Task<bool> SyncModifiedMaterial(string dataAction)
        {
            bool result = false;
            int pageIndex = 0;
            int pageSize = GetSyncGroupMaterialPageSize();
            string resourceId = String.Empty;
            Material materialModel = new Material();
            var matGuidList = new List<Guid>();
            var hasData = false;
            try
            {
                // && binds tighter than ||. The guard returns false without throwing when the card
                // or its GUID is missing, or when dataAction matches none of the three known
                // actions.
                if (CurrentPosCard == null || CurrentPosCard.Guid.IsNullOrEmpty() ||
                    string.Compare(dataAction, Constants.DataActionNew) != 0 &&
                    string.Compare(dataAction, Constants.DataActionModify) != 0 &&
                     string.Compare(dataAction, Constants.DataActionNewModify) != 0)
                    return result;
                var posGuid = CurrentPosCard.Guid;

                if (dataAction == Constants.DataActionNew)
                    resourceId = AppResources.NewMaterialsSync;
                else if (dataAction == Constants.DataActionNewModify || dataAction == Constants.DataActionModify)
                    resourceId = AppResources.ModifiedMaterialsSync;

                var materials = await DataRepository.MaterialsService.GetMaterialNewList(posGuid, pageSize, pageIndex, dataAction);

                // hasData reflects only the first page. An empty first page means nothing is
                // stored and the server status update is skipped.
                if (materials != null && materials.Count > 0)                                  
                    hasData = true;
                // Loops until the server returns an empty page. With a page size of 200 and 250
                // listed materials, pages 0 and 1 store 200 and 50, page 2 ends the loop, and
                // matGuidList holds 250 GUIDs.
                while (materials.Count > 0)
                {
                    result = SqlLiteDataRepository.MaterialsService.InsertOrReplaceAllNoSync(materials);
                    var list = materials.Select(model => model.GUID).ToList();
                    matGuidList.AddRange(list);
                    totalItemCount = totalItemCount + materials.Count;
                    materials.Clear();
                    pageIndex++;
                    materials = await DataRepository.MaterialsService.GetMaterialNewList(posGuid, pageSize, pageIndex, dataAction);
                }

                // The server is contacted only when data was stored. Whatever this returns is
                // overwritten a few steps later.
                result = await UpdateModfiedMaterialSyncStatus(hasData, dataAction, true);

                // Only the GUIDs stored in this call get default image paths, unlike the full
                // load, which passes a null list.
                if (hasData && matGuidList != null && matGuidList.Count > 0)
                    result = await SetDefaultImagePath(materialModel, matGuidList);

                // Forced to true, so once the guard has passed, the only way this method fails is
                // by throwing a SyncException.
                result = true;

                hasNewModifiedMaterial = hasData;

            }
            catch (Exception ex)
            {
                throw new SyncException(SynchronizationOptionType.IsGroupsChecked, $"Exception [SyncModifiedMaterial]: {ex.Message}");
            }
            return result;
        }

        /// <summary>
        /// Reports to the server that this action's materials were synced, but only when hasData is
        /// set. The server's answer is replaced by true. False comes back only from the guard or
        /// from an exception, whose message is kept in ErrorMessage rather than thrown.
        /// </summary>
        private async Task<bool> UpdateModfiedMaterialSyncStatus(bool hasData, string dataAction, bool isSyncCompleted)
        {
            bool result = false;
            string resourceId = String.Empty;
            try
            {
                if (CurrentPosCard == null || CurrentPosCard.Guid.IsNullOrEmpty() ||
                    string.Compare(dataAction, Constants.DataActionNew) != 0 &&
                    string.Compare(dataAction, Constants.DataActionModify) != 0 &&
                     string.Compare(dataAction, Constants.DataActionNewModify) != 0)
                    return result;
               
                if (dataAction == Constants.DataActionNew)
                    resourceId = AppResources.NewMaterialsSyncStatusUpdate;
                else if (dataAction == Constants.DataActionModify)
                    resourceId = AppResources.ModifiedMaterialsSyncStatusUpdate;

                if (hasData)
                    result = await DataRepository.MaterialsService.UpdateMaterialSyncStatus(CurrentPosCard.Guid, dataAction, isSyncCompleted);
                
                result = true;
            }
            catch (Exception ex)
            {
                ErrorMessage = $"Exception [UpdateModfiedMaterialSyncStatus]: {ex.Message}";
            }
            return result;
        }
        /// <summary>
        /// Group counterpart of SyncModifiedMaterial. It pages through the groups listed for the
        /// action, stores them, updates the server status, sets default image paths for their GUIDs
        /// and sets hasNewModifiedGroup. Failures are reported under SyncNewMaterials.
        /// </summary>
        private async Task<bool> SyncModifiedGroup(string dataAction)
        {
            bool result = false;
            int pageIndex = 0;
            int pageSize = GetSyncGroupMaterialPageSize();
            string resourceId = String.Empty;
            Group model = new Group();
            var guidList = new List<Guid>();
            var hasData = false;
            try
            {
                if (CurrentPosCard == null || CurrentPosCard.Guid.IsNullOrEmpty() ||
                    string.Compare(dataAction, Constants.DataActionNew) != 0 &&
                    string.Compare(dataAction, Constants.DataActionModify) != 0 &&
                     string.Compare(dataAction, Constants.DataActionNewModify) != 0)
                    return result;
                var posGuid = CurrentPosCard.Guid;

                if (dataAction == Constants.DataActionNew)
                    resourceId = AppResources.NewGroupsSync;
                else if (dataAction == Constants.DataActionNewModify || dataAction == Constants.DataActionModify)
                    resourceId = AppResources.ModifiedGroupsSync;

                var data = await DataRepository.GroupsService.GetGroupNewList(posGuid, pageSize, pageIndex, dataAction);

                if (data != null && data.Count > 0)
                    hasData = true;

                // Collects each page's GroupGuid values before storing the page. With 450 listed
                // groups and a page size of 200, three pages are stored and the fourth, empty,
                // page ends the loop.
                while (data.Count > 0)
                {
                    var list = data.Select(grpmodel => grpmodel.GroupGuid).ToList();
                    guidList.AddRange(list);
                    result = SqlLiteDataRepository.GroupsService.InsertOrReplaceAllNoSync(data);
                    pageIndex++;
                    data.Clear();
                    data = await DataRepository.GroupsService.GetGroupNewList(posGuid, pageSize, pageIndex, dataAction);
                }

                result = await UpdateModfiedGroupSyncStatus(hasData, dataAction, true);

                if (hasData && guidList != null && guidList.Count > 0)
                    result = await SetDefaultImagePath(model, guidList);
                
                result = true;
               
                // Read right after this call by both incremental paths to decide whether
                // collective groups are fetched again.
                hasNewModifiedGroup = hasData;
            }
            catch (Exception ex)
            {
                throw new SyncException(SynchronizationOptionType.SyncNewMaterials, $"Exception [SyncModifiedGroup]: {ex.Message}");
            }
            return result;
        }

        /// <summary>
        /// Same rule as the material status update: the server is called only with data, its answer
        /// is replaced by true, and errors are kept in ErrorMessage instead of thrown.
        /// </summary>
        private async Task<bool> UpdateModfiedGroupSyncStatus(bool hasData, string dataAction, bool isSyncCompleted)
        {
            bool result = false;
            string resourceId = String.Empty;
            try
            {
                if (CurrentPosCard == null || CurrentPosCard.Guid.IsNullOrEmpty() ||
                    string.Compare(dataAction, Constants.DataActionNew) != 0 &&
                    string.Compare(dataAction, Constants.DataActionModify) != 0 &&
                     string.Compare(dataAction, Constants.DataActionNewModify) != 0)
                    return result;
               
                if (dataAction == Constants.DataActionNew)
                    resourceId = AppResources.NewGroupSyncStatusUpdate;
                else if (dataAction == Constants.DataActionNewModify || dataAction == Constants.DataActionModify)
                    resourceId = AppResources.ModifiedGroupsSyncStatusUpdate;

                if (hasData)
                    result = await DataRepository.GroupsService.UpdateGroupSyncStatus(CurrentPosCard.Guid, dataAction, isSyncCompleted);
               
                result = true;
            }
            catch (Exception ex)
            {
                ErrorMessage = $"Exception [UpdateModfiedGroupSyncStatus]: {ex.Message}";
            }
            return result;
        }

        /// <summary>
        /// Ensures the model's image folder exists in one case only, then has ImageManager set
        /// default paths for the given GUIDs. It returns true once that completes. Any exception is
        /// recorded in ErrorMessage and rethrown, so callers that assign the result to
        /// SaveDataResult never see false from here.
        /// </summary>
        private async Task<bool> SetDefaultImagePath(ImageLoaderModel model, List<Guid> matGuid)
        {
            bool result = false;
            try
            {
                // The folder is ensured only when some material option is on and the image option
                // is off. In any other case, ImageManager is called without this check.
                if ((synchronizationOptions.IsGroupsChecked || synchronizationOptions.SyncNewMaterials || synchronizationOptions.SyncModifiedMaterials) && !synchronizationOptions.IsMaterialImageChecked)
                {
                    var isExist = await ImageManager.IsFolderExist(model.TargetModelFolder);
                    if (!isExist)
                        await ImageManager.CreateFolder(model.TargetModelFolder);
                }

                result = await ImageManager.SetDefaultImagePath(model, matGuid);
                result = true;
            }
            catch (Exception ex)
            {
                ErrorMessage = $"Exception [SetDefaultImagePath]: {ex.Message}";
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Uses the same station-wide request in the full and the incremental paths. A null list
        /// writes nothing.
        /// </summary>
        private async Task SyncMaterialBarcode()
        {
            try
            {
                List<MatExBarcode> materialsBarcodes = await DataRepository.MaterialBarcodesService.GetMaterialsBarcodesAsync(CurrentPosCard.Guid);
                if (materialsBarcodes != null)
                    SaveDataResult = await SqlLiteDataRepository.MaterialBarcodesService.AddAll(materialsBarcodes);
            }
            catch (Exception ex)
            {
                throw new SyncException(SynchronizationOptionType.IsGroupsChecked, $"Exception [SyncMaterialBarcode]: {ex.Message}");
            }
        }

        /// <summary>
        /// Group images are stored before material images, and a false from either throws. All
        /// errors, including that throw, end up in ErrorMessage, so the caller never sees them.
        /// </summary>
        private async Task SyncGroupMaterialImage()
        {
            if (!synchronizationOptions.IsMaterialImageChecked) return;

            try
            {
                await m_SyncProgress.StartSync(SynchronizationOptionType.IsMaterialImageChecked);
                var resultGroup = await SyncGroupImage();
                if (!resultGroup)
                    throw new SyncException($"[Exception]: {nameof(SyncGroupMaterialImage)} - {nameof(SyncGroupImage)}", false);

                var result = await SyncMaterialImage();
                if (!result)
                    throw new SyncException($"[Exception]: {nameof(SyncGroupMaterialImage)} - {nameof(SyncMaterialImage)}", false);
            }
            catch (Exception ex)
            {
                ErrorMessage = $"Exception [SyncGroupMaterialImage]: {ex.Message}";
            }
        }

        /// <summary>
        /// Walks material images page by page through ImageManager, using the image page size.
        /// Returns false without throwing only when the card or its GUID is missing.
        /// </summary>
        private async Task<bool> SyncMaterialImage()
        {
            bool result = false; 
            int pageSize = GetSyncGroupMaterialImagePageSize();
            int totalMaterialPageCount = 0;
            int pageIndex = 0;
            Material materialModel = new Material();
            try
            {
                if (CurrentPosCard == null || CurrentPosCard.Guid.IsNullOrEmpty())
                    return result;
                var posGuid = CurrentPosCard.Guid;

                if (synchronizationOptions.IsMaterialImageChecked)
                {
                    // Falls back to the local material count when no material was stored earlier
                    // in this instance, for example when only the image option is selected.
                    if (totalItemCount == 0)
                        totalItemCount = SqlLiteDataRepository.MaterialsService.GetMaterialCount("GROUP");

                    // The loop runs from page 0 up to and including this count. With 450 items and
                    // a page size of 50 the count is 9, so ImageManager is called ten times, for
                    // pages 0 through 9. With 0 items it is called once, for page 0.
                    totalMaterialPageCount = (int)Math.Ceiling(totalItemCount / (double)pageSize);
                    while (pageIndex <= totalMaterialPageCount)
                    {
                        await ImageManager.StoreImagesLocallyAndUpdatePath(materialModel, posGuid, pageSize, pageIndex);
                        pageIndex++;                       
                    }
                }
                result = true;
            }
            catch (Exception ex)
            {
                throw new SyncException(SynchronizationOptionType.IsMaterialImageChecked, $"Exception [SyncMaterialImage]: {ex.Message}");
            }
            return result;
        }

        /// <summary>
        /// Group images use the local group count and the platform page size, not the image page
        /// size. Paging follows the same inclusive bound as material images.
        /// </summary>
        private async Task<bool> SyncGroupImage()
        {
            bool result = false;
            int pageSize = GetSyncGroupMaterialPageSize();
            int totalMaterialPageCount = 0;
            int pageIndex = 0;
            Group model = new Group();
            var groupCount = 0;
            try
            {
                var posGuid = CurrentPosCard.Guid;

                if (synchronizationOptions.IsMaterialImageChecked)
                {
                    groupCount = SqlLiteDataRepository.GroupsService.GetGroupCount();
                    totalMaterialPageCount = (int)Math.Ceiling(groupCount / (double)pageSize);
                    while (pageIndex <= totalMaterialPageCount)
                    {
                        await ImageManager.StoreImagesLocallyAndUpdatePath(model, posGuid, pageSize, pageIndex);
                        pageIndex++;
                    }
                }
                result = true;
            }
            catch (Exception ex)
            {
                throw new SyncException(SynchronizationOptionType.IsMaterialImageChecked, $"Exception [SyncGroupImage]: {ex.Message}");
            }
            return result;
        }

        private async Task<bool> SyncModifiedGroupImage(string dataAction,int Count)
        {
            bool result = false;
            int pageSize = GetSyncGroupMaterialPageSize();
            int totalPageCount = 0;
            int pageIndex = 0;
            Group materialModel = new Group();
            try
            {
                if (CurrentPosCard == null || CurrentPosCard.Guid.IsNullOrEmpty())
                    return result;
                var posGuid = CurrentPosCard.Guid;

                    totalPageCount = (int)Math.Ceiling(Count / (double)pageSize);

                    while (pageIndex <= totalPageCount)
                    {
                        await ImageManager.StoreNewImagesLocallyAndUpdatePath(materialModel, posGuid, pageSize, pageIndex, dataAction);
                        pageIndex++;
                    }
                result = true;
            }
            catch (Exception ex)
            {
                ErrorMessage = $"Exception [SyncMaterialImage]: {ex.Message}";
            }
            return result;
        }

        /// <summary>
        /// Customer addresses are stored after customers and suppliers. A failure is reported under
        /// IsCustomersChecked.
        /// </summary>
        private async Task SyncCustomerAddresses()
        {
            try
            {
                List<CustomerAddressModel> CustomerAddressList = await DataRepository.AddressService.GetCustomerAddresses(CurrentPosCard.Guid);
                SaveDataResult = await SqlLiteDataRepository.CustomerAddressService.AddAllCustomerAddessess(CustomerAddressList);
            }
            catch (Exception)
            {
                throw new SyncException(SynchronizationOptionType.IsCustomersChecked, "");
            }
        }

        /// <summary>
        /// Supplier addresses have their own writer but the same address model as customers.
        /// </summary>
        private async Task SyncSuppliersAddresses()
        {
            try
            {
                List<CustomerAddressModel> supplierAddressList = await DataRepository.AddressService.GetSupplierAddresses(CurrentPosCard.Guid);
                SaveDataResult = await SqlLiteDataRepository.SuplierAddressService.AddAllSupplierAddessess(supplierAddressList);
            }
            catch (Exception)
            {
                throw new SyncException(SynchronizationOptionType.IsCustomersChecked, "");
            }
        }

        /// <summary>
        /// Customers are stored with AddAllCustomers. A null list writes nothing and the step
        /// succeeds.
        /// </summary>
        private async Task SyncCustomer()
        {
            try
            {
                List<Customer> customers = await DataRepository.CustomersService.GetCustomersAsync(CurrentPosCard.Guid);
                if (customers != null)
                {
                    SaveDataResult = await SqlLiteDataRepository.CustomersService.AddAllCustomers(customers);
                }
            }
            catch (Exception)
            {
                throw new SyncException(SynchronizationOptionType.IsCustomersChecked, "");
            }
        }

        /// <summary>
        /// Suppliers come from a separate request, use the Customer model, and are stored with
        /// AddAllSuppliers.
        /// </summary>
        private async Task SyncSupplier()
        {
            try
            {
                List<Customer> suppliers = await DataRepository.CustomersService.GetSuppliersAsync(CurrentPosCard.Guid);
                if (suppliers != null)
                {
                    SaveDataResult = await SqlLiteDataRepository.CustomersService.AddAllSuppliers(suppliers);
                }
            }
            catch (Exception)
            {
                throw new SyncException(SynchronizationOptionType.IsCustomersChecked, "");
            }
        }

        /// <summary>
        /// Address lookup tables (areas, cities, countries) are stored before customer data. Every
        /// error keeps the SyncException its sub-step raised.
        /// </summary>
        private async Task SyncPOSCustomer()
        {
            if (!synchronizationOptions.IsCustomersChecked) return;

            try
            {
                await m_SyncProgress.StartSync(SynchronizationOptionType.IsCustomersChecked);

                await SyncAreas();
                await SyncCities();
                await SyncCountries();
                await SyncCustomerInfo();

            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Customers and suppliers are stored before their addresses. The first failure stops the
        /// rest.
        /// </summary>
        private async Task SyncCustomerInfo()
        {
            try
            {
                await SyncCustomer();
                await SyncSupplier();
                await SyncCustomerAddresses();
                await SyncSuppliersAddresses();
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Only when the card has a central account GUID. The GUID's children are stored in the
        /// shared accounts table.
        /// </summary>
        private async Task SyncCenteralAccount()
        {
            try
            {
                if (!CurrentPosCard.CentralAccGUID.IsNullOrEmpty())
                {
                    List<AccountViewModel> centralAccountChildren = await DataRepository.AccountsService.GetPosChildrenAccounts(CurrentPosCard.CentralAccGUID.Value);
                    SaveDataResult = await SqlLiteDataRepository.AccountsService.AddAll(centralAccountChildren);
                }
            }
            catch (Exception)
            {
                throw new SyncException(SynchronizationOptionType.IsAccountsChecked, "");
            }
        }

        /// <summary>
        /// Only when the card has a credit account GUID. Unlike the central account, the request
        /// also passes the card GUID.
        /// </summary>
        private async Task SyncCreditAccount()
        {
            try
            {

                if (!CurrentPosCard.CreditAccGUID.IsNullOrEmpty())
                {
                    List<AccountViewModel> creditAccountChildren = await DataRepository.AccountsService.GetPosCreditOrDebitAccountsChildren(CurrentPosCard.CreditAccGUID.Value, CurrentPosCard.Guid);
                    SaveDataResult = await SqlLiteDataRepository.AccountsService.AddAll(creditAccountChildren);
                }
            }
            catch (Exception)
            {
                throw new SyncException(SynchronizationOptionType.IsAccountsChecked, "");
            }
        }

        /// <summary>
        /// Needs both a debit account GUID and AllowDebitAcc on the card. Either one missing skips
        /// the step without error.
        /// </summary>
        private async Task SyncDebitAccount()
        {
            try
            {
                if (!CurrentPosCard.DebitAccGUID.IsNullOrEmpty() && CurrentPosCard.AllowDebitAcc)
                {
                    List<AccountViewModel> debitAccountChildren = await DataRepository.AccountsService.GetPosCreditOrDebitAccountsChildren(CurrentPosCard.DebitAccGUID.Value, CurrentPosCard.Guid);
                    SaveDataResult = await SqlLiteDataRepository.AccountsService.AddAll(debitAccountChildren);
                }
            }
            catch (Exception)
            {
                throw new SyncException(SynchronizationOptionType.IsAccountsChecked, "");
            }
        }

        /// <summary>
        /// Only when the card has an expense account GUID. It uses the same children request as the
        /// central account.
        /// </summary>
        private async Task SyncExpenseAccount()
        {
            try
            {
                if (!CurrentPosCard.ExpenseAccGUID.IsNullOrEmpty())
                {
                    List<AccountViewModel> expenseAccountChildren = await DataRepository.AccountsService.GetPosChildrenAccounts(CurrentPosCard.ExpenseAccGUID.Value);
                    SaveDataResult = await SqlLiteDataRepository.AccountsService.AddAll(expenseAccountChildren);
                }
            }
            catch (Exception)
            {
                throw new SyncException(SynchronizationOptionType.IsAccountsChecked, "");
            }
        }

        /// <summary>
        /// Only when the card has an income account GUID.
        /// </summary>
        private async Task SyncIncomeAccount()
        {
            try
            {
                if (!CurrentPosCard.IncomeAccGUID.IsNullOrEmpty())
                {
                    List<AccountViewModel> incomeAccountChildren = await DataRepository.AccountsService.GetPosChildrenAccounts(CurrentPosCard.IncomeAccGUID.Value);
                    SaveDataResult = await SqlLiteDataRepository.AccountsService.AddAll(incomeAccountChildren);
                }
            }
            catch (Exception)
            {
                throw new SyncException(SynchronizationOptionType.IsAccountsChecked, "");
            }
        }

        /// <summary>
        /// Unconditional, and the last account step. It stores the station's own accounts in the
        /// same table.
        /// </summary>
        private async Task SyncStationAccounts()
        {
            try
            {
                List<AccountViewModel> PossdCardAccount = await DataRepository.AccountsService.GetPosAccounts(CurrentPosCard.Guid);
                SaveDataResult = await SqlLiteDataRepository.AccountsService.AddAll(PossdCardAccount);
            }
            catch (Exception)
            {
                throw new SyncException(SynchronizationOptionType.IsAccountsChecked, "");
            }
        }

        /// <summary>
        /// A single account stored with Add. A false result fails the step under
        /// SyncCloseShiftDifferencesAccount.
        /// </summary>
        private async Task SyncCloseShiftDifferencesAccount()
        {
            if (!synchronizationOptions.SyncCloseShiftDifferencesAccount) return;

            try
            {
                await m_SyncProgress.StartSync(SynchronizationOptionType.SyncCloseShiftDifferencesAccount);

                AccountViewModel closeShiftDifferencesAccount = await DataRepository.AccountsService.GetCloseShiftDifferencesAccount(CurrentPosCard.Guid);
                SaveDataResult = await SqlLiteDataRepository.AccountsService.Add(closeShiftDifferencesAccount);
            }
            catch (Exception)
            {
                throw new SyncException(SynchronizationOptionType.SyncCloseShiftDifferencesAccount, "");
            }
        }

        /// <summary>
        /// Central, credit, debit, expense and income children are stored, then the station
        /// accounts, all in one accounts table. The first failure skips the rest.
        /// </summary>
        private async Task SyncAccountAll()
        {
            if (!synchronizationOptions.IsAccountsChecked) return;

            try
            {
                await m_SyncProgress.StartSync(SynchronizationOptionType.IsAccountsChecked);

                await SyncCenteralAccount();
                await SyncCreditAccount();
                await SyncDebitAccount();
                await SyncExpenseAccount();
                await SyncIncomeAccount();
                await SyncStationAccounts();
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Checks connectivity before the try, so an offline device fails the step at once with the
        /// same option type. It then replaces the local currencies and stores their images page by
        /// page.
        /// </summary>
        private async Task SyncCurrencies()
        {
            int totalPage = 0;
            int pageIndex = 0;
            bool isConnected = await DataRepository.CommonService.IsAvailable(false);

            if (!isConnected) throw new SyncException(SynchronizationOptionType.IsExchangeChecked, "");

            try
            {
                List<CurrencyItem> currencies = await DataRepository.CurrenciesService.GetRelatedCurrencies(CurrentPosCard.Guid);
                var currencyModel = new CurrencyItem();
                // The folder is created without first checking whether it exists, unlike the group
                // and material paths.
                await ImageManager.CreateFolder(currencyModel.TargetModelFolder);
                // The local currencies are deleted before the new list is added, so the table ends
                // up holding only this answer.
                SaveDataResult = await SqlLiteDataRepository.CurrenciesService.DeleteAll();
                SaveDataResult = await SqlLiteDataRepository.CurrenciesService.AddAll(currencies);

                // The loop bound here is exclusive. With 25 currencies and a page size of 10 there
                // are 3 pages, numbered 0, 1 and 2. With no currencies, no image call is made.
                totalPage = (int)Math.Ceiling(currencies.Count / (double)Constants.PageSize);
                while (pageIndex < totalPage)
                {
                    // The whole currency list is passed on every pass, together with the page size
                    // and the current page index.
                    var cur = currencies;
                    var posGuid = CurrentPosCard.Guid;
                    var countPage = Constants.PageSize;
                    var temParameter = pageIndex;
                    await ImageManager.StoreImagesLocallyAndUpdatePath(cur, posGuid, countPage, temParameter);
                    pageIndex++;
                }
            }
            catch (Exception)
            {
                throw new SyncException(SynchronizationOptionType.IsExchangeChecked, "");
            }
        }

        /// <summary>
        /// Currency accounts are added to the shared accounts table after the currencies
        /// themselves.
        /// </summary>
        private async Task SyncCurrencyAccounts()
        {
            try
            {
                List<AccountViewModel> currAccounts = await DataRepository.AccountsService.GetCurrencyAccounts(CurrentPosCard.Guid);
                SaveDataResult = await SqlLiteDataRepository.AccountsService.AddAll(currAccounts);
            }
            catch (Exception)
            {
                throw new SyncException(SynchronizationOptionType.IsExchangeChecked, "");
            }
        }

        /// <summary>
        /// Currencies come before their accounts. A failure in SyncCurrencies, including being
        /// offline, skips the accounts.
        /// </summary>
        private async Task SyncCurrencyAll()
        {
            if (!synchronizationOptions.IsExchangeChecked) return;

            try
            {
                await m_SyncProgress.StartSync(SynchronizationOptionType.IsExchangeChecked);
                await SyncCurrencies();
                await SyncCurrencyAccounts();
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Related print designs for the station. A null list writes nothing.
        /// </summary>
        private async Task SyncPrintDesign()
        {
            try
            {
                List<RelatedPrintDesign> relatedPrintDesigns = await DataRepository.PrintDesignService.GetRelatedPrintDesignsAsync(CurrentPosCard.Guid);
                if (relatedPrintDesigns != null)
                    SaveDataResult = await SqlLiteDataRepository.RelatedPrintDesignService.AddRelatedPrintDesign(relatedPrintDesigns);
            }
            catch (Exception)
            {
                throw new SyncException(SynchronizationOptionType.IsPrintChecked, "");
            }
        }

        /// <summary>
        /// The request takes no station key, and the writer returns its bool directly into
        /// SaveDataResult. Types are stored before the designs that use them.
        /// </summary>
        private async Task SyncPrintDesignsType()
        {
            try
            {
                List<PrintDesignsType> relatedPrintDesigns = await DataRepository.PrintDesignService.GetPrintDesignsTypeAsync();
                if (relatedPrintDesigns != null)
                    SaveDataResult = SqlLiteDataRepository.RelatedPrintDesignService.AddAllPrintDesignsType(relatedPrintDesigns);
            }
            catch (Exception)
            {
                throw new SyncException(SynchronizationOptionType.IsPrintChecked, "");
            }
        }
        /// <summary>
        /// Additional copy print settings for the station. A null list writes nothing.
        /// </summary>
        private async Task SyncAdditionalCopyPrintSettings()
        {
            try
            {
                List<RelatedAdditionalCopyPrintSetting> relatedAdditionalCopyPrintSettings = await DataRepository.AdditionalCopyPrintSettingService.GetRelatedRelatedAdditionalCopyPrintSettingsAsync(CurrentPosCard.Guid);
                if (relatedAdditionalCopyPrintSettings != null)
                    SaveDataResult = await SqlLiteDataRepository.AdditionalCopyPrintSettingsService.AddRelatedAdditionalCopyPrintSetting(relatedAdditionalCopyPrintSettings);
            }
            catch (Exception)
            {
                throw new SyncException(SynchronizationOptionType.IsPrintChecked, "");
            }
        }

        /// <summary>
        /// Design types, related designs and additional copy settings are fetched in that order.
        /// The first failure skips the rest.
        /// </summary>
        private async Task SyncPrintAll()
        {
            if (!synchronizationOptions.IsPrintChecked) return;

            try
            {
                await m_SyncProgress.StartSync(SynchronizationOptionType.IsPrintChecked);
                await SyncPrintDesignsType();
                await SyncPrintDesign();
                await SyncAdditionalCopyPrintSettings();
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Offers are stored locally first. Only then are the server and local listeners told about
        /// them, so a failed write leaves the server state untouched.
        /// </summary>
        private async Task SyncSpecialOffer()
        {
            if (!synchronizationOptions.IsSpecialOffersChecked) return;

            try
            {
                await m_SyncProgress.StartSync(SynchronizationOptionType.IsSpecialOffersChecked);
                List<SpecialOffer> specialOffers = await DataRepository.SpecialOfferService.GetRelatedSpecialOffer(CurrentPosCard.Guid);
                if (specialOffers != null)
                {
                    SaveDataResult = SqlLiteDataRepository.SpecialOffersService.AddSpecialOffers(specialOffers);
                    await UpdateSpecialOfferStatus(specialOffers);
                }
            }
            catch (Exception)
            {
                throw new SyncException(SynchronizationOptionType.IsSpecialOffersChecked, "");
            }
        }
        /// <summary>
        /// Does nothing for a null or empty list. Otherwise it raises the local new-offer
        /// notification and then reports the offers to the server. A failure here surfaces as an
        /// IsSpecialOffersChecked failure in SyncSpecialOffer.
        /// </summary>
        private async Task UpdateSpecialOfferStatus(List<SpecialOffer> specialOffers)
        {
            try
            {
                if (specialOffers?.Count > 0)
                {
                    SqlLiteDataRepository.SpecialOffersService.NotifyifNewSpecialOffersAdded();
                    await DataRepository.SpecialOfferService.UpdateOfferSyncState(specialOffers, CurrentPosCard.Guid);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Synchronous, and called between StationPatch and UserPatch. If the Properties table
        /// exists, only the three connection keys are updated. Otherwise the table is created with
        /// those keys plus display and printing defaults.
        /// </summary>
        public void InitializePropertiesTable(string deviceId, string server, string port)
        {
            var db = SqlLiteDatabase.GetSqlLiteDataBase().Connection;

            // The update path leaves the precision, zero display, numeral, lock, print and
            // password values as they are.
            if (db.IsTableExist("Properties"))
            {
                db.Update(new Models.Properties() { Key = Constants.DeviceId, Value = deviceId });
                db.Update(new Models.Properties() { Key = Constants.Server, Value = server });
                db.Update(new Models.Properties() { Key = Constants.Port, Value = port });
            }
            else
            {
                db.CreateTable<Models.Properties>();

                db.Insert(new Models.Properties() { Key = Constants.DeviceId, Value = deviceId });
                db.Insert(new Models.Properties() { Key = Constants.Server, Value = server });
                db.Insert(new Models.Properties() { Key = Constants.Port, Value = port });

                // Defaults are written only when the table is created: precision "2", zero shown,
                // Arabic numbers on, auto lock "2" and full-copy printing through the print
                // manager off.
                db.Insert(new Models.Properties() { Key = Constants.NumberPrecsion, Value = "2" });
                db.Insert(new Models.Properties() { Key = Constants.IsShowZero, Value = true.ToString() });
                db.Insert(new Models.Properties() { Key = Constants.IsArabicNumbers, Value = true.ToString() });
                db.Insert(new Models.Properties() { Key = Constants.AutoLockDuration, Value = "2" });
                db.Insert(new Models.Properties() { Key = Constants.PrintFullCopyWithPrintManagerUI, Value = false.ToString() });

                // The stored login password starts as an empty string.
                db.Insert(new Models.Properties() { Key = Constants.CurrentLoginPassword, Value = string.Empty });
            }
        }

        /// <summary>
        /// Uses the platform's ICloseApplication service. When none is registered, Get returns null
        /// and nothing happens.
        /// </summary>
        private void CloseApplication()
        {
            var closeApp = DependencyService.Get<Interfaces.ICloseApplication>();
            closeApp?.Close();
        }

        /// <summary>
        /// Returns the options unchanged when SyncAll is set or no failed patches are recorded.
        /// Otherwise every option is switched off and only those belonging to a failed patch are
        /// switched back on. For example, if only Material failed, the next run covers just the
        /// material options.
        /// </summary>
        public SynchronizationOptions GetSyncOptions(SynchronizationOptions options)
        {
            if (options.SyncAll) return options;

            var failedSyncPatchesType = SqlLiteDataRepository.SyncPatchService.GetFailedSyncPatch();
            if (failedSyncPatchesType == null || failedSyncPatchesType.Count == 0) return options;

            options.DisableAllSyncOptions();
            foreach (var failedSyncPatchType in failedSyncPatchesType)
            {
                options.EnableSyncOptionsByPatch(failedSyncPatchType);
            }
            return options;
        }

        /// <summary>
        /// Maps each option to the patch group that runs it, matching the steps inside each patch
        /// method. The HashSet holds each type at most once. For example, SyncDrivers with
        /// SyncDeliveryArea plus IsPrintChecked yields just Order and Print.
        /// </summary>
        private HashSet<SyncPatchType> GetPatchTypes(SynchronizationOptions syncOptions)
        {
            var patchTypes = new HashSet<SyncPatchType>();

            if (syncOptions.SyncPosStation || 
                syncOptions.SyncCloseShiftDifferencesAccount|| 
                syncOptions.SyncShopInfo || 
                syncOptions.SyncOptions)
                patchTypes.Add(SyncPatchType.Station);

            if (syncOptions.SyncUser || 
                syncOptions.SyncUserPermission)
                patchTypes.Add(SyncPatchType.User);

            if (syncOptions.SyncBillTypes ||
                syncOptions.SyncReturnSalesOptions||
                syncOptions.SyncReturnCopounSettings)
                patchTypes.Add(SyncPatchType.Bill);

            if (syncOptions.SyncOrderOptions|| 
                syncOptions.SyncDrivers ||
                syncOptions.SyncDeliveryArea)
                patchTypes.Add(SyncPatchType.Order);

            if (syncOptions.SyncCodingInfo ||
                syncOptions.SyncBankCards ||
                syncOptions.SyncSalesmen ||
                syncOptions.SyncSegment)
                patchTypes.Add(SyncPatchType.General);

            if (syncOptions.SyncCustomerOptions ||
                syncOptions.IsCustomersChecked ||
                syncOptions.IsAccountsChecked)
                patchTypes.Add(SyncPatchType.Customer);

            if (syncOptions.IsGroupsChecked ||
                syncOptions.SyncNewMaterials ||
                syncOptions.SyncModifiedMaterials)
                patchTypes.Add(SyncPatchType.Material);

            if (syncOptions.IsMaterialImageChecked)
                patchTypes.Add(SyncPatchType.MaterialImages);

            if (syncOptions.IsExchangeChecked)
                patchTypes.Add(SyncPatchType.Exchange);

            if (syncOptions.IsPrintChecked)
                patchTypes.Add(SyncPatchType.Print);

            if (syncOptions.IsSpecialOffersChecked)
                patchTypes.Add(SyncPatchType.SpecialOffers);

            return patchTypes;
        }

        /// <summary>
        /// Runs on the main thread because it changes navigation and popups. It closes the master
        /// menu, removes popups and returns to the launch page.
        /// </summary>
        private async Task Logout()
        {
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                if (App.Master != null)
                    App.Master.IsPresented = false;

                // Enumerable.Reverse buffers the stack when enumeration starts, so removing pages
                // inside the loop does not disturb it. Popups are removed from the top down.
                foreach (var popup in Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Reverse())
                {
                    // The sync progress popup is kept. EndSync has already been called on it in
                    // finally before Logout runs.
                    if (popup != null && popup is SyncProgress)
                    {
                        continue;
                    }
                    else
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(popup, false);
                }

                // Pops to the root and then pushes LaunchPage onto the navigator.
                if (App.Navigator != null)
                {
                    await App.Navigator.PopToRootAsync();
                    await App.Navigator.PushAsync(new LaunchPage());
                }
            });
        }
    }
}
