/*
 * Lets a user pick the price type, unit and manual price of one ticket item, and works out which
 * supervisor approvals that choice needs. The constructor copies the item's current price and
 * unit, and takes the price lists from its PriceUnitHelper. The CanChange flags combine the
 * current user's permissions with the POS card's PriceType. When DoneCommand runs, the missing
 * permissions are collected in PermissionIdList. The owner gets the result through
 * SetTicketItemUnitPriceValue, either directly with null or, after the supervisor callback, with
 * the permissions that were granted. Switched items raise RePopupTicketItem instead.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PosSmartDevices.Services;
using PosSmartDevices.Common;
using PosSmartDevices.Data;
using PosSmartDevices.PageModels.Base;
using PosSmartDevices.Utilities;
using System;
using System.Collections.Generic;
using PosSmartDevices.Enum;
using System.Linq;
using PosSmartDevices.Controls;
using PosSmartDevices.Resources;
using Rg.Plugins.Popup.Extensions;
using PosSmartDevices.Extenstions;

namespace PosSmartDevices.PageModels.TicketItemOperationViewModel
{
    public class UnitPricePageViewModel : ViewModelBase
    {
        #region Events
        /// <summary>
        /// Starts with an empty handler, so raising it with no subscribers does nothing. The
        /// argument is null when no approval was needed; otherwise it holds the supervisor's answer
        /// for each permission.
        /// </summary>
        public event Action<Dictionary<EmployeePermissionType, bool>> SetTicketItemUnitPriceValue =
            delegate { };
        /// <summary>
        /// Has no default handler, so a subscriber must be attached before Done runs for a switched
        /// item.
        /// </summary>
        public event Action RePopupTicketItem;

        #endregion

        #region private members

        MaterialPrice _priceType;
        int _selectedPrice;
        int _selectedUnit;
        int _isManualPrice;
        MaterialUnit _unitType;
        private readonly PriceUnitHelper _priceUnitHelper;
        /// <summary>
        /// Identifies the item both in the supervisor request and to the stored permissions that
        /// are deleted when no approval is needed.
        /// </summary>
        private Guid TicketItemGuid;
        /// <summary>
        /// Rebuilt on each Done by GetRequiredApprovals; it holds only the permissions the current
        /// user lacks for the current choice.
        /// </summary>
        List<EmployeePermissionType> PermissionIdList = new List<EmployeePermissionType>();


        #endregion

        #region public memebers

        public bool IsSwitchedItem { get; private set; }
        /// <summary>
        /// Default unit of the material; choosing any other unit needs the ChagneUnit permission.
        /// </summary>
        public MaterialUnit DefUnit { get; private set; }
        public MaterialPrice PriceType
        {
            get
            {
                return _priceType;
            }
            set
            {
                SetProperty(ref _priceType, value);
            }
        }
        public double Price { get; set; }
        /// <summary>
        /// Formatted once in Initialize; setting Price later does not update it.
        /// </summary>
        public string PriceText { get; set; }
        public int SelectedPrice
        {
            get
            {
                return _selectedPrice;
            }
            set
            {
                SetProperty(ref _selectedPrice, value);

            }
        }
        public int SelectedUnit
        {
            get
            {
                return _selectedUnit;
            }
            set
            {
                SetProperty(ref _selectedUnit, value);
            }
        }

        public int IsManualPrice
        {
            get
            {
                return _isManualPrice;
            }
            set
            {
                SetProperty(ref _isManualPrice, value);
            }
        }
        public MaterialUnit UnitType
        {
            get
            {
                return _unitType;
            }
            set
            {
                SetProperty(ref _unitType, value);
            }
        }


        public Dictionary<MaterialPrice, double> PriceListForFirstUnit { get; set; }
        public Dictionary<MaterialPrice, double> PriceListForSecondUnit { get; set; }
        public Dictionary<MaterialPrice, double> PriceListForThirdUnit { get; set; }
        public Dictionary<MaterialUnit, string> UnitList { get; set; }


        public EmployeePermissionType PermissionId { get; set; }


        /// <summary>
        /// Every CanChange flag is false for a switched item. Otherwise CanChangeItemPrice is true
        /// when any one of the seven price kinds is allowed.
        /// </summary>
        public bool CanChangeItemPrice => IsSwitchedItem is false && IsHasPermissionForPrice();
        public bool CanChangeItemWholePrice => IsSwitchedItem is false && CanChangeTicketItemWholePrice();
        public bool CanChangeItemExportPrice => IsSwitchedItem is false && CanChangeTicketItemExportPrice();
        public bool CanChangeItemEndUserPrice => IsSwitchedItem is false && CanChangeTicketItemEndUserPrice();
        public bool CanChangeItemManualPrice => IsSwitchedItem is false && CanChangeTicketItemManualPrice();
        public bool CanChangeItemVendorPrice => IsSwitchedItem is false && CanChangeTicketItemVendorPrice();
        public bool CanChangeItemRetailPrice => IsSwitchedItem is false && CanChangeTicketItemRetailPrice();
        public bool CanChangeItemHalfPrice => IsSwitchedItem is false && CanChangeTicketItemHalfPrice();

        /// <summary>
        /// Each price kind is allowed when the user holds its permission or the current POS card's
        /// PriceType equals the number paired with it here: 4 whole, 8 half, 16 export, 32 vendor,
        /// 64 retail, 128 end user. Manual price has no card alternative.
        /// </summary>
        private bool CanChangeTicketItemWholePrice()
        {
            return CurrentUser.IsHasPermission(EmployeePermissionType.ChangeWholePrice) || InMemoryDataRepository.CurrentPosCard.PriceType == 4;
        }
        private bool CanChangeTicketItemHalfPrice()
        {
            return CurrentUser.IsHasPermission(EmployeePermissionType.ChangeHalfPrice) || InMemoryDataRepository.CurrentPosCard.PriceType == 8;

        }
        private bool CanChangeTicketItemExportPrice()
        {
            return CurrentUser.IsHasPermission(EmployeePermissionType.ChangeExportPrice) || InMemoryDataRepository.CurrentPosCard.PriceType == 16;

        }
        private bool CanChangeTicketItemEndUserPrice()
        {
            return CurrentUser.IsHasPermission(EmployeePermissionType.ChangeEndUserPrice) || InMemoryDataRepository.CurrentPosCard.PriceType == 128;

        }
        private bool CanChangeTicketItemVendorPrice()
        {
            return CurrentUser.IsHasPermission(EmployeePermissionType.ChangeVendorPrice) || InMemoryDataRepository.CurrentPosCard.PriceType == 32;

        }
        private bool CanChangeTicketItemRetailPrice()
        {
            return CurrentUser.IsHasPermission(EmployeePermissionType.ChangeRetailPrice) || InMemoryDataRepository.CurrentPosCard.PriceType == 64;
        }
        private bool CanChangeTicketItemManualPrice()
        {
            return CurrentUser.IsHasPermission(EmployeePermissionType.ChangeManualPrice);
        }
        /// <summary>
        /// True only for the seven price-change permissions, while IsChangeUnitPermission matches
        /// only ChagneUnit; together they sort a permission into the price group or the unit group.
        /// </summary>
        public bool IsChangePricePermission(EmployeePermissionType commandId)
        {
            return commandId == EmployeePermissionType.ChangeWholePrice ||
                   commandId == EmployeePermissionType.ChangeVendorPrice ||
                   commandId == EmployeePermissionType.ChangeExportPrice ||
                   commandId == EmployeePermissionType.ChangeEndUserPrice ||
                   commandId == EmployeePermissionType.ChangeHalfPrice ||
                   commandId == EmployeePermissionType.ChangeRetailPrice ||
                   commandId == EmployeePermissionType.ChangeManualPrice;
        }
        public bool IsChangeUnitPermission(EmployeePermissionType commandId)
        {
            return commandId == EmployeePermissionType.ChagneUnit;
        }

        #endregion

        #region constructors

        public UnitPricePageViewModel(TicketItemViewModel ticketItem)
        {
            // The helper is stored before Initialize runs, because Initialize reads its price and
            // unit lists.
            _priceUnitHelper = ticketItem.PriceUnitHelper;
            Initialize(ticketItem);
            DoneCommand = new Command(OnTicketItemUnitPriceDone);
        }

        #endregion

        #region privcate methods
        void Initialize(TicketItemViewModel ticketItem)
        {
            TicketItemGuid = ticketItem.GUID;
            PriceType = ticketItem.PriceType;
            Price = ticketItem.Price;
            PriceText = Price.ToPrice();
            IsManualPrice = ticketItem.IsManualPrice;
            SelectedPrice = ticketItem.SelectedPrice;
            SelectedUnit = ticketItem.SelectedUnit;
            UnitType = ticketItem.UnitType;
            IsSwitchedItem = ticketItem.IsSwitchedItem;
            // The material's default unit is the baseline that
            // GetRequiredChangeTicketItemUnitApprovals compares the chosen unit against.
            DefUnit = ticketItem.Material.GetActualDefaultUnit();
            // The price lists and the unit list are taken from the helper as they are.
            PriceListForFirstUnit = _priceUnitHelper.PriceListForFirstUnit;
            PriceListForSecondUnit = _priceUnitHelper.PriceListForSecondUnit;
            PriceListForThirdUnit = _priceUnitHelper.PriceListForThirdUnit;
            UnitList = _priceUnitHelper.UnitList;
            PermissionIdList.Clear();
        }

        bool IsHasPermissionForPrice()
        {
            // Uses the CanChangeItem flags rather than the raw checks, so it is also false for
            // every switched item.
            return CanChangeItemManualPrice || CanChangeItemEndUserPrice || CanChangeItemExportPrice|| CanChangeItemHalfPrice || CanChangeItemRetailPrice || CanChangeItemVendorPrice || CanChangeItemWholePrice;
        }

        void GetRequiredChangeTicketItemPriceApprovals()
        {
            // A manual price without ChangeManualPrice needs only that approval. The return skips
            // the price-type check, so this method adds at most one permission.
            if (IsManualPrice == 1 && !CurrentUser.IsHasPermission(EmployeePermissionType.ChangeManualPrice))
            {
                PermissionIdList.Add(EmployeePermissionType.ChangeManualPrice);
                return;
            }
            // Only the selected price type is checked. It needs approval when the user lacks its
            // permission and the POS card's PriceType is not its paired number. Any other
            // MaterialPrice value adds nothing.
            if (PriceType == MaterialPrice.Whole && !CurrentUser.IsHasPermission(EmployeePermissionType.ChangeWholePrice) && InMemoryDataRepository.CurrentPosCard.PriceType != 4)
            {
                PermissionIdList.Add(EmployeePermissionType.ChangeWholePrice);
            }
            else if (PriceType == MaterialPrice.Vendor && !CurrentUser.IsHasPermission(EmployeePermissionType.ChangeVendorPrice) && InMemoryDataRepository.CurrentPosCard.PriceType != 32)
            {
                PermissionIdList.Add(EmployeePermissionType.ChangeVendorPrice);
            }
            else if (PriceType == MaterialPrice.Retail && !CurrentUser.IsHasPermission(EmployeePermissionType.ChangeRetailPrice) && InMemoryDataRepository.CurrentPosCard.PriceType != 64)
            {
                PermissionIdList.Add(EmployeePermissionType.ChangeRetailPrice);
            }
            else if (PriceType == MaterialPrice.Half && !CurrentUser.IsHasPermission(EmployeePermissionType.ChangeHalfPrice) && InMemoryDataRepository.CurrentPosCard.PriceType != 8)
            {
                PermissionIdList.Add(EmployeePermissionType.ChangeHalfPrice);
            }
            else if (PriceType == MaterialPrice.Export && !CurrentUser.IsHasPermission(EmployeePermissionType.ChangeExportPrice) && InMemoryDataRepository.CurrentPosCard.PriceType != 16)
            {
                PermissionIdList.Add(EmployeePermissionType.ChangeExportPrice);
            }
            else if (PriceType == MaterialPrice.EndUser && !CurrentUser.IsHasPermission(EmployeePermissionType.ChangeEndUserPrice) && InMemoryDataRepository.CurrentPosCard.PriceType != 128)
            {
                PermissionIdList.Add(EmployeePermissionType.ChangeEndUserPrice);
            }
        }

        void GetRequiredChangeTicketItemUnitApprovals()
        {
            // Any unit other than the material's default needs ChagneUnit unless the user already
            // holds it. This check runs even when a price approval was already added, so a request
            // can hold two permissions.
            if ((UnitType != DefUnit) && !CurrentUser.IsHasPermission(EmployeePermissionType.ChagneUnit))
                PermissionIdList.Add(EmployeePermissionType.ChagneUnit);
        }

        /// <summary>
        /// A switched item never needs permissions, because IsNeedPermissions is false for it, so
        /// it always ends by raising RePopupTicketItem and sends no price or unit value.
        /// </summary>
        void OnTicketItemUnitPriceDone()
        {
            // Clearing and rebuilding the list first means a second press never resends approvals
            // left from an earlier attempt.
            GetRequiredApprovals();
            if (IsNeedPermissions())
            {
                // One request covers all missing permissions. The event is raised only when the
                // supervisor flow calls OnSupervisorApprovalDone.
                Supervisor.GetPermission(TicketItemGuid, 0, OnSupervisorApprovalDone, PermissionIdList.ToArray());
             }
            else if(IsSwitchedItem is false)
            {
                // With nothing to approve, the stored change-price permissions for this item are
                // deleted before the event is raised with null.
                DeletePreviousPermissions();
                SetTicketItemUnitPriceValue(null);
            }
            else RePopupTicketItem.Invoke();
        }
        private void DeletePreviousPermissions()
        {
            SqlLiteDataRepository.OperationPermissionsService.DeleteChangePricePermissions(TicketItemGuid);
        }
        /// <summary>
        /// Forwards the supervisor's answers unchanged; granted and refused permissions both reach
        /// the subscriber.
        /// </summary>
        void OnSupervisorApprovalDone(Dictionary<EmployeePermissionType, bool> supervisorPermissions)
        {
            SetTicketItemUnitPriceValue(supervisorPermissions);
        }
        void GetRequiredApprovals()
        {
            PermissionIdList.Clear();
            GetRequiredChangeTicketItemPriceApprovals();
            GetRequiredChangeTicketItemUnitApprovals();
        }
        bool IsNeedPermissions()
        {
            // IsSwitchedItem is checked here as well, so a switched item never reaches the
            // supervisor even if approvals were listed.
            return PermissionIdList.Count > 0 && IsSwitchedItem is false;
        }

        #endregion
    }
}
