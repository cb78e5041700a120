/*
 * Lets the user set a ticket-level addition, as a value or a percentage, checks it against the
 * user's maximum allowed addition, and applies it to the ticket. When the limit is exceeded, the
 * entered percentage is passed to Supervisor.GetPermission and the addition is applied only if
 * approval comes back. Applying writes the mode and value to the ticket, calls the callback given
 * to the constructor once, and closes all popups.
 */
using System;
using PosSmartDevices.Common;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.PageModels.Base;
using PosSmartDevices.Resources;
using PosSmartDevices.Utilities;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace PosSmartDevices.PageModels
{
    public class AdditionTicketViewModel : ViewModelBase
    {
        #region Public Properties  

        public double EnteredPercentage { get; private set; }

        bool _isAdditionPercentage;
        public bool IsAdditionPercentage
        {
            get => _isAdditionPercentage;
            set
            {
                SetProperty(ref _isAdditionPercentage, value);
                OnPropertyChanged(nameof(ValueOrPercentageAddition));
            }
        }

        double _addedValue;
        public double AddedValue
        {
            get => _addedValue;
            set
            {
                SetProperty(ref _addedValue, value);
                OnPropertyChanged(nameof(AdditionValueText));
            }
        }

        string _addedValueText;
        public string AddedValueText
        {
            get => _addedValueText;
            set
            {
                // Null or empty text is ignored, and AddedValue changes only when the text parses
                // as a number, so invalid text keeps the last valid value.
                if (!string.IsNullOrEmpty(value))
                {
                    SetProperty(ref _addedValueText, value);

                    if (_addedValueText.CanConvertToDouble())
                    {
                        var val = _addedValueText.ConvertToDouble();
                        AddedValue = val;
                    }
                }
            }
        }

        public string ItemsAdditionText => Ticket.ItemsAddition.ToPrice();

        /// <summary>
        /// Base the addition is computed on: ticket total plus any item-level additions.
        /// </summary>
        public double ValueOfCalculation => Ticket.GetTotal() + Ticket.ItemsAddition;

        public string ValueOfCalculationText => ValueOfCalculation.ToPrice();

        /// <summary>
        /// Treats AddedValue as a percentage of the base. Example: AddedValue 10 with a base of 200
        /// gives 20.
        /// </summary>
        public double AdditionValue => (AddedValue * ValueOfCalculation) / 100;

        public string AdditionValueText => AdditionValue.ToPrice();

        public TicketViewModel Ticket { get; set; }

        public string ValueOrPercentageAddition => !IsAdditionPercentage ? AppResources.Value : AppResources.Percentage;

        public bool IsAdditionEntryEnabled => !Ticket.IsReturnTicketForExchangeFromSale && !Ticket.IsReturnTicketReturnedFromSale;

        public bool IsDoneButtonEnabled => !Ticket.IsReturnTicketForExchangeFromSale && !Ticket.IsReturnTicketReturnedFromSale;

        public Color SegmentTintcolor => IsAdditionEntryEnabled ? ApplicationResourceDictionary.DarkBlue : Color.Gray;
        #endregion

        /// <summary>
        /// Starts as a no-op so invoking it is valid even before a handler is added.
        /// </summary>
        event Action _onAdditinalSet = () => { };

        public AdditionTicketViewModel(TicketViewModel ticket, Action onAdditinalSet)
        {
            AddedValueText = ticket.AddedValue.ToPrice();
            IsAdditionPercentage = ticket.IsAdditionPercentage;
            Ticket = ticket;
            DoneCommand = new Command(OnTicketAdditionDone);
            _onAdditinalSet += onAdditinalSet;
        }

        /// <summary>
        /// Within the limit, earlier ChangeTicketAddition permission records for this ticket are
        /// removed before the addition is applied; otherwise a supervisor is asked with the entered
        /// percentage.
        /// </summary>
        void OnTicketAdditionDone()
        {
            if (!CanSetTicketAddition())
                Supervisor.GetPermission(GetPermissionRecordGuid(), EnteredPercentage, OnSupervisorApprovalDone, EmployeePermissionType.ChangeTicketAddition);
            else
            {
                DeletePreviousPermissions();
                SetAddition();
            }
        }
        void OnSupervisorApprovalDone(System.Collections.Generic.Dictionary<EmployeePermissionType, bool> supervisorHasPermissions)
        {
            if (supervisorHasPermissions[EmployeePermissionType.ChangeTicketAddition])
                SetAddition();
        }

        /// <summary>
        /// The callback is replaced by a no-op right after it runs, so a later call of this method
        /// will not invoke it again.
        /// </summary>
        async void SetAddition()
        {
            Ticket.IsAdditionPercentage = IsAdditionPercentage;
            Ticket.SetAddedValue(AddedValue);
            _onAdditinalSet();
            _onAdditinalSet = () => { };
            await PopupNavigation.Instance.PopAllAsync();
        }

        void DeletePreviousPermissions()
        {
            Supervisor.DeletePermissions(GetPermissionRecordGuid(), EmployeePermissionType.ChangeTicketAddition.ToString());
        }

        /// <summary>
        /// Converts the entry to a percentage of the subtotal after addition, or 0 when that
        /// subtotal is 0. Example: value 15 on a subtotal of 300 gives 5. Zero always passes;
        /// anything else needs a non-null, non-zero MaxTicketAddition at least as large as the
        /// percentage.
        /// </summary>
        bool CanSetTicketAddition()
        {
            var totalTicketValueWithoutAddition = Ticket.GetSubTotalAfterAddition();
            EnteredPercentage = IsAdditionPercentage ? AddedValue : totalTicketValueWithoutAddition.IsEqual(0) ? 0 : (AddedValue / totalTicketValueWithoutAddition) * 100;
            if (EnteredPercentage == 0)
                return true;
            return CurrentUser.MaxTicketAddition != null && CurrentUser.MaxTicketAddition != 0 && EnteredPercentage <= CurrentUser.MaxTicketAddition;
        }

        /// <summary>
        /// Orders that carry OrderInfo record permissions under the order's GUID; all other tickets
        /// use the ticket's own GUID.
        /// </summary>
        Guid GetPermissionRecordGuid()
        {
            return Ticket.IsOrder && Ticket.OrderInfo != null ? Ticket.OrderInfo.GUID : Ticket.Guid;
        }
    }
}
