/*
 * Synchronization options, implicitly numbered 0 to 25 in declaration order across all three
 * blank-line groups.
 */
using System;

namespace PosSmartDevices.Enum
{
    public enum SynchronizationOptionType
    {
        SyncPosStation,
        SyncCloseShiftDifferencesAccount,
        SyncShopInfo,
        SyncUser,
        SyncUserPermission,
        SyncBillTypes,
        SyncReturnSalesOptions,
        SyncOrderOptions,
        SyncSalesmen,
        SyncDrivers,
        SyncDeliveryArea,
        SyncCodingInfo,
        SyncBankCards ,
        SyncOptions,
        SyncCustomerOptions,
        SyncReturnCopounSettings,
        SyncSegment,

        /// <summary>
        /// Blank lines do not restart the numbering, so IsGroupsChecked is 17.
        /// </summary>
        IsGroupsChecked,
        SyncNewMaterials,
        SyncModifiedMaterials,

        /// <summary>
        /// IsMaterialImageChecked is 20, and IsSpecialOffersChecked, the last member, is 25.
        /// </summary>
        IsMaterialImageChecked,
        IsCustomersChecked,
        IsAccountsChecked,
        IsExchangeChecked,
        IsPrintChecked,
        IsSpecialOffersChecked
    }
}
