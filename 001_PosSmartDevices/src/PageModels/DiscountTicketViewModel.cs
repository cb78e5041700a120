/*
 * Drives the ticket discount popup. The entered text is parsed into DiscValue, which
 * CanSetTicketDiscount turns into a percentage and compares with the current user's
 * MaxTicketDiscount. Within the limit the discount is applied at once; otherwise a supervisor must
 * approve it first. Applying it writes the value and mode to the ticket, invokes the caller's
 * callback once and closes all popups. ExchangeOriginalSaleTicketItemsInfo is a separate plain
 * record of a returned ticket item.
 */
using PosSmartDevices.Controls;
using PosSmartDevices.Enum;
using PosSmartDevices.Utilities;
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Common;
using PosSmartDevices.PageModels.Base;
using PosSmartDevices.Resources;
using Rg.Plugins.Popup.Services;

namespace PosSmartDevices.PageModels
{
    public class DiscountTicketViewModel : ViewModelBase
    {
        bool _isDiscountPercentage;

        double _discValue;

        string _discValueText;

        public double EnteredPercentage { get; private set; }
        public TicketViewModel Ticket { get; set; }

        /// <summary>
        /// The callback is added to a private event, which SetDiscount invokes and then clears.
        /// </summary>
        public DiscountTicketViewModel(TicketViewModel ticket, Action onDiscountSet)
        {
            Ticket = ticket;
            DiscValueText = ticket.DiscValue.ToPrice();
            IsDiscountPercentage = ticket.IsDiscountPercentage;
            DoneCommand = new Command(OnTicketDiscountDone);
            _onDiscountlSet += onDiscountSet;
        }

        /// <summary>
        /// Turns a value discount into a percentage of the ticket's base amount; in percentage mode
        /// DiscValue is used as is. Without a special offer the base is the subtotal after
        /// discount. With one, it is the exchange-sale net or the subtotal without tax plus
        /// ValueToAdd, taken as absolute. For example, base 200 and value 30 give 15%, which needs
        /// a supervisor when MaxTicketDiscount is 10. A zero percentage always passes, and a user
        /// whose limit is null or 0 cannot apply any other.
        /// </summary>
        bool CanSetTicketDiscount()
        {
            var originalNetAmount = 0.0d;
            var enteredPercentage = 0.0;
            if (Ticket.SpecialOfferGUID.IsNullOrEmpty())
            {
                originalNetAmount = Ticket.GetSubTotalAfterDiscount();
                enteredPercentage = originalNetAmount.IsEqual(0) ? 0 : (DiscValue / originalNetAmount) * 100.00;
            }
            else
            {
                //Ticket.GetSubTotalWithouTax -> get the ORIGINAL SPECIAL AMOUNT without any discounts and ticket discounts
                originalNetAmount = Ticket.IsExchangeSaleTicket ? Ticket.ExchangeSaleNetWithoutTax : Ticket.GetSubTotalWithouTax() + Ticket.ValueToAdd;
                enteredPercentage = originalNetAmount.IsEqual(0) ? 0 : ((DiscValue / Math.Abs(originalNetAmount)) * 100.00);
            }

            EnteredPercentage = IsDiscountPercentage ? DiscValue : enteredPercentage;

            if (EnteredPercentage == 0)
                return true;

            return CurrentUser.MaxTicketDiscount != null && CurrentUser.MaxTicketDiscount != 0
                && EnteredPercentage <= CurrentUser.MaxTicketDiscount;
        }

        void OnTicketDiscountDone()
        {
            if (!CanSetTicketDiscount())
            {
                // The request is tied to the record from GetPermissionRecordGuid, and
                // OnSupervisorApprovalDone applies the discount only if the permission was
                // granted.
                Supervisor.GetPermission(GetPermissionRecordGuid(), EnteredPercentage, OnSupervisorApprovalDone,
                    EmployeePermissionType.ChangeTicketDiscount);
            }
            else
            {
                // Approvals stored earlier for this record are removed when the user's own limit
                // is enough.
                DeletePreviousPermissions();
                SetDiscount();
            }
        }

        void OnSupervisorApprovalDone(Dictionary<EmployeePermissionType, bool> supervisorHasPermissions)
        {
            if (supervisorHasPermissions[EmployeePermissionType.ChangeTicketDiscount])
                SetDiscount();
        }

        /// <summary>
        /// After the callback runs it is replaced by an empty delegate, so a second call cannot
        /// notify the caller again.
        /// </summary>
        private async void SetDiscount()
        {
            Ticket.IsDiscountPercentage = IsDiscountPercentage;
            Ticket.SetDiscountValue(DiscValue);
            _onDiscountlSet();
            _onDiscountlSet = delegate { };
            await PopupNavigation.Instance.PopAllAsync();
        }

        void DeletePreviousPermissions()
        {
            Common.Supervisor.DeletePermissions(GetPermissionRecordGuid(), EmployeePermissionType.ChangeTicketDiscount.ToString());
        }

        /// <summary>
        /// Orders that have order info use the order's GUID; all other tickets use their own.
        /// </summary>
        Guid GetPermissionRecordGuid()
        {
            return Ticket.IsOrder && Ticket.OrderInfo != null ? Ticket.OrderInfo.GUID : Ticket.Guid;
        }

        public bool IsDiscountPercentage
        {
            get { return _isDiscountPercentage; }
            set
            {
                SetProperty(ref _isDiscountPercentage, value);
                OnPropertyChanged(nameof(ValueOrPercentageDiscount));
            }
        }

        public string ItemsDiscountText
        {
            get => Ticket.ItemsDiscount.ToPrice();
        }

        public double DiscValue
        {
            get { return _discValue; }
            set
            {
                SetProperty(ref _discValue, value);
                OnPropertyChanged(nameof(DiscountValueText));
            }
        }

        private event Action _onDiscountlSet = delegate { };

        /// <summary>
        /// Null or empty text is ignored, so DiscValue keeps its last value when the entry is
        /// cleared.
        /// </summary>
        public string DiscValueText
        {
            get { return _discValueText; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    SetProperty(ref _discValueText, value);
                    var discValue = _discValueText.ConvertToDouble();
                    DiscValue = discValue;
                }
            }
        }

        /// <summary>
        /// The ticket total minus the discount already on the items.
        /// </summary>
        public double DiscountableValue
        {
            get { return Ticket.GetTotal() - Ticket.ItemsDiscount; }
        }

        public string DiscountableValueText
        {
            get { return DiscountableValue.ToPrice(); }
        }

        /// <summary>
        /// Treats DiscValue as a percentage of DiscountableValue; for example, 10 on a discountable
        /// 150 gives 15.
        /// </summary>
        public double DiscountValue
        {
            get { return ((DiscValue * DiscountableValue) / 100); }
        }

        public string DiscountValueText
        {
            get { return DiscountValue.ToPrice(); }
        }

        public string ValueOrPercentageDiscount
        {
            get
            {
                return !IsDiscountPercentage ? AppResources.Value : AppResources.Percentage;
            }
        }

        /// <summary>
        /// Entry is locked for return tickets created from a sale and when a customer discount
        /// applies. IsDoneButtonEnabled and SegmentTintcolor follow the same conditions.
        /// </summary>
        public bool IsDiscountEntryEnabled
        {
            get
            {
                return !Ticket.IsReturnTicketForExchangeFromSale && !Ticket.IsReturnTicketReturnedFromSale && !Ticket.IsCustomerDisc;
            }
        }

        public bool IsDoneButtonEnabled
        {
            get
            {
                return (!Ticket.IsCustomerDisc && !Ticket.IsReturnTicketForExchangeFromSale && !Ticket.IsReturnTicketReturnedFromSale && !Ticket.IsCustomerDisc);
            }
        }

        public Color SegmentTintcolor
        {
            get
            {
                return IsDiscountEntryEnabled ? ApplicationResourceDictionary.DarkBlue : Color.Gray;
            }
        }
    }

    public class ExchangeOriginalSaleTicketItemsInfo
    {
        public Guid StationGUID { get; set; }

        public Guid TicketItemGUID { get; set; }

        public double ReturnedQty { get; set; }
    }
}
