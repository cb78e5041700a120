/*
 * Wraps an OrderFilter for a filter page and exposes its fields as bindable properties, with order
 * type and state shown as bit flags toggled through boolean properties. Each setter writes
 * straight into the wrapped model and raises a change notification. GetModel therefore returns the
 * same object the page edited, or a new empty filter when null was passed in. Clearing the
 * customer name also clears the customer guid, and clearing the date text clears the date. Flag
 * setters first check that the bit really changes, then add or subtract the flag value.
 */
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models.Orders;
using PosSmartDevices.PageModels.Base;
using System;
using PosSmartDevices.Enum;

namespace PosSmartDevices.PageModels.OrdersViewModels
{
    class OrderFilterPageViewModel : ViewModelBase
    {
        OrderFilter Model;

        /// <summary>
        /// A null filter is replaced with a fresh OrderFilter, so Model is never null afterwards.
        /// </summary>
        public OrderFilterPageViewModel(OrderFilter filters)
        {
            if (filters == null)
                filters = new OrderFilter();

            Model = filters;
        }

        public Guid CustomerGuid
        {
            get { return Model.CustomerGuid; }
            set
            {
                Model.CustomerGuid = value;
                OnPropertyChanged("CustomerGuid");
            }
        }
        public string CustomerName
        {
            get { return Model.CustomerName; }
            set
            {
                Model.CustomerName = value;
                // An empty name resets CustomerGuid to Guid.Empty, dropping the earlier customer
                // selection together with its text.
                if (value == String.Empty)
                    CustomerGuid = Guid.Empty;
                OnPropertyChanged("CustomerName");
            }
        }
        public string OrderNumber
        {
            get { return Model.Number.ToString(); }
            set
            {
                // Text that is not a whole number within the integer range becomes 0.
                int number;
                Model.Number = int.TryParse(value, out number) ? number : 0;
                OnPropertyChanged("OrderNumber");
            }
        }
        public DateTime? EDD
        {
            get { return Model.EDD; }
            set
            {
                Model.EDD = value;
                OnPropertyChanged("EDD");
                OnPropertyChanged("EDDText");
            }
        }
        public string EDDText
        {
            // The setter handles only clearing: an empty string sets EDD to null and any other
            // text is ignored, so dates arrive through SetEDD or EDD.
            get { return (EDD == null) ? string.Empty : EDD.Value.ToFormattedDate(true, false); }
            set
            {
                if (value == String.Empty)
                    EDD = null;
            }
        }

        public void SetCustomer(Guid customerGuid, string customerName)
        {
            // The guid is set before the name because setting an empty name clears the guid; with
            // an empty name the guid ends up empty whatever was passed.
            CustomerGuid = customerGuid;
            CustomerName = customerName;
        }
        public void SetEDD(DateTime edd)
        {
            EDD = edd;
        }
        public OrderFilter GetModel()
        {
            return Model;
        }

        #region Order Filter Type Setters
        public bool DeliveryType
        {
            // True when the Delivery bit is set in Model.Type; the setter changes only that bit.
            get { return (Model.Type & (int)FilterOrderType.Delivery) != 0; }
            set
            {
                if (!TypeIsChanged(value, FilterOrderType.Delivery))
                    return;

                UpdateFilterType(value, FilterOrderType.Delivery);
                OnPropertyChanged("DeliveryType");
            }
        }
        public bool PickupType
        {
            get { return (Model.Type & (int)FilterOrderType.Pickup) != 0; }
            set
            {
                if (!TypeIsChanged(value, FilterOrderType.Pickup))
                    return;

                UpdateFilterType(value, FilterOrderType.Pickup);
                OnPropertyChanged("PickupType");
            }
        }
        /// <summary>
        /// True only when the requested value differs from the current bit. The setters return
        /// early otherwise, which stops UpdateFilterType from adding or subtracting the same flag
        /// twice.
        /// </summary>
        bool TypeIsChanged(bool value, FilterOrderType type)
        {
            if ((value && (Model.Type & (int)type) == 0) || (!value && (Model.Type & (int)type) != 0))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Plus and minus match setting and clearing the bit only when the bit is in the opposite
        /// state, which TypeIsChanged ensures. With Type 0 and a flag whose value is 4, turning it
        /// on gives 4 and turning it off again gives 0.
        /// </summary>
        void UpdateFilterType(bool value, FilterOrderType type)
        {
            Model.Type = (value) ? Model.Type + (int)type :
                                        Model.Type - (int)type;
        }

        public bool WaitingState
        {
            // The five state properties follow the same guarded pattern on Model.State, using
            // FilterOrderState flags.
            get { return (Model.State & (int)FilterOrderState.Waiting) != 0; }
            set
            {
                if (!StateIsChanged(value, FilterOrderState.Waiting))
                    return;

                UpdateFilterState(value, FilterOrderState.Waiting);
                OnPropertyChanged("WaitingState");
            }
        }
        public bool AssignedState
        {
            get { return (Model.State & (int)FilterOrderState.Assigned) != 0; }
            set
            {
                if (!StateIsChanged(value, FilterOrderState.Assigned))
                    return;

                UpdateFilterState(value, FilterOrderState.Assigned);
                OnPropertyChanged("AssignedState");
            }
        }
        public bool InDeliveryState
        {
            get { return (Model.State & (int)FilterOrderState.InDelivery) != 0; }
            set
            {
                if (!StateIsChanged(value, FilterOrderState.InDelivery))
                    return;

                UpdateFilterState(value, FilterOrderState.InDelivery);
                OnPropertyChanged("InDeliveryState");
            }
        }
        public bool CanceledState
        {
            get { return (Model.State & (int)FilterOrderState.Canceled) != 0; }
            set
            {
                if (!StateIsChanged(value, FilterOrderState.Canceled))
                    return;

                UpdateFilterState(value, FilterOrderState.Canceled);
                OnPropertyChanged("CanceledState");
            }
        }
        public bool PaidState
        {
            get { return (Model.State & (int)FilterOrderState.Paid) != 0; }
            set
            {
                if (!StateIsChanged(value, FilterOrderState.Paid))
                    return;

                UpdateFilterState(value, FilterOrderState.Paid);
                OnPropertyChanged("PaidState");
            }
        }

        /// <summary>
        /// Same check as TypeIsChanged, applied to Model.State.
        /// </summary>
        bool StateIsChanged(bool value, FilterOrderState state)
        {
            if ((value && (Model.State & (int)state) == 0) || (!value && (Model.State & (int)state) != 0))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Relies on StateIsChanged so a set bit is never added again, which would carry into a
        /// neighbouring bit instead of leaving the state as it was.
        /// </summary>
        void UpdateFilterState(bool value, FilterOrderState state)
        {
            Model.State = (value) ? Model.State + (int)state :
                                        Model.State - (int)state;
        }

        #endregion

    }
}
