/*
 * Holds the choices for one synchronization run, in three sets of flags. "Checked" flags, which
 * raise change notifications, select data groups: groups, customers, accounts, exchange, special
 * offers, print and material images. "Permitted" flags say whether the current user may pick each
 * of those groups, apart from material images. Plain Sync* flags select settings categories and
 * raise no notifications. A caller typically clears state with DisableAllSyncOptions or
 * DisableAllOptions and then switches on categories with EnableSyncOptionsByPatch.
 * UpdateCurrentUserSynchronizationOptionsPermissions refreshes the Permitted flags from the
 * current user and station supervisors.
 */
using PosSmartDevices.Common;
using PosSmartDevices.PageModels.Base;
using PosSmartDevices.Enum;

namespace PosSmartDevices.PageModels
{
    public class SynchronizationOptions : ViewModelBase
    {
        #region Properties

        /// <summary>
        /// Defaults to true; no method in this class changes it.
        /// </summary>
        public bool CloseSyncProgressOnSyncComplete { get; set; } = true;
        private bool _isGroupsChecked;
        /// <summary>
        /// The Permitted flags are not set by the constructor, so they stay false until
        /// UpdateCurrentUserSynchronizationOptionsPermissions runs.
        /// </summary>
        public bool IsGroupsChecked { get { return _isGroupsChecked; } set { SetProperty(ref _isGroupsChecked, value); } }

        private bool _isMaterialImageChecked;
        public bool IsMaterialImageChecked { get { return _isMaterialImageChecked; } set { SetProperty(ref _isMaterialImageChecked, value); } }

        private bool _isGroupsPermitted;
        public bool IsGroupsPermitted { get { return _isGroupsPermitted; } set { SetProperty(ref _isGroupsPermitted, value); } }

        private bool _isCustomersChecked;
        public bool IsCustomersChecked { get { return _isCustomersChecked; } set { SetProperty(ref _isCustomersChecked, value); } }

        private bool _isCustomersPermitted;
        public bool IsCustomersPermitted { get { return _isCustomersPermitted; } set { SetProperty(ref _isCustomersPermitted, value); } }

        private bool _isAccountsChecked;
        public bool IsAccountsChecked { get { return _isAccountsChecked; } set { SetProperty(ref _isAccountsChecked, value); } }

        private bool _isAccountsPermitted;
        public bool IsAccountsPermitted { get { return _isAccountsPermitted; } set { SetProperty(ref _isAccountsPermitted, value); } }

        private bool _isExchangeChecked;
        public bool IsExchangeChecked { get { return _isExchangeChecked; } set { SetProperty(ref _isExchangeChecked, value); } }

        private bool _isExchangePermitted;
        public bool IsExchangePermitted { get { return _isExchangePermitted; } set { SetProperty(ref _isExchangePermitted, value); } }

        private bool _isSpecialOffersChecked;
        public bool IsSpecialOffersChecked { get { return _isSpecialOffersChecked; } set { SetProperty(ref _isSpecialOffersChecked, value); } }

        private bool _isSpecialOffersPermitted;
        public bool IsSpecialOffersPermitted { get { return _isSpecialOffersPermitted; } set { SetProperty(ref _isSpecialOffersPermitted, value); } }

        private bool _isPrintChecked;
        public bool IsPrintChecked { get { return _isPrintChecked; } set { SetProperty(ref _isPrintChecked, value); } }

        private bool _isPrintPermitted;
        public bool IsPrintPermitted { get { return _isPrintPermitted; } set { SetProperty(ref _isPrintPermitted, value); } }

        /// <summary>
        /// The constructor writes these backing fields directly, which bypasses SetProperty and
        /// raises no change notification.
        /// </summary>
        private bool syncNewMaterials;
        public bool SyncNewMaterials
        {
            get { return syncNewMaterials; }
            set { SetProperty(ref syncNewMaterials, value); }
        }

        private bool syncModifiedMaterials;
        public bool SyncModifiedMaterials
        {
            get { return syncModifiedMaterials; }
            set { SetProperty(ref syncModifiedMaterials, value); }
        }

        /// <summary>
        /// From here down the flags are auto-properties, so setting them does not notify bindings.
        /// </summary>
        public bool SyncPosStation { get; set; }

        public bool SyncUser { get; set; }

        public bool SyncUserPermission { get; set; }

        public bool SyncBillTypes { get; set; }

        public bool SyncReturnSalesOptions { get; set; }

        public bool SyncOrderOptions { get; set; }

        public bool SyncSalesmen { get; set; }

        public bool SyncDrivers { get; set; }

        public bool SyncDeliveryArea { get; set; }

        public bool SyncCodingInfo { get; set; }

        public bool SyncBankCards { get; set; }

        public bool SyncOptions { get; set; }

        public bool SyncCustomerOptions { get; set; }

        public bool SyncReturnCopounSettings { get; set; }

        public bool SyncSegment { get; set; }

        public bool SyncShopInfo { get; set; }

        public bool SyncCloseShiftDifferencesAccount { get; set; }

        /// <summary>
        /// No method in this class sets or clears SyncAll.
        /// </summary>
        public bool SyncAll { get; set; }

        #endregion

        public SynchronizationOptions()
        {
            // Six of the seven data groups start checked; material images and the new or modified
            // materials flags start off.
            IsGroupsChecked = true;
            IsAccountsChecked = true;
            IsCustomersChecked = true;
            IsExchangeChecked = true;
            IsSpecialOffersChecked = true;
            IsPrintChecked = true;
            IsMaterialImageChecked = false;
            syncNewMaterials = false;
            syncModifiedMaterials = false;
            // Turns on all seventeen settings flags. SyncAll, SyncNewMaterials and
            // SyncModifiedMaterials are left as they are.
            EnableDefaultOptions(true);
        }

        /// <summary>
        /// Passing false clears the same seventeen flags. Checked and Permitted flags are never
        /// touched here.
        /// </summary>
        public void EnableDefaultOptions(bool enabled)
        {
            SyncPosStation = enabled;
            SyncUser = enabled;
            SyncUserPermission = enabled;
            SyncBillTypes = enabled;
            SyncReturnSalesOptions = enabled;
            SyncOrderOptions = enabled;
            SyncSalesmen = enabled;
            SyncDrivers = enabled;
            SyncDeliveryArea = enabled;
            SyncBankCards = enabled;
            SyncOptions = enabled;
            SyncCustomerOptions = enabled;
            SyncReturnCopounSettings = enabled;
            SyncSegment = enabled;
            SyncCodingInfo = enabled;
            SyncShopInfo = enabled;
            SyncCloseShiftDifferencesAccount = enabled;
        }

        /// <summary>
        /// Clears only the seven Checked flags and leaves every Sync* flag untouched, then
        /// recomputes the Permitted flags.
        /// </summary>
        public void DisableAllOptions()
        {
            IsGroupsChecked = false;
            IsAccountsChecked = false;
            IsCustomersChecked = false;
            IsExchangeChecked = false;
            IsSpecialOffersChecked = false;
            IsPrintChecked = false;
            IsMaterialImageChecked = false;

            UpdateCurrentUserSynchronizationOptionsPermissions();
        }

        public void UpdateCurrentUserSynchronizationOptionsPermissions()
        {
            // Queried once and reused for all six groups. A station with supervisors permits every
            // group whatever the user's own permissions are.
            var isStationContainsSupervisors = Supervisor.IsStationContainsSupervisors();
            // Each group is tied to one permission type, and material images get no Permitted flag
            // at all.
            IsGroupsPermitted = CurrentUser.IsHasPermission(EmployeePermissionType.UpdateMatsAndPrices) || isStationContainsSupervisors;
            IsCustomersPermitted = CurrentUser.IsHasPermission(EmployeePermissionType.UpdateClients) || isStationContainsSupervisors;
            IsAccountsPermitted = CurrentUser.IsHasPermission(EmployeePermissionType.UpdateAccounts) || isStationContainsSupervisors;
            IsExchangePermitted = CurrentUser.IsHasPermission(EmployeePermissionType.UpdateExchangePrices) || isStationContainsSupervisors;
            IsSpecialOffersPermitted = CurrentUser.IsHasPermission(EmployeePermissionType.UpdateOffers) || isStationContainsSupervisors;
            IsPrintPermitted = CurrentUser.IsHasPermission(EmployeePermissionType.UpdatePrintSettings) || isStationContainsSupervisors;
        }

        /// <summary>
        /// Clears every Checked flag and every Sync* flag, including new and modified materials,
        /// but not SyncAll or the Permitted flags. It is the reset to use before selecting patches
        /// one at a time.
        /// </summary>
        public void DisableAllSyncOptions()
        {
            SyncPosStation = false;
            SyncCloseShiftDifferencesAccount = false;
            SyncShopInfo = false;
            SyncOptions = false;
            SyncUser = false;
            SyncUserPermission = false;
            SyncBillTypes = false;
            SyncReturnSalesOptions = false;
            SyncReturnCopounSettings = false;
            SyncOrderOptions = false;
            SyncDrivers = false;
            SyncDeliveryArea = false;
            SyncCodingInfo = false;
            SyncBankCards = false;
            SyncSalesmen = false;
            SyncCustomerOptions = false;
            IsCustomersChecked = false;
            IsAccountsChecked = false;
            SyncSegment = false;
            IsGroupsChecked = false;
            SyncNewMaterials = false;
            SyncModifiedMaterials = false;
            IsMaterialImageChecked = false;
            IsExchangeChecked = false;
            IsPrintChecked = false;
            IsSpecialOffersChecked = false;
        }

        /// <summary>
        /// Only ever sets flags to true and never clears any. Repeated calls therefore add up:
        /// Station then User turns on six flags. A patch type that is not listed changes nothing.
        /// </summary>
        public void EnableSyncOptionsByPatch(SyncPatchType patchType)
        {
            switch (patchType)
            {
                // A Station patch covers the station record, the close-shift differences account,
                // the shop info and the general options.
                case SyncPatchType.Station:
                    SyncPosStation = true;
                    SyncCloseShiftDifferencesAccount = true;
                    SyncShopInfo = true;
                    SyncOptions = true;
                    break;
                case SyncPatchType.User:
                    SyncUser = true;
                    SyncUserPermission = true;
                    break;
                // The Bill patch includes the return coupon settings together with bill types and
                // return sales options.
                case SyncPatchType.Bill:
                    SyncBillTypes = true;
                    SyncReturnSalesOptions = true;
                    SyncReturnCopounSettings = true;
                    break;
                // The Order patch groups the order options with drivers and delivery areas.
                case SyncPatchType.Order:
                    SyncOrderOptions = true;
                    SyncDrivers = true;
                    SyncDeliveryArea = true;
                    break;
                case SyncPatchType.General:
                    SyncCodingInfo = true;
                    SyncBankCards = true;
                    SyncSalesmen = true;
                    SyncSegment = true;
                    break;
                // Customer is the only patch that turns on both a settings flag and Checked
                // groups, here customers and accounts together.
                case SyncPatchType.Customer:
                    SyncCustomerOptions = true;
                    IsCustomersChecked = true;
                    IsAccountsChecked = true;
                    break;
                // The Material patch checks groups only; new and modified materials stay as they
                // are and must be set separately.
                case SyncPatchType.Material:
                    IsGroupsChecked = true;
                    break;
                case SyncPatchType.MaterialImages:
                    IsMaterialImageChecked = true;
                    break;
                case SyncPatchType.Exchange:
                    IsExchangeChecked = true;
                    break;
                case SyncPatchType.Print:
                    IsPrintChecked = true;
                    break;
                case SyncPatchType.SpecialOffers:
                    IsSpecialOffersChecked = true;
                    break;
            }
        }
    }
}
