/*
 * View model for a dialog that edits the discount on one ticket item. The constructor copies the
 * item's price, quantity, discount and value into local properties. DoneCommand then checks the
 * entered discount against the current user's limit. If the discount passes, earlier discount
 * permissions stored for the item are deleted and SetTicketItemDiscount is raised with true.
 * Otherwise a supervisor permission request is started, and its answer is passed to the same
 * event.
 */
using System;
using PosSmartDevices.Common;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.PageModels.Base;
using PosSmartDevices.Resources;
using PosSmartDevices.Utilities;
using Xamarin.Forms;

namespace PosSmartDevices.PageModels
{
    public class DiscountPageViewModel : ViewModelBase
    {
        private double _price;
        private float _presentQty;
        private DiscountType _discountType;
        private double _discountValue;
        private bool _isDiscountEntryEnabled;
        private Guid TicketItemGuid;

        public double Price
        {
            get => _price;
            set => SetProperty(ref _price, value);
        }

        public float PresentQty
        {
            get => _presentQty;
            set
            {
                SetProperty(ref _presentQty, value);
                // PresentValue and its text are derived from the quantity, so bindings to them are
                // refreshed whenever the quantity changes.
                OnPropertyChanged(nameof(PresentValue));
                OnPropertyChanged(nameof(PresentValueText));
            }
        }

        public double Value { get; private set; }

        public bool IsSwitchedItem { get; private set; }

        public DiscountType DiscountType
        {
            get => _discountType;
            set
            {
                SetProperty(ref _discountType, value);
                OnPropertyChanged(nameof(ValueOrPerDiscount));
            }
        }

        public double DiscountValue
        {
            get => _discountValue;
            set => SetProperty(ref _discountValue, value);
        }

        public bool IsDiscountEntryEnabled
        {
            get => _isDiscountEntryEnabled;
            set => SetProperty(ref _isDiscountEntryEnabled, value);
        }

        public string ValueOrPerDiscount => DiscountType == DiscountType.Value
            ? AppResources.Value
            : AppResources.Percentage;

        public Color DiscountSegmentTintcolor => IsDiscountEntryEnabled
            ? ApplicationResourceDictionary.DarkBlue
            : Color.Gray;

        public string PresentValueText => PresentValue.ToPrice();

        public double PresentValue => Price * PresentQty;

        /// <summary>
        /// Starting with an empty handler lets the event be invoked even when nothing has
        /// subscribed.
        /// </summary>
        public event Action<bool> SetTicketItemDiscount = a => { };

        public double EnteredPercentage { get; private set; }

        public DiscountPageViewModel(TicketItemViewModel ticketItem)
        {
            Intialize(ticketItem);
            DoneCommand = new Command(OnTicketItemDiscountDone);
        }

        private bool CanSetTicketItemDiscount()
        {
            // Adds the present value, as a percentage of Value, to the discount. Example: Price 5
            // and PresentQty 2 give PresentValue 10 and Value 50. A 10 percent discount gives 10 +
            // 20 = 30; a value discount of 5 gives (5 + 10) / 50 * 100 = 30. A Value of 0 gives 0
            // instead of dividing by zero.
            EnteredPercentage = DiscountType == DiscountType.Percentage
                ? DiscountValue + ((Value == 0d)
                    ? 0d
                    : ((PresentValue / Value) * 100d))
                : ((Value == 0d)
                    ? 0d
                    : (DiscountValue + PresentValue) / Value) * 100d;

            // True means no approval is needed. A null or zero user maximum sends every percentage
            // above 0 and up to 100 to a supervisor, unless the item is switched.
            return (EnteredPercentage == 0d || EnteredPercentage > 100d || IsSwitchedItem)
                || (CurrentUser.MaxTicketItemDiscount != null
                    && CurrentUser.MaxTicketItemDiscount != 0 
                    && EnteredPercentage <= (double) CurrentUser.MaxTicketItemDiscount);
        }

        private void OnTicketItemDiscountDone()
        {
            if (!CanSetTicketItemDiscount())
            {
                Supervisor.GetPermission(TicketItemGuid, EnteredPercentage, OnSupervisorApprovalDone,
                EmployeePermissionType.ChangeTicketItemDiscount);
            }
            else
            {
                DeletePreviousPermissions();
                SetTicketItemDiscount(true);
            }
        }

        private void OnSupervisorApprovalDone(
            System.Collections.Generic.Dictionary<EmployeePermissionType, bool> supervisorHasPermissions)
        {
            // The indexer throws if the returned dictionary lacks this permission type.
            SetTicketItemDiscount(supervisorHasPermissions[EmployeePermissionType.ChangeTicketItemDiscount]);
        }

        private void DeletePreviousPermissions()
        {
            Supervisor.DeletePermissions(TicketItemGuid, EmployeePermissionType.ChangeTicketItemDiscount.ToString());
        }

        /// <summary>
        /// Values are assigned through the setters, so each one raises its change notifications.
        /// </summary>
        private void Intialize(TicketItemViewModel ticketItem)
        {
            TicketItemGuid = ticketItem.GUID;
            Price = ticketItem.PriceWithoutTax;
            DiscountType = ticketItem.DiscountType;
            DiscountValue = ticketItem.DiscountValue;
            PresentQty = ticketItem.PresentQty;
            Value = ticketItem.Value;
            IsSwitchedItem = ticketItem.IsSwitchedItem;
        }
    }
}
