/*
 * Edits the addition applied to one ticket item. The constructor copies the item's addition type,
 * addition value and base Value into local state, and edits to the entry text flow into
 * AdditionValue. DoneCommand first turns the addition into a percentage of Value. A zero
 * percentage, a switched item, or a nonzero user limit that covers the percentage lets the values
 * be written straight back to the item. Otherwise a supervisor permission request is made, and its
 * callback decides whether to write them. Both paths end by raising ReturnToTioketOperationsPage.
 */
using Xamarin.Forms;
using PosSmartDevices.Utilities;

using PosSmartDevices.PageModels.Base;
using PosSmartDevices.Extenstions;

using PosSmartDevices.Enum;
using System.Collections.Generic;
using PosSmartDevices.Common;
using PosSmartDevices.Resources;

namespace PosSmartDevices.PageModels
{
    public class AdditionPageViewModel : ViewModelBase
    {
        #region private fields

        private double _additionValue;
        private string _additionValueText;
        private DiscountType _additionType;
        private bool _isAdditionEntryEnabled;

        #endregion

        #region public properties

        public double AdditionValue
        {
            get { return _additionValue; }
            set { SetProperty(ref _additionValue, value); }
        }

        public string AdditionValueText
        {
            get { return _additionValueText; }
            set
            {
                // Null or empty text is ignored, so clearing the entry keeps the previous text and
                // number. Text that does not parse is still stored, but AdditionValue keeps its
                // last parsed value.
                if (!string.IsNullOrEmpty(value))
                {
                    SetProperty(ref _additionValueText, value);
                    if (_additionValueText.CanConvertToDouble())
                    {
                        var val = _additionValueText.ConvertToDouble();
                        AdditionValue = val;
                    }
                }
            }
        }

        public DiscountType AdditionType
        {
            get { return _additionType; }
            set
            {
                SetProperty(ref _additionType, value);
                // ValueOrPerAdd is computed from AdditionType, so its change has to be raised by
                // hand here.
                OnPropertyChanged(nameof(ValueOrPerAdd));
            }
        }

        public bool IsAdditionEntryEnabled
        {
            get { return _isAdditionEntryEnabled; }
            set { SetProperty(ref _isAdditionEntryEnabled, value); }
        }

        private TicketItemViewModel TicketItem { get; set; }

        public string ValueOrPerAdd => AdditionType == DiscountType.Value ? AppResources.Value : AppResources.Percentage;

        public Xamarin.Forms.Color AdditionSegmentTintcolor => IsAdditionEntryEnabled ? ApplicationResourceDictionary.DarkBlue : Color.Gray;

        public double Value { get; set; }

        public bool IsSwitchedItem { get; private set; }

        public double EnteredPercentage { get; private set; }

        #endregion

        #region events

        /// <summary>
        /// Starts as an empty delegate so that invoking it works even when nobody has subscribed.
        /// </summary>
        public event System.Action ReturnToTioketOperationsPage = () => { };

        #endregion

        #region constructor

        public AdditionPageViewModel(TicketItemViewModel ticketItem)
        {
            Intialize(ticketItem);
            DoneCommand = new Xamarin.Forms.Command(OnTicketItemAdditionDone);
        }

        #endregion

        #region private methods

        /// <summary>
        /// AdditionValue is set before its text because the text is formatted from it. Assigning
        /// the text then parses it back into AdditionValue.
        /// </summary>
        private void Intialize(TicketItemViewModel ticketItem)
        {
            TicketItem = ticketItem;
            AdditionType = ticketItem.AdditionType;
            AdditionValue = ticketItem.AdditionValue;
            AdditionValueText = AdditionValue.ToPrice();
            Value = ticketItem.Value;
            IsSwitchedItem = ticketItem.IsSwitchedItem;
        }

        private bool CanSetTicketItemAddition()
        {
            // A percentage addition is used as entered. A value addition is scaled by the item's
            // Value: 15 on a Value of 60 gives 25. A zero Value yields 0, which always passes the
            // check below.
            EnteredPercentage = AdditionType == DiscountType.Percentage ? AdditionValue :
                Value == 0 ? 0 : (AdditionValue / Value) * 100;

            // && binds tighter than ||. With a limit of 20, 25 fails and 20 passes. With no limit
            // or a zero limit, only a zero percentage or a switched item passes.
            return EnteredPercentage == 0 || IsSwitchedItem || CurrentUser.MaxTicketItemAddition.HasValue && CurrentUser.MaxTicketItemAddition != 0 && EnteredPercentage <= CurrentUser.MaxTicketItemAddition;
        }
        private void OnTicketItemAdditionDone()
        {
            if (!CanSetTicketItemAddition())
            {
                // Returns at once; writing the values and navigating back are left to
                // OnSupervisorApprovalDone.
                Supervisor.GetPermission(TicketItem.GUID, EnteredPercentage, OnSupervisorApprovalDone, EmployeePermissionType.ChangeTicketItemAddition);
                return;
            }

            DeletePreviousPermissions();
            SetTicketItemAddition();
            ReturnToTioketOperationsPage();
        }

        private void OnSupervisorApprovalDone(Dictionary<EmployeePermissionType, bool> supervisorHasPermissions)
        {
            // The dictionary indexer throws if this key is missing. On denial the item keeps its
            // old addition, but the page still closes.
            if (supervisorHasPermissions[EmployeePermissionType.ChangeTicketItemAddition])
                SetTicketItemAddition();
            ReturnToTioketOperationsPage();
        }

        private void SetTicketItemAddition()
        {
            TicketItem.AdditionType = AdditionType;
            TicketItem.AdditionValue = AdditionValue;
        }

        private void DeletePreviousPermissions()
        {
            // The permission type is passed as its enum name rather than as the enum value.
            Supervisor.DeletePermissions(TicketItem.GUID, EmployeePermissionType.ChangeTicketItemAddition.ToString());
        }
        #endregion
    }
}
